/*
 * Asks for one line of text. Value reads the box directly, so it returns the current text even
 * after Cancel.
 */
using System.Windows;

namespace MpcHcVideoEditor.Dialogs
{
    public partial class InputDialog : Window
    {
        public string Value => InputBox.Text;

        public InputDialog(string title, string prompt, string defaultValue = "")
        {
            InitializeComponent();
            Title = title;
            PromptText.Text = prompt;
            InputBox.Text = defaultValue;
            // The text is selected here, but focus is given only on Loaded, once the window is
            // shown.
            InputBox.SelectAll();
            Loaded += (_, _) =>
            {
                InputBox.Focus();
            };
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
