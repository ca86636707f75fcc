/*
 * The one main window: joins the settings, the player, FFmpeg and the bookmarks to the dialogs.
 * Every command has an id from BindableActions (or a name of its own for the appearance and help
 * entries); the menu, the toolbar and the bindings all run the same handler by that id. Commands
 * whose action has no code in the app get no menu entry.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using MpcHcVideoEditor.Dialogs;
using MpcHcVideoEditor.Helpers;
using MpcHcVideoEditor.Models;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor
{
    public partial class MainWindow : Window
    {
        private readonly SettingsService _settings;
        private readonly ConsoleLog _log = new();
        private readonly Dictionary<string, Action> _commands;

        private AppSettings Settings => _settings.Current;

        public MainWindow(SettingsService settings)
        {
            InitializeComponent();
            _settings = settings;
            ConsolePanel.ItemsSource = _log.Lines;
            _log.Added += () => ConsolePanel.ScrollIntoView(_log.Lines[^1]);
            _commands = new Dictionary<string, Action>
            {
            };
            BuildMenu();
        }

        /// <summary>The menu in the catalogue's groups, then the entries the catalogue has no id for.</summary>
        private void BuildMenu()
        {
            MainMenu.Items.Clear();
            foreach (var group in BindableActions.All.Where(a => _commands.ContainsKey(a.Id)).GroupBy(a => a.Group))
            {
                var top = new MenuItem { Header = group.Key };
                foreach (var action in group) top.Items.Add(Item(action.Name, action.Id));
                MainMenu.Items.Add(top);
            }
        }

        private MenuItem Item(string header, string id)
        {
            var item = new MenuItem { Header = header };
            item.Click += (_, _) => Run(id);
            return item;
        }

        /// <summary>Runs a command by id; a failure lands in the console instead of closing the app.</summary>
        public void Run(string id)
        {
            if (!_commands.TryGetValue(id, out var command)) return;
            try { command(); }
            catch (Exception ex) { Say($"{BindableActions.ById(id)?.Name ?? id} failed: {ex.Message}", StatusLevel.Failed); }
        }

        /// <summary>A result for the console and the status bar; a toast too when asked.</summary>
        private void Say(string text, StatusLevel level = StatusLevel.Ok, bool toast = false)
        {
            _log.Add(text, level);
            StatusText.Text = text;
            if (toast) Toast.Show(this, text);
        }

        private string? PickFolder(string? start = null)
        {
            var dialog = new OpenFolderDialog { InitialDirectory = start ?? "" };
            return dialog.ShowDialog(this) is true ? dialog.FolderName : null;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
