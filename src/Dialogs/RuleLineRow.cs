/*
 * Turns a saved RuleLine into an editable row of boxes and reads it back with Collect. The
 * constructor settles the action, watches the action box and every box later added to Parts, and
 * only then fills Parts from the line. A change to a box's Word goes to Chose, which may clear
 * Parts, add a blank word, or drop an emptied operator and Tidy the gaps left behind. Every path
 * through Chose ends in Bubble, which refreshes IsCondition and TakesWords and raises Changed for
 * the enclosing rule.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs;

/// <summary>
/// One row of a rule: what it does, and with which words.
///
/// A row isn't only words. "jpn or eng or jap" is three words with "or" written
/// between them. Words and the joining boxes between them are all one list,
/// <see cref="Parts"/>, in the order they are on the row.
/// <see cref="Collect()"/> reads that list back as what gets saved.
/// </summary>
public sealed class RuleLineRow : INotifyPropertyChanged
{
    /// <summary>The most words a line holds.</summary>
    public const int MostWords = 3;

    private int _number;

    private bool _isActive;

    /// <summary>
    /// True only while this class edits Parts itself; if a Word change arrives while it is set,
    /// Chose just bubbles instead of reacting.
    /// </summary>
    private bool _settling;

    /// <summary>
    /// A recognised action is stored as its entry from RuleActions.All rather than as the saved
    /// text, and a blank or whitespace action gives a blank picker.
    /// </summary>
    public RuleLineRow(RuleLine line)
    {
        // An action that isn't recognised reads as the first condition.
        var action = string.IsNullOrWhiteSpace(line.Action)
            ? ""
            : RuleActions.All.FirstOrDefault(a => RuleActions.Is(a, line.Action)) ?? "if these are found";
        Action = new RuleSlot(action, RuleSlot.ActionChoices);
        // The action box is not in Parts, so the CollectionChanged handler below would never watch
        // it.
        Watch(Action);

        // Attached before Rebuild so the boxes Rebuild adds get watched too; a Clear arrives with
        // no NewItems, hence the empty fallback.
        Parts.CollectionChanged += (_, e) =>
        {
            foreach (var slot in e.NewItems?.OfType<RuleSlot>() ?? [])
                Watch(slot);

            Bubble();
        };

        Rebuild(line);
    }

    /// <summary>
    /// Everything in it, words in the order they are read and joining boxes
    /// between them.
    /// </summary>
    public ObservableCollection<RuleSlot> Parts { get; } = [];

    /// <summary>What it does. A picker, because there are only so many.</summary>
    public RuleSlot Action { get; }

    /// <summary>Its place in the rule. What the boxes are numbered by.</summary>
    public int Number
    {
        get => _number;
        set
        {
            if (_number == value) return;
            _number = value;
            OnPropertyChanged();
        }
    }

    /// <summary>The one being edited.</summary>
    public bool IsActive
    {
        get => _isActive;
        set
        {
            if (_isActive == value) return;
            _isActive = value;
            OnPropertyChanged();
        }
    }

    /// <summary>The boxes you type in, without the gaps between them.</summary>
    public IEnumerable<RuleSlot> WordParts => Parts.Where(p => !p.IsOperator);

    /// <summary>Takes what was read back and puts it in boxes, in the order it was written.</summary>
    private void Rebuild(RuleLine line)
    {
        // Only the first MostWords words are read. For example, Words [jpn, "", eng] with Joins
        // [or, and]: i=0 adds jpn, i=1 is skipped, and i=2 takes Joins[1], "and", giving jpn, and,
        // eng. A blank join adds no operator, so two words can end up side by side.
        for (var i = 0; i < MostWords; i++)
        {
            var word = i < line.Words.Count ? line.Words[i] : "";
            if (string.IsNullOrWhiteSpace(word)) continue;

            var join = i >= 1 && i - 1 < line.Joins.Count ? line.Joins[i - 1] : "";
            if (Parts.Count > 0 && !string.IsNullOrWhiteSpace(join))
                Parts.Add(Operator(join));

            Parts.Add(Word(word));
        }

        if (Parts.Count == 0 && TakesWords) Parts.Add(Word(""));
    }

    private static RuleSlot Word(string word) => new RuleSlot(word);

    private static RuleSlot Operator(string join) => new RuleSlot(join, RuleSlot.JoinChoices, isOperator: true);

    /// <summary>Raised when what's in the row changes, so the tester can re-run.</summary>
    public event EventHandler? Changed;

    private void Watch(RuleSlot slot)
        => slot.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(RuleSlot.Word))
                Chose(slot);
            else
                Bubble();
        };

    /// <summary>
    /// Reacts to a box's value changing. An action that takes no words clears
    /// the boxes, one that does gets a box when there is none, and an emptied
    /// operator is taken out.
    /// </summary>
    private void Chose(RuleSlot slot)
    {
        // While settling, nothing more is done to the row.
        if (_settling) { Bubble(); return; }

        if (ReferenceEquals(slot, Action))
        {
            if (!Action.IsSet) { Bubble(); return; }

            // Switching to an action that takes no words drops every box; the Clear still bubbles
            // through the CollectionChanged handler.
            if (!TakesWords)
            {
                _settling = true;
                try { Parts.Clear(); }
                finally { _settling = false; }
            }
            // Words already typed are kept; there's always at least one box to type in.
            else if (Parts.Count == 0) Parts.Add(Word(""));

            Bubble();
            return;
        }

        // An emptied operator is taken out, and the row tidied around it.
        if (!slot.IsOperator || slot.IsSet) { Bubble(); return; }

        _settling = true;
        try { Parts.Remove(slot); }
        finally { _settling = false; }

        // Removing an operator can leave another operator at an end or next to a second operator,
        // and Tidy drops it.
        Tidy();
        Bubble();
    }

    /// <summary>Takes a box out of the row.</summary>
    public void Remove(RuleSlot slot)
    {
        _settling = true;
        // A box that isn't in the row returns here without tidying or bubbling; the finally block
        // still resets _settling.
        try { if (!Parts.Remove(slot)) return; }
        finally { _settling = false; }

        Tidy();
        Bubble();
    }

    /// <summary>
    /// Keeps the row joined up: words either side of every gap, and a gap at
    /// no end.
    /// </summary>
    private void Tidy()
    {
        _settling = true;
        try
        {
            // Walking backwards means RemoveAt never shifts an index that is still to be visited.
            // For example, [w, or, and, w]: at i=2 "and" has an operator before it and is removed,
            // then at i=1 "or" has words on both sides and stays, leaving [w, or, w].
            for (var i = Parts.Count - 1; i >= 0; i--)
            {
                if (!Parts[i].IsOperator) continue;

                var before = i > 0 && !Parts[i - 1].IsOperator;
                var after = i + 1 < Parts.Count && !Parts[i + 1].IsOperator;

                if (!before || !after) Parts.RemoveAt(i);
            }
        }
        finally { _settling = false; }
    }

    /// <summary>Looking for something, so whether the words were found matters.</summary>
    public bool IsCondition => RuleActions.IsCondition(Action.Word);

    /// <summary>Whether the action uses words at all.</summary>
    public bool TakesWords => Action.IsSet && !RuleActions.Wordless(Action.Word);

    /// <summary>More boxes than a line may have aren't added.</summary>
    public bool CanAddWord => TakesWords && WordParts.Count() < MostWords;

    /// <summary>An operator only after a word, and only while there's room for another word.</summary>
    public bool CanAddOperator => TakesWords && Parts.Count > 0
        && !Parts[^1].IsOperator && WordParts.Count() < MostWords;

    /// <summary>
    /// These append without checking; the limits are in CanAddWord and CanAddOperator.
    /// </summary>
    public void AddWord() => Parts.Add(Word(""));

    public void AddOperator() => Parts.Add(Operator(""));

    private void Bubble()
    {
        OnPropertyChanged(nameof(IsCondition));
        OnPropertyChanged(nameof(TakesWords));
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>What this row is worth as a rule line: its action and the words, in order.</summary>
    public RuleLine Collect()
    {
        // Each word takes the last operator seen since the previous word, or "" if there was none,
        // so joins always hold one fewer entry than words, and a trailing operator is dropped. For
        // example, [jpn, or, eng, and, jap] gives words [jpn, eng, jap] and joins [or, and].
        var words = new List<string>();
        var joins = new List<string>();
        var join = "";

        foreach (var part in Parts)
        {
            if (part.IsOperator) { join = part.Word; continue; }

            if (words.Count > 0) joins.Add(join);
            words.Add(part.Word);
            join = "";
        }

        return new RuleLine(Action.Word, words, joins);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
