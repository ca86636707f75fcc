/*
 * Builds the seekbar settings window in code. The constructor copies the current settings into
 * working fields, adds one selectable card per Options entry to Rows, and adds the transparency
 * slider, the filled-bar checkbox and the hide checkbox to Extras. Control events write only to
 * the working fields, except the hide checkbox, which also calls PreviewHidden so the owner can
 * show or hide the seekbar at once. Ok_Click copies the working fields into the public properties
 * the owner reads. The constructor seeds those properties too, so after Cancel they still hold the
 * starting values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs;

/// <summary>The seekbar's look: bracket style, translucency, bar, and show/hide.</summary>
public partial class CustomizeSeekbarDialog : Window
{
    /// <summary>
    /// Each entry becomes one card, in this order. An empty Sample is shown as an italic, muted
    /// "(nothing)" instead of a blank cell.
    /// </summary>
    private static readonly (SeekbarBracketStyle Style, string Name, string Sample, string Description)[] Options =
    {
        (SeekbarBracketStyle.Classic,  "Classic",  "[ 1 ]", "A bracket at each end, feet pointing into the cut. The default."),
        (SeekbarBracketStyle.Lines,    "Lines",    "| 1 |", "A plain upright at each end, no feet."),
        (SeekbarBracketStyle.Chevrons, "Chevrons", "< 1 >", "An angled mark at each end, pointing into the cut."),
        (SeekbarBracketStyle.None,     "None",     "",      "Nothing drawn. The cut list is the only place a cut shows."),
    };

    /// <summary>
    /// Working copies edited by the controls; the public properties below change only in the
    /// constructor and Ok_Click.
    /// </summary>
    private SeekbarBracketStyle _chosen;
    private double _opacity;
    private bool _barEnabled;
    private bool _hidden;

    // The controls that Reset puts back.
    private Slider? _opacitySlider;
    private CheckBox? _barEnabledCheck;
    private CheckBox? _hiddenCheck;
    private FrameworkElement? _styleSection;   // the bracket rows, greyed while the bar is hidden
    private TextBlock? _hiddenNotice;

    /// <summary>Raised as the user toggles the hide option, so the parent can show or hide the seekbar live.</summary>
    public System.Action<bool>? PreviewHidden { get; set; }

    /// <summary>The seekbar as the user left it - the parent applies it on close.</summary>
    public SeekbarBracketStyle BracketStyle { get; private set; }
    public double SeekbarOpacity { get; private set; }
    public bool SeekbarBarEnabled { get; private set; }

    /// <summary>Whether the seekbar is hidden.</summary>
    public bool HideSeekbar { get; private set; }

    // The radio for each style, ticked by Repaint.
    private readonly Dictionary<SeekbarBracketStyle, RadioButton> _radios = new();

    public CustomizeSeekbarDialog(AppSettings current)
    {
        InitializeComponent();
        _chosen = current.SeekbarBracketStyle;
        _opacity = current.SeekbarOpacity;
        _barEnabled = current.SeekbarBarEnabled;
        // Inverted because the dialog works in terms of hiding: a stored ShowSeekbar of true gives
        // _hidden false and an unticked hide box.
        _hidden = !current.ShowSeekbar;

        BracketStyle = _chosen;
        SeekbarOpacity = _opacity;
        SeekbarBarEnabled = _barEnabled;
        HideSeekbar = _hidden;

        foreach (var o in Options)
            Rows.Children.Add(Row(o));
        // Must be set before ShowHiddenNotice runs at the end of the constructor, which reads it
        // without a null check.
        _styleSection = Rows;

        Extras.Children.Add(OpacityControl());
        Extras.Children.Add(BarEnabledControl());
        // The hide control must stay the last child added, because ShowHiddenNotice dims every
        // Extras child except the last one.
        Extras.Children.Add(HiddenControl());

        // Ticks the radio that matches the starting style; until this call no radio is ticked.
        Repaint();
        ShowHiddenNotice();
    }

    // --- the rows ---------------------------------------------------------------

    private UIElement Row((SeekbarBracketStyle Style, string Name, string Sample, string Description) option)
    {
        var card = new Border
        {
            Background = ThemeService.Brush("PanelBackground"),
            BorderBrush = ThemeService.Brush("BorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(5),
            Padding = new Thickness(12, 10, 12, 10),
            Margin = new Thickness(0, 0, 0, 8),
        };

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // The fixed 110-pixel sample column keeps the samples lined up from card to card, while
        // the description column takes whatever width is left.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
        card.Child = grid;

        var radio = new RadioButton
        {
            Content = option.Name,
            GroupName = "BracketStyle",
            FontWeight = FontWeights.SemiBold,
            Foreground = ThemeService.Brush("TextPrimary"),
            VerticalAlignment = VerticalAlignment.Center,
            Cursor = Cursors.Hand,
        };
        // Repaint then sets every radio from _chosen, so the ticked radio and _chosen always
        // agree.
        radio.Click += (_, _) => { _chosen = option.Style; Repaint(); };
        // Keyed by style, so each Options entry needs its own style; a repeated style would leave
        // only the later row's radio reachable by Repaint.
        _radios[option.Style] = radio;
        Grid.SetColumn(radio, 0);
        grid.Children.Add(radio);

        var description = new TextBlock
        {
            Text = option.Description,
            Foreground = ThemeService.Brush("TextSecondary"),
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(16, 0, 10, 0),
        };
        Grid.SetColumn(description, 1);
        grid.Children.Add(description);

        var sample = new TextBlock
        {
            Text = string.IsNullOrEmpty(option.Sample) ? "(nothing)" : option.Sample,
            FontFamily = new System.Windows.Media.FontFamily("Consolas"),
            FontStyle = string.IsNullOrEmpty(option.Sample) ? FontStyles.Italic : FontStyles.Normal,
            Foreground = ThemeService.Brush(string.IsNullOrEmpty(option.Sample) ? "TextMuted" : "TextPrimary"),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(sample, 2);
        grid.Children.Add(sample);

        // The whole card selects the style, not just the radio dot.
        card.MouseLeftButtonUp += (_, _) => { _chosen = option.Style; Repaint(); };
        card.Cursor = Cursors.Hand;

        return card;
    }

    private UIElement OpacityControl()
    {
        var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 16) };
        panel.Children.Add(new TextBlock
        {
            Text = "TRANSPARENCY",
            Style = (Style)FindResource("Heading"),
        });

        var row = new Grid();
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // The slider works in percent while _opacity is a 0-1 fraction: a stored 0.5 shows as 50,
        // and the slider cannot go below 10, that is 0.1.
        var slider = _opacitySlider = new Slider
        {
            Minimum = 10,
            Maximum = 100,
            Value = _opacity * 100,
            TickFrequency = 10,
            IsSnapToTickEnabled = false,
            VerticalAlignment = VerticalAlignment.Center,
        };

        var label = new TextBlock
        {
            Width = 48,
            TextAlignment = TextAlignment.Center,
            Foreground = ThemeService.Brush("TextPrimary"),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(10, 0, 0, 0),
        };
        // Dragging to 73.4 stores 0.734 and labels it "73%". Only the label is rounded, not the
        // stored value.
        slider.ValueChanged += (_, _) =>
        {
            _opacity = slider.Value / 100.0;
            label.Text = $"{slider.Value:0}%";
        };
        // Set by hand once, because Value was set before this handler was attached, so it did not
        // fire for the starting value.
        label.Text = $"{slider.Value:0}%";

        Grid.SetColumn(slider, 0);
        Grid.SetColumn(label, 1);
        row.Children.Add(slider);
        row.Children.Add(label);
        panel.Children.Add(row);
        return panel;
    }

    private UIElement BarEnabledControl()
    {
        var panel = new StackPanel();
        // IsChecked is set before Checked and Unchecked are attached, so building the control does
        // not change _barEnabled.
        var check = _barEnabledCheck = new CheckBox
        {
            Content = "Show the filled position bar",
            IsChecked = _barEnabled,
            Foreground = ThemeService.Brush("TextPrimary"),
            Cursor = Cursors.Hand,
        };
        check.Checked += (_, _) => _barEnabled = true;
        check.Unchecked += (_, _) => _barEnabled = false;
        panel.Children.Add(check);
        panel.Children.Add(new TextBlock
        {
            Text = "Off shows only the playhead position.",
            Foreground = ThemeService.Brush("TextSecondary"),
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(22, 2, 0, 0),
        });
        return panel;
    }

    // Hide/show the seekbar.  It can also be brought back from the Options menu,
    // so the notice says where.
    private UIElement HiddenControl()
    {
        var panel = new StackPanel { Margin = new Thickness(0, 16, 0, 0) };

        // A rule to set it apart from the toggles above.
        panel.Children.Add(new Border { Height = 1, Background = ThemeService.Brush("BorderBrush"), Margin = new Thickness(0, 0, 0, 14) });

        // IsChecked is set before the handlers are attached, so building the dialog neither calls
        // HiddenChanged nor fires PreviewHidden.
        var check = _hiddenCheck = new CheckBox
        {
            Content = "Hide seekbar",
            IsChecked = _hidden,
            Foreground = ThemeService.Brush("TextPrimary"),
            Cursor = Cursors.Hand,
        };
        check.Checked += (_, _) => HiddenChanged(true);
        check.Unchecked += (_, _) => HiddenChanged(false);
        panel.Children.Add(check);
        panel.Children.Add(_hiddenNotice = new TextBlock
        {
            Text = "The seekbar is currently hidden, so nothing above applies. It can also be brought back from the seekbar's section of the Options menu.",
            Foreground = ThemeService.Brush("TextSecondary"),
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(22, 2, 0, 0),
        });
        return panel;
    }

    // Tell the seekbar, and say what it means for the rest of these settings.
    private void HiddenChanged(bool hidden)
    {
        // Assigned first because ShowHiddenNotice reads _hidden.
        _hidden = hidden;
        ShowHiddenNotice();
        // Live, while the user sits here deciding.
        PreviewHidden?.Invoke(hidden);
    }

    private void ShowHiddenNotice()
    {
        _hiddenNotice.Visibility = _hidden ? Visibility.Visible : Visibility.Collapsed;
        // The bracket styles do nothing while the bar is hidden, so dim them.
        _styleSection.IsEnabled = !_hidden;
        _styleSection.Opacity = _hidden ? 0.4 : 1;
        // Transparency, the bar itself - every Extras block except the last, which is this one.
        foreach (var block in Extras.Children.OfType<UIElement>())
            if (!ReferenceEquals(block, Extras.Children[Extras.Children.Count - 1]))
            {
                // With the three blocks in Extras, this dims the transparency and bar blocks to
                // 0.4 and leaves the hide block alone, so the user can still untick it.
                block.IsEnabled = !_hidden;
                block.Opacity = _hidden ? 0.4 : 1;
            }
    }

    // --- repaint ----------------------------------------------------------------

    private void Repaint()
    {
        // Sets every radio, not just the new one, so the previously ticked style is cleared even
        // when the choice came from a click on the card.
        foreach (var (style, radio) in _radios)
            radio.IsChecked = style == _chosen;
    }

    // --- lifecycle --------------------------------------------------------------

    private void Reset_Click(object sender, RoutedEventArgs e)
    {
        // Defaults are Classic, 50% transparency, filled bar on and seekbar shown.
        _chosen = SeekbarBracketStyle.Classic;
        _opacity = 0.5;
        _barEnabled = true;
        // This fires the slider's ValueChanged handler, which writes the same _opacity again and
        // refreshes the label.
        _opacitySlider.Value = _opacity * 100;
        _barEnabledCheck.IsChecked = _barEnabled;
        // _hidden is not assigned here directly. If the box was ticked, unticking raises
        // Unchecked, which runs HiddenChanged(false), so the notice, the dimming and PreviewHidden
        // all follow. If the box was already clear, nothing fires and _hidden is already false.
        _hiddenCheck.IsChecked = false;
        Repaint();
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        // Only here do the edits reach the public properties that the owner reads.
        BracketStyle = _chosen;
        SeekbarOpacity = _opacity;
        SeekbarBarEnabled = _barEnabled;
        HideSeekbar = _hidden;
        DialogResult = true;
    }

    /// <summary>
    /// Setting DialogResult to false closes the window and makes ShowDialog return false.
    /// </summary>
    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
