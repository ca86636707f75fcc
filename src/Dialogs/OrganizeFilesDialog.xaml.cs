/*
 * Lets the user pick a folder, asks FileOrganizer for a plan of file moves, and shows how many
 * files go to each folder before handing the plan back to the caller. Choosing a folder and
 * clicking the subfolders option both rerun Preview. Preview is the only place Plan is set, so OK
 * is enabled only while Plan matches the totals on screen.
 */
using System.IO;
using System.Linq;
using System.Windows;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs;

public partial class OrganizeFilesDialog : Window
{
    public OrganizePlan? Plan { get; private set; }

    private string? _folder;

    public OrganizeFilesDialog(string? startIn = null)
    {
        InitializeComponent();
        // A missing or non-existent start folder skips the preview, leaving the dialog waiting for
        // Choose.
        if (!string.IsNullOrWhiteSpace(startIn) && Directory.Exists(startIn))
            SetFolder(startIn);
    }

    private void SetFolder(string folder)
    {
        _folder = folder;
        FolderText.Text = folder;
        Preview();
    }

    private void ChooseFolder_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new Microsoft.Win32.OpenFolderDialog { Title = "Folder to organize" };
        if (!string.IsNullOrWhiteSpace(_folder)) dialog.InitialDirectory = _folder;
        if (dialog.ShowDialog(this) != true) return;
        SetFolder(dialog.FolderName);
    }

    private void Options_Changed(object sender, RoutedEventArgs e) => Preview();

    private void Preview()
    {
        // Cleared first so every early return below leaves no plan from an earlier folder or
        // option, and OK stays off.
        Plan = null;
        OkButton.IsEnabled = false;

        if (string.IsNullOrWhiteSpace(_folder) || !Directory.Exists(_folder))
        {
            Show("Choose a folder.");
            return;
        }

        // IsChecked is a nullable bool; comparing it to true treats an unset state as not
        // including subfolders.
        var plan = FileOrganizer.Plan(_folder, RecurseCheck.IsChecked == true);
        if (plan.Moves.Count == 0)
        {
            Show("Nothing to move — every file is already in place.");
            return;
        }

        // N0 groups thousands in the current culture and drops decimals, so a count of 1234 shows
        // as "1,234 file(s)" under an English culture.
        TotalsList.ItemsSource = plan.Totals
            .Select(t => new Total(t.Folder, $"{t.Count:N0} file(s)")).ToList();
        EmptyText.Visibility = Visibility.Collapsed;
        Summary.Visibility = Visibility.Visible;

        Plan = plan;
        OkButton.IsEnabled = true;
    }

    private void Show(string message)
    {
        EmptyText.Text = message;
        EmptyText.Visibility = Visibility.Visible;
        Summary.Visibility = Visibility.Collapsed;
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        if (Plan == null) return;
        // Setting DialogResult closes the modal dialog; the caller reads Plan afterwards.
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;

    // Display model rather than an anonymous type, so the bindings are explicit.
    private record Total(string Folder, string Count);
}
