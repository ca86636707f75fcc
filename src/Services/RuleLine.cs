/*
 * One line of a rename rule as it is saved: an action, up to three words and the joining word
 * ("and", "or") before each word after the first. Used keeps the words that are filled in; Terms
 * pairs each of them with whether it is joined by "or".
 */
using System.Text.Json.Serialization;

namespace MpcHcVideoEditor.Services;

/// <summary>A word a condition looks for, and whether it is joined to the ones before by "or".</summary>
public sealed record RuleTerm(string Word, bool Or);

public sealed class RuleLine
{
    public RuleLine(string? action, IReadOnlyList<string>? words, IReadOnlyList<string>? joins)
    {
        Action = action ?? "";
        Words = words ?? [];
        Joins = joins ?? [];
    }

    public string Action { get; }

    public IReadOnlyList<string> Words { get; }

    /// <summary>Joins[i] sits between Words[i] and Words[i + 1].</summary>
    public IReadOnlyList<string> Joins { get; }

    /// <summary>The words that are filled in, trimmed.</summary>
    [JsonIgnore]
    public IReadOnlyList<string> Used => [.. Words.Where(w => !string.IsNullOrWhiteSpace(w)).Select(w => w.Trim())];

    /// <summary>The filled-in words, each with the join written before it.</summary>
    [JsonIgnore]
    public IReadOnlyList<RuleTerm> Terms => [.. Words
        .Select((w, i) => new RuleTerm(w.Trim(),
            i >= 1 && i - 1 < Joins.Count && RuleActions.Is(Joins[i - 1], "or")))
        .Where(t => t.Word.Length > 0)];
}
