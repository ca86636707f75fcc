/*
 * Lists ChangelogService.Entries, heading and notes, newest first. "Check for updates" runs the
 * update check against the given releases address, writes its outcome under the list and reloads
 * the list, so the notes of a newer release show at its top.
 */
using System.Windows;

using MpcHcVideoEditor.Helpers;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs
{
    public partial class ChangelogDialog : Window
    {
        private readonly string _releasesUrl;

        public ChangelogDialog(string releasesUrl)
        {
            InitializeComponent();
            _releasesUrl = releasesUrl;
            EntryList.ItemsSource = ChangelogService.Entries;
        }

        /// <summary>One check's outcome as a line of text; the main window shows the same.</summary>
        public static string Describe(UpdateCheckResult result) => result.Status switch
        {
            UpdateCheckStatus.UpdateAvailable => $"Version {result.LatestVersion} is available: {result.ReleaseUrl}",
            UpdateCheckStatus.UpToDate => $"You have the latest version ({AppVersion.Display}).",
            _ => $"The update check failed: {result.Error}",
        };

        private async void Check_Click(object sender, RoutedEventArgs e)
        {
            CheckButton.IsEnabled = false;
            Status.Text = "Checking…";
            Status.Text = Describe(await UpdateCheckService.CheckAsync(_releasesUrl));
            EntryList.ItemsSource = ChangelogService.Entries;
            CheckButton.IsEnabled = true;
        }
    }
}
