/*
 * Lets the user choose the status bar fill and text colours, each as a palette colour or as
 * following the theme, while a sample strip shows the result. The constructor copies the current
 * settings into the public properties and into working fields. Build then creates a preview strip
 * and one picker block per colour. Every change goes through Repaint, which updates the strip,
 * runs each picker's sync handler and raises Preview. Only Ok_Click copies the working values back
 * to the properties.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs;

/// <summary>
/// Picks the status bar's FILL and TEXT colour, each on its own.  Either one can
/// follow the theme or take a colour from a fixed palette.
///
/// The colours preview as they are picked.  They are only handed back on OK, so
/// cancelling the dialog leaves the saved colours as they were.  The console log
/// colours are carried through unchanged.
/// </summary>
public partial class StatusbarColorsDialog : Window
{
    // Kept as TEXT, the way the settings keep them.
    private string _fill, _text, _logFill, _logText;

    /// <summary>
    /// Each Picker call adds a handler that sets its radios and swatch borders from its working
    /// value. Repaint runs every handler, so two are chained here after Build.
    /// </summary>
    private Action? _repaint;

    public string StatusbarColor { get; private set; }
    public string StatusbarTextColor { get; private set; }
    public string ConsoleLogColor { get; private set; }
    public string ConsoleLogTextColor { get; private set; }

    public StatusbarColorsDialog(AppSettings current)
    {
        InitializeComponent();

        // The properties and working fields start out equal, and only Ok_Click changes the
        // properties. A cancelled dialog therefore reports the values it was given.
        StatusbarColor = _fill = current.StatusbarColor;
        StatusbarTextColor = _text = current.StatusbarTextColor;
        ConsoleLogColor = _logFill = current.ConsoleLogColor;
        ConsoleLogTextColor = _logText = current.ConsoleLogTextColor;

        Build();
    }

    private void Build()
    {
        // Samples must run before anything calls Repaint, because it assigns the strip fields that
        // Repaint writes to.
        Body.Children.Add(Samples());

        Body.Children.Add(Picker("STATUS BAR",
            () => _fill,
            v => { _fill = v; Repaint(); }));

        Body.Children.Add(Picker("STATUS BAR TEXT",
            () => _text,
            v => { _text = v; Repaint(); }));

        // Nothing is checked or highlighted when the blocks are created, so this first pass makes
        // the radios, swatch borders and strip match the starting values.
        Repaint();
    }

    /// <summary>
    /// A small sample strip with a line of status text on it.  It shows what the
    /// chosen fill and text colour look like together.
    /// </summary>
    private UIElement Samples()
    {
        _stripText = new TextBlock
        {
            Text = "Created  holiday[done].mp4",
            Margin = new Thickness(10, 6, 10, 6),
            FontSize = 12
        };
        _stripSample = new Border { Child = _stripText };

        StackPanel panel = new() { Margin = new Thickness(0, 0, 0, 16) };
        panel.Children.Add(new TextBlock { Text = "PREVIEW", Style = (Style)FindResource("Heading") });
        panel.Children.Add(_stripSample);

        return panel;
    }

    private Border _stripSample = null!;
    private TextBlock _stripText = null!;

    /// <summary>
    /// Live, not on OK - so there's something to see while deciding.  The pair is
    /// also handed on through Preview while this is open.
    /// </summary>
    private void Repaint()
    {
        // A value Paint can't use as a colour shows the theme brush for the matching role instead.
        _stripSample.Background = Paint(_fill, "PrimaryButton");
        _stripText.Foreground = Paint(_text, "OnPrimaryButton");

        _repaint?.Invoke();

        // Preview gets the working strings as stored, so it can receive "theme" rather than a
        // colour.
        Preview?.Invoke(_fill, _text);
    }

    /// <summary>
    /// Called with the pair as it's picked.
    /// </summary>
    public Action<string, string>? Preview { get; init; }

    private static Brush Paint(string setting, string role)
    {
        // A value is shown as a fixed colour only if it passes ButtonColors.IsColour and also
        // parses. Every other case falls back to the theme brush.
        if (string.IsNullOrWhiteSpace(setting) || string.Equals(setting, "theme", StringComparison.OrdinalIgnoreCase) || !ButtonColors.IsColour(setting))
            return ThemeService.Brush(role);

        try
        {
            SolidColorBrush b = new((Color)ColorConverter.ConvertFromString(setting));
            // The brush is frozen because it is never changed after it is created.
            b.Freeze();
            return b;
        }
        catch { return ThemeService.Brush(role); }
    }

    // ---------------------------------------------------------------
    // One block: the choice (radios + custom) with its palette under it
    // ---------------------------------------------------------------

    private UIElement Picker(string heading, Func<string> get, Action<string> set)
    {
        StackPanel block = new() { Margin = new Thickness(0, 0, 0, 14) };
        block.Children.Add(new TextBlock { Text = heading, Style = (Style)FindResource("Heading") });

        // The radios set the working value and nothing else - Ok saves both.
        StackPanel row = new() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };

        RadioButton theme = new()
        {
            Content = "Follow the theme",
            GroupName = heading
        };

        RadioButton pick = new()
        {
            Content = "Pick one:",
            GroupName = heading
        };

        theme.Checked += (_, _) => set("theme");

        // A colour already in force is kept. Otherwise, for example when the value is "theme", the
        // first preset is chosen.
        pick.Checked += (_, _) => set(ButtonColors.IsColour(get()) ? get() : Presets[0]);

        row.Children.Add(theme);
        row.Children.Add(pick);
        block.Children.Add(row);

        WrapPanel panel = new() { Margin = new Thickness(22, 0, 0, 0) };
        // Swatches are keyed by their preset string so the sync handler can find the one that
        // matches the current value.
        Dictionary<string, Border> marks = [];

        foreach (string hex in Presets)
        {
            Border swatch = new()
            {
                Width = 22,
                Height = 22,
                CornerRadius = new CornerRadius(4),
                Background = Paint(hex, "TextBody"),
                BorderThickness = new Thickness(2),
                Margin = new Thickness(0, 0, 5, 5),
                Cursor = Cursors.Hand,
                ToolTip = hex
            };

            // Clicking a swatch also checks "Pick one:" when the handler runs, because the value
            // is now a colour.
            swatch.MouseLeftButtonUp += (_, _) => set(hex);

            marks[hex] = swatch;
            panel.Children.Add(swatch);
        }

        block.Children.Add(panel);

        _repaint += () =>
        {
            string realised = get();
            bool custom = ButtonColors.IsColour(realised);

            // Whether the value counts as a colour decides which radio is checked.
            theme.IsChecked = !custom;
            pick.IsChecked = custom;

            // While following the theme there's no single swatch to mark, and a
            // highlight on one anyway would be the colour that ISN'T in force.
            foreach ((string hex, Border swatch) in marks)
                swatch.BorderBrush = custom && string.Equals(hex, realised, StringComparison.OrdinalIgnoreCase)
                    ? ThemeService.Brush("TextPrimary")
                    : Brushes.Transparent;
        };

        return block;
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        StatusbarColor = _fill;
        StatusbarTextColor = _text;
        // The console log colours are written back exactly as they were read.
        ConsoleLogColor = _logFill;
        ConsoleLogTextColor = _logText;
        DialogResult = true;
    }

    /// <summary>
    /// The swatches appear in this order, and the first entry is the default when "Pick one:" is
    /// checked without a colour already chosen.
    /// </summary>
    private static readonly string[] Presets =
    [
        "#E0A253", "#D98A94", "#CC6FBF", "#9A7AD1",
        "#6C9CF0", "#5AC8E0", "#4FB3A0", "#8FC97E",
        "#C7C8B8", "#E8845F", "#C0203A", "#F2B848",
        "#4F4B46", "#2A2724", "#141414", "#F2F0EC"
    ];
}
