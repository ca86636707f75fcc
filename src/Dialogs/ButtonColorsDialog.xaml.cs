/*
 * Builds one card per button family inside the Rows list, each with a name, a description, a live
 * preview, three radio choices, a strip of preset swatches and a contrast warning. Every choice is
 * kept as a string in _chosen: the literal "theme" or "none", or a colour. Every way of changing a
 * choice goes through Set, which stores the value and runs that family's repaint closure from
 * _repaint. Repainting resolves the family's look from all current choices and the current theme,
 * then brings the preview, radios, swatch marks and warning into line. On OK, only values that
 * differ from each family's default are copied into Result under the family's settings key.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs;

public partial class ButtonColorsDialog : Window
{
    /// <summary>The choices that differ from each family's default, keyed by
    /// the family's settings key.</summary>
    public Dictionary<string, string> Result { get; } = new();

    /// <summary>
    /// Holds one entry per family, filled for every family in the constructor before any repaint
    /// reads it.
    /// </summary>
    private readonly Dictionary<ButtonFamily, string> _chosen = new();
    /// <summary>
    /// Each closure is built in Row and captures that card's controls, so Set redraws only the card
    /// of the family that changed.
    /// </summary>
    private readonly Dictionary<ButtonFamily, Action> _repaint = new();

    public ButtonColorsDialog(IReadOnlyDictionary<string, string>? current)
    {
        InitializeComponent();
        // Deferred to SourceInitialized, which WPF raises once the window has its native handle,
        // rather than run in the constructor.
        SourceInitialized += (_, _) => ScreenFit.Cap(this, 24);

        foreach (var family in ButtonColors.Families)
        {
            // A null map or a missing key falls back to the family default. A stored value is
            // taken as is, without checks, and a colour that cannot be parsed later paints gray
            // through Fill.
            _chosen[family] = current != null && current.TryGetValue(ButtonColors.KeyOf(family), out var v)
                ? v : ButtonColors.DefaultFor(family);
            // Row repaints the card at once, so _chosen[family] must already be set here.
            Rows.Items.Add(Row(family));
        }
    }

    private UIElement Row(ButtonFamily family)
    {
        var card = new Border
        {
            Background      = ThemeService.Brush("PanelBackground"),
            BorderBrush     = ThemeService.Brush("BorderBrush"),
            BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(5),
            Padding         = new Thickness(12),
            Margin          = new Thickness(0, 0, 0, 10),
        };
        var body = new StackPanel();
        card.Child = body;

        // What the button is, with a preview of it.
        var head = new Grid();
        head.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        head.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var labels = new StackPanel();
        labels.Children.Add(new TextBlock
        {
            Text = ButtonColors.NameOf(family), FontWeight = FontWeights.SemiBold, FontSize = 13,
            Foreground = ThemeService.Brush("Accent"),
        });
        labels.Children.Add(new TextBlock
        {
            Text = ButtonColors.Describe(family), FontSize = 11, TextWrapping = TextWrapping.Wrap,
            Foreground = ThemeService.Brush("TextSecondary"), Margin = new Thickness(0, 2, 12, 0),
        });
        head.Children.Add(labels);

        var sample = new Border
        {
            CornerRadius = new CornerRadius(4), BorderThickness = new Thickness(1),
            Padding = new Thickness(12, 6, 12, 6), MinWidth = 132,
            HorizontalAlignment = HorizontalAlignment.Center, IsHitTestVisible = false,
        };
        var sampleText = new TextBlock
        {
            FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 0, 0),
        };
        var sampleRow = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
        sampleRow.Children.Add(new Image
        {
            Source = new BitmapImage(IconFor(family)), Width = 20, Height = 20,
            Stretch = System.Windows.Media.Stretch.Uniform, VerticalAlignment = VerticalAlignment.Center,
            SnapsToDevicePixels = true,
        });
        sampleRow.Children.Add(sampleText);
        sample.Child = sampleRow;
        var sampleCell = new StackPanel { HorizontalAlignment = HorizontalAlignment.Right };
        sampleCell.Children.Add(new TextBlock
        {
            Text = "PREVIEW", FontSize = 9, Foreground = ThemeService.Brush("TextMuted"),
            HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 3),
        });
        sampleCell.Children.Add(sample);
        Grid.SetColumn(sampleCell, 1);
        head.Children.Add(sampleCell);
        body.Children.Add(head);

        // Three ways of choosing: follow the theme, no colour, or pick one.
        var options = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 12, 0, 0) };
        // Each family gets its own radio group name, such as "familyVideo", so checking a radio in
        // one card leaves the radios in other cards alone.
        var groupKey  = "family" + family;
        var theme = Radio("Follow the theme", groupKey, () => Set(family, "theme"));
        var none  = Radio("No colour",        groupKey, () => Set(family, "none"));
        var pick  = Radio("Pick one:",        groupKey, () => Set(family, FirstPreset(family)));
        options.Children.Add(theme);
        options.Children.Add(none);
        options.Children.Add(pick);
        body.Children.Add(options);

        // The swatches, indented under "Pick one:".
        var swatches = new WrapPanel { Margin = new Thickness(22, 6, 0, 0) };
        var marks = new Dictionary<string, Border>();
        foreach (var hex in Presets)
        {
            var swatch = new Border
            {
                Width = 24, Height = 24, CornerRadius = new CornerRadius(4),
                Background = Fill(hex), BorderThickness = new Thickness(2),
                Margin = new Thickness(0, 0, 5, 5), Cursor = System.Windows.Input.Cursors.Hand,
                ToolTip = hex,
            };
            // A swatch click stores a colour, and the repaint then checks "Pick one:" because the
            // value is a colour.
            swatch.MouseLeftButtonUp += (_, _) => Set(family, hex);
            marks[hex] = swatch;
            swatches.Children.Add(swatch);
        }
        body.Children.Add(swatches);

        var warning = new TextBlock
        {
            Foreground = ThemeService.Brush("StatusWarn"), FontSize = 11,
            TextWrapping = TextWrapping.Wrap, Margin = new Thickness(22, 2, 0, 0),
            Visibility = Visibility.Collapsed,
        };
        body.Children.Add(warning);

        // Brings the whole row up to date after any change of choice.
        _repaint[family] = () =>
        {
            var value = _chosen[family];
            var custom = ButtonColors.IsColour(value);
            // Settings() passes every family's choice, not only this one, together with the
            // current theme.
            var look = ButtonColors.Resolve(family, Settings(), ThemeService.Current);

            sample.Background  = Fill(look.Fill);
            sample.BorderBrush = Fill(look.Edge);
            sampleText.Foreground = Fill(look.Ink);
            sampleText.Text = Example(family);

            theme.IsChecked = value == "theme";
            none.IsChecked  = value == "none";
            // "Pick one:" is checked for any colour value, even one that matches no preset swatch;
            // in that case no swatch is highlighted.
            pick.IsChecked  = custom;

            // Swatches are only dimmed when no colour is chosen. They stay clickable, and clicking
            // one switches the family to a colour.
            swatches.Opacity = custom ? 1.0 : 0.45;
            // The match ignores case, so a stored "#255fa8" still highlights the "#255FA8" swatch.
            // Unmatched swatches take their own colour as their border, so the border blends in.
            foreach (var (hex, mark) in marks)
                mark.BorderBrush = custom && string.Equals(hex, value, StringComparison.OrdinalIgnoreCase)
                    ? ThemeService.Brush("AccentBright") : Fill(hex);

            var best = ButtonColors.BestInkContrast(look.Fill);
            // For example, a best ratio of 3.2 shows the warning as "3.2:1", while 4.5 or above
            // hides it.
            warning.Visibility = best >= 4.5 ? Visibility.Collapsed : Visibility.Visible;
            warning.Text = $"Hard to read — the best a label can manage on this colour is {best:0.0}:1. "
                         + "Try something darker or lighter.";
        };
        // First paint from the starting choice. The closure must be stored before this call,
        // because Set looks it up by family.
        _repaint[family]();

        return card;
    }

    private RadioButton Radio(string text, string group, Action chosen)
    {
        var r = new RadioButton
        {
            Content = text, GroupName = group,
            Foreground = ThemeService.Brush("TextPrimary"),
            Margin = new Thickness(0, 0, 16, 0), VerticalAlignment = VerticalAlignment.Center,
            Cursor = System.Windows.Input.Cursors.Hand,
        };
        // Handled on Click rather than Checked, so clicking an already checked radio still calls
        // Set. Clicking "Pick one:" again reruns FirstPreset, which keeps the current colour.
        r.Click += (_, _) => chosen();
        return r;
    }

    /// <summary>"Pick one:" should land on a colour the family already has,
    /// if it has one — otherwise start it off with the colour the theme gives it.</summary>
    private string FirstPreset(ButtonFamily family)
    {
        // If the family already holds a colour such as "#255FA8", that colour is kept. From
        // "theme" or "none", it takes the fill that Resolve gives with no settings map.
        if (ButtonColors.IsColour(_chosen[family])) return _chosen[family];
        return ButtonColors.Resolve(family, null, ThemeService.Current).Fill;
    }

    private static string Example(ButtonFamily family) => family switch
    {
        ButtonFamily.Video => "Merge",
        ButtonFamily.Audio => "Strip audio",
        ButtonFamily.Image => "Resize images",
        _                  => "Set timestamp",
    };

    private void Set(ButtonFamily family, string value)
    {
        _chosen[family] = value;
        _repaint[family]();
    }

    /// <summary>
    /// Rebuilds the full map, defaults included, from _chosen on every repaint.
    /// </summary>
    private Dictionary<string, string> Settings() => _chosen.ToDictionary(
        p => ButtonColors.KeyOf(p.Key), p => p.Value);

    private static Uri IconFor(ButtonFamily family) => new("pack://application:,,,"
        + family switch
        {
            ButtonFamily.Video => "/Assets/icons/icon-merge.png",
            ButtonFamily.Audio => "/Assets/icons/icon-strip_audio.png",
            ButtonFamily.Image => "/Assets/icons/icon-resize_images.png",
            _                  => "/Assets/icons/icon-set_timestamp.png",
        });

    private static System.Windows.Media.SolidColorBrush Fill(string hex)
    {
        // Any string that ColorConverter rejects gives a gray brush instead of an exception.
        try { return new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex)); }
        catch { return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray); }
    }

    private static readonly string[] Presets =
    {
        "#D9A82E", "#C9972A", "#B8792C", "#8A4A18", "#99302E", "#8C3A52", "#E07BA8", "#A8406B",
        "#64357F", "#5E4C86", "#255FA8", "#1F5AA8", "#1B4A87", "#2A5B8C", "#1C6E6E", "#246F66",
        "#15704A", "#3A6B55", "#4F4B46", "#2A2724", "#141414", "#F2F0EC",
    };

    private void Reset_Click(object sender, RoutedEventArgs e)
    {
        // Only _chosen and the cards change here. Result is untouched until OK, so Cancel after a
        // reset discards it.
        foreach (var family in ButtonColors.Families) Set(family, ButtonColors.DefaultFor(family));
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        // Result holds only the differences found in this pass.
        Result.Clear();
        foreach (var (family, value) in _chosen)
            if (value != ButtonColors.DefaultFor(family)) Result[ButtonColors.KeyOf(family)] = value;
        // Setting DialogResult closes a window that was shown with ShowDialog.
        DialogResult = true;
    }

    /// <summary>
    /// Result keeps whatever OK last wrote, which is empty if OK never ran.
    /// </summary>
    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
