/*
 * Read-only display models for saved rules. SavedLineRow computes a line's action, condition flag
 * and readable words once, when it is made. SavedRuleRow shows either its stored rule or a live
 * one passed to Preview, keeps only the lines worth showing, and joins each one's Short form and
 * words into Summary. Rows is rebuilt on every read, so Preview only needs to raise change notices
 * for the properties that depend on it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs;

/// <summary>One line of a rule as it is written in the file, for saying it in English.</summary>
public sealed class SavedLineRow
{
    /// <summary>
    /// All three values are taken once here; later changes to the line aren't reflected.
    /// </summary>
    public SavedLineRow(RuleLine line)
    {
        Action = line.Action;
        IsCondition = RuleActions.IsCondition(line.Action);
        Words = Read(line);
    }

    /// <summary>The action as it is stored.</summary>
    public string Action { get; }

    public string Words { get; }

    public bool IsCondition { get; }

    /// <summary>
    /// The same action in a word or two, for the one-line summary.
    /// </summary>
    public string Short => Action switch
    {
        "if these are found" => "if",
        "if these are NOT found" => "if not",
        "apply to all" => "all",
        "the order is" => "order",
        "delete these" => "delete",
        "delete the found words" => "delete found",
        "change these" => "change",
        "change to" => "change to",
        "convert to lowercase" => "lowercase",
        "convert to uppercase" => "uppercase",
        "convert to acronym" => "acronym",
        _ => Action,
    };

    /// <summary>What's being looked for or done, said in a line.</summary>
    private static string Read(RuleLine line)
    {
        // Conditions are read from Terms, joined by each term's own Or flag, and the first term's
        // flag is never used. For example, jpn, then eng with Or, then jap without gives "jpn  or
        // eng  and  jap". Other actions are read from Used instead.
        if (RuleActions.IsCondition(line.Action))
        {
            var terms = line.Terms;
            if (terms.Count == 0) return "";

            var read = terms[0].Word;
            for (var i = 1; i < terms.Count; i++)
                read += (terms[i].Or ? "  or  " : "  and  ") + terms[i].Word;

            return read;
        }

        // An order is read as a sequence of arrows; anything else as a list.
        return RuleActions.Is(line.Action, "the order is")
            ? string.Join("  →  ", line.Used)
            : string.Join(",  ", line.Used);
    }
}

/// <summary>One of the saved rules, as it appears under the list.</summary>
/// <remarks>
/// What's remembered (the rule itself) and what's shown of it (the words, and
/// the one-line version) are kept apart, so what's said about a rule is
/// composed from what it is.
/// </remarks>
public sealed class SavedRuleRow : INotifyPropertyChanged
{
    private bool _editing;

    private string _number = "";

    public SavedRuleRow(RenameRule rule) => Rule = rule;

    public RenameRule Rule { get; }

    /// <summary>
    /// When set, Shown uses this in place of Rule for Name, Rows, Summary and NameVisibility.
    /// </summary>
    private RenameRule? _live;

    /// <summary>
    /// Shows the rule being edited here instead of the one in the file.
    /// </summary>
    public void Preview(RenameRule live)
    {
        _live = live;
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(Rows));
        // Summary is rebuilt from Rows on each read. For example, an "if these are found" row with
        // words "jpn  or  eng" and a "convert to lowercase" row with no words give "if jpn  or
        // eng   ·   lowercase", because TrimEnd removes the space left by the empty words.
        OnPropertyChanged(nameof(Summary));
        OnPropertyChanged(nameof(NameVisibility));
    }

    /// <summary>
    /// Says the whole rule in one line: each line shortened to its action's
    /// short form followed by its words.
    /// </summary>
    public string Summary => string.Join("   ·   ", Rows.Select(r => (r.Short + " " + r.Words).TrimEnd()));

    /// <summary>Which rule's shown: the one in the file, unless there's one being edited.</summary>
    private RenameRule Shown => _live ?? Rule;

    /// <summary>
    /// What the rule's lines say. Only the ones complete enough to say, whether
    /// because they have words in them, or because their action asks for none.
    /// </summary>
    public IReadOnlyList<SavedLineRow> Rows => [.. Shown.Lines
        .Where(l => (RuleActions.IsCondition(l.Action) || RuleActions.IsChange(l.Action))
            && (l.Used.Count > 0 || RuleActions.Wordless(l.Action)))
        .Select(l => new SavedLineRow(l))];

    public string Name => Shown.Name;

    /// <summary>
    /// An empty name hides the name element entirely rather than showing a blank one.
    /// </summary>
    public Visibility NameVisibility => Shown.Name.Length == 0 ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>Which of the saved rules this is.</summary>
    public string Number
    {
        get => _number;
        set
        {
            // Number is text here, and only a real change raises the notice.
            if (_number == value) return;
            _number = value;
            OnPropertyChanged();
        }
    }

    /// <summary>The rule being edited, so it can be seen apart.</summary>
    public bool IsEditing
    {
        get => _editing;
        set
        {
            if (_editing == value) return;
            _editing = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
