/*
 * Runs a duplicate scan over one folder and lets the user act on what it finds. Scan_Click first
 * lays out a numbered checklist, then awaits each pass in order through Step. Step links a
 * per-pass token to the whole-scan token, so Skip ends one pass while Stop ends them all. Rest
 * keeps files already grouped out of later passes. A 450 ms timer reads the latest progress report
 * and moves the tick. Found groups become rows with every copy but the first ticked; Refresh keeps
 * the delete button and summary in step, and Delete_Click removes ticked files one by one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using MpcHcVideoEditor.Helpers;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs;

/// <summary>Finds the same file sitting in more than one place, for tidying up.
/// The scan only reports, because a mistake here is somebody's irreplaceable
/// file.</summary>
public partial class DuplicatesDialog : Window
{
    private readonly DuplicateScanner _scanner;
    /// <summary>
    /// Null when no player was given; Open_Click then opens video and audio with their associated
    /// app, like any other file.
    /// </summary>
    private readonly MpcHcService? _mpc;
    /// <summary>
    /// Bound to GroupList in the constructor, so rows added or removed here appear on screen;
    /// Delete_Click removes rows from it directly.
    /// </summary>
    private readonly ObservableCollection<DuplicateGroupRow> _groups = [];

    // Paints a waiting note on a timer, because a half-way file plan can stand
    // still for minutes.
    private readonly DispatcherTimer _tick = new() { Interval = TimeSpan.FromMilliseconds(450) };
    /// <summary>
    /// Times the scan from its start; Elapsed formats it for each progress line, and _tookTime
    /// keeps the final value for the summary.
    /// </summary>
    private readonly Stopwatch _clock = new();
    /// <summary>
    /// Cancels the whole scan. Stop, a new scan and closing the window all cancel it, and Step
    /// checks its token to tell a stop from a skip.
    /// </summary>
    private CancellationTokenSource? _running;
    private string? _folder;
    /// <summary>
    /// Counts timer ticks, which cycles the trailing dots of the waiting note.
    /// </summary>
    private int _dots;
    /// <summary>
    /// True while Scan_Click is running, so the Scan button acts as Stop.
    /// </summary>
    private bool _scanning;
    private int _foundCopies;
    /// <summary>
    /// Set only when a scan found copies. While it is true, Refresh rewrites the status line with
    /// the tally; a delete clears it because the tally no longer holds.
    /// </summary>
    private bool _finished;
    private string _tookTime = "";
    /// <summary>The phases shown, so each pass can be ticked off as it
    /// finishes.</summary>
    private readonly ObservableCollection<ScanStep> _steps = [];
    /// <summary>
    /// Steps owned by the pass Step is running now, which FollowStage searches by label; empty
    /// between passes.
    /// </summary>
    private IReadOnlyList<ScanStep> _owned = Array.Empty<ScanStep>();
    /// <summary>
    /// The Progress callback only stores the newest report here and the timer reads it, so the
    /// screen is redrawn at the timer's pace, not once per report.
    /// </summary>
    private DuplicateProgress? _progress;
    private int _fileTotal;
    /// <summary>
    /// Covers the current pass only. Skip_Click cancels it, and Step sets it back to null when the
    /// pass ends.
    /// </summary>
    private CancellationTokenSource? _stepRunning;

    // Everything deleted, shown at the foot of the window. The picture lists
    // are as checked off as they are deleted, so this is where to see what a
    // pass actually freed.
    private readonly ObservableCollection<DuplicateRow> _deleted = [];

    public DuplicatesDialog(FFmpegService ffmpeg, string? startIn = null,
                            MpcHcService? mpc = null)
    {
        // InitializeComponent must run first, because every line below uses named controls.
        InitializeComponent();
        // A negative action's face, so it is told apart from text that merely
        // says yes or no.
        NegativeButtons.SetSelfColoured(DeleteButton, true);
        _scanner = new DuplicateScanner(ffmpeg);
        _mpc = mpc;
        GroupList.ItemsSource = _groups;
        // The handler is attached once here; Scan_Click only starts and stops the timer.
        _tick.Tick += (_, _) => ShowWorking();

        // A start folder that no longer exists is ignored, so Scan asks for a folder instead.
        if (!string.IsNullOrWhiteSpace(startIn) && Directory.Exists(startIn))
        {
            SetFolder(startIn);
        }
    }

    /// <summary>The one place the folder changes, so the name on screen can
    /// never fall out of step with the path the scan will use.</summary>
    private void SetFolder(string folder)
    {
        _folder = folder;
        FolderText.Text = folder;
    }

    private void ChooseFolder_Click(object sender, RoutedEventArgs e)
    {
        OpenFolderDialog dialog = new()
        {
            Title = "Folder to scan for duplicates",
        };
        // The picker starts in the current folder if there is one; cancelling it keeps the old
        // folder.
        if (!string.IsNullOrEmpty(_folder))
        {
            dialog.InitialDirectory = _folder;
        }
        if (dialog.ShowDialog(this) == true)
        {
            SetFolder(dialog.FolderName);
        }
    }

    /// <summary>What is ticked. "Everything" wins over the named ones, which
    /// are then off anyway.</summary>
    private DuplicateScanner.FileKinds CheckedKinds()
    {
        if (EverythingCheck.IsChecked == true)
        {
            return DuplicateScanner.FileKinds.Everything;
        }

        // Folders has no FileKinds flag of its own; Scan_Click reads FoldersCheck separately, so
        // None here is not yet an error.
        DuplicateScanner.FileKinds kinds = DuplicateScanner.FileKinds.None;
        if (ImagesCheck.IsChecked == true)
        {
            kinds |= DuplicateScanner.FileKinds.Images;
        }
        if (VideosCheck.IsChecked == true)
        {
            kinds |= DuplicateScanner.FileKinds.Videos;
        }
        if (AudioCheck.IsChecked == true)
        {
            kinds |= DuplicateScanner.FileKinds.Audio;
        }
        if (DocumentsCheck.IsChecked == true)
        {
            kinds |= DuplicateScanner.FileKinds.Documents;
        }
        if (ExecutablesCheck.IsChecked == true)
        {
            kinds |= DuplicateScanner.FileKinds.Executables;
        }

        return kinds;
    }

    /// <summary>Ticking "everything" clears the named ones, because
    /// "everything" already covers them.</summary>
    private void Everything_Changed(object sender, RoutedEventArgs e)
    {
        // Unticking Everything clears nothing else.
        if (EverythingCheck.IsChecked != true)
        {
            return;
        }
        foreach (CheckBox check in NamedKinds)
        {
            check.IsChecked = false;
        }
    }

    /// <summary>Ticking a named kind clears "Everything", for the same
    /// reason the other way.</summary>
    private void Kind_Changed(object sender, RoutedEventArgs e)
    {
        // Unticking a named kind never re-ticks Everything, so every box can end up clear;
        // Scan_Click then asks the user to pick something.
        if (((CheckBox)sender).IsChecked != true)
        {
            return;
        }
        EverythingCheck.IsChecked = false;
    }

    /// <summary>The ticks that describe a named kind, to clear together.</summary>
    private IEnumerable<CheckBox> NamedKinds
    {
        get
        {
            yield return ImagesCheck;
            yield return VideosCheck;
            yield return AudioCheck;
            yield return DocumentsCheck;
            yield return ExecutablesCheck;
            // Folders is listed so that ticking Everything clears it too, even though it adds no
            // file kind.
            yield return FoldersCheck;
        }
    }

    private async void Scan_Click(object sender, RoutedEventArgs e)
    {
        // A click during a scan is Stop: it cancels the whole scan, and the running call unwinds
        // through its catch and finally blocks.
        if (_scanning)
        {
            _running?.Cancel();
            return;
        }
        if (string.IsNullOrWhiteSpace(_folder) || !Directory.Exists(_folder))
        {
            EmptyText.Text = "Choose a folder first.";
            EmptyText.Visibility = Visibility.Visible;
            return;
        }
        if (CheckedKinds() == DuplicateScanner.FileKinds.None
            && FoldersCheck.IsChecked != true)
        {
            EmptyText.Text = "Pick what to scan for.";
            EmptyText.Visibility = Visibility.Visible;
            return;
        }

        // Any earlier source is cancelled before it is replaced.
        _running?.Cancel();
        _running = new CancellationTokenSource();
        CancellationToken ct = _running.Token;

        // Old results, old deletions and the finished tally are cleared before the first await, so
        // nothing from an earlier scan shows beside the new checklist.
        _groups.Clear();
        _deleted.Clear();
        DeletedPanel.Visibility = Visibility.Collapsed;
        _finished = false;
        Refresh();
        ShowScanning(true);
        EmptyText.Visibility = Visibility.Collapsed;
        ProgressPanel.Visibility = Visibility.Visible;
        _progress = null;
        _fileTotal = 0;

        _dots = 0;
        _clock.Restart();
        _tick.Start();
        ShowWorking();

        // A Progress<T> created here posts each report to this window's thread; the handler keeps
        // only the latest report for the timer.
        Progress<DuplicateProgress> progress = new(p => _progress = p);
        // Everything also turns on the folder-name pass.
        bool folders = EverythingCheck.IsChecked == true
                       || FoldersCheck.IsChecked == true;
        bool deep = FootageCheck.IsChecked == true;
        DuplicateScanner.FileKinds kinds = CheckedKinds();
        // The choices are copied before the first await, so changing the folder or the ticks
        // mid-scan cannot alter this run.
        string folder = _folder;

        // The steps are worked out before anything runs, so the whole plan is
        // seen ticked off as it goes.
        IReadOnlyList<ScanStep> steps = BuildChecklist(deep, folders);

        try
        {
            // Skipping a step ends its pass and carries on with the rest.
            ScanStep walk = steps[0];
            // Files are found on a thread-pool thread so the window stays responsive. A skipped
            // walk gives no files, so every later file pass gets an empty list.
            IReadOnlyList<string> all = await Step(ct, stepCt => Task.Run(
                () => DuplicateScanner.FindFiles(folder, true, stepCt, kinds),
                stepCt), walk);
            IReadOnlyList<string> files = walk.WasSkipped
                ? Array.Empty<string>() : all;
            _fileTotal = files.Count;
            // The video finders take only the videos; the exact-copy pass takes every file.
            IReadOnlyList<string> videos = files
                .Where(f => FileCategories.Of(f) == FileCategory.Videos).ToList();

            List<DuplicateGroup> found = [];
            // The passes are taken in the order the checklist shows, so each
            // one is ticked off as the next begins.
            int next = 1;
            found.AddRange(await Step(ct,
                stepCt => _scanner.FindIdenticalAsync(files, progress, stepCt),
                steps[next++]));
            // The near-identical pass owns two steps and sees only files that no exact group
            // already holds.
            found.AddRange(await Step(ct,
                stepCt => _scanner.FindNearIdenticalAsync(
                    Rest(videos, found), progress, stepCt),
                steps[next], steps[next + 1]));
            next += 2;
            if (deep)
            {
                // Like the pass before it, the footage pass owns two steps and skips files already
                // in a group.
                found.AddRange(await Step(ct,
                    stepCt => _scanner.FindSameFootageAsync(
                        Rest(videos, found), progress, stepCt),
                    steps[next], steps[next + 1]));
                next += 2;
            }
            if (folders)
            {
                // Folder names are searched from the chosen folder itself and do not use the files
                // list.
                found.AddRange(await Step(ct,
                    stepCt => Task.Run(
                        () => DuplicateScanner.FindFoldersByName(folder, true, stepCt),
                        stepCt),
                    steps[next]));
            }

            // All at once, so the list is settled rather than still growing.
            ClearChecklist();
            foreach (DuplicateGroup group in found)
            {
                Add(group);
            }
            // Every file in every group is counted, the first copy included: two groups of three
            // give six.
            int copies = found.Sum(g => g.Files.Count);
            if (copies == 0)
            {
                Say("", "Finished! Didn't find any.", Elapsed);
            }
            else
            {
                _foundCopies = copies;
                _tookTime = Elapsed;
                _finished = true;
            }

            // The note is always written but is shown only when no group was added.
            EmptyText.Text = $"No duplicates found among {files.Count} file(s).";
            EmptyText.Visibility = _groups.Count == 0
                ? Visibility.Visible : Visibility.Collapsed;
        }
        catch (OperationCanceledException)
        {
            // Reached only when the whole scan was stopped, because Step turns a skipped pass's
            // cancellation into an empty result.
            Say("", "Stopped.", Elapsed);
            if (_groups.Count == 0)
            {
                EmptyText.Text = "Stopped before anything was found.";
                EmptyText.Visibility = Visibility.Visible;
            }
        }
        catch (Exception ex)
        {
            // Any other failure is logged, and its message is shown in place of results.
            Diagnostics.Swallowed("DuplicatesDialog.Scan", ex);
            Say("", "The scan could not finish.", "");
            EmptyText.Text = "The scan could not finish: " + ex.Message;
            EmptyText.Visibility = Visibility.Visible;
        }
        finally
        {
            // Runs however the scan ended, so the checklist, the timer and the Stop face never
            // outlive it.
            ClearChecklist();
            _tick.Stop();
            _clock.Stop();
            ShowScanning(false);
            Refresh();
        }
    }

    /// <summary>The button as text while a scan runs, so it can still be
    /// stopped.</summary>
    private void ShowScanning(bool scanning)
    {
        _scanning = scanning;
        ScanButton.Content = scanning ? "Stop" : "Scan";
        // Red while a scan runs, the colour a stop is asked for in, and the
        // primary colour again when it is done.
        if (scanning)
        {
            ScanButton.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(179, 49, 44));
            ScanButton.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(142, 38, 34));
            ScanButton.Foreground = System.Windows.Media.Brushes.White;
            ScanButton.Tag = new SolidColorBrush(System.Windows.Media.Color.FromRgb(201, 58, 52));
        }
        else
        {
            // SetResourceReference brings back the theme lookups the XAML starts with, so the
            // button follows theme changes again instead of holding fixed brushes.
            ScanButton.SetResourceReference(Control.BackgroundProperty, "PrimaryButton");
            ScanButton.SetResourceReference(Control.BorderBrushProperty, "PrimaryButtonBorder");
            ScanButton.SetResourceReference(Control.ForegroundProperty, "OnAccent");
            ScanButton.SetResourceReference(FrameworkElement.TagProperty, "PrimaryButtonBorder");
        }
    }

    /// <summary>Files not yet pulled into any group, so one check is not done
    /// twice.</summary>
    private static IReadOnlyList<string> Rest(
        IReadOnlyList<string> all, List<DuplicateGroup> found)
    {
        // Paths are matched ignoring case, the way Windows compares file names.
        HashSet<string> settled = found.SelectMany(g => g.Files).Select(f => f.Path)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        return all.Where(f => !settled.Contains(f)).ToList();
    }
    private string Elapsed => JobProgress.FormatElapsed(_clock.Elapsed);

    /// <summary>Step numbers counted up rather than read off a number in the
    /// text, so adding or dropping a pass can never leave two sharing one.</summary>
    private ScanStep AddStep(string text)
    {
        // Numbering starts at 1: the first step added to an empty list gets 1, and the fourth gets
        // 4.
        ScanStep step = new(_steps.Count + 1, text);
        _steps.Add(step);
        return step;
    }

    /// <summary>The passes the scan is about to make, in order, so the whole
    /// plan can be seen ticked off as it goes.</summary>
    private IReadOnlyList<ScanStep> BuildChecklist(bool deep, bool folders)
    {
        // At least four steps are always added, so the last index used below always exists.
        _steps.Clear();
        AddStep("Finding files");
        AddStep("Comparing files");
        AddStep("Reading lengths");
        AddStep("Checking frames");
        if (deep)
        {
            AddStep("Timing the rest");
            AddStep("Comparing footage");
        }
        if (folders)
        {
            AddStep("Folder names");
        }

        // The final step is marked as the last one.
        _steps[^1].IsLast = true;
        StepList.ItemsSource = _steps;
        StepList.Visibility = Visibility.Visible;
        // A separate copy, so the indexes Scan_Click uses stay valid after _steps is cleared.
        return _steps.ToList();
    }

    /// <summary>Gone once the scan ends, because the result list says
    /// instead.</summary>
    private void ClearChecklist()
    {
        foreach (ScanStep step in _steps)
        {
            step.IsRunning = false;
        }
        // Detaching ItemsSource before clearing leaves the hidden list with nothing bound.
        StepList.Visibility = Visibility.Collapsed;
        StepList.ItemsSource = null;
        _steps.Clear();
    }

    /// <summary>Runs one named pass. It can be skipped while it runs: skipping
    /// only ends that pass, and the rest go on.</summary>
    private async Task<IReadOnlyList<T>> Step<T>(
        CancellationToken scanCt,
        Func<CancellationToken, Task<IReadOnlyList<T>>> work,
        params ScanStep[] owned)
    {
        // FollowStage can move the tick inside this pass; the first owned step shows as running
        // until a report names another.
        _owned = owned;
        owned[0].IsRunning = true;
        using CancellationTokenSource cts =
            CancellationTokenSource.CreateLinkedTokenSource(scanCt);
        try
        {
            // Skip cancels this linked source directly and Stop cancels it through scanCt; the
            // when filter below tells the two apart, so a stop still reaches Scan_Click.
            _stepRunning = cts;
            return await work(cts.Token);
        }
        catch (OperationCanceledException)
        when (!scanCt.IsCancellationRequested)
        {
            // This pass was skipped, so the rest are carried on without it.
            foreach (ScanStep step in owned.Where(o => !o.IsDone))
            {
                step.WasSkipped = true;
            }
            // An empty result lets Scan_Click add it to the found list and go on.
            return Array.Empty<T>();
        }
        finally
        {
            // Whether the pass finished, was skipped or was stopped, each owned step ends done and
            // not running, and Skip has no pass left to cancel.
            _stepRunning = null;
            _owned = Array.Empty<ScanStep>();
            foreach (ScanStep step in owned)
            {
                step.IsRunning = false;
                step.IsDone = true;
            }
        }
    }

    /// <summary>Moves the tick to the running pass's step whose label matches
    /// the stage the scan reports, marking the steps before it done.</summary>
    private void FollowStage(string stage)
    {
        // The stage must equal a step label exactly; an unknown stage leaves the ticks alone. With
        // owned "Reading lengths" and "Checking frames" and stage "Checking frames", current is 1:
        // the first step is done and the second is running.
        int current = -1;
        for (int i = 0; i < _owned.Count; i++)
        {
            if (_owned[i].Text == stage)
            {
                current = i;
                break;
            }
        }
        if (current < 0)
        {
            return;
        }
        for (int i = 0; i < _owned.Count; i++)
        {
            _owned[i].IsDone = i < current;
            _owned[i].IsRunning = i == current;
        }
    }

    /// <summary>What has been deleted so far, listed at the foot of the window
    /// with how much it let go of.</summary>
    private void ShowDeleted(IEnumerable<DuplicateRow> rows)
    {
        foreach (DuplicateRow row in rows)
        {
            _deleted.Add(row);
        }
        if (_deleted.Count == 0)
        {
            return;
        }

        // The total covers every deletion since the scan began; 1,572,864 bytes shows as 1.5 MB.
        long freed = _deleted.Sum(r => r.File.Bytes);
        DeletedList.ItemsSource = _deleted;
        DeletedHeading.Text =
            $"Deleted {_deleted.Count:N0} file(s)  ·  {freed / 1024.0 / 1024.0:0.#} MB freed";
        DeletedPanel.Visibility = Visibility.Visible;
    }
    /// <summary>
    /// Cancels only the running pass; between passes it does nothing.
    /// </summary>
    private void Skip_Click(object sender, RoutedEventArgs e)
        => _stepRunning?.Cancel();

    /// <summary>One waiting note per tick, turned by hand. Never driven by a
    /// frame, because a half-way file plan can stand still for minutes.</summary>
    private void ShowWorking()
    {
        // As _dots counts 0, 1, 2, 3, the note gets 3, 2, 1, then 0 dots, and the cycle repeats.
        string dots = new('.', 3 - _dots++ % 4);
        DuplicateProgress? p = _progress;
        // Only a report with a total moves the tick and shows counts; before that, or with a zero
        // total, the generic note shows.
        if (p is { Total: > 0 })
        {
            FollowStage(p.Stage);
            // The step counter shows which part of the checklist is running.
            ScanStep? running = _steps.FirstOrDefault(step => step.IsRunning);
            // The number comes from the step marked running, giving text such as "Step 3/5 - 120
            // of 900".
            string chapter = running is null || _steps.Count == 0
                ? "" : $"Step {running.Number}/{_steps.Count} - ";
            Say($"{p.Stage}{dots}", $"{chapter}{p.Done:N0} of {p.Total:N0}", Elapsed);
        }
        else
        {
            string what = FootageCheck.IsChecked == true ? "Deep scanning" : "Scanning";
            Say(what + dots, "", Elapsed);
        }
    }

    private void Say(string stage, string info, string elapsed = "")
    {
        // An empty stage shrinks its column to zero so the info text starts at the left edge;
        // otherwise the fixed width stops the info text shifting as the dots change.
        StageText.Width = stage.Length == 0 ? 0 : 158;
        StageText.Text = stage;
        InfoText.Text = info;
        ElapsedText.Text = elapsed;
    }

    private void Add(DuplicateGroup group)
    {
        DuplicateGroupRow row = new(group);
        foreach (DuplicateRow file in row.Files)
        {
            // Each file row calls Refresh when its tick changes, so the summary and the delete
            // button follow clicks in the list.
            file.CheckedChanged = Refresh;
        }
        _groups.Add(row);
        CheckDuplicates(row);
    }

    /// <summary>Leaves the first copy unticked and ticks the rest to delete,
    /// which is almost always what is wanted.</summary>
    private static void CheckDuplicates(DuplicateGroupRow group)
    {
        for (int i = 0; i < group.Files.Count; i++)
        {
            // In a group of three, the first copy stays unticked and the second and third are
            // ticked.
            group.Files[i].IsChecked = i > 0;
        }
    }

    private void SelectAll_Click(object sender, RoutedEventArgs e)
    {
        foreach (DuplicateRow file in _groups.SelectMany(g => g.Files))
        {
            file.IsChecked = true;
        }
        Refresh();
    }

    private void SelectNone_Click(object sender, RoutedEventArgs e)
    {
        foreach (DuplicateRow file in _groups.SelectMany(g => g.Files))
        {
            file.IsChecked = false;
        }
        Refresh();
    }

    private void SelectDuplicates_Click(object sender, RoutedEventArgs e)
    {
        foreach (DuplicateGroupRow group in _groups)
        {
            // Resets every group to the default choice, undoing ticks set by hand.
            CheckDuplicates(group);
        }
        Refresh();
    }

    /// <summary>Every copy ticked for deletion.</summary>
    private IReadOnlyList<DuplicateRow> Checked
        => _groups.SelectMany(g => g.Files).Where(f => f.IsChecked).ToList();

    private void Refresh()
    {
        IReadOnlyList<DuplicateRow> selected = Checked;
        long bytes = selected.Sum(f => f.File.Bytes);
        DeleteButton.IsEnabled = selected.Count > 0;
        ShowDeletable(selected.Count > 0);
        // The summary is written only after a scan that found copies; otherwise the status line
        // keeps what was last written to it.
        if (_finished)
        {
            Say("", $"Finished! Found {_foundCopies} item(s) separated into " +
                    $"{_groups.Count} group(s).{OverallCertainty}   " +
                    $"{selected.Count} selected"
                    + (selected.Count > 0
                        ? $" - {bytes / 1024.0 / 1024.0:0.#} MB"
                        : ""), _tookTime);
        }
    }

    /// <summary>The groups' certainty weighted by their number of copies,
    /// across the groups that have two or more copies in them, so it is the
    /// overall answer to how sure the scan was. Groups of one are left out
    /// because they have nothing to be certain of.</summary>
    private string OverallCertainty
    {
        get
        {
            List<DuplicateGroupRow> groups =
                _groups.Where(g => g.Files.Count > 1).ToList();
            if (groups.Count == 0)
            {
                return "";
            }
            int copies = groups.Sum(g => g.Files.Count);
            // Weighted by copies and truncated by integer division: a two-copy group at 100 and a
            // three-copy group at 90 give (200 + 270) / 5 = 94. The cast to long keeps the sum of
            // products from overflowing.
            long weighted = groups.Sum(g => (long)g.CertaintyValue * g.Files.Count);
            return $"   {weighted / copies}% sure overall.";
        }
    }

    /// <summary>Red once there is something to delete, the colour an action
    /// that cannot be put back is asked for in.</summary>
    private void ShowDeletable(bool any)
    {
        if (any)
        {
            // Fill, edge and hover come from NegativeButtons, so this button uses the same red
            // faces as other negative actions.
            DeleteButton.Background = NegativeButtons.Fill;
            DeleteButton.BorderBrush = NegativeButtons.Edge;
            DeleteButton.Foreground = System.Windows.Media.Brushes.White;
            DeleteButton.Tag = NegativeButtons.Hover;
        }
        else
        {
            DeleteButton.SetResourceReference(Control.BackgroundProperty, "ControlBackground");
            DeleteButton.SetResourceReference(Control.BorderBrushProperty, "BorderBrush");
            DeleteButton.SetResourceReference(Control.ForegroundProperty, "TextPrimary");
            DeleteButton.SetResourceReference(FrameworkElement.TagProperty, "ControlHover");
        }
    }

    private async void Delete_Click(object sender, RoutedEventArgs e)
    {
        IReadOnlyList<DuplicateRow> targets = Checked;
        if (targets.Count == 0)
        {
            return;
        }

        long bytes = targets.Sum(f => f.File.Bytes);
        string how = RecycleBin.SendToBin
            ? "They go to the Recycle Bin and can be put back."
            : "They are deleted permanently and cannot be recovered.";
        // Counts groups in which every copy is ticked; after Select all, every group counts.
        int wouldEmptyAGroup = _groups.Count(g => g.Files.All(f => f.IsChecked));
        string warning = wouldEmptyAGroup > 0
            ? $"\n\n{wouldEmptyAGroup} group(s) would have every copy removed, " +
              "leaving none."
            : "";

        // No is the default button, so pressing Enter deletes nothing.
        if (MessageBox.Show(this,
                $"Delete {targets.Count} file(s), freeing " +
                $"{bytes / 1024.0 / 1024.0:0.#} MB?\n\n{how}{warning}",
                "Delete duplicates", MessageBoxButton.YesNo, MessageBoxImage.Warning,
                MessageBoxResult.No) != MessageBoxResult.Yes)
        {
            return;
        }

        // Disabled for the run so a second click cannot start another delete; the Refresh after
        // the loop turns it back on if anything is still ticked.
        DeleteButton.IsEnabled = false;
        List<string> failures = [];
        List<DuplicateRow> gone = [];
        long freed = 0;
        int done = 0;

        ProgressPanel.Visibility = Visibility.Visible;
        Say("Deleting…", $"0 of {targets.Count:N0}", "");

        // targets is a separate list, so rows can be removed from their groups while it is walked.
        // Each file is deleted off the UI thread, and the count is redrawn after each one.
        foreach (DuplicateRow row in targets)
        {
            (bool ok, string reason) =
                await Task.Run(() => RecycleBin.TryDeleteAsync(row.Path));

            if (ok)
            {
                freed += row.File.Bytes;
                gone.Add(row);
                foreach (DuplicateGroupRow group in _groups)
                {
                    // The row is removed from whichever group holds it.
                    group.Files.Remove(row);
                }
            }
            else
            {
                // A file that could not be deleted is unticked, so the next Delete skips it unless
                // it is ticked again.
                row.IsChecked = false;
                failures.Add(row.Name + " — " + reason);
            }

            Say("Deleting…", $"{++done:N0} of {targets.Count:N0}", "");
        }

        int removed = targets.Count - failures.Count;
        // A group left with fewer than two copies has nothing to compare and leaves the list;
        // ToList lets _groups change during the loop.
        foreach (DuplicateGroupRow group in _groups.Where(g => g.Files.Count < 2)
                     .ToList())
        {
            _groups.Remove(group);
        }

        // Shown even while files remain elsewhere, since today's pass need not
        // be the last one.
        ShowDeleted(gone);

        // The tally from the scan is no longer true once files are gone, so it
        // is taken back before the numbers are redone.
        _finished = false;
        // With _finished off, this only updates the delete button, its colour and nothing in the
        // status line.
        Refresh();

        Say("", failures.Count == 0
            ? $"Deleted {removed:N0} file(s), freeing {freed / 1024.0 / 1024.0:0.#} MB."
            : $"Deleted {removed:N0} of {targets.Count:N0} — {failures.Count:N0} " +
              "could not be.", "");

        if (failures.Count > 0)
        {
            // Only the first ten failures are listed, which keeps the message box a readable size.
            MessageBox.Show(this,
                "These could not be deleted:\n\n" + string.Join("\n",
                    failures.Take(10)),
                "Delete duplicates", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        // Also true when no group is left at all.
        if (_groups.All(g => g.Files.Count == 0))
        {
            EmptyText.Text = "Done. Scan again to check what is left.";
            EmptyText.Visibility = Visibility.Visible;
        }
    }

    /// <summary>Opens a duplicate from its row: a video or audio clip in the
    /// player when there is one, a folder in Explorer, a program only after
    /// asking, and anything else with the app it belongs to.</summary>
    private void Open_Click(object sender, RoutedEventArgs e)
    {
        // The row comes from the data context of the Open button in the file template.
        if ((sender as Button)?.DataContext is not DuplicateRow row)
        {
            return;
        }
        string path = row.Path;
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }
        try
        {
            switch (row.Category)
            {
                // Without a player, video and audio fall to the default case and open with their
                // associated app.
                case FileCategory.Videos or FileCategory.Audio
                    when _mpc is not null:
                    _mpc.LaunchVideo(path);
                    break;
                // A folder in the Executables category falls to the default case and opens in
                // Explorer.
                case FileCategory.Executables when !row.File.IsFolder:
                    AskAboutProgram(path);
                    break;
                default:
                    if (row.File.IsFolder)
                    {
                        Reveal(path, itself: true);
                    }
                    else
                    {
                        Shell(path);
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            // A launch failure is logged and shown as a short toast.
            Diagnostics.Swallowed("DuplicatesDialog.Open", ex);
            Toast.Show(this, "That could not be opened.");
        }
    }

    /// <summary>Asks before running a program, because starting one runs its
    /// code. Answering no shows it in its folder instead.</summary>
    private void AskAboutProgram(string path)
    {
        // Cancel is the default answer and does nothing.
        MessageBoxResult answer = MessageBox.Show(this,
            $"Run {System.IO.Path.GetFileName(path)}?\n\n" +
            "No opens its folder instead.",
            "Program", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning,
            MessageBoxResult.Cancel);

        if (answer == MessageBoxResult.Yes)
        {
            Shell(path);
        }
        else if (answer == MessageBoxResult.No)
        {
            Reveal(path, itself: false);
        }
    }

    private static void Shell(string path)
        => Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });

    /// <summary>
    /// With itself set, Explorer opens the path as a folder; otherwise /select opens the parent
    /// folder with the item highlighted. The quotes keep a path with spaces as one argument.
    /// </summary>
    private static void Reveal(string path, bool itself)
        => Process.Start(new ProcessStartInfo("explorer.exe")
        {
            Arguments = itself ? $"\"{path}\"" : $"/select,\"{path}\"",
            UseShellExecute = true,
        });
    protected override void OnClosed(EventArgs e)
    {
        // Closing cancels any running scan; the running pass's linked source is cancelled with it.
        _running?.Cancel();
        base.OnClosed(e);
    }
}
