/*
 * Edits the file-name cleaning settings: a blacklist of words, a word match mode, a regex switch
 * and an ordered list of saved rules, all loaded from the settings service. One rule at a time
 * sits in the editor box, either a new draft or a copy of a saved row that is open for editing.
 * Saving files the box's rule into the list, then ResetBox starts a fresh draft and Renumber
 * refreshes the numbers and counts. Write copies the blacklist, options and saved rows back into
 * the settings and saves them, and Done or Escape closes the dialog with DialogResult true once
 * any write has happened.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using MpcHcVideoEditor.Helpers;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs;

// Taking the word out of a file name.
//
// You name a rule and write what to take out of a file name, one word per
// line, and you can add as many rules as you like. The lines of one rule are
// conditions, each with its own words and operators. The blacklist and every
// rule then run in sequence, so one file can be changed again and again.
public partial class RenameWordsDialog : Window
{
    private readonly SettingsService _settings;
    /// <summary>
    /// Supplies the current file names for tests; when it is null, tests run against an empty list.
    /// </summary>
    private readonly Func<IReadOnlyList<string>>? _files;

    // The saved rules, in the order they run in.
    private readonly ObservableCollection<SavedRuleRow> _rules = [];

    // The rule being written right now, shown in full in the textbox. It is not
    // one of the saved rules. Replacing it does not touch the rules under it.
    private RenameRuleRow _editor = new(new());

    // The saved rule now shown in the textbox for editing, or null when the
    // textbox holds a rule still being written.
    private SavedRuleRow? _editing;

    /// <summary>
    /// Set by Write and returned as DialogResult by Done and Escape.
    /// </summary>
    private bool _saved;
    /// <summary>
    /// Clears the status text; Said replaces it on every message.
    /// </summary>
    private DispatcherTimer? _savedTimer;

    public RenameWordsDialog(SettingsService settings, Func<IReadOnlyList<string>>? files = null)
    {
        InitializeComponent();

        _settings = settings;
        _files = files;
        // Bound before the rows are added, so the list shows every row as it is loaded.
        RuleList.ItemsSource = _rules;

        BlacklistBox.Text = string.Join(Environment.NewLine, settings.Current.RenameBlacklist);
        // The enum is cast straight to an index, so the combo items must stay in the enum's order.
        MatchModeBox.SelectedIndex = (int)settings.Current.RenameWordMatchMode;
        RegexCheck.IsChecked = settings.Current.RenameWordsAreRegex;
        // The handlers are attached after IsChecked is set, so loading the stored value does not
        // raise them.
        RegexCheck.Checked += Regex_Changed;
        RegexCheck.Unchecked += Regex_Changed;

        foreach (var rule in RenameRule.Upgrade(settings.Current.RenameRules))
        {
            _rules.Add(new SavedRuleRow(rule));
        }

        // The draft's name comes from NextName, which counts _rules, so the saved rows must be
        // loaded first: with two saved rules the draft is named "Rule #3".
        ResetBox();
        Renumber();
    }

    // Points the textbox at a rule — one still being written, by default — and
    // watches it.
    //
    // When a saved rule is being edited, every change in the box is previewed on
    // its row in the list; all other rows show what they were saved as.
    private void ResetBox(RenameRule? from = null, SavedRuleRow? editing = null)
    {
        _editing = editing;
        _editor = new RenameRuleRow(from ?? new RenameRule { Name = NextName() });
        // The handler reads _editing when the change happens, so only the row open for editing
        // shows the preview.
        _editor.PropertyChanged += (_, _) => _editing?.Preview(_editor.Collect());

        // Taking away the only condition puts an empty rule back. That restore
        // waits until the removal has been fully processed: replacing the rule
        // here would change what its removal is still halfway through removing.
        var mine = _editor;
        mine.Lines.CollectionChanged += (_, _) =>
        {
            // Lines remain, or the box already holds another rule, so there is nothing to restore.
            if (mine.Lines.Count > 0 || !ReferenceEquals(_editor, mine))
            {
                return;
            }

            // Background priority runs the restore only after the current removal and its
            // notifications have finished.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
            {
                // Checked again because a line may have been added, or the box replaced, before
                // the callback runs.
                if (ReferenceEquals(_editor, mine) && mine.Lines.Count == 0)
                {
                    ResetBox();
                }
            });
        };

        // Only the row being edited is flagged; every other row drops any preview it showed.
        foreach (var row in _rules)
        {
            row.IsEditing = ReferenceEquals(row, editing);
            if (!row.IsEditing)
            {
                row.Preview(null);
            }
        }

        // Shows the preview at once rather than waiting for the first change.
        editing?.Preview(_editor.Collect());
        RuleEditor.DataContext = _editor;
        CancelEditButton.Visibility = editing is null ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// One past the number of saved rules: with none saved the draft is named "Rule #1".
    /// </summary>
    private string NextName() => "Rule #" + (_rules.Count + 1);

    // A copy of a rule, for putting a saved rule in the box to work on — or back.
    private static RenameRule Copy(RenameRule rule) => new()
    {
        Name = rule.Name,
        Lines = rule.Lines.Select(l => new RuleLine(l.Action, l.Words, l.Joins)).ToList(),
    };

    // The words on the lines the user wrote, cleaned the way the filter will
    // clean them.
    //
    // A regex has to keep exactly what the user wrote, so the cleaning is skipped
    // for it.
    private static List<string> Words(string text, bool regex)
    {
        // Splitting on both CR and LF with empty entries removed means a CRLF line break yields no
        // blank word.
        var words = (text ?? "")
            .Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries)
            .Select(line => line.Trim());

        if (!regex)
        {
            words = words.Select(FilenameRules.Clean);
        }

        // Words that end up empty after cleaning are dropped, and duplicates are removed, keeping
        // the first. A pattern's case is part of it (\d is not \D), so with regex on only exact
        // repeats go: "Foo", "foo", "Foo" and " bar " become "bar", "Foo" and "foo".
        return words
            .Where(word => word.Length > 0)
            .Distinct(regex ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase)
            .OrderBy(word => word, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// A null checkbox counts as unchecked.
    /// </summary>
    private List<string> BlacklistList() => Words(BlacklistBox.Text, RegexCheck?.IsChecked ?? false);

    /// <summary>
    /// A combo with no selection reports -1, which is clamped to 0, the first mode.
    /// </summary>
    private static WordMatchMode Mode(ComboBox box) => (WordMatchMode)Math.Max(0, box.SelectedIndex);

    /// <summary>
    /// These only refresh the counts; nothing reaches the settings until Write runs.
    /// </summary>
    private void MatchMode_Changed(object sender, SelectionChangedEventArgs e) => Recount();
    private void Regex_Changed(object sender, RoutedEventArgs e) => Recount();
    private void Words_Changed(object sender, TextChangedEventArgs e) => Recount();

    // A rule always carries the number it runs under, so taking one out
    // renumbers the rest behind it.
    private void Renumber()
    {
        // Numbers are one-based strings, so after a removal from the middle the rows read 1, 2, 3
        // again without gaps.
        for (var i = 0; i < _rules.Count; i++)
        {
            _rules[i].Number = (i + 1).ToString();
        }

        NoRulesText.Visibility = _rules.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        Recount();
    }

    private void Recount()
    {
        // Returns early if the named elements do not exist yet, so a change event raised before
        // they are created does nothing.
        if (BlacklistHeading is null)
        {
            return;
        }

        BlacklistHeading.Text = $"Blacklisted ({BlacklistList().Count})";
        RulesHeading.Text = $"Rules ({_rules.Count})";
    }

    /// <summary>
    /// 1 gives "1 rule"; 0 or 3 give "0 rules" or "3 rules".
    /// </summary>
    private static string Plural(int n, string noun) => n == 1 ? "1 " + noun : $"{n} {noun}s";

    // --- buttons ---------------------------------------------------------

    // A fresh condition. It is its own line, so a rule can answer any number of
    // conditions.
    private void AddCondition_Click(object sender, RoutedEventArgs e)
    {
        // The new line starts with an empty action word and no words or joins.
        _editor.Lines.Add(new RuleLineRow(new RuleLine("", null, null)));
    }

    // The connector for the line being written. It sits between two words, so
    // the line has to have a word before it, which CanAddOperator checks.
    private void AddOperator_Click(object sender, RoutedEventArgs e)
    {
        var line = Writing();
        if (line is null)
        {
            return;
        }

        if (!line.CanAddOperator)
        {
            // With no parts, or an operator last, the refusal means a word is missing; otherwise
            // the line is taken to be full.
            Said(
                line.Parts.Count == 0 || line.Parts[^1].IsOperator
                    ? $"An operator goes between two words — add a word to line {line.Number} first."
                    : $"Line {line.Number} holds three words at most.",
                false);
            return;
        }

        line.AddOperator();
    }

    // Words for the line being written. Each word is its own slot, and any more
    // are more slots.
    private void AddWords_Click(object sender, RoutedEventArgs e)
    {
        var line = Writing();
        if (line is null)
        {
            return;
        }

        if (!line.CanAddWord)
        {
            Said($"Line {line.Number} holds three words at most.", false);
            return;
        }

        line.AddWord();
    }

    // The line words and operators go to: the one last worked on in the box. It
    // says so when there is none, or when that line takes no words.
    private RuleLineRow? Writing()
    {
        // Three checks run in order, and each failure shows a warning and returns null, so the
        // callers just stop.
        var line = _editor.Active;
        if (line is null)
        {
            Said("Add a condition first — words and operators belong to one.", false);
            return null;
        }

        if (!line.Action.IsSet)
        {
            Said($"Choose what line {line.Number} does first.", false);
            return null;
        }

        if (!line.TakesWords)
        {
            Said($"\"{line.Action.Word}\" on line {line.Number} takes no words of its own.", false);
            return null;
        }

        return line;
    }

    // Any click or focus in a row makes it the line being worked on.
    private void Row_MouseDown(object sender, MouseButtonEventArgs e)
    {
        Working(sender);
    }

    private void Row_GotFocus(object sender, RoutedEventArgs e)
    {
        Working(sender);
    }

    private void Working(object sender)
    {
        // The handlers sit on the row template, whose DataContext is the line; PreviewMouseDown
        // and the bubbling GotFocus also catch clicks and focus inside the row's textboxes.
        if ((sender as FrameworkElement)?.DataContext is RuleLineRow line)
        {
            _editor.Active = line;
        }
    }

    // Saves what is in the box as a rule, then puts a blank one in its place to
    // work on — so a second rule is written without touching the first.
    //
    // A box that holds no usable rule saves nothing; what it held is dropped.
    private void NewRule_Click(object sender, RoutedEventArgs e)
    {
        var finished = _editor.Collect();

        // Read before ResetBox replaces _editor, because the message below depends on it.
        var fresh = _editor.HasInput;

        if (finished.IsUsable)
        {
            // File adds a new row or replaces the one being edited, and the reset that follows
            // closes the edit.
            File(finished);
            ResetBox();
            Renumber();

            Write("Saved " + Named(finished) + " and started a new one.");
        }
        else
        {
            // Nothing is written here, and a saved rule that was open keeps what it was saved as.
            ResetBox();
            Renumber();
            Said(fresh
                ? "Started a new rule. The unfinished one in the box was discarded."
                : "Started a new rule.", true);
        }
    }

    private void RemoveLine_Click(object sender, RoutedEventArgs e)
    {
        // The button's Tag is bound to its row's line.
        if (sender is Button { Tag: RuleLineRow line })
        {
            DropLine(line);
        }
    }

    // Taking a line away drops its slots with it, and taking away the last one
    // leaves the new rule to edit empty.
    private void DropLine(RuleLineRow line)
    {
        // Removing the last line makes the Lines handler queue a restore; the immediate ResetBox
        // below replaces _editor, so the queued restore finds another box and does nothing.
        _editor.Lines.Remove(line);

        if (_editor.Lines.Count == 0)
        {
            // This also ends any edit of a saved rule, and the box becomes a new draft.
            ResetBox();
        }
    }

    private static T? RightClicked<T>(object sender) where T : class =>
        (sender as MenuItem)?.DataContext as T;

    // Through a word's right-click menu: removes the word from whichever line
    // holds it.
    private void DeleteSlot_Click(object sender, RoutedEventArgs e)
    {
        if (RightClicked<RuleSlot>(sender) is not { } slot)
        {
            return;
        }

        // The menu gives only the slot, so the line holding it is found by searching all lines.
        _editor.Lines.FirstOrDefault(l => l.Parts.Contains(slot))?.Remove(slot);
    }

    // Through a condition's right-click menu. Blanking the word empties the
    // condition rather than deleting the line — the same empty state a new line
    // already has.
    private void DeleteCondition_Click(object sender, RoutedEventArgs e)
    {
        if (RightClicked<RuleLineRow>(sender) is { } line)
        {
            // The line stays in the box with its action word blanked.
            line.Action.Word = "";
        }
    }

    // Saves the rule in the box, writes the settings and starts a blank rule.
    // Nothing happens while the rule in the box is not usable.
    private void SaveRule_Click(object sender, RoutedEventArgs e)
    {
        var finished = _editor.Collect();

        if (!finished.IsUsable)
        {
            return;
        }

        // A rule being written saves into the list; one opened for editing
        // replaces its own entry.
        var adding = _editing is null;

        File(finished);
        ResetBox();
        Renumber();

        Write(adding
            ? $"Saved {Named(finished)}. {Plural(_rules.Count, "rule")} in the list."
            : "Updated " + Named(finished) + ".");
    }

    // Puts a rule where it belongs: at the bottom when it is new, back in its
    // own place when it was an edit.
    private void File(RenameRule rule)
    {
        var saved = new SavedRuleRow(rule);

        if (_editing is null)
        {
            _rules.Add(saved);
        }
        else
        {
            // Replacing in place keeps the rule's position in the run order.
            _rules[_rules.IndexOf(_editing)] = saved;
        }

        // Marks the new row until the ResetBox that callers run next.
        _editing = saved;
        saved.IsEditing = true;
    }

    // The name a rule goes by in what the dialog says.
    private static string Named(RenameRule rule) =>
        rule.Name.Length == 0 ? "the rule" : "\"" + rule.Name + "\"";

    // Clears the box back to an empty rule — or, while a rule is being edited,
    // puts it back as it was saved, discarding every change. Either way nothing
    // is removed.
    private void ClearRule_Click(object sender, RoutedEventArgs e)
    {
        if (_editing is not { } original)
        {
            ResetBox();
            Renumber();
            Said("Cleared.", true);
            return;
        }

        // A fresh copy of the saved rule reopens it, so every unsaved change in the box is dropped
        // and the row stays as it was saved.
        ResetBox(Copy(original.Rule), original);
        Renumber();
        Said("Put " + Named(original.Rule) + " back as it was saved.", true);
    }

    // Never writes to disk: the box is a draft, and editing is not saving.
    private void CancelEdit_Click(object sender, RoutedEventArgs e)
    {
        if (_editing is not { } original)
        {
            return;
        }

        ResetBox();
        Renumber();
        Said("Stopped editing " + Named(original.Rule) + ". It is unchanged.", true);
    }

    private void EditRule_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: SavedRuleRow saved })
        {
            // Works on a copy, so the saved row changes only when the rule is saved; whatever was
            // in the box is replaced.
            ResetBox(Copy(saved.Rule), saved);
        }
    }

    private void RemoveRule_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: SavedRuleRow saved })
        {
            return;
        }

        _rules.Remove(saved);

        // If the removed rule was open, the box becomes a new draft.
        if (ReferenceEquals(_editing, saved))
        {
            ResetBox();
        }

        Renumber();
        // Removal is written to the settings at once.
        Write(_rules.Count == 0 ? "Removed the last rule. The list is empty." : "Removed a rule. " + Plural(_rules.Count, "rule") + " left.");
    }

    // Tests one rule — the one in the box, or the saved rule on the clicked row.
    private void TestRule_Click(object sender, RoutedEventArgs e)
    {
        // The Test button above the box has no Tag, so it tests the box.
        Test(sender is Button { Tag: SavedRuleRow row } ? row : null);
    }

    private void Test(SavedRuleRow? saved)
    {
        // Every saved rule runs — the one open in the box with its unsaved
        // edits — in the same order the filter will run them, so the rule tried
        // is seen in context. A rule still being written runs last.
        var box = _editor.Collect();
        // With saved rules A, B and C and B open, the run is A, box, C; with nothing open it is A,
        // B, C and then the box.
        var rules = _rules.Select(row => ReferenceEquals(row, _editing) ? box : row.Rule).ToList();
        if (_editing is null)
        {
            rules.Add(box);
        }

        // The rule whose effect on each name is reported.
        var tried = saved is null || ReferenceEquals(saved, _editing) ? box : saved.Rule;

        var vocabulary = new FilenameVocabulary
        {
            Blacklist = BlacklistList(),
            Rules = rules.Where(r => r.IsUsable).ToList(),
            MatchMode = Mode(MatchModeBox),
            UseRegex = RegexCheck.IsChecked ?? false,

            BlacklistMatchMode = WordMatchMode.Precise,
            BlacklistUseRegex = RegexCheck.IsChecked ?? false,
        };

        var result = new RuleTestDialog(tried, vocabulary, _files?.Invoke() ?? [])
        {
            Owner = this,
        };

        // When the test finds nothing, its outcome is shown as a toast and the window is closed
        // without being shown.
        if (!result.FoundAnything)
        {
            Toast.Show(this, result.Outcome);
            result.Close();
            return;
        }

        result.ShowDialog();
    }

    private void SaveAll_Click(object sender, RoutedEventArgs e)
    {
        // Write does all the work; only the message differs.
        Write("Saved everything — " + Plural(_rules.Count, "rule") + ".");
    }

    // Writes every list back into the settings at once.
    private void Write(string said, bool ok = true)
    {
        // Only saved rows are written: the draft in the box and unsaved edits of an open rule are
        // not.
        _settings.Current.RenameBlacklist = BlacklistList();
        _settings.Current.RenameWordMatchMode = Mode(MatchModeBox);
        _settings.Current.RenameWordsAreRegex = RegexCheck.IsChecked ?? false;

        _settings.Current.RenameBlacklistMatchMode = WordMatchMode.Precise;
        _settings.Current.RenameBlacklistIsRegex = RegexCheck.IsChecked ?? false;

        _settings.Current.RenameRules = _rules.Select(r => r.Rule).ToList();
        _settings.Save();

        // From now on Done and Escape report that something was saved.
        _saved = true;
        Said(said, ok);
        Recount();
    }

    // Says what something just did, for five seconds.
    private void Said(string text, bool ok = true)
    {
        SavedText.Text = text;
        SavedText.SetResourceReference(TextBlock.ForegroundProperty,
            ok ? "StatusOk" : "StatusWarn");

        // Stopping the old timer keeps it from clearing a newer message before its own five
        // seconds are up.
        _savedTimer?.Stop();
        _savedTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
        _savedTimer.Tick += (_, _) => { _savedTimer?.Stop(); SavedText.Text = ""; };
        _savedTimer.Start();
    }

    /// <summary>
    /// Setting DialogResult closes the dialog.
    /// </summary>
    private void Close_Click(object sender, RoutedEventArgs e) => DialogResult = _saved;

    // Escape closes the dialog, reporting whether anything was saved.
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        base.OnPreviewKeyDown(e);

        if (e.Key != Key.Escape)
        {
            return;
        }

        // Stopped so the timer does not tick after the window has closed.
        _savedTimer?.Stop();
        DialogResult = _saved;
        // Marked handled so the key goes no further.
        e.Handled = true;
    }
}
