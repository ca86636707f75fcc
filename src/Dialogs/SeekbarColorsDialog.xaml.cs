/*
 * Copies the six seek-bar colour settings from AppSettings into private working fields. The
 * opacity and bar-enabled flags are copied too, but only read. Build stacks a live preview above
 * six colour rows. Each row gets a getter and a setter over one field, and every setter calls
 * Repaint, which reruns each row's own repaint action and then the preview's. The public
 * properties keep the opening values until OK copies the working fields into them and sets
 * DialogResult to true. Reset rewrites all six fields to "theme" without closing. Cancel sets
 * DialogResult to false, so the caller sees the original values.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs
{
    /// <summary>
    /// The seek-bar colour dialog. Each colour can follow the theme, be left out, or
    /// be picked from a row of swatches, and a miniature seek bar repaints the moment
    /// a choice is made.
    /// </summary>
    public partial class SeekbarColorsDialog : Window
    {
        // Defaults shown while a colour follows the theme.
        private const string DefaultMark     = "#FFFFFF";
        /// <summary>
        /// In the preview, the bracket and waveform fall back to these constants, while the track,
        /// border and position bar fall back to ThemeService.Current values. The playhead falls
        /// back to the resolved bracket colour.
        /// </summary>
        private const string DefaultWaveform = "#8C8C8C";

        /// <summary>
        /// Working copies that the rows edit. They reach the public properties only through
        /// Ok_Click.
        /// </summary>
        private string _fill, _border, _track, _mark, _waveform;
        /// <summary>
        /// Copied once and never changed. The dialog offers no control for opacity or bar
        /// visibility; they only shape the preview.
        /// </summary>
        private readonly double _opacity;
        private readonly bool _barEnabled;

        // The seek bar's parts, kept so each can be recoloured as a choice is made.
        private Border _previewWash, _previewTrack;
        /// <summary>
        /// One Grid cell, so the trace, wash, caret and mark all overlap, and each child added
        /// later draws over the ones before it.
        /// </summary>
        private Grid _previewArea;
        /// <summary>
        /// Null until Preview runs. Repaint invokes it with ?. so a repaint before then does
        /// nothing to the preview.
        /// </summary>
        private Action _repaintPreview;
        /// <summary>
        /// These start as the opening values and change only in Ok_Click. A caller should read them
        /// after ShowDialog returns true.
        /// </summary>
        public string SeekbarColor        { get; private set; }
        public string SeekbarBorderColor  { get; private set; }
        public string SeekbarTrackColor   { get; private set; }
        public string SeekbarMarkColor    { get; private set; }
        public string SeekbarPlayheadColor { get; private set; }
        /// <summary>
        /// The initializer is overwritten by the constructor.
        /// </summary>
        private string _playhead = "theme";
        public string SeekbarWaveformColor { get; private set; }

        // Each colour's row, repainted whenever the dialog changes anything.
        private readonly List<Action> _repaints = new();

        /// <summary>
        /// Each entry becomes a swatch in every row. Presets[0] is also what "Pick one:" chooses
        /// when the current value is not a colour.
        /// </summary>
        private static readonly string[] Presets =
        {
            "#D9A82E", "#C9972A", "#B8792C", "#8A4A18", "#99302E", "#8C3A52",
            "#E07BA8", "#A8406B", "#64357F", "#5E4C86", "#255FA8", "#1F5AA8",
            "#1B4A87", "#2A5B8C", "#1C6E6E", "#246F66", "#15704A", "#3A6B55",
            "#4F4B46", "#2A2724", "#141414", "#F2F0EC",
        };

        public SeekbarColorsDialog(AppSettings current)
        {
            // Must run before Build, because Body is created from the XAML.
            InitializeComponent();
            _fill     = current.SeekbarColor;
            _border   = current.SeekbarBorderColor;
            _track    = current.SeekbarTrackColor;
            _mark     = current.SeekbarMarkColor;
            _playhead = current.SeekbarPlayheadColor;
            _waveform = current.SeekbarWaveformColor;
            _opacity  = current.SeekbarOpacity;
            _barEnabled = current.SeekbarBarEnabled;
            // The properties are set to the opening values so a caller reading them after Cancel
            // or a window close gets the originals back.
            SeekbarColor        = _fill;
            SeekbarBorderColor  = _border;
            SeekbarTrackColor   = _track;
            SeekbarMarkColor    = _mark;
            SeekbarPlayheadColor = _playhead;
            SeekbarWaveformColor = _waveform;

            // Runs last, after every working field is filled, because the rows and the preview
            // read those fields on their first repaint.
            Build();
        }

        // ---- layout ----------------------------------------------------------

        private void Build()
        {
            // Children appear in the order added, so the preview sits above the six rows.
            Body.Children.Add(Preview());

            // Each row closes over one field. Its setter stores the value and then repaints
            // everything, so the radio buttons, swatch highlight and preview never disagree.
            Body.Children.Add(ColorPicker("POSITION BAR COLOR",
                () => _fill, v => { _fill = v; Repaint(); }));
            Body.Children.Add(ColorPicker("BORDER COLOR",
                () => _border, v => { _border = v; Repaint(); }));
            Body.Children.Add(ColorPicker("BACKGROUND COLOR",
                () => _track, v => { _track = v; Repaint(); }));
            Body.Children.Add(ColorPicker("BRACKET COLOR",
                () => _mark, v => { _mark = v; Repaint(); }));
            Body.Children.Add(ColorPicker("PLAYHEAD COLOR",
                () => _playhead, v => { _playhead = v; Repaint(); }));
            Body.Children.Add(ColorPicker("WAVEFORM COLOR",
                () => _waveform, v => { _waveform = v; Repaint(); }));
            // The radio buttons and brushes are created blank; this first pass sets them from the
            // opening values.
            Repaint();
        }

        /// <summary>
        /// A miniature of the seek bar, as it will look once applied. The colours
        /// shown are the overridden palette; <see cref="Repaint"/> keeps it live.
        /// </summary>
        private UIElement Preview()
        {
            var wrap = new StackPanel { Margin = new Thickness(0, 0, 0, 16) };
            wrap.Children.Add(new TextBlock
            {
                Text = "PREVIEW",
                Foreground = ThemeService.Brush("TextMuted"),
                FontSize = 9,
                Margin = new Thickness(0, 0, 0, 4),
            });

            // Each fake waveform bar's height is a fraction of this 22-pixel track.
            _previewTrack = new Border { Height = 22, BorderThickness = new Thickness(1) };
            _previewArea = new Grid { };
            _previewTrack.Child = _previewArea;

            // A fake waveform, drawn dim so it reads as a trace rather than a fill.
            var trace = new Grid { Opacity = 0.5 };
            // Each fraction times 22 gives a bar height, e.g. .90 gives 19.8 pixels. Bar i sits at
            // left 16i+4, so the twelfth bar (i=11) lands at 180.
            var heights = new double[] { .30, .60, .40, .90, .50, .70, .35, .80, .45, .65, .30, .55 };
            var bars = new List<Rectangle>();
            for (int i = 0; i < heights.Length; i++)
            {
                var bar = new Rectangle
                {
                    Width = 3,
                    Height = 22 * heights[i],
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(i * 16 + 4, 0, 0, 0),
                };
                bars.Add(bar);
                trace.Children.Add(bar);
            }
            _previewArea.Children.Add(trace);

            // Starts with zero width. The preview repaint gives it 180 pixels when the bar is
            // enabled, and it is added after the trace so it draws over it.
            _previewWash = new Border { HorizontalAlignment = HorizontalAlignment.Left, Width = 0 };
            _previewArea.Children.Add(_previewWash);

            // The playhead, and the marks printed on the bar.
            var caret = new Border
            {
                Width = 7, BorderThickness = new Thickness(1),
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(173, 0, 0, 0),
            };
            // Left margin 173 plus width 7 puts the caret's right edge at 180, where the wash
            // ends.
            _previewArea.Children.Add(caret);
            var mark = new TextBlock
            {
                Text = "[ 1 ]", FontFamily = new FontFamily("Consolas"),
                FontWeight = FontWeights.SemiBold, FontSize = 12,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(60, 0, 0, 0),
            };
            _previewArea.Children.Add(mark);

            // The closure captures caret, mark and bars, which are locals; this is the only way to
            // recolour them later.
            _repaintPreview = () =>
            {
                // Resolve picks a colour string and Fill parses it. For example, _track "theme"
                // yields ThemeService.Current.TimelineTrack, and a string that will not parse
                // shows as gray.
                _previewTrack.Background = Fill(Resolve(_track, ThemeService.Current.TimelineTrack));
                _previewTrack.BorderBrush = Fill(Resolve(_border, ThemeService.Current.BorderBrush));

                // The position bar's own opacity, and whether it is shown at all.
                _previewWash.Background = Fill(Resolve(_fill, ThemeService.Current.TimelinePosition));
                _previewWash.Opacity = _opacity;
                // Collapsed as well as zero width, so a disabled bar takes no space and cannot
                // show through.
                _previewWash.Visibility = _barEnabled ? Visibility.Visible : Visibility.Collapsed;
                _previewWash.Width = _barEnabled ? 180 : 0;

                // Nested fallback. A playhead of "theme" takes the resolved bracket colour, and a
                // bracket of "theme" in turn yields DefaultMark. If the bracket is none, the inner
                // call returns "#00000000" and the playhead previews transparent too.
                caret.Background = Fill(Resolve(_playhead, Resolve(_mark, DefaultMark)));
                caret.BorderBrush = Fill(Resolve(_border, ThemeService.Current.BorderBrush));
                mark.Foreground = Fill(Resolve(_mark, DefaultMark));

                // One brush instance is shared by every bar.
                var wave = Fill(Resolve(_waveform, DefaultWaveform));
                foreach (var b in bars) b.Fill = wave;
            };

            wrap.Children.Add(_previewTrack);
            return wrap;
        }

        /// <summary>A Follow-theme / No-colour / Pick-one choice with a row of preset swatches.</summary>
        private UIElement ColorPicker(string heading, Func<string> get, Action<string> set)
        {
            var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 16) };
            panel.Children.Add(new TextBlock
            {
                Text = heading,
                Style = (Style)FindResource("Heading"),
            });

            var modes = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
            // The heading is the group name, so each row's three radio buttons exclude only each
            // other. This relies on the six headings being distinct.
            string group = heading;
            var theme = Radio("Follow the theme", group, () => set("theme"));
            var none  = Radio("No colour", group, () => set("none"));
            // Keeps the current value when it is already a colour; otherwise, e.g. for "theme", it
            // switches to Presets[0].
            var pick  = Radio("Pick one:", group, () => set(ButtonColors.IsColour(get()) ? get() : Presets[0]));
            modes.Children.Add(theme);
            modes.Children.Add(none);
            modes.Children.Add(pick);
            panel.Children.Add(modes);

            var swatches = new WrapPanel { Margin = new Thickness(22, 0, 0, 0) };
            // Maps each preset to its chip so the repaint can outline the one matching the current
            // value.
            var marks = new Dictionary<string, Border>();
            foreach (string hex in Presets)
            {
                var chip = new Border
                {
                    Width = 22, Height = 22, CornerRadius = new CornerRadius(4),
                    Background = Fill(hex), BorderThickness = new Thickness(2),
                    Margin = new Thickness(0, 0, 5, 5), Cursor = System.Windows.Input.Cursors.Hand,
                    ToolTip = hex,
                };
                // foreach gives each iteration its own hex, so each chip sets its own colour.
                // Clicking works even while the swatches are dimmed.
                chip.MouseLeftButtonUp += (_, _) => set(hex);
                marks[hex] = chip;
                swatches.Children.Add(chip);
            }
            panel.Children.Add(swatches);

            // Registered once per row. It reads the value afresh through get on every Repaint.
            _repaints.Add(() =>
            {
                string current = get();
                bool isColour = ButtonColors.IsColour(current);
                // Anything that is neither a colour nor none, including "theme", an empty string
                // or an unrecognised word, shows as Follow the theme.
                theme.IsChecked = !isColour && !SeekbarAppearance.IsNone(current);
                none.IsChecked  = SeekbarAppearance.IsNone(current);
                pick.IsChecked  = isColour;
                // Dimmed rather than disabled: clicking a chip still picks that colour and
                // switches the row to Pick one.
                swatches.Opacity = isColour ? 1 : 0.45;
                // The matching chip gets the accent outline. Every other chip's border matches its
                // own fill, so it looks borderless. A custom colour outside the presets outlines
                // none.
                foreach (var (hex, chip) in marks)
                    chip.BorderBrush = isColour && string.Equals(hex, current, StringComparison.OrdinalIgnoreCase)
                        ? ThemeService.Brush("AccentBright") : Fill(hex);
            });

            return panel;
        }

        /// <summary>Repaints every colour row after any change.</summary>
        private void Repaint()
        {
            // The rows repaint first, then the preview.
            foreach (var a in _repaints) a();
            _repaintPreview?.Invoke();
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
            // Click fires only on user action, not when Repaint sets IsChecked. Using Click keeps
            // a repaint from calling the setter again.
            r.Click += (_, _) => chosen();
            return r;
        }

        /// <summary>
        /// The colour a setting stands for: the setting itself when it is a colour,
        /// otherwise the theme's default.
        /// </summary>
        private static string Resolve(string setting, string themeDefault)
        {
            // No-colour previews as fully transparent.
            if (SeekbarAppearance.IsNone(setting)) return "#00000000";
            // An empty string, "theme", or any string IsColour rejects falls through to the theme
            // default. Only an accepted colour is returned as-is.
            if (!string.IsNullOrEmpty(setting)
                && !string.Equals(setting, "theme", StringComparison.OrdinalIgnoreCase)
                && ButtonColors.IsColour(setting)) return setting;
            return themeDefault;
        }

        private static System.Windows.Media.SolidColorBrush Fill(string hex)
        {
            // Any exception from parsing gives gray, so a bad setting or theme string shows in the
            // preview instead of throwing.
            try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex)); }
            catch { return new SolidColorBrush(Colors.Gray); }
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            // "theme" is the inherit sentinel, so the seek bar follows the theme again.
            _fill = _border = _track = _mark = _playhead = _waveform = "theme";
            // Only the working fields change. The properties keep their values until OK, so Reset
            // followed by Cancel applies nothing.
            Repaint();
        }
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // The working fields are published only here.
            SeekbarColor = _fill; SeekbarBorderColor = _border;
            SeekbarTrackColor = _track; SeekbarMarkColor = _mark;
            SeekbarPlayheadColor = _playhead;
            SeekbarWaveformColor = _waveform;
            // With the window shown by ShowDialog, setting DialogResult closes it and returns true
            // to the caller.
            DialogResult = true;
        }
        /// <summary>
        /// The button's IsCancel also routes Escape here.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}
