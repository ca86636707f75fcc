/*
 * A saved rename rule: a name and its lines. Conditions (every complete one must hold) decide
 * whether the rule applies to a name's words; the other lines then delete or change words, give
 * the order words are written in, or the casing of the result. A condition's words are read left
 * to right: "jpn or eng and jap" is (jpn or eng) and jap. A line that is not filled in is skipped.
 */
using System.Text.Json.Serialization;

namespace MpcHcVideoEditor.Services;

public sealed class RenameRule
{
    public string Name { get; set; } = "";

    public List<RuleLine> Lines { get; set; } = [];

    /// <summary>The lines filled in enough to act: with words, or with an action that takes none.</summary>
    private IEnumerable<RuleLine> Complete =>
        Lines.Where(l => l.Used.Count > 0 || RuleActions.Wordless(l.Action));

    /// <summary>A rule is usable once it has a complete condition and a complete change.</summary>
    [JsonIgnore]
    public bool IsUsable =>
        Complete.Any(l => RuleActions.IsCondition(l.Action)) && Complete.Any(l => RuleActions.IsChange(l.Action));

    /// <summary>The rule in one line of text, as the test window shows it.</summary>
    [JsonIgnore]
    public string Description
    {
        get
        {
            var lines = Complete.Where(l => RuleActions.IsCondition(l.Action) || RuleActions.IsChange(l.Action))
                .Select(l => RuleActions.IsCondition(l.Action)
                    ? string.Join(" ", l.Terms.Select((t, i) => (i == 0 ? "" : t.Or ? "or " : "and ") + t.Word)
                        .Prepend(l.Action)).TrimEnd()
                    : (l.Action + " " + string.Join(", ", l.Used)).TrimEnd());
            var said = string.Join("; ", lines);
            return Name.Length == 0 ? said : Name + ": " + said;
        }
    }

    /// <summary>The words a "the order is" line puts first, or null when the rule has none.</summary>
    [JsonIgnore]
    public IReadOnlyList<string>? Order =>
        Complete.FirstOrDefault(l => RuleActions.Is(l.Action, "the order is"))?.Used;

    /// <summary>The first "convert to …" action, or null when the rule asks for no casing.</summary>
    [JsonIgnore]
    public string? Casing =>
        Complete.FirstOrDefault(l => l.Action.Trim().StartsWith("convert to", StringComparison.OrdinalIgnoreCase))?.Action;

    /// <summary>Whether every complete condition holds for these words.</summary>
    public bool Holds(IReadOnlyList<string> words, IEqualityComparer<string> match)
    {
        foreach (var line in Complete)
        {
            if (RuleActions.Is(line.Action, "apply to all") || !RuleActions.IsCondition(line.Action)) continue;

            var found = false;
            var first = true;
            foreach (var term in line.Terms)
            {
                var here = words.Any(w => match.Equals(w, term.Word));
                found = first ? here : term.Or ? found || here : found && here;
                first = false;
            }

            if (found != RuleActions.Is(line.Action, "if these are found")) return false;
        }
        return true;
    }

    /// <summary>Deletes and changes words, line by line in the rule's order.</summary>
    public void Edit(List<string> words, IEqualityComparer<string> match)
    {
        var changeTo = Complete.FirstOrDefault(l => RuleActions.Is(l.Action, "change to"))?.Used;
        var found = Complete.Where(l => RuleActions.Is(l.Action, "if these are found")).SelectMany(l => l.Used).ToList();

        foreach (var line in Complete)
        {
            if (RuleActions.Is(line.Action, "delete these"))
                words.RemoveAll(w => line.Used.Any(u => match.Equals(w, u)));
            else if (RuleActions.Is(line.Action, "delete the found words"))
                words.RemoveAll(w => found.Any(u => match.Equals(w, u)));
            else if (RuleActions.Is(line.Action, "change these") && changeTo is not null)
                for (var i = words.Count - 1; i >= 0; i--)
                {
                    if (!line.Used.Any(u => match.Equals(words[i], u))) continue;
                    words.RemoveAt(i);
                    words.InsertRange(i, changeTo);
                }
        }
    }

    /// <summary>
    /// Rules as read from the settings file: a null rule (JSON null) is skipped, and a null name or
    /// line list is read as empty, so the editor can list every rule.
    /// </summary>
    public static IEnumerable<RenameRule> Upgrade(IEnumerable<RenameRule?>? saved) =>
        (saved ?? []).OfType<RenameRule>().Select(r => new RenameRule
        {
            Name = r.Name ?? "",
            Lines = [.. (r.Lines ?? []).OfType<RuleLine>()],
        });
}
