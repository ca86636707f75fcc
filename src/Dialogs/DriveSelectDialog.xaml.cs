/*
 * Lets the user choose where a duplicate search walks: a ready drive from the list, or a folder
 * from the system picker. Either choice sets SelectedPath and IsWholeDrive and then closes the
 * dialog with a true DialogResult; closing the window any other way leaves SelectedPath empty. The
 * Search button, the Enter key through IsDefault and a double-click on the list all go through
 * Search_Click, which acts only when a drive row is selected.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Win32;

using MpcHcVideoEditor.Helpers;

namespace MpcHcVideoEditor.Dialogs
{
    /// <summary>
    /// Where a sweep for duplicates should walk: a whole drive from the
    /// list, or a single folder.
    /// </summary>
    public partial class DriveSelectDialog : Window
    {
        public bool IsWholeDrive { get; private set; }
        public string SelectedPath { get; private set; } = string.Empty;

        public DriveSelectDialog(string prompt)
        {
            InitializeComponent();

            SelectionButton.SetFollowsSelection(SearchButton, true);

            Prompt.Text = prompt;
            DriveList.ItemsSource = ReadyDrives();
            // Search stays disabled until a drive row is selected; the folder route does not need
            // a selection.
            DriveList.SelectionChanged += (_, _) =>
                SearchButton.IsEnabled = DriveList.SelectedItem is DriveChoice;
        }

        /// <summary>
        /// One row per drive that is actually mounted. A virtual or
        /// ejected drive is unreadable, which throws inside the filter and
        /// would otherwise abort the whole listing.
        /// </summary>
        private static List<DriveChoice> ReadyDrives()
        {
            var drives = new List<DriveChoice>();

            foreach (var drive in DriveInfo.GetDrives())
            {
                try
                {
                    // Drives that are not ready are skipped, and a drive whose properties throw
                    // below is dropped by the empty catch, so one bad drive cannot empty the list.
                    if (!drive.IsReady) continue;

                    // A drive with a blank volume label is shown as "Local disk".
                    string label = string.IsNullOrWhiteSpace(drive.VolumeLabel)
                        ? "Local disk"
                        : drive.VolumeLabel;

                    // Any type not named here, fixed disks included, falls to "Fixed drive".
                    string kind = drive.DriveType switch
                    {
                        DriveType.Removable => "Removable drive",
                        DriveType.Network => "Network drive",
                        DriveType.CDRom => "Optical drive",
                        DriveType.Ram => "RAM disk",
                        _ => "Fixed drive"
                    };

                    drives.Add(new DriveChoice(
                        drive.Name,
                        label,
                        kind,
                        $"{Gigabytes(drive.AvailableFreeSpace)} free of {Gigabytes(drive.TotalSize)}"));
                }
                catch
                {
                }
            }

            return drives;
        }

        private static string Gigabytes(long bytes)
        {
            // Binary gigabytes with at most one decimal: 1,610,612,736 bytes reads "1.5 GB", and
            // an exact 500 GB reads "500 GB".
            return $"{bytes / 1024.0 / 1024.0 / 1024.0:0.#} GB";
        }

        private void DriveList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click on empty space with nothing selected does nothing.
            if (DriveList.SelectedItem is DriveChoice) Search_Click(sender, e);
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            if (DriveList.SelectedItem is not DriveChoice chosen) return;

            // Root is the drive's own name, such as "C:\", so the search starts at the drive root.
            SelectedPath = chosen.Root;
            IsWholeDrive = true;
            // Setting DialogResult on a window opened with ShowDialog closes it and hands true
            // back to the caller.
            DialogResult = true;
        }

        private void Folder_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFolderDialog
            {
                Title = "Which folder should be searched?"
            };

            // Cancelling the folder picker returns here, leaving this dialog open and any earlier
            // choice unchanged.
            if (dlg.ShowDialog(this) != true) return;

            SelectedPath = dlg.FolderName;
            IsWholeDrive = false;
            DialogResult = true;
        }

        /// <summary>
        /// One drive, as the list shows it — the drive's own name, its label,
        /// what kind of drive it is, and how full it is.
        /// </summary>
        public sealed record DriveChoice(string Root, string Label, string Kind, string Space);
    }
}
