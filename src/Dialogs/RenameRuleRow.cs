/*
 * Wraps a RenameRule for editing as a name plus an observable list of RuleLineRow. The Lines
 * handler is attached before the saved lines are loaded, so every line, the first ones included,
 * gets its Changed wired to Rechecked, is renumbered and, when added, becomes Active. IsTestable
 * and TestGlyph rebuild the whole rule through Collect on every read, and Rechecked raises their
 * change notices whenever a line or the name changes.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs;

/// <summary>
/// One rule, as it's being edited: a name, and the lines it's made of.
/// </summary>
/// <remarks>
/// A line isn't one droplist and one box. "If these words appear" has to be
/// able to say more than one thing, so each line is a row of boxes: the
/// action, then as many words as it needs, joined by "and"/"or".
///
/// Whether an action tests or does belongs to the action rather than to the
/// screen.
/// </remarks>
public sealed class RenameRuleRow : INotifyPropertyChanged
{
    public RenameRuleRow(RenameRule rule)
    {
        _name = rule.Name;

        Lines.CollectionChanged += (_, e) =>
        {
            foreach (var line in e.NewItems?.OfType<RuleLineRow>() ?? [])
                line.Changed += (_, _) => Rechecked();

            // Numbers are 1-based positions recomputed on every change, so a removal renumbers the
            // lines after it.
            Renumber();

            // A new line is where the next thing happens, so it's the one
            // being edited. Removing the one being edited moves editing to
            // the last line.
            var added = e.NewItems?.OfType<RuleLineRow>().LastOrDefault();

            // If several lines arrive together, the last of them becomes active. After a removal,
            // the active line is kept if it is still in the list, otherwise the last line takes
            // over, or null when no lines are left.
            if (added is not null) Active = added;
            else if (_active is null || !Lines.Contains(_active)) Active = Lines.LastOrDefault();

            Rechecked();
        };

        foreach (var line in rule.Lines)
            Lines.Add(new RuleLineRow(line));
    }

    public ObservableCollection<RuleLineRow> Lines { get; } = [];

    private RuleLineRow? _active;

    /// <summary>
    /// The line a new word or join is going into.
    /// </summary>
    public RuleLineRow? Active
    {
        get => _active;
        set
        {
            if (ReferenceEquals(_active, value)) return;

            // Clearing the old row before setting the new one keeps at most one row marked active
            // through this setter.
            if (_active is not null) _active.IsActive = false;
            _active = value;
            if (_active is not null) _active.IsActive = true;

            OnPropertyChanged();
            OnPropertyChanged(nameof(Target));
        }
    }

    /// <summary>Which line adding goes to, so the button says which line it means.</summary>
    public string Target => _active is null
        ? ""
        : $" to line {_active.Number}";

    private void Renumber()
    {
        // Renumbering can change the active line's number, which Target shows, hence the notice
        // after the loop.
        for (var i = 0; i < Lines.Count; i++) Lines[i].Number = i + 1;

        OnPropertyChanged(nameof(Target));
    }

    private string _name;

    public string Name
    {
        get => _name;
        set
        {
            var text = value ?? "";
            // The name is stored untrimmed for the text box; only Collect trims it.
            if (_name == text) return;
            _name = text;
            OnPropertyChanged();
            Rechecked();
        }
    }

    /// <summary>Whether anything has been done yet.</summary>
    public bool HasInput => Lines.Any(l => l.Action.IsSet || l.Parts.Any(p => p.IsSet));

    /// <summary>
    /// Whether the rule has enough filled in to be tested.
    /// </summary>
    public bool IsTestable => Collect().IsUsable;

    /// <summary>
    /// An open eye while the rule is testable, and a closed one while it isn't.
    /// </summary>
    public string TestGlyph => "pack://application:,,,/Assets/icons/"
        + (IsTestable ? "icon-eye_show.png" : "icon-eye_hide.png");

    private void Rechecked()
    {
        // These three are all derived from the lines and the name, so any change to either
        // refreshes them together.
        OnPropertyChanged(nameof(HasInput));
        OnPropertyChanged(nameof(IsTestable));
        OnPropertyChanged(nameof(TestGlyph));
    }

    /// <summary>What these rows are asking, as the rule it is.</summary>
    public RenameRule Collect() => new()
    {
        Name = _name.Trim(),
        Lines = [.. Lines.Select(l => l.Collect())],
    };

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
