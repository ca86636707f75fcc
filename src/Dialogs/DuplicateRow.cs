/*
 * Wraps one DuplicateFile for display inside a duplicate group, deriving its size text, category,
 * icon, glyph and open hint from the file, plus a tick box that marks it for deletion. Folder rows
 * show no size, count as Other and can never be ticked. Each real change of IsChecked raises
 * PropertyChanged and then calls CheckedChanged, so the owner can react to every tick.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Microsoft.VisualBasic.FileIO;

using MpcHcVideoEditor.Helpers;
using MpcHcVideoEditor.Models;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs
{
    /// <summary>One file or folder inside a duplicate group.</summary>
    public sealed class DuplicateRow : INotifyPropertyChanged
    {
        private bool _isChecked;

        public DuplicateRow(DuplicateFile file)
        {
            File = file;
        }

        public DuplicateFile File { get; }

        public string Name => File.Name;
        public string Folder => File.Folder;
        public string Path => File.Path;

        /// <summary>
        /// A file with a positive known length shows the formatted time, three spaces, then the
        /// size; a length of zero or less shows the size alone.
        /// </summary>
        public string Size => File.IsFolder
            ? ""
            : (File.Seconds <= 0
                ? File.SizeDisplay
                : Bookmark.FormatTime(File.Seconds) + "   " + File.SizeDisplay);

        public bool CanDelete => !File.IsFolder;

        /// <summary>
        /// The app's own classification of the file; a folder is Other.
        /// </summary>
        public FileCategory Category => File.IsFolder
            ? FileCategory.Other
            : FileCategories.Of(File.Path);

        /// <summary>
        /// The file's own icon, for every kind of file.
        /// </summary>
        public ImageSource? Icon => ShellIcons.For(File.Path, File.IsFolder);

        /// <summary>
        /// A small symbol for the file's kind, taken from <see cref="Category"/>.
        /// </summary>
        public string Glyph => File.IsFolder ? "▬" : Category switch
        {
            FileCategory.Videos => "▶",
            FileCategory.Images => "◧",
            FileCategory.Audio => "♪",
            FileCategory.Documents => "▤",
            FileCategory.Executables => "◆",
            FileCategory.Archives => "▦",
            _ => "●"
        };

        /// <summary>
        /// Videos and images get "Play", executables get "Run, or show its folder", folders "Open
        /// in Explorer", and anything else "Open".
        /// </summary>
        public string OpenHint => File.IsFolder
            ? "Open in Explorer"
            : (Category is FileCategory.Videos or FileCategory.Images
                ? "Play"
                : (Category is FileCategory.Executables ? "Run, or show its folder" : "Open"));

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // A folder is only ever a container; never let it be ticked
                // for deletion.
                if (value && !CanDelete) return;
                // Assigning the current value again does nothing, so neither notification fires
                // and CheckedChanged runs only on a real change.
                if (_isChecked == value) return;
                _isChecked = value;
                OnPropertyChanged();
                CheckedChanged?.Invoke();
            }
        }
        /// <summary>
        /// Runs after PropertyChanged on each actual change of IsChecked; a refused tick on a
        /// folder triggers neither.
        /// </summary>
        public Action? CheckedChanged { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
