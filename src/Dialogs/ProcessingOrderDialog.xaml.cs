/*
 * Collects a typed list of clip numbers that sets the export order of the given bookmarks.
 * ProcessingOrderInput.TryParse validates it on every change, and the dialog shows either the
 * error or the clips the text reads as. An empty or whitespace-only box is a valid answer meaning
 * no custom order, and it saves Order as null. Save parses the text again instead of reusing the
 * preview, and keeps the dialog open if the text does not parse.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MpcHcVideoEditor.Models;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs;

/// <summary>
/// The order the clips run in when the bookmarks are written out.
/// </summary>
public partial class ProcessingOrderDialog : Window
{
    /// <summary>
    /// Null both after cancelling and after saving an empty box, so callers must check the dialog
    /// result to tell them apart.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<Bookmark>? Order { get; private set; }

    private readonly System.Collections.Generic.IReadOnlyList<Bookmark> _cuts;
    private readonly bool _useNames;

    public ProcessingOrderDialog(
        System.Collections.Generic.IReadOnlyList<Bookmark> cuts,
        System.Collections.Generic.IReadOnlyList<Bookmark>? current,
        bool useNames)
    {
        InitializeComponent();
        _cuts = cuts;
        _useNames = useNames;

        AvailableLine.Text = cuts.Count == 1
            ? "There is one clip, numbered 1."
            : $"Clips 1 to {cuts.Count}, each exactly once.";

        // Prefills with the current order if there is one.
        if (current is { Count: > 0 })
            OrderBox.Text = string.Join(", ", current.Select(b => b.Index));

        // Focus plus select-all lets typing replace the prefilled order outright.
        OrderBox.Focus();
        OrderBox.SelectAll();
        // Called directly because an empty box that was never changed raises no TextChanged, which
        // would leave the reading line and Save state unset.
        Refresh();
    }

    private void OrderBox_TextChanged(object sender, TextChangedEventArgs e) => Refresh();

    private void Refresh()
    {
        string text = OrderBox.Text;
        if (string.IsNullOrWhiteSpace(text))
        {
            ReadingLine.Text = "No order — the clips will run in the order they appear in the video.";
            ReadingLine.Foreground = (Brush)FindResource("TextMuted");
            SaveButton.IsEnabled = true;
            return;
        }

        // TryParse checks the text against _cuts and supplies the message shown on failure; Save
        // stays disabled until the text parses.
        if (!ProcessingOrderInput.TryParse(text, _cuts, out var order, out var message))
        {
            ReadingLine.Text = message;
            ReadingLine.Foreground = (Brush)FindResource("StatusError");
            SaveButton.IsEnabled = false;
            return;
        }

        // What each number means as you type it, so a misread shows before you save it
        // rather than after. Named when the option is on, since a bare number next to a
        // name is what makes the list hard to check.
        ReadingLine.Text = string.Join("  →  ", order.Select(Describe));
        ReadingLine.Foreground = (Brush)FindResource("StatusOk");
        SaveButton.IsEnabled = true;
    }

    private string Describe(Bookmark b)
    {
        // The label is added only when the option is on and the bookmark has one: index 2 labelled
        // Intro gives "#2 Intro", otherwise "#2".
        return _useNames && b.HasLabel ? $"#{b.Index} {b.Label}" : $"#{b.Index}";
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        // An empty box clears the order, which is a valid answer and not an error.
        if (string.IsNullOrWhiteSpace(OrderBox.Text))
        {
            Order = null;
            DialogResult = true;
            return;
        }

        // When parsing fails, the dialog stays open; Refresh has already shown the message and
        // disabled Save.
        if (!ProcessingOrderInput.TryParse(OrderBox.Text, _cuts, out var order, out var message))
            return;

        Order = order;
        DialogResult = true;
    }
}
