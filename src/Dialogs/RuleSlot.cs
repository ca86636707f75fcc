/*
 * Holds the text of one box, trimmed, with whitespace-only or null input turned into Blank, and
 * raises PropertyChanged for Word only when that trimmed text actually differs. Whether the box is
 * a joining box is fixed when it is made, and that single flag decides its width, its delete label
 * and which of the two controls is shown.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs;

/// <summary>
/// One box in a row: either a word to type, or the joining word between two
/// words (and, or).
/// </summary>
public sealed class RuleSlot : INotifyPropertyChanged
{
    /// <summary>The empty choice.</summary>
    public const string Blank = "";

    /// <summary>
    /// One static instance shared by every operator box that RuleLineRow makes, so an edit to this
    /// collection reaches every join picker at once.
    /// </summary>
    public static readonly ObservableCollection<string> JoinChoices =
        ["", "and", "or"];

    /// <summary>The empty choice followed by every action.</summary>
    public static readonly ObservableCollection<string> ActionChoices =
        [Blank, .. RuleActions.All];

    /// <summary>
    /// Never null: the constructor and the Word setter both turn null or whitespace-only text into
    /// Blank before storing it.
    /// </summary>
    private string _word;

    public RuleSlot(string word, ObservableCollection<string>? choices = null, bool isOperator = false)
    {
        _word = string.IsNullOrWhiteSpace(word) ? Blank : word.Trim();

        // A box given no list of choices gets its own new list holding only Blank.
        Choices = choices ?? [Blank];
        IsOperator = isOperator;
    }

    public bool IsOperator { get; }

    public ObservableCollection<string> Choices { get; }

    /// <summary>An operator is narrower.</summary>
    public double Width => IsOperator ? 76 : 150;

    /// <summary>What a box is actually called depends on what it holds.</summary>
    public string DeleteLabel => IsOperator ? "Delete this operator" : "Delete this word";

    /// <summary>
    /// This and PickerVisibility always differ, so exactly one of the two controls shows for any
    /// box.
    /// </summary>
    public Visibility WordBoxVisibility => IsOperator ? Visibility.Collapsed : Visibility.Visible;

    public Visibility PickerVisibility => IsOperator ? Visibility.Visible : Visibility.Collapsed;

    public string Word
    {
        get => _word;
        set
        {
            var next = string.IsNullOrWhiteSpace(value) ? Blank : value.Trim();
            // The comparison runs after trimming, so setting " jpn " over "jpn" raises nothing.
            if (string.Equals(_word, next, StringComparison.Ordinal)) return;
            _word = next;
            OnPropertyChanged();
        }
    }

    /// <summary>Whether the box holds anything.</summary>
    public bool IsSet => _word.Length > 0;

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
