/*
 * Register adds one class-wide SizeChanged handler for Button, so a button is judged whenever its
 * size changes, including its first layout, and whenever its content changes. The handler reads
 * a label from the content, tests it against the word list, and either sets the shared brushes as
 * local values or clears them. A private attached flag marks the buttons this class painted, so
 * each is painted once and only those are restored.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MpcHcVideoEditor.Helpers;

// A negative action — cancel, close, but also delete / empty / remove — must read as
// one. Buttons whose label starts with such a word are painted red (#C62828 with a
// #9E1F1F edge), and a button marked as coloured by itself is left alone.
public static class NegativeButtons
{
    public static readonly Brush Fill = Frozen(0xC6, 0x28, 0x28);
    public static readonly Brush Edge = Frozen(0x9E, 0x1F, 0x1F);
    public static readonly Brush Hover = Frozen(0xD8, 0x3A, 0x3A);

    /// <summary>
    /// Public so markup can set it on a button. Its default is false, so every button is checked
    /// unless it opts out.
    /// </summary>
    public static readonly DependencyProperty SelfColouredProperty =
        DependencyProperty.RegisterAttached("SelfColoured", typeof(bool), typeof(NegativeButtons));

    /// <summary>
    /// Private marker, true only while this class's brushes are in place on the button.
    /// </summary>
    static readonly DependencyProperty ColouredProperty =
        DependencyProperty.RegisterAttached("Coloured", typeof(bool), typeof(NegativeButtons));

    static readonly string[] Words =
    {
        "cancel", "close", "exit", "quit", "delete", "remove", "deny", "decline", "reject",
        "empty", "clear", "discard", "erase", "uninstall", "disable", "abort", "overwrite", "no",
        "not now", "don't", "do not",
    };

    /// <summary>
    /// A frozen brush is immutable, so one instance can be shared by every painted button.
    /// </summary>
    static Brush Frozen(byte r, byte g, byte b)
    {
        var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
        brush.Freeze();
        return brush;
    }

    public static void SetSelfColoured(DependencyObject element, bool value)
        => element.SetValue(SelfColouredProperty, value);

    public static bool GetSelfColoured(DependencyObject element)
        => (bool)element.GetValue(SelfColouredProperty);

    public static void Register()
    {
        EventManager.RegisterClassHandler(
            typeof(Button), FrameworkElement.SizeChangedEvent, new SizeChangedEventHandler(OnSizeChanged));
        // A fixed-width button keeps its size when its label changes, so a new label is judged too.
        ContentControl.ContentProperty.OverrideMetadata(typeof(Button),
            new FrameworkPropertyMetadata((button, _) => OnSizeChanged(button, null!)));
    }

    static void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (sender is not Button button) return;
        // A button that colours itself opts out entirely.
        if (GetSelfColoured(button)) return;

        var coloured = (bool)button.GetValue(ColouredProperty);
        if (IsNegative(LabelOf(button.Content)))
        {
            // Already painted, so later resizes do not assign the same brushes again.
            if (coloured) return;
            // Local values outrank style setters, which is why clearing them below lets the style
            // or inherited brushes show again.
            button.Background = Fill;
            button.BorderBrush = Edge;
            button.Foreground = Brushes.White;
            button.SetValue(ColouredProperty, true);
        }
        else if (coloured)
        {
            // A button that changes words has to stop being one — the values go back.
            button.ClearValue(Control.BackgroundProperty);
            button.ClearValue(Control.BorderBrushProperty);
            button.ClearValue(Control.ForegroundProperty);
            button.ClearValue(ColouredProperty);
        }
    }

    /// <summary>
    /// For example, "_Delete…" cleans to "delete" and matches. "Notes" starts with "no", but t
    /// follows, so it is rejected. "Not now" is rejected by "no" the same way and then matched by
    /// "not now".
    /// </summary>
    static bool IsNegative(string? label)
    {
        if (string.IsNullOrWhiteSpace(label)) return false;
        // Underscores are removed so an access-key marker such as _Cancel does not hide the word,
        // and both ellipsis forms are removed wherever they appear.
        var cleaned = label.Replace("_", "").Replace("…", "").Replace("...", "").Trim().ToLowerInvariant();
        foreach (var word in Words)
        {
            if (!cleaned.StartsWith(word, StringComparison.Ordinal)) continue;
            // The word has to stand alone: the character after it must not be a letter,
            // so "noted" is not caught while a hyphen, a space or the end all read as a break.
            if (cleaned.Length != word.Length && char.IsLetter(cleaned[word.Length])) continue;
            return true;
        }
        return false;
    }

    // A button's content is usually the label itself — a string — but it may be a
    // container, so the reader looks inside it for the first real string it holds.
    static string? LabelOf(object? content) => content switch
    {
        string text => text,
        AccessText access => access.Text,
        TextBlock block => block.Text,
        Panel panel => panel.Children.OfType<object>().Select(LabelOf).FirstOrDefault(s => !string.IsNullOrWhiteSpace(s)),
        ContentControl inner => LabelOf(inner.Content),
        _ => null,
    };
}
