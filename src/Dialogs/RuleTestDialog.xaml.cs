/*
 * Shows which file names one rename rule affects. The constructor runs the whole check once. Each
 * name goes through the full vocabulary and through a copy without the rule, and differing results
 * become rows. The summary is kept in Outcome and FoundAnything so callers can read it after the
 * dialog closes.
 */
using System.Collections.ObjectModel;
using System.IO;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs;

public sealed class RuleTestRow
{
    public RuleTestRow(string original, string result)
    {
        Original = original;
        Result = result;
    }

    public string Original { get; }
    public string Result { get; }
}

public partial class RuleTestDialog
{
    /// <summary>
    /// The list is bound to this collection in the constructor, so each added row appears there.
    /// </summary>
    private readonly ObservableCollection<RuleTestRow> _rows = new();

    /// <summary>How the test ended, read once it closes: what it found.</summary>
    public string Outcome { get; private set; } = "";

    public RuleTestDialog(RenameRule rule, FilenameVocabulary vocabulary, IReadOnlyList<string> files)
    {
        InitializeComponent();
        ResultList.ItemsSource = _rows;
        RuleText.Text = rule.Description;
        Run(rule, vocabulary, files);
    }

    private void Run(RenameRule rule, FilenameVocabulary vocabulary, IReadOnlyList<string> files)
    {
        if (files.Count == 0)
        {
            Summary("No files to check. Choose a folder in the rename window first.");
            return;
        }

        // The same word lists and rules, but without this rule.
        var others = new FilenameVocabulary
        {
            Words = vocabulary.Words,
            Blacklist = vocabulary.Blacklist,
            Rules = vocabulary.Rules.Where(r => r != rule).ToList(),
            MatchMode = vocabulary.MatchMode,
            UseRegex = vocabulary.UseRegex,
            BlacklistMatchMode = vocabulary.BlacklistMatchMode,
            BlacklistUseRegex = vocabulary.BlacklistUseRegex
        };

        // Groups keep first-seen folder order, and names within a group are sorted
        // case-insensitively.
        foreach (var folder in files.GroupBy(f => Path.GetDirectoryName(f) ?? ""))
        foreach (var name in folder.Select(Path.GetFileName).OfType<string>()
                                   .OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList())
        {
            // A name counts only when dropping the rule changes the final output. A rule whose
            // effect another rule undoes or repeats yields no row.
            var withRule = FilenameRules.Apply(name, vocabulary);
            var withoutRule = FilenameRules.Apply(name, others);
            if (!string.Equals(withRule, withoutRule, StringComparison.Ordinal))
                _rows.Add(new RuleTestRow(name, withRule));
        }

        // For example, 3 files with 1 changed gives "1 file changed by this rule, out of 3
        // checked."
        Summary(_rows.Count == 0
            ? $"This rule changes nothing. {Count(files.Count)} checked."
            : $"{Count(_rows.Count)} changed by this rule, out of {files.Count} checked.");
    }

    private static string Count(int n) => n == 1 ? "1 file" : n + " files";

    /// <summary>True when the rule changed at least one file.</summary>
    public bool FoundAnything => _rows.Count > 0;

    private void Summary(string text)
    {
        Outcome = text;
        SummaryText.Text = text;
        // Summary runs after all rows are added, so the empty notice reflects the final count.
        EmptyText.Visibility = _rows.Count == 0
            ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
    }
}
