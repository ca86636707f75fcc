/*
 * Sorts a folder's files into one subfolder per file kind, in two steps. Plan walks the folder,
 * and its subfolders too if asked, skipping the kind folders at its top level; it changes nothing,
 * drops files already in their kind folder and sorts the moves. Apply carries out each move,
 * creating the kind folder and picking a free name, and it records failures for single files
 * instead of stopping. OrganizePlan carries the root folder from Plan to Apply, and every target
 * folder is built from it.
 */
using System.IO;
using System.Threading;
using MpcHcVideoEditor.Helpers;

namespace MpcHcVideoEditor.Services;

/// <summary>One file the organizer would move, and where it would go.</summary>
public sealed record OrganizeMove(string Path, FileCategory Category)
{
    /// <summary>The file's name without its folder — what the completion log reports.</summary>
    public string Name => System.IO.Path.GetFileName(Path);
}

/// <param name="folder">The folder being organized — the plan is relative to it.</param>
public sealed class OrganizePlan(string folder, IReadOnlyList<OrganizeMove> moves)
{
    public string Folder { get; } = folder;
    /// <summary>
    /// Moves keeps the order Plan sorted it into, which is also the order Apply runs them; Totals
    /// groups by folder name, so categories sharing a folder are counted together.
    /// </summary>
    public IReadOnlyList<OrganizeMove> Moves { get; } = moves;

    /// <summary>How many files each folder would gain.</summary>
    public IReadOnlyList<(string Folder, int Count)> Totals =>
        FileCategories.All.Select(FileCategories.FolderName).Distinct(StringComparer.OrdinalIgnoreCase)
                      .Select(name => (name, Moves.Count(
                          m => string.Equals(FileCategories.FolderName(m.Category), name,
                                             StringComparison.OrdinalIgnoreCase))))
                      .Where(pair => pair.Item2 > 0).ToList();
}

/// <summary>
/// Moved counts moves that worked; Failures holds one "name — message" line for each file that
/// threw.
/// </summary>
public sealed record OrganizeResult(int Moved, IReadOnlyList<string> Failures);

/// <summary>
/// Files media files into folders by kind, and nothing else.
/// </summary>
/// <remarks>
/// Files are only moved, never deleted. Every move is a rename, so a plan can be
/// abandoned at any point without leaving a file half-written.
/// </remarks>
public static class FileOrganizer
{
    /// <summary>
    /// Decides the moves WITHOUT touching the disk.
    /// </summary>
    public static OrganizePlan Plan(string folder, bool recursive,
                                    CancellationToken ct = default)
    {
        var moves = new List<OrganizeMove>();
        // A missing folder gives an empty plan rather than an error.
        if (!Directory.Exists(folder)) return new OrganizePlan(folder, moves);

        // Kind folders are skipped: a second run over the same tree must plan
        // ZERO moves.
        var kindFolders = FileCategories.All
                                        .Select(c => Path.Combine(folder, FileCategories.FolderName(c)))
                                        .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Walks the tree depth-first with an explicit stack. Cancellation is checked between
        // folders and sits outside the try, so it ends the whole plan.
        var pending = new Stack<string>();
        pending.Push(folder);
        while (pending.Count > 0)
        {
            ct.ThrowIfCancellationRequested();
            var current = pending.Pop();
            // If listing fails part-way, the moves already added from that folder stay in the
            // plan.
            try
            {
                foreach (var file in Directory.EnumerateFiles(current))
                    moves.Add(new OrganizeMove(file, FileCategories.Of(file)));

                // Without recursion nothing but the root is ever pushed, so only the root's own
                // files are planned.
                if (!recursive && !PathsEqual(current, folder)) continue;
                // Kind folders are matched by full path directly under the root, so a folder with
                // the same name deeper in the tree is still walked.
                foreach (var sub in Directory.EnumerateDirectories(current))
                    if (!kindFolders.Contains(sub.TrimEnd(Path.DirectorySeparatorChar)))
                        if (recursive) pending.Push(sub);
            }
            catch (Exception ex)
            {
                // An unreadable folder is skipped.
                Diagnostics.Swallowed("Organize.Walk", ex);
            }
        }

        // A file already standing inside the folder it belongs in is not a move.
        moves.RemoveAll(m => PathsEqual(Path.GetDirectoryName(m.Path) ?? "",
                                        Path.Combine(folder, FileCategories.FolderName(m.Category))));

        // Stable order, so the dialog reads the same way every time.
        moves.Sort((a, b) => string.Compare(a.Path, b.Path, StringComparison.OrdinalIgnoreCase));
        return new OrganizePlan(folder, moves);
    }

    /// <summary>
    /// Executes a plan, one <see cref="File.Move(string,string)"/> per file.
    /// Progress reports after EVERY file.
    /// </summary>
    public static OrganizeResult Apply(OrganizePlan plan, IProgress<(int Done, string Name)>? progress = null,
                                       CancellationToken ct = default)
    {
        int moved = 0;
        var failures = new List<string>();
        foreach (var move in plan.Moves)
        {
            // Cancelling stops before the next file; moves already made are not undone.
            ct.ThrowIfCancellationRequested();
            try
            {
                var targetFolder = Path.Combine(plan.Folder, FileCategories.FolderName(move.Category));
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(targetFolder);

                // A file of the same name already in the kind folder is never overwritten; Free
                // picks a numbered name beside it instead.
                var target = Free(Path.Combine(targetFolder, move.Name));
                File.Move(move.Path, target);
                moved++;
            }
            catch (Exception ex)
            {
                // An exception for one file is recorded, and the loop goes on with the next file.
                failures.Add($"{move.Name} — {ex.Message}");
            }
            // Done counts processed files, failed ones included, so it equals the move's position
            // plus one.
            progress?.Report((moved + failures.Count, move.Name));
        }
        return new OrganizeResult(moved, failures);
    }

    /// <summary>The path itself when free, else the first free "name (n).ext" beside it.</summary>
    private static string Free(string path)
    {
        if (!File.Exists(path)) return path;

        var directory = Path.GetDirectoryName(path) ?? "";
        var stem      = Path.GetFileNameWithoutExtension(path);
        var extension = Path.GetExtension(path);
        // If "clip.mp4" and "clip (2).mp4" both exist, "clip (3).mp4" is chosen.
        for (var n = 2; n < 100000; n++)
        {
            var candidate = Path.Combine(directory, $"{stem} ({n}){extension}");
            if (!File.Exists(candidate)) return candidate;
        }
        // If every numbered name up to 99999 is taken, the taken path comes back; File.Move then
        // throws because the target exists, and Apply records that as a failure.
        return path;
    }

    /// <summary>
    /// Trailing separators are trimmed and case is ignored, so "Media\" and "media" compare equal.
    /// </summary>
    private static bool PathsEqual(string a, string b) =>
        string.Equals(a.TrimEnd(Path.DirectorySeparatorChar), b.TrimEnd(Path.DirectorySeparatorChar),
                      StringComparison.OrdinalIgnoreCase);
}
