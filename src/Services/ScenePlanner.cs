/*
 * Plans and carries out the renaming of a folder's pictures as sets of consecutive,
 * similar-looking shots. Plan collects the image files and reads a grey grid and a date for each.
 * It orders them by date, then scores each picture against a rolling average of the ones before
 * it. A cut read off those scores decides where new sets begin, and Name fills in each picture's
 * new name. The window edits the resulting ScenePlan, and Renumber must follow any regrouping so
 * numbers and names agree. Apply then moves the checked pictures in two passes, first to temporary
 * names and then to the names Name assigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using MpcHcVideoEditor.Helpers;

namespace MpcHcVideoEditor.Services;

/// <summary>
/// One picture inside a set, and the name it will wear if the set is worked. A picture knows nothing
/// about its own set; ownership lives on <see cref="Scene"/>.
/// </summary>
public sealed class ScenePhoto : INotifyPropertyChanged
{
    public ScenePhoto(string path) => Path = path;

    public string Path { get; }
    public string Name => System.IO.Path.GetFileName(Path);
    /// <summary>The shell's icon for the file.</summary>
    public ImageSource? Icon => ShellIcons.For(Path, false);

    /// <summary>Just the new leaf name. Where it lands is the set's business.</summary>
    private string _newName = "";
    /// <summary>
    /// Only the leaf is stored here. Apply joins it to the plan folder, the set's subfolder or the
    /// picture's current directory.
    /// </summary>
    public string NewName { get => _newName; set { _newName = value; Changed(nameof(NewName)); } }

    /// <summary>What the row shows — the leaf, or, when a run sorts into <c>Set 01\…</c>, the path beneath.</summary>
    private string _shown = "";
    public string Shown { get => _shown; set { _shown = value; Changed(nameof(Shown)); } }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void Changed(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}

/// <summary>
/// One set of consecutive pictures the planner thinks belongs together, and how sure it is of that.
/// </summary>
public sealed class Scene : INotifyPropertyChanged
{
    /// <summary>
    /// The photos are copied into an observable collection whose changes raise Heading, so the
    /// picture count in the heading follows additions and removals.
    /// </summary>
    public Scene(int number, IEnumerable<ScenePhoto> photos, int certainty)
    {
        _number = number;
        _certainty = certainty;
        Photos = new ObservableCollection<ScenePhoto>(photos);
        Photos.CollectionChanged += (_, _) => Changed(nameof(Heading));
    }

    /// <summary>
    /// CertaintyShown is built from Certainty, IsYours and IsDone, so each of these three setters
    /// raises it as well as its own name.
    /// </summary>
    public int Certainty { get => _certainty; set { _certainty = value; Changed(nameof(Certainty)); Changed(nameof(CertaintyShown)); } }
    public bool IsYours { get => _isYours; set { _isYours = value; Changed(nameof(IsYours)); Changed(nameof(CertaintyShown)); } }
    public bool IsDone { get => _isDone; set { _isDone = value; Changed(nameof(IsDone)); Changed(nameof(CanRun)); Changed(nameof(CertaintyShown)); } }
    public bool CanRun => !IsDone;
    /// <summary>
    /// Done takes precedence over "set by you", which takes precedence over the percentage. A
    /// certainty of 0, as a single-picture set gets, shows nothing.
    /// </summary>
    public string CertaintyShown => IsDone ? "done" : IsYours ? "set by you" : Certainty > 0 ? $"{Certainty}% sure" : "";
    private int _certainty;
    private bool _isYours;
    private bool _isDone;

    /// <summary>
    /// Heading and FolderName both embed the number, so both are raised here.
    /// </summary>
    public int Number { get => _number; set { _number = value; Changed(nameof(Number)); Changed(nameof(Heading)); Changed(nameof(FolderName)); } }
    private int _number;

    public ObservableCollection<ScenePhoto> Photos { get; }

    public bool IsChecked { get => _isChecked; set { _isChecked = value; Changed(nameof(IsChecked)); } }
    private bool _isChecked = true; // a set is run unless someone has decided otherwise

    /// <summary>Whether this set's pictures are moved into their own subfolder rather than renamed in place.</summary>
    public bool MovesToFolder { get; init; }
    public string RunLabel => MovesToFolder ? "Move this set now" : "Rename this set now";

    public bool IsExpanded { get => _isExpanded; set { _isExpanded = value; Changed(nameof(IsExpanded)); Changed(nameof(FoldGlyph)); } }
    /// <summary>The fold chevron shown on the row.</summary>
    public string FoldGlyph => IsExpanded ? "▾" : "▸";
    private bool _isExpanded = true;

    /// <summary>
    /// Two-digit padding: number 2 gives "Set 02", while 123 stays "Set 123".
    /// </summary>
    public string FolderName => $"Set {Number:00}";
    public string Heading => $"Set {Number:00}  ·  {Photos.Count} picture(s)";

    public event PropertyChangedEventHandler? PropertyChanged;
    private void Changed(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}

/// <summary>The window's working state.</summary>
public sealed class ScenePlan
{
    public ScenePlan(string folder, IEnumerable<Scene> scenes, int skipped, bool intoFolders)
    {
        Folder = folder;
        Scenes = new ObservableCollection<Scene>(scenes);
        Skipped = skipped;
        IntoFolders = intoFolders;
    }

    public string Folder { get; }
    public ObservableCollection<Scene> Scenes { get; }
    public int Skipped { get; }
    public int JoinCount { get; init; }
    /// <summary>The percentage each join is worth — one share of the whole run.</summary>
    public double Step => JoinCount <= 0 ? 1 : 100.0 / JoinCount;

    public bool IntoFolders { get; }

    /// <summary>The whole run renamed in one numbered sequence rather than set by set.</summary>
    public bool Sequential { get; init; }

    /// <summary>The number of sets, and the certainty of the judged ones weighted by their picture count.</summary>
    public string OverallCertainty
    {
        get
        {
            // Only sets with a certainty above zero count, so single-picture sets do not pull the
            // average down.
            var judged = Scenes.Where(s => s.Certainty > 0).ToList();
            if (judged.Count == 0) return $"{Scenes.Count:N0} sets";
            int pictures = judged.Sum(s => s.Photos.Count);
            // The sum is kept in a long, and the final division is integer division. For example,
            // a 90% set of 4 pictures and a 60% set of 2 give (360 + 120) / 6 = 80.
            long weighted = judged.Sum(s => (long)s.Certainty * s.Photos.Count);
            return $"{Scenes.Count:N0} sets  ·  {weighted / pictures}% sure overall";
        }
    }
}

/// <summary>What "Rename them" actually changed, picture by picture.</summary>
public sealed record SceneResult(int Renamed, IReadOnlyList<string> Failures);

/// <summary>
/// Splits a folder of pictures into sets of consecutive, similar-looking ones, and renames them.
/// </summary>
public static class SceneSorter
{
    /// <summary>
    /// Sensitivity runs from 0 to 100, and the same 100 is the top of the similarity scale that
    /// Alike returns.
    /// </summary>
    public const double DefaultSensitivity = 35;
    public const double LoosestSensitivity = 0;
    public const double TightestSensitivity = 100;

    // How many of the most recent pictures the rolling reference is averaged over.
    private const int LookBack = 8;

    /// <summary>Walks the photos in order and says which of them begin a new set. Never writes anything.</summary>
    public static ScenePlan Plan(string folder, bool recursive, double sensitivity,
                                 bool intoFolders = false, int offset = 0, bool sequential = false,
                                 IProgress<(int Done, int Total)>? progress = null,
                                 CancellationToken ct = default)
    {
        // Read the dates first and put the pictures in the order they were shot — by the recorded date
        // where there is one and by file time otherwise.
        var paths = Pictures(folder, recursive, ct);
        var probed = new List<(string Path, byte[] Grey, DateTime Taken)>();
        int unreadable = 0;
        for (int i = 0; i < paths.Count; i++)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                var probe = ImageConversionService.Probe(paths[i], SceneSorter.LookBack);
                // When the probe reports no capture date, the file's last-write time stands in, so
                // every picture gets a sort key.
                probed.Add((paths[i], probe.Grey, probe.TakenAt ?? File.GetLastWriteTime(paths[i])));
            }
            catch (Exception ex)
            {
                // An unreadable picture is counted into the plan's Skipped total rather than
                // ending the run.
                Diagnostics.Swallowed("SceneSort.Read", ex);
                unreadable++;
            }
            // Progress is reported for every path, failed ones included, so Done reaches Total.
            progress?.Report((i + 1, paths.Count));
        }
        // Pictures with equal timestamps fall back to case-insensitive path order, which keeps the
        // sequence stable between runs.
        var prints = probed.OrderBy(p => p.Taken).ThenBy(p => p.Path, StringComparer.OrdinalIgnoreCase)
                           .Select(p => (p.Path, p.Grey)).ToList();
        if (prints.Count == 0) return new ScenePlan(folder, Array.Empty<Scene>(), unreadable, intoFolders);

        // joins[i] scores prints[i + 1] against the pictures before it, so there is one join fewer
        // than there are pictures.
        var joins = Joins(prints);
        double cut = Cut(joins, sensitivity);

        // A picture belongs to the set it opens, the first of all of them to the very first. The starts
        // are kept as a list so an offset can move them before the sets are built.
        var starts = new List<int> { 0 };
        // Only a join strictly below the cut opens a set. For example, joins [80, 30, 75] with a
        // cut of 75 give starts {0, 2}: 30 opens a set, and 75 does not.
        for (int i = 1; i < prints.Count; i++)
            if (joins[i - 1] < cut) starts.Add(i);
        Shift(starts, offset, prints.Count);

        var scenes = new List<Scene>();
        for (int s = 0; s < starts.Count; s++)
        {
            // A set runs up to the next start, or to the end for the last set.
            int from = starts[s], to = s + 1 < starts.Count ? starts[s + 1] : prints.Count;
            var members = new List<string>();
            for (int i = from; i < to; i++) members.Add(prints[i].Path);
            var within = new List<double>();
            // joins[i] links pictures i and i + 1, so only links with both ends in the set are
            // collected. A single-picture set collects none.
            for (int i = from; i + 1 < to; i++) within.Add(joins[i]);
            scenes.Add(Build(s + 1, members, intoFolders, within, cut));
        }
        // JoinCount is carried over so the plan's Step can be computed.
        var plan = new ScenePlan(folder, scenes, unreadable, intoFolders) { JoinCount = joins.Length, Sequential = sequential };
        Name(plan);
        return plan;
    }

    /// <summary>"Rename them": every checked picture is first moved to a temporary name, then all of them to their new names.</summary>
    public static SceneResult Apply(ScenePlan plan,
                                    IProgress<(int Done, string Name)>? progress = null,
                                    CancellationToken ct = default)
    {
        var staged = new List<(string From, string To)>();
        var failures = new List<string>();
        int done = 0;

        // Only checked sets take part. The pairs are listed up front, before any file is moved.
        foreach (var (scene, photo) in plan.Scenes.Where(s => s.IsChecked)
                                                  .SelectMany(s => s.Photos.Select(p => (Scene: s, Photo: p))).ToList())
        {
            // A cancel ends the staging only: the pictures already staged still get their new
            // names in the second pass below, so none is left under a temporary name.
            if (ct.IsCancellationRequested) break;
            try
            {
                // placedIn is the picture's current directory, falling back to the plan folder
                // when it has none.
                string placedIn = Path.GetDirectoryName(photo.Path) ?? plan.Folder;
                // A sequential run's pictures all come down onto the folder itself, in order, and never wear a "Set 02" folder;
                // every other run either keeps its sets where the files already are or files each into its own subfolder.
                string folder = plan.Sequential ? plan.Folder
                              : plan.IntoFolders ? Path.Combine(plan.Folder, scene.FolderName) : placedIn;
                // The subfolder is created only when sets are filed into folders and the run is
                // not sequential.
                if (plan.IntoFolders && !plan.Sequential) Directory.CreateDirectory(folder);

                // Staging every picture under a unique temporary name first means that a new name
                // matching another picture's current name cannot clash mid-run, as when two
                // pictures swap names.
                string step = Path.Combine(placedIn, Guid.NewGuid().ToString("N") + ".sorting");
                File.Move(photo.Path, step);
                // A picture whose first move fails is never staged and keeps its original name.
                staged.Add((step, Path.Combine(folder, photo.NewName)));
            }
            catch (Exception ex) { failures.Add($"{photo.Name} — {ex.Message}"); }
            // The counter advances for failed pictures as well, so progress always reaches the
            // number of pictures processed.
            progress?.Report((++done, photo.Name));
        }

        int renamed = 0;
        foreach (var (from, to) in staged)
        {
            // Free steps around any existing file. If this second move fails, the picture stays
            // under its temporary .sorting name and the failure is recorded.
            try { File.Move(from, Free(to)); renamed++; }
            catch (Exception ex) { failures.Add($"{Path.GetFileName(to)} — {ex.Message}"); }
        }
        // Renamed counts only second-pass successes. Failures from both passes are reported
        // together.
        return new SceneResult(renamed, failures);
    }

    /// <summary>The same plan narrowed to one set, so the same renamer can run just that set.</summary>
    public static ScenePlan Only(ScenePlan plan, Scene scene) =>
        new(plan.Folder, new[] { scene }, 0, plan.IntoFolders) { Sequential = plan.Sequential };

    /// <summary>The set that holds a given picture.</summary>
    public static Scene? Holding(ScenePlan plan, ScenePhoto photo) => plan.Scenes.FirstOrDefault(s => s.Photos.Contains(photo));

    /// <summary>Drops emptied sets and numbers the rest again after pictures have been moved between them, then renames the pictures to match.</summary>
    public static void Renumber(ScenePlan plan)
    {
        // The empty sets are listed first and removed afterwards, so the collection is not changed
        // while it is being enumerated.
        foreach (var empty in plan.Scenes.Where(s => s.Photos.Count == 0).ToList()) plan.Scenes.Remove(empty);
        // Sets are numbered 1, 2, 3 in their current order. Each Number setter refreshes that
        // set's heading and folder name.
        for (int i = 0; i < plan.Scenes.Count; i++) plan.Scenes[i].Number = i + 1;
        // The names are recomputed so every leaf follows the new set numbers and positions.
        Name(plan);
    }

    // -- internals --------------------------------------------------------------------------------

    private static void Name(ScenePlan plan)
    {
        int total = plan.Scenes.Sum(s => s.Photos.Count);
        // The padding is at least three digits and grows with the total. For example, 1234
        // pictures give "0000", so the first picture becomes 0001.
        string digits = new('0', Math.Max(3, total.ToString().Length)); // padding for one sequence across every set
        int n = 0;
        foreach (var scene in plan.Scenes)
        {
            for (int i = 0; i < scene.Photos.Count; i++)
            {
                var photo = scene.Photos[i];
                string ext = Path.GetExtension(photo.Path);
                if (plan.Sequential)
                {
                    // In a sequential run, n keeps counting across set boundaries, so the
                    // numbering follows set order, then position within the set.
                    string name = (++n).ToString(digits) + ext;
                    photo.NewName = name; photo.Shown = name;
                }
                else
                {
                    // set-02_005.tif: the set, then the picture's place in it.
                    string leaf = $"set-{scene.Number:00}_{i + 1:000}{ext}";
                    photo.NewName = leaf;
                    // Shown includes the subfolder only when sets go into folders, which matches
                    // where Apply places the file.
                    photo.Shown = plan.IntoFolders ? Path.Combine(scene.FolderName, leaf) : leaf;
                }
            }
        }
    }

    private static Scene Build(int number, IReadOnlyList<string> paths, bool intoFolders,
                               IReadOnlyList<double> joins, double threshold) =>
        new(number, paths.Select(p => new ScenePhoto(p)), Certainty(joins, threshold)) { MovesToFolder = intoFolders };

    /// <summary>A set's certainty follows the weakest of the joins inside it.</summary>
    private static int Certainty(IReadOnlyList<double> joins, double threshold)
    {
        if (joins.Count == 0) return 0; // a singleton is a guess about its neighbours, not a measurement of itself
        // room is the distance from the threshold to 100, kept at 1 or more so the division below
        // cannot be by zero.
        double room = Math.Max(1, TightestSensitivity - threshold);
        // The weakest join's lead over the threshold is rescaled onto 0–100. With a threshold of
        // 60 and a weakest join of 80, room is 40 and margin is 50, giving 40 + round(27.5) = 68.
        double margin = (joins.Min() - threshold) * TightestSensitivity / room;
        // A weakest join at or below the threshold gives 40. The result never leaves the range 1
        // to 95.
        return Math.Clamp(40 + (int)Math.Round(Math.Max(0, margin) * 0.55), 1, 95);
    }

    /// <summary>Moves every boundary by <paramref name="offset"/> pictures, holding the one at the very top in place.</summary>
    private static void Shift(List<int> starts, int offset, int total)
    {
        // Zero offset, or a single set, leaves nothing to move.
        if (offset == 0 || starts.Count < 2) return;
        var moved = new List<int> { 0 };
        for (int i = 1; i < starts.Count; i++)
        {
            int at = starts[i] + offset;
            // A moved start is kept only if it lies after the last kept start and before the end.
            // With starts {0, 3, 5}, a total of 6 and an offset of 2, the result is {0, 5}.
            if (at > moved[^1] && at < total) moved.Add(at);
        }
        starts.Clear(); starts.AddRange(moved);
    }

    private static double[] Joins(IReadOnlyList<(string Path, byte[] Grey)> prints)
    {
        if (prints.Count < 2) return Array.Empty<double>();
        var joins = new double[prints.Count - 1];
        // The rolling average is sized from the first picture's grid.
        var memory = new Rolling(prints[0].Grey.Length);
        memory.Add(prints[0].Grey);
        for (int i = 1; i < prints.Count; i++)
        {
            // Each picture is compared with the average taken before it is added, so it is
            // measured against up to LookBack earlier pictures.
            joins[i - 1] = Alike(memory.Reference, prints[i].Grey);
            memory.Add(prints[i].Grey);
        }
        return joins;
    }

    /// <summary>The cut is read off the measured joins: the sensitivity picks a position among them in
    /// sorted order, so a boundary always falls on a value that was actually measured.</summary>
    private static double Cut(double[] joins, double sensitivity)
    {
        // With no joins there is nothing to cut.
        if (joins.Length == 0) return 0;
        var sorted = (double[])joins.Clone();
        Array.Sort(sorted);
        if (sensitivity <= 0) return sorted[0];                       // one picture to a set
        if (sensitivity >= TightestSensitivity) return sorted[^1] + 1; // no boundaries at all
        // The position scales with sensitivity. At 35 with 20 joins, n is 7, so the cut is the
        // eighth-smallest join and at most seven joins fall strictly below it.
        int n = (int)Math.Floor(sensitivity / TightestSensitivity * sorted.Length);
        return sorted[Math.Clamp(n, 0, sorted.Length - 1)];
    }

    /// <summary>0–100: how alike two greyscale grids are, from their correlation over the whole frame.</summary>
    internal static double Alike(byte[] a, byte[] b)
    {
        // Empty grids, or grids of different sizes, score 0.
        if (a.Length == 0 || a.Length != b.Length) return 0;

        double meanA = 0, meanB = 0;
        for (int i = 0; i < a.Length; i++) { meanA += a[i]; meanB += b[i]; }
        meanA /= a.Length; meanB /= b.Length;
        double cross = 0, varianceA = 0, varianceB = 0;
        for (int i = 0; i < a.Length; i++)
        {
            double da = a[i] - meanA, db = b[i] - meanB;
            // These are the covariance and the two variances, each left unnormalised, since the
            // normalisation cancels in the ratio below.
            cross += da * db; varianceA += da * da; varianceB += db * db;
        }

        // A flat frame has nothing to correlate: two flat frames are compared by brightness alone,
        // a flat frame and a textured one count as not alike.
        if (varianceA <= 1e-9 || varianceB <= 1e-9)
        {
            if (varianceA > 1e-9 || varianceB > 1e-9) return 0;
            // For example, flat frames with means 100 and 151 score 100 − 51 / 255 × 100 = 80.
            return TightestSensitivity - Math.Abs(meanA - meanB) / 255 * TightestSensitivity;
        }

        // The correlation, from −1 to 1, is mapped onto 0–100. A correlation of 0 gives 50, and
        // 0.6 gives 80.
        return Math.Clamp((cross / Math.Sqrt(varianceA * varianceB) + 1) / 2 * TightestSensitivity, 0, TightestSensitivity);
    }

    /// <summary>A running average of the last <see cref="LookBack"/> grids, used as the reference each new picture is compared to.</summary>
    private sealed class Rolling
    {
        /// <summary>
        /// _total holds the per-cell sum of the grids currently in the window.
        /// </summary>
        private readonly double[] _total;
        private readonly Queue<byte[]> _window = new();
        /// <summary>
        /// Reference refills and returns this same array on every read, so a caller's copy changes
        /// at the next read.
        /// </summary>
        private readonly byte[] _reference;
        public Rolling(int cells) { _total = new double[cells]; _reference = new byte[cells]; }
        public void Add(byte[] grid)
        {
            for (int i = 0; i < _total.Length; i++) _total[i] += grid[i];
            _window.Enqueue(grid);
            // Once the window holds more than LookBack grids, the oldest is dequeued and
            // subtracted, so the total covers the last LookBack grids.
            if (_window.Count <= LookBack) return;
            var retired = _window.Dequeue();
            for (int i = 0; i < _total.Length; i++) _total[i] -= retired[i];
        }
        public byte[] Reference
        {
            get
            {
                // An empty window yields an all-zero reference instead of a division by zero.
                int count = Math.Max(1, _window.Count);
                for (int i = 0; i < _total.Length; i++) _reference[i] = (byte)Math.Clamp(_total[i] / count, 0, 255);
                return _reference;
            }
        }
    }

    private static IReadOnlyList<string> Pictures(string folder, bool recursive, CancellationToken ct)
    {
        var found = new List<string>();
        if (!Directory.Exists(folder)) return found;
        // The folders are walked with an explicit stack rather than recursion. Subfolders are
        // pushed only when recursive is set.
        var pending = new Stack<string>(new[] { folder });
        while (pending.Count > 0)
        {
            ct.ThrowIfCancellationRequested();
            string current = pending.Pop();
            try
            {
                foreach (string file in Directory.EnumerateFiles(current))
                    if (FileCategories.Of(file) == MediaKind.Image) found.Add(file);
                if (recursive)
                    foreach (string sub in Directory.EnumerateDirectories(current)) pending.Push(sub);
            }
            catch (Exception ex)
            {
                Diagnostics.Swallowed("SceneSort.Walk", ex); // a protected folder isn't fatal
            }
        }
        // This order only fixes the sequence in which files are probed. Plan reorders the pictures
        // by date.
        found.Sort(StringComparer.OrdinalIgnoreCase);
        return found;
    }

    /// <summary>The given path if nothing is there yet, otherwise the first free "name (n).ext" beside it.</summary>
    private static string Free(string path)
    {
        if (!File.Exists(path)) return path;
        string dir = Path.GetDirectoryName(path) ?? "";
        string stem = Path.GetFileNameWithoutExtension(path), ext = Path.GetExtension(path);
        // The suffixes start at 2. For example, if "a.jpg" exists, "a (2).jpg" is tried, then "a
        // (3).jpg", and so on.
        for (int n = 2; n < 100_000; n++)
        {
            string candidate = Path.Combine(dir, $"{stem} ({n}){ext}");
            if (!File.Exists(candidate)) return candidate;
        }
        // If every suffix is taken, the occupied path comes back, and the move that follows fails
        // and is recorded.
        return path;
    }
}
