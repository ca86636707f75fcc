/*
 * Finds duplicate files and folders under a folder in four ways. Exact copies are found by size,
 * then by a hash of each file's first and last 64 KB, then by a full SHA-256 hash. Near-identical
 * files are found by matching size and playing time, then by comparing four small greyscale frames
 * taken from each file. Same footage at other sizes is found by grouping files of similar length
 * and then comparing those frame prints. Folders are matched by name. FindFiles supplies the path
 * list that the three async finders take, and every finder returns DuplicateGroup lists whose
 * members are sorted biggest first.
 */
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using MpcHcVideoEditor.Helpers;

namespace MpcHcVideoEditor.Services;

public sealed class DuplicateScanner
{
    /// <summary>
    /// Reads playing times and decodes sample frames. Only the three finders that work on video use
    /// it.
    /// </summary>
    private readonly FFmpegService _ffmpeg;

    public DuplicateScanner(FFmpegService ffmpeg) => _ffmpeg = ffmpeg;

    /// <summary>
    /// Length of each edge that EdgeHash reads, at the head and at the tail of a file.
    /// </summary>
    private const int EdgeBytes = 65536;
    /// <summary>
    /// Each file must sit within this many seconds of the previous one in length order to join its
    /// neighbourhood, so a chain of files can span more than a second from end to end.
    /// </summary>
    private const double DurationToleranceSeconds = 1.0;

    // What share of a print's bits has to agree for two files to be read as the same
    // footage re-encoded or resized.
    private const int SimilarityThreshold = 92;

    // Which kinds of file a scan reads. Everything stays its own switch because it widens
    // any choice.
    [Flags]
    public enum FileKinds
    {
        None = 0,
        Images = 1,
        Videos = 2,
        Documents = 4,
        Audio = 8,
        Executables = 16,
        /// <summary>
        /// Any file counts when this flag is set, whatever other flags come with it (see Wanted).
        /// </summary>
        Everything = 32,
    }

    // Two copies that differ by a byte re-muxed a different way are not identical, and a
    // further metadata byte must not make them different either. Files this close in size
    // but not exactly equal are only treated as candidates for frame comparison below.
    private const double SizeTolerance = 0.0005;    // 0.05%
    private const long SizeToleranceFloor = 65536;  // always allow at least 64 KB

    // How close a re-encode has to sit to its original in playing time before it is worth
    // decoding both of them.
    private const double NearDurationSeconds = 0.25;

    // Byte-for-byte copies. Only files of exactly the same size can match, and of those
    // only the ones whose first and last 64 KB agree get read in full.
    public async Task<IReadOnlyList<DuplicateGroup>> FindIdenticalAsync(
        IReadOnlyList<string> files, IProgress<DuplicateProgress>? progress = null,
        CancellationToken ct = default)
    {
        // Files that cannot be described and empty files drop out here. Only sizes shared by two
        // or more files survive, since a unique size cannot have a byte-for-byte copy.
        var sameSize = files.Select(TryDescribe).Where(f => f != null && f.Bytes > 0)
            .GroupBy(f => f!.Bytes).Where(g => g.Count() > 1).ToList();
        // Used only as the progress total, so the count covers every file that will be
        // edge-hashed.
        var candidates = sameSize.SelectMany(g => g).ToList();

        var groups = new List<DuplicateGroup>();
        int done = 0;
        foreach (var sizeGroup in sameSize)
        {
            ct.ThrowIfCancellationRequested();
            // Keyed by the hex edge hash within one size group, so files land in the same bucket
            // only when their size and both edges agree.
            var byEdges = new Dictionary<string, List<DuplicateFile>>();
            foreach (var file in sizeGroup)
            {
                ct.ThrowIfCancellationRequested();
                progress?.Report(new DuplicateProgress("Comparing files", ++done, candidates.Count));
                var edges = await Task.Run(() => EdgeHash(file!.Path), ct);
                // A file that cannot be read is left out rather than failing the scan.
                if (edges == null) continue;
                if (!byEdges.TryGetValue(edges, out var sameEdges)) byEdges[edges] = sameEdges = [];
                sameEdges.Add(file!);
            }

            // A full read is done only when at least two files share size and edges.
            foreach (var bucket in byEdges.Values.Where(b => b.Count > 1))
            {
                ct.ThrowIfCancellationRequested();
                var byContent = new Dictionary<string, List<DuplicateFile>>();
                foreach (var file in bucket)
                {
                    var content = await Task.Run(() => FullHash(file.Path), ct);
                    if (content == null) continue;
                    if (!byContent.TryGetValue(content, out var sameContent)) byContent[content] = sameContent = [];
                    sameContent.Add(file);
                }
                // Each group scores 100 because its members hash to the same full SHA-256.
                groups.AddRange(byContent.Values.Where(g => g.Count > 1)
                    .Select(g => new DuplicateGroup(DuplicateKind.Identical, Ordered(g), 100)));
            }
        }
        return groups;
    }

