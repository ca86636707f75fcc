/*
 * Asks for a time and checks it on every edit with TimeInput.TryParse, using the context given by
 * the caller, so OK is enabled only while the text parses. Clicking an example link copies its
 * text into the box, which raises TextChanged and runs the same check. OK parses once more and
 * stores the trimmed text and parsed result before closing. An error passed in by the caller is
 * shown in a banner above the box.
 */
using System.Linq;
using System.Windows;
using MpcHcVideoEditor.Helpers;

namespace MpcHcVideoEditor.Dialogs
{
    public partial class EnterTimeDialog : Window
    {
        private readonly TimeInput.Context _context;

        public string Value { get; private set; } = string.Empty;
        /// <summary>
        /// Set by every successful parse while typing, so it keeps the last valid result even if
        /// the text later becomes invalid or the dialog is cancelled.
        /// </summary>
        public TimeInput.Parsed Parsed { get; private set; }

        public EnterTimeDialog(string seed, string? error = null, TimeInput.Context context = default)
        {
            InitializeComponent();
            _context = context;
            if (!string.IsNullOrWhiteSpace(error))
            {
                ErrorText.Text = error;
                ErrorBanner.Visibility = Visibility.Visible;
            }
            InputBox.Text = seed;
            UpdateReading();
            Loaded += (_, _) =>
            {
                InputBox.Focus();
                InputBox.SelectAll();
            };
        }

        private void Input_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            UpdateReading();
        }

        private void UpdateReading()
        {
            // Returns early if the named elements are not yet assigned, because they are only set
            // during InitializeComponent.
            if (ReadingText == null || OkButton == null) return;
            if (InputBox.Text.Trim().Length == 0)
            {
                ReadingText.Text = string.Empty;
                OkButton.IsEnabled = false;
                return;
            }
            // Invalid text shows the parser's own message, so the user sees why it is refused.
            if (TimeInput.TryParse(InputBox.Text, _context, out var parsed, out var error))
            {
                Parsed = parsed;
                OkButton.IsEnabled = true;
                // FindResource throws if the brush key is not found in any reachable resource
                // dictionary.
                ReadingText.Foreground = (System.Windows.Media.Brush)FindResource("StatusOk");
                ReadingText.Text = "Valid";
            }
            else
            {
                OkButton.IsEnabled = false;
                ReadingText.Foreground = (System.Windows.Media.Brush)FindResource("StatusError");
                ReadingText.Text = error;
            }
        }

        private void Example_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not System.Windows.Documents.Hyperlink link) return;
            // The example's text lives in Run inlines, so joining them gives, for example,
            // "1:02:03".
            var text = string.Concat(link.Inlines.OfType<System.Windows.Documents.Run>()
                                                  .Select(r => r.Text)).Trim();
            if (text.Length == 0) return;
            InputBox.Text = text;
            InputBox.Focus();
            // Putting the caret at the end lets the user keep typing after the example.
            InputBox.CaretIndex = InputBox.Text.Length;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Parsing again ties Value and Parsed to the exact text that was confirmed.
            if (TimeInput.TryParse(InputBox.Text, _context, out var parsed, out _))
            {
                Value = InputBox.Text.Trim();
                Parsed = parsed;
                DialogResult = true;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
