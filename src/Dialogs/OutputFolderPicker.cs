/*
 * Lets the user save results beside the originals or into a folder of their choosing. SaveTo holds
 * the chosen folder, empty meaning beside the originals; Preselect sets where the folder browser
 * opens. Every change raises ChoiceChanged so the owning dialog can refresh its OK button.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace MpcHcVideoEditor.Dialogs;

public class OutputFolderPicker : UserControl
{
    private readonly RadioButton _beside = new() { Content = "Save beside the originals", Margin = new Thickness(0, 0, 0, 4) };
    private readonly RadioButton _folder = new() { Content = "Save into this folder:" };
    private readonly TextBlock _shown = new() { Margin = new Thickness(20, 4, 8, 0), VerticalAlignment = VerticalAlignment.Center };
    private string _folderPath = string.Empty;
    private string _startDirectory = string.Empty;

    public event Action? ChoiceChanged;

    public OutputFolderPicker()
    {
        var browse = new Button { Content = "Browse…", MinWidth = 80, Margin = new Thickness(0, 4, 0, 0) };
        browse.Click += (_, _) => Browse();
        _beside.Checked += (_, _) => ChoiceChanged?.Invoke();
        _folder.Checked += (_, _) => ChoiceChanged?.Invoke();
        var row = new DockPanel();
        DockPanel.SetDock(browse, Dock.Right);
        row.Children.Add(browse);
        row.Children.Add(_shown);
        var panel = new StackPanel();
        panel.Children.Add(_beside);
        panel.Children.Add(_folder);
        panel.Children.Add(row);
        Content = panel;
        _beside.IsChecked = true;
    }

    /// <summary>The chosen folder, or empty for beside the originals.</summary>
    public string SaveTo
    {
        get => _folder.IsChecked == true ? _folderPath : string.Empty;
        set
        {
            _folderPath = value ?? string.Empty;
            _shown.Text = _folderPath;
            (_folderPath.Length == 0 ? _beside : _folder).IsChecked = true;
            ChoiceChanged?.Invoke();
        }
    }

    public void Preselect(string dir) => _startDirectory = dir ?? string.Empty;

    /// <summary>Beside the originals is always ready; a folder only once it exists.</summary>
    public bool IsReady => _folder.IsChecked != true || System.IO.Directory.Exists(_folderPath);

    public string Directory => SaveTo;

    private void Browse()
    {
        var dialog = new OpenFolderDialog
        {
            Title = "Folder to save into",
            InitialDirectory = _folderPath.Length > 0 ? _folderPath : _startDirectory,
        };
        if (dialog.ShowDialog(Window.GetWindow(this)) == true) SaveTo = dialog.FolderName;
    }
}