    // The same recording at a greater or lesser bitrate, resolution or container.
    //
    // Compares frames of files of nearly the same size and duration, `placed` keeps a file
    // from ending up in two groups, and a name alone never decides it.
    public async Task<IReadOnlyList<DuplicateGroup>> FindNearIdenticalAsync(
        IReadOnlyList<string> files, IProgress<DuplicateProgress>? progress = null,
        CancellationToken ct = default)
    {
        var described = files.Select(TryDescribe).Where(f => f != null && f.Bytes > 0).ToList();

        var neighbours = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Sorting ascending lets the inner loop stop at the first file too large to be Near,
        // because every later file is at least as large.
        var bySize = described.OrderBy(f => f.Bytes).ToList();
        for (int i = 0; i < bySize.Count; i++)
        {
            for (int j = i + 1; j < bySize.Count && Near(bySize[i].Bytes, bySize[j].Bytes); j++)
            {
                neighbours.Add(bySize[i].Path);
                neighbours.Add(bySize[j].Path);
            }
        }
        // Keeps only files with at least one size neighbour, still in ascending size order.
        var candidates = bySize.Where(f => neighbours.Contains(f.Path)).ToList();
        if (candidates.Count < 2) return Array.Empty<DuplicateGroup>();

        // Reading a time out of a file's header is cheap next to decoding frames, so it is
        // the filter that runs first; it decides nothing about what the picture shows.
        var timed = new List<DuplicateFile>();
        int done = 0;
        foreach (var file in candidates)
        {
            ct.ThrowIfCancellationRequested();
            progress?.Report(new DuplicateProgress("Reading lengths", ++done, candidates.Count));
            double seconds;
            try { seconds = await _ffmpeg.GetDurationAsync(file.Path); }
            catch (Exception ex) { Diagnostics.Swallowed("DuplicateScan.NearDuration", ex); continue; }
            // A file whose time reads as zero or less is dropped, as is one whose read throws.
            if (seconds > 0) timed.Add(new DuplicateFile(file.Path, file.Bytes, seconds, false));
        }

        var groups = new List<DuplicateGroup>();
        var placed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Caches prints across seeds so a file that is checked against several seeds is decoded
        // only once. A failed print is not cached and is tried again the next time it is asked
        // for.
        var prints = new Dictionary<string, ulong[]>(StringComparer.OrdinalIgnoreCase);
        int probed = 0;

        async Task<ulong[]?> FramePrintAsync(DuplicateFile target)
        {
            if (prints.TryGetValue(target.Path, out var cached)) return cached;
            var fresh = await FingerprintAsync(target, ct);
            if (fresh != null) prints[target.Path] = fresh;
            return fresh;
        }

        // Start from the largest unclaimed file: that is the copy worth keeping, so when the
        // same footage turns up twice each group is named by its best member rather than by
        // whichever file sorted first.
        foreach (var file in timed.OrderByDescending(f => f.Bytes))
        {
            // The counter also advances for files that are skipped, so the bar reaches
            // timed.Count.
            progress?.Report(new DuplicateProgress("Checking frames", ++probed, timed.Count));
            if (placed.Contains(file.Path)) continue;

            // The list includes the seed itself, since it is Near its own size with zero time
            // difference, so a count below 2 means there is no other candidate.
            var candidatesHere = timed.Where(other =>
                !placed.Contains(other.Path) && Near(file.Bytes, other.Bytes)
                && Math.Abs(file.Seconds - other.Seconds) <= NearDurationSeconds).ToList();
            if (candidatesHere.Count < 2) continue;

            var print = await FramePrintAsync(file);
            if (print == null) continue;

            var set = new List<DuplicateFile> { file };
            foreach (var other in candidatesHere.Where(o => o.Path != file.Path))
            {
                ct.ThrowIfCancellationRequested();
                var otherPrint = await FramePrintAsync(other);
                // Each candidate is compared only with the seed's print and not with the other
                // members. At 97 percent, up to 8 of the 256 bits may differ: 248 of 256 is
                // 96.875, which rounds to 97.
                if (otherPrint != null && Similarity(print, otherPrint) >= NearFrameThreshold)
                    set.Add(other);
            }

            if (set.Count < 2) continue;
            // Members are claimed only once a group has formed, so a seed that matched nothing
            // stays free to join a later group.
            foreach (var f in set) placed.Add(f.Path);
            // Groups get a fixed score of 99 rather than their measured similarity.
            groups.Add(new DuplicateGroup(DuplicateKind.NearIdentical, Ordered(set), 99));
        }
        return groups;
    }

