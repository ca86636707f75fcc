/*
 * Presents one DuplicateGroup as a heading, a recoverable-space line and a certainty label over an
 * observable list of DuplicateRow wrappers. The certainty text and both brushes are fixed at
 * construction. Heading and Recoverable are recomputed from the current rows on every read, and
 * any change to Files raises notifications for both, so bindings re-read them as rows are removed.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Microsoft.VisualBasic.FileIO;

using MpcHcVideoEditor.Models;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs
{
    /// <summary>One cluster of candidate duplicates.</summary>
    public sealed class DuplicateGroupRow : INotifyPropertyChanged
    {
        private readonly DuplicateGroup _group;

        public DuplicateGroupRow(DuplicateGroup group)
        {
            _group = group;
            Files = new ObservableCollection<DuplicateRow>(
                group.Files.Select(f => new DuplicateRow(f)));

            // The heading and the recoverable space both depend on the rows.
            Files.CollectionChanged += (_, _) =>
            {
                Changed(nameof(Heading));
                Changed(nameof(Recoverable));
            };

            CertaintyValue = group.Certainty;
            Certainty = $"{group.Certainty}% sure";
            // A certainty of 90 or more is green, 60 to 89 yellow, and anything lower the primary
            // text brush, so 75 gives yellow.
            CertaintyBrush = group.Certainty >= 90
                ? Brush("ValueGreen")
                : group.Certainty >= 60 ? Brush("ValueYellow") : Brush("TextPrimary");

            // Identical-content and same-size groups get a yellow heading; every other kind gets
            // green.
            HeadingBrush = group.Kind is DuplicateKind.IdenticalContent or DuplicateKind.SameSize
                ? Brush("ValueYellow")
                : Brush("ValueGreen");
        }

        public ObservableCollection<DuplicateRow> Files { get; }

        /// <summary>
        /// What the group is, judged over every row it still holds.
        /// </summary>
        public string Heading
        {
            get
            {
                int count = Files.Count;
                if (count == 0) return "All gone";

                // Same-name groups describe only the first row's name and skip the size and length
                // tests.
                if (_group.Kind == DuplicateKind.SameName)
                    return $"{count} folders named “{Files[0].Name}”";

                var files = Files.Select(r => r.File).ToList();
                // This is the spread of byte sizes over every remaining row; the next line allows
                // the larger of 4096 bytes or a thousandth of the biggest file, so a group topping
                // out at 700,000,000 bytes may spread up to 700,000 bytes.
                long span = files.Max(f => f.Bytes) - files.Min(f => f.Bytes);

                // The whole group, not its first row.
                bool sizeIsCertain = span <= Math.Max(4096, files.Max(f => f.Bytes) / 1000);

                // Where every file has a known length, the lengths must agree
                // too before the group is called identical.
                bool allHaveLengths = files.All(f => f.Seconds > 0);
                // Lengths within 2 seconds of each other agree, such as 3600.0 and 3601.5; when
                // any row lacks a known length, the length test is not applied.
                bool lengthsAgree = allHaveLengths
                    && files.Max(f => f.Seconds) - files.Min(f => f.Seconds) <= 2.0;

                if (sizeIsCertain && (lengthsAgree || !allHaveLengths))
                    return $"{count} identical files";

                return sizeIsCertain
                    ? $"{count} files size-matched, but the length differs"
                    : lengthsAgree ? $"{count} files length-matched, but size differs"
                    : $"{count} files, but size differs";
            }
        }

        public Brush HeadingBrush { get; }

        public string Recoverable
        {
            get
            {
                if (_group.Kind == DuplicateKind.SameName) return "Names only";
                // With one row or none there is no duplicate left to delete.
                if (Files.Count < 2) return "Nothing left to free";
                // Keeping the largest file frees everything else: rows of 100, 100 and 98 MB total
                // 298 MB, keep 100, and report 198 MB recoverable.
                long total = Files.Sum(r => r.File.Bytes);
                long keep = Files.Max(r => r.File.Bytes);
                return $"{(total - keep) / 1024.0 / 1024.0:0.#} MB recoverable";
            }
        }

        public string Certainty { get; } = "";
        public Brush CertaintyBrush { get; } = Brushes.Gray;
        public int CertaintyValue { get; }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void Changed(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        private static Brush Brush(string key)
        {
            // A missing application or a missing resource key falls back to gray.
            return Application.Current?.TryFindResource(key) as Brush ?? Brushes.Gray;
        }
    }
}
