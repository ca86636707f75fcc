/*
 * The actions a rename rule line can take, as the words the editor offers. Conditions decide
 * whether a rule applies to a name; the others change the name. Actions are compared ignoring case
 * and surrounding spaces, so a saved action written in another case still counts as the same one.
 */
namespace MpcHcVideoEditor.Services;

public static class RuleActions
{
    /// <summary>Every action, conditions first, in the order the editor lists them.</summary>
    public static readonly IReadOnlyList<string> All =
    [
        "if these are found", "if these are NOT found", "apply to all",
        "the order is", "delete these", "delete the found words", "change these", "change to",
        "convert to lowercase", "convert to uppercase", "convert to acronym",
    ];

    private static readonly string[] Conditions = ["if these are found", "if these are NOT found", "apply to all"];

    /// <summary>Actions that need no words of their own.</summary>
    private static readonly string[] NoWords =
        ["apply to all", "delete the found words", "convert to lowercase", "convert to uppercase", "convert to acronym"];

    public static bool Is(string? action, string name) =>
        string.Equals(action?.Trim(), name, StringComparison.OrdinalIgnoreCase);

    /// <summary>Whether the action tests the name rather than changing it.</summary>
    public static bool IsCondition(string? action) => Conditions.Any(c => Is(action, c));

    /// <summary>Whether the action is one that changes the name.</summary>
    public static bool IsChange(string? action) => !IsCondition(action) && All.Any(a => Is(action, a));

    public static bool Wordless(string? action) => NoWords.Any(a => Is(action, a));
}