    // Frames of one recording drawn at different sizes agree this closely. A different
    // part of the same source does not come near it.
    private const int NearFrameThreshold = 97;

    // True for files close enough in size to be the same footage.
    internal static bool Near(long a, long b)
    {
        // For example, at 1,000,000,000 bytes the allowance is 500,000 bytes. At 100,000,000 bytes
        // the share would be 50,000, so the 65,536-byte floor applies instead.
        long allowed = Math.Max(SizeToleranceFloor, (long)(Math.Max(a, b) * SizeTolerance));
        return Math.Abs(a - b) <= allowed;
    }

    // Finds the same recording at more than one size. A re-encode cannot be matched by hashing
    // because no two encodes share a byte, so the picture itself is what gets fingerprinted:
    // four frames spread over each of the candidate files, compared bit by bit. Files are only
    // brought together when their playing times already look alike and their frames agree.
    public async Task<IReadOnlyList<DuplicateGroup>> FindSameFootageAsync(
        IReadOnlyList<string> files, IProgress<DuplicateProgress>? progress = null,
        CancellationToken ct = default)
    {
        // Only files with a readable playing time can be compared.
        var described = new List<DuplicateFile>();
        // Progress here counts every input path, including files that are later skipped.
        int done = 0;
        foreach (var path in files)
        {
            ct.ThrowIfCancellationRequested();
            progress?.Report(new DuplicateProgress("Timing the rest", ++done, files.Count));
            var info = TryDescribe(path);
            if (info == null) continue;
            double seconds;
            try { seconds = await _ffmpeg.GetDurationAsync(path); }
            catch (Exception ex) { Diagnostics.Swallowed("DuplicateScan.Duration", ex); continue; }
            if (seconds > 0) described.Add(new DuplicateFile(path, info.Bytes, seconds, false));
        }

        // Nothing to compare against before four frames of every file in a neighbourhood have
        // been fingerprinted, so grouping is done on cheap numbers first and only the handful
        // of files whose length falls within moments of another get decoded.
        var neighbourhoods = new List<List<DuplicateFile>>();
        // Files are walked in order of length, and each file is compared with the last file added
        // to the current neighbourhood.
        foreach (var file in described.OrderBy(f => f.Seconds))
        {
            var last = neighbourhoods.LastOrDefault();
            if (last != null && Math.Abs(last[^1].Seconds - file.Seconds) <= DurationToleranceSeconds)
                last.Add(file);
            else
                neighbourhoods.Add([file]);
        }
        var toCompare = neighbourhoods.Where(b => b.Count > 1).ToList();
        // The total number of files to fingerprint, used as the progress denominator for the frame
        // stage.
        int toFingerprint = toCompare.Sum(b => b.Count);

        var groups = new List<DuplicateGroup>();
        // The counter is reused for the second stage, with its own total.
        done = 0;
        foreach (var bucket in toCompare)
        {
            ct.ThrowIfCancellationRequested();
            var prints = new List<(DuplicateFile File, ulong[] Print)>();
            foreach (var file in bucket)
            {
                ct.ThrowIfCancellationRequested();
                progress?.Report(new DuplicateProgress("Comparing footage", ++done, toFingerprint));
                var print = await FingerprintAsync(file, ct);
                if (print != null) prints.Add((file, print));
            }

            // Each file joins the first group it agrees with closely enough, or seeds a new one.
            var gathered = new List<(List<DuplicateFile> Files, ulong[] Print, List<int> Shares)>();
            foreach (var (file, print) in prints)
            {
                // Each file is matched against each group's first print only. At 92 percent, up to
                // 21 of 256 bits may differ, because 235/256 is 91.8, which rounds to 92.
                var home = gathered.FirstOrDefault(g => Similarity(g.Print, print) >= SimilarityThreshold);
                // A default tuple has null Files, which means no group was close enough.
                if (home.Files == null) gathered.Add(([file], print, []));
                else { home.Shares.Add(Similarity(home.Print, print)); home.Files.Add(file); }
            }

            // A group's score is its weakest member's agreement with the seed, and only groups
            // with two or more files are returned.
            groups.AddRange(gathered.Where(g => g.Files.Count > 1).Select(g =>
                new DuplicateGroup(DuplicateKind.SameFootage, Ordered(g.Files),
                    g.Shares.Count > 0 ? g.Shares.Min() : SimilarityThreshold)));
        }
        return groups;
    }

    // Biggest file first: it is the one to keep, and it leads each group of copies.
    private static IReadOnlyList<DuplicateFile> Ordered(IEnumerable<DuplicateFile> files)
        => files.OrderByDescending(f => f.Bytes).ThenBy(f => f.Path).ToList();

    /// <summary>
    /// Returns null for a path that does not exist or cannot be inspected, and records the
    /// exception. The playing time is left at 0 for callers to fill in.
    /// </summary>
    private static DuplicateFile? TryDescribe(string path)
    {
        try
        {
            var info = new FileInfo(path);
            return info.Exists ? new DuplicateFile(path, info.Length, 0, false) : null;
        }
        catch (Exception ex) { Diagnostics.Swallowed("DuplicateScan.Describe", ex); return null; }
    }

    // Size, then the first and last 64 KB, then a full read only for the survivors. Hashing
    // every byte of every video in a folder would drag a whole collection off the disk for
    // answers it rarely needs.
    private static string? EdgeHash(string path)
    {
        try
        {
            using var stream = File.OpenRead(path);
            using var sha = SHA256.Create();
            // A file shorter than 64 KB is read whole here.
            var head = new byte[(int)Math.Min(EdgeBytes, stream.Length)];
            stream.ReadExactly(head);
            sha.TransformBlock(head, 0, head.Length, null, 0);
            // The tail is added only past 128 KB so that it cannot overlap the head. For a file of
            // 128 KB or less, only the first 64 KB is hashed, and the full hash settles the rest.
            if (stream.Length > EdgeBytes * 2)
            {
                stream.Seek(-EdgeBytes, SeekOrigin.End);
                var tail = new byte[EdgeBytes];
                stream.ReadExactly(tail);
                sha.TransformBlock(tail, 0, tail.Length, null, 0);
            }
            // Closing the transform with an empty block makes Hash available after the incremental
            // blocks above.
            sha.TransformFinalBlock([], 0, 0);
            return Convert.ToHexString(sha.Hash!);
        }
        catch (Exception ex) { Diagnostics.Swallowed("DuplicateScan.EdgeHash", ex); return null; }
    }

    /// <summary>
    /// Reads the whole file through SHA-256 and returns uppercase hex, or null when the read fails.
    /// </summary>
    private static string? FullHash(string path)
    {
        try
        {
            using var stream = File.OpenRead(path);
            using var sha = SHA256.Create();
            return Convert.ToHexString(sha.ComputeHash(stream));
        }
        catch (Exception ex) { Diagnostics.Swallowed("DuplicateScan.FullHash", ex); return null; }
    }

    // A file with no decodable video stream has no fingerprint and simply never matches.
    private async Task<ulong[]?> FingerprintAsync(DuplicateFile file, CancellationToken ct)
    {
        try
        {
            // One 64-bit hash per sample point, so a print holds four values and 256 bits in all.
            var print = new ulong[SamplePoints.Length];
            for (int i = 0; i < SamplePoints.Length; i++)
            {
                // Sample times scale with length. For a 100-second file they fall at 15, 35, 55
                // and 75 seconds.
                var at = file.Seconds * SamplePoints[i];
                var pixels = await _ffmpeg.GreyThumbnailAsync(file.Path, at, 8, ct);
                // A single missing or short frame discards the whole print, so a partial print is
                // never compared.
                if (pixels == null || pixels.Length < 64) return null;
                print[i] = AverageHash(pixels);
            }
            return print;
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { Diagnostics.Swallowed("DuplicateScan.Fingerprint", ex); return null; }
    }

    // One bit per pixel, lit where the pixel is brighter than the frame's own average.
    // Using the frame's mean rather than a fixed level keeps this working across another
    // encode's gamma shifts, which would push every pixel to one side of a hard threshold.
    internal static ulong AverageHash(byte[] pixels)
    {
        // Only the first 64 bytes are used, which is one 8-by-8 greyscale frame.
        double mean = pixels.Take(64).Sum(p => (int)p) / 64.0;
        ulong hash = 0;
        for (int i = 0; i < 64; i++)
            if (pixels[i] > mean) hash |= 1UL << i;
        return hash;
    }

    // Percentage of matching bits across a set of prints taken at the same points. Fingerprints
    // of footage that was never the same scatter toward 50, because the baselines are each
    // frame's own mean.
    // Only called where the two prints cover the same sample points, which
    // footage-grouped files always do.
    internal static int Similarity(ulong[] a, ulong[] b)
    {
        // Prints of different lengths, or empty prints, score 0 and so never reach any threshold.
        if (a.Length == 0 || a.Length != b.Length) return 0;
        int agreement = 0;
        for (int i = 0; i < a.Length; i++)
            agreement += 64 - BitOperations.PopCount(a[i] ^ b[i]);
        // Each print holds 64 bits per sample. For two four-sample prints differing in 10 bits,
        // 246 of 256 agree, and 96.09 rounds to 96.
        return (int)Math.Round(agreement * 100.0 / (a.Length * 64));
    }

    // 15% in, not from the opening frames: a near-black fade-in wipes a print out if the
    // first one happens to land inside it.
    private static readonly double[] SamplePoints = { 0.15, 0.35, 0.55, 0.75 };

    // Lists the files of the chosen kinds under a folder, sorted by path.
    public static IReadOnlyList<string> FindFiles(
        string folder, bool recursive, CancellationToken ct = default,
        FileKinds kinds = FileKinds.Videos)
    {
        var result = new List<string>();
        // Asking for no kinds returns an empty list without touching the disk.
        if (kinds == FileKinds.None) return result;

        // The walk uses an explicit stack rather than recursion, so deep trees do not add call
        // depth.
        var pending = new Stack<string>();
        pending.Push(folder);
        while (pending.Count > 0)
        {
            ct.ThrowIfCancellationRequested();
            var dir = pending.Pop();
            // A folder that fails to list is skipped along with its subfolders. Files it had
            // already yielded stay in the result.
            try
            {
                foreach (var file in Directory.EnumerateFiles(dir))
                    if (Wanted(file, kinds)) result.Add(file);
                if (recursive)
                    foreach (var sub in Directory.EnumerateDirectories(dir))
                        pending.Push(sub);
            }
            catch (Exception ex) { Diagnostics.Swallowed("DuplicateScan.Walk", ex); }
        }
        // The sort makes the output independent of the stack's visiting order.
        result.Sort(StringComparer.OrdinalIgnoreCase);
        return result;
    }

    // Folders that share a name, whatever is inside them.
    public static IReadOnlyList<DuplicateGroup> FindFoldersByName(
        string folder, bool recursive, CancellationToken ct = default)
    {
        // Names are compared case-insensitively, so folders that differ only in letter case are
        // grouped together.
        var byName = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        var pending = new Stack<string>();
        pending.Push(folder);
        while (pending.Count > 0)
        {
            ct.ThrowIfCancellationRequested();
            var dir = pending.Pop();
            try
            {
                foreach (var sub in Directory.EnumerateDirectories(dir))
                {
                    // Only subfolders are recorded, so the starting folder itself never joins a
                    // group.
                    var name = Path.GetFileName(sub);
                    if (!byName.TryGetValue(name, out var paths)) byName[name] = paths = [];
                    paths.Add(sub);
                    if (recursive) pending.Push(sub);
                }
            }
            catch (Exception ex) { Diagnostics.Swallowed("DuplicateScan.Folders", ex); }
        }

        var groups = new List<DuplicateGroup>();
        // Groups come out ordered by folder name, and each group's paths are sorted.
        foreach (var pair in byName.OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase))
        {
            if (pair.Value.Count < 2) continue;
            pair.Value.Sort(StringComparer.OrdinalIgnoreCase);
            // Folders carry no size or time, so each member is recorded with 0 bytes and 0 seconds
            // and the group scores 100.
            groups.Add(new DuplicateGroup(DuplicateKind.SameName,
                pair.Value.Select(p => new DuplicateFile(p, 0, 0, isFolder: true)).ToList(),
                confidence: 100));
        }
        return groups;
    }

    // Everything is anything. The named kinds are the catalogue's categories,
    // so a file counts under the same buttons the rest of the window sorts with.
    private static bool Wanted(string path, FileKinds kinds)
    {
        // Everything short-circuits, so files outside every category are still included.
        if (kinds.HasFlag(FileKinds.Everything)) return true;
        // A category with no matching flag, or any other category, excludes the file.
        return FileCategories.Of(path) switch
        {
            Services.FileCategory.Videos => kinds.HasFlag(FileKinds.Videos),
            Services.FileCategory.Images => kinds.HasFlag(FileKinds.Images),
            Services.FileCategory.Audio => kinds.HasFlag(FileKinds.Audio),
            Services.FileCategory.Documents => kinds.HasFlag(FileKinds.Documents),
            Services.FileCategory.Executables => kinds.HasFlag(FileKinds.Executables),
            _ => false,
        };
    }
}
