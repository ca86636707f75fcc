/*
 * The one main window: joins the settings, the player, FFmpeg and the bookmarks to the dialogs.
 * Every command has an id from BindableActions (or a name of its own for the appearance and help
 * entries); the menu, the toolbar and the bindings all run the same handler by that id. Commands
 * whose action has no code in the app get no menu entry.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.Windows.Threading;
using Microsoft.Win32;
using MpcHcVideoEditor.Dialogs;
using MpcHcVideoEditor.Helpers;
using MpcHcVideoEditor.Models;
using MpcHcVideoEditor.Services;
using MpcHcVideoEditor.Views;

namespace MpcHcVideoEditor
{
    public partial class MainWindow : Window
    {
        private readonly SettingsService _settings;
        private readonly ConsoleLog _log = new();
        /// <summary>
        /// Every command, by id. The menu, the toolbar and the bindings all reach this dictionary
        /// through Run, so an id missing here gets no menu entry and a binding to it does nothing.
        /// </summary>
        private readonly Dictionary<string, Func<Task>> _commands;
        private readonly FFmpegService _ffmpeg;
        /// <summary>
        /// Not readonly: OpenSettings builds a new service after the player path or port may have
        /// changed.
        /// </summary>
        private MpcHcService _mpc;

        /// <summary>The opened video, its length and frame rate; the bookmarks are cut ranges on it.</summary>
        private string? _video;
        /// <summary>
        /// _fps is 25 until a video is opened and its rate is read. _position is the last playhead
        /// time read from the player, and DrawSeekbar draws it.
        /// </summary>
        private double _duration, _fps = 25, _position;
        /// <summary>
        /// The rows the list shows. Show is the only code that refills them.
        /// </summary>
        private readonly ObservableCollection<Bookmark> _bookmarks = new();
        /// <summary>
        /// The processing order chosen in ProcessingOrderDialog. Null means the list's own order.
        /// </summary>
        private IReadOnlyList<Bookmark>? _order;
        /// <summary>
        /// Each undo or redo entry pairs a step's name with a full copy of the rows. Stepping swaps
        /// whole lists instead of replaying changes.
        /// </summary>
        private readonly Stack<(string What, List<Bookmark> Rows)> _undo = new(), _redo = new();
        /// <summary>
        /// The last watermark settings, handed back to the dialog so it opens with them.
        /// </summary>
        private FFmpegService.WatermarkSpec? _watermark;
        /// <summary>
        /// The silence figures stay between runs, so the dialog reopens with the last ones used.
        /// </summary>
        private SilenceSettings _silences = SilenceSettings.Default;

        private AppSettings Settings => _settings.Current;

        public MainWindow(SettingsService settings)
        {
            InitializeComponent();
            _settings = settings;
            // The FFmpeg folder is read only here, which is why the settings row says it takes
            // effect after a restart.
            _ffmpeg = new FFmpegService(Settings.FFmpegFolder);
            _mpc = new MpcHcService(Settings.PlayerPath, Settings.WebInterfacePort);
            // Progress goes through Dispatcher.Invoke, so the status text is set on the window's
            // thread.
            _ffmpeg.Progress += (_, e) => Dispatcher.Invoke(() => StatusText.Text = $"{e.Message}  {e.File}  {e.Percent:0}%");
            ConsolePanel.ItemsSource = _log.Lines;
            // Each new console line is scrolled into view; Lines[^1] is the line just added.
            _log.Added += () => ConsolePanel.ScrollIntoView(_log.Lines[^1]);
            BookmarkList.ItemsSource = _bookmarks;
            // A double-click seeks the player to the bookmark's start.
            BookmarkList.MouseDoubleClick += async (_, _) =>
            {
                if (BookmarkList.SelectedItem is Bookmark b) await _mpc.SeekAsync(b.StartSeconds);
            };
            // The context menu is rebuilt each time it opens, so it lists the undo and redo steps
            // as they stand.
            BookmarkList.ContextMenuOpening += (_, _) => BookmarkList.ContextMenu = HistoryMenu();
            _commands = new Dictionary<string, Func<Task>>
            {
                ["QuickSaveLast"] = QuickSaveLast,
                ["TogglePause"] = () => _mpc.PlayPauseAsync(),
                ["SelectAll"] = Sync(() => BookmarkList.SelectAll()),
                ["SelectNone"] = Sync(() => BookmarkList.UnselectAll()),
                ["ToggleSelectAll"] = Sync(() =>
                {
                    // When every row is selected this clears the selection; otherwise it selects
                    // all. An empty list counts as all selected, since 0 equals 0.
                    if (BookmarkList.SelectedItems.Count == _bookmarks.Count) BookmarkList.UnselectAll();
                    else BookmarkList.SelectAll();
                }),
                ["DeleteSelected"] = Sync(() =>
                {
                    // The selection is copied before Edit refills the list. Contains compares
                    // bookmarks by value, so each row equal to a selected one is removed.
                    var gone = Selected();
                    Edit("Delete " + gone.Count, rows => rows.RemoveAll(gone.Contains));
                }),
                ["UndoEdit"] = Sync(() => Step(-1)),
                ["RedoEdit"] = Sync(() => Step(1)),
                ["SaveBookmarks"] = Sync(SaveBookmarks),
                ["EnterTimeManual"] = EnterTimeManual,
                ["ExportCutList"] = Sync(ExportCutList),
                ["ImportCutList"] = Sync(() => ReadCutList(false)),
                ["OpenBookmarkFile"] = Sync(() => ReadCutList(true)),
                ["OpenFile"] = OpenFile,
                ["MergeSelected"] = Merge,
                ["ConvertFiles"] = Convert,
                ["StripAudio"] = StripAudio,
                ["RemoveSilences"] = RemoveSilences,
                ["ExportAnimation"] = ExportAnimation,
                ["AddWatermark"] = AddWatermark,
                ["FindDuplicates"] = Sync(FindDuplicates),
                ["BulkRename"] = Sync(() =>
                {
                    if (PickFolder() is { } folder) new BulkRenameDialog(_settings, folder) { Owner = this }.ShowDialog();
                }),
                ["OrganizeFiles"] = Sync(OrganizeFiles),
                ["SortImages"] = SortImages,
                ["RotateImages"] = Sync(RotateImages),
                ["StripMetadata"] = Sync(StripMetadata),
                ["ProcessingOrder"] = Sync(ProcessingOrder),
                ["LabelBookmark"] = Sync(LabelBookmark),
                ["Diagnostics"] = Sync(() => new DiagnosticsDialog(_mpc, _ffmpeg, _video ?? "") { Owner = this }.ShowDialog()),
                ["ToggleToolbar"] = Sync(() => { Settings.ShowToolbar = !Settings.ShowToolbar; Keep(); }),
                ["OpenSettings"] = Sync(OpenSettings),
                ["ToggleSeekbar"] = Sync(() => { Settings.ShowSeekbar = !Settings.ShowSeekbar; Keep(); }),
                ["ButtonColors"] = Sync(ChooseButtonColors),
                ["SeekbarColors"] = Sync(ChooseSeekbarColors),
                ["StatusbarColors"] = Sync(ChooseStatusbarColors),
                ["CustomizeSeekbar"] = Sync(CustomizeSeekbar),
                ["CustomizeStatusbar"] = Sync(CustomizeStatusbar),
                ["CustomizeConsole"] = Sync(CustomizeConsole),
                ["BackgroundPicture"] = Sync(ChooseBackgroundPicture),
                ["Changelog"] = Sync(() => new ChangelogDialog(Settings.ReleasesUrl) { Owner = this }.ShowDialog()),
                ["CheckUpdates"] = async () => MessageBox.Show(this,
                    ChangelogDialog.Describe(await UpdateCheckService.CheckAsync(Settings.ReleasesUrl)), "Check for updates"),
            };
            // BuildMenu must run after _commands is filled, because it keeps only the actions
            // found there.
            BuildMenu();
            SeekbarHost.SizeChanged += (_, _) => DrawSeekbar();
            // The seekbar is redrawn on every resize and every change to the list, so the brackets
            // follow the bookmarks.
            _bookmarks.CollectionChanged += (_, _) => DrawSeekbar();
            var tick = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            // Every second the clock updates. The player is asked for its position only while a
            // video is open and the seekbar is visible; if the player is out of reach, the last
            // position stays.
            tick.Tick += async (_, _) =>
            {
                ClockText.Text = DateTime.Now.ToString("HH:mm");
                if (_video is null || !SeekbarHost.IsVisible) return;
                try { _position = (await _mpc.GetFreshPositionAsync()).Position; } catch (Exception e) when (PlayerUnreachable(e)) { }
                DrawSeekbar();
            };
            tick.Start();
            // The layout is applied last, once the commands, menu and handlers are in place.
            ApplyLayout();
        }

        /// <summary>
        /// Wraps a plain action as a Func&lt;Task&gt; that returns a finished task, so Run awaits
        /// every command the same way.
        /// </summary>
        private static Func<Task> Sync(Action action) => () => { action(); return Task.CompletedTask; };

        /// <summary>No port set, no answer, or an answer too slow: the player is out of reach.</summary>
        private static bool PlayerUnreachable(Exception e) =>
            e is HttpRequestException or InvalidOperationException or TaskCanceledException;

        /// <summary>The menu in the catalogue's groups, then the entries the catalogue has no id for.</summary>
        private void BuildMenu()
        {
            // Actions with no command are filtered out before grouping, so a group left with none
            // gets no top-level menu.
            MainMenu.Items.Clear();
            foreach (var group in BindableActions.All.Where(a => _commands.ContainsKey(a.Id)).GroupBy(a => a.Group))
            {
                var top = new MenuItem { Header = group.Key };
                foreach (var action in group) top.Items.Add(Item(action.Name, action.Id));
                MainMenu.Items.Add(top);
            }
            // First throws when no top-level menu is headed "Bookmarks". The catalogue must keep a
            // group of exactly that name with at least one action that has a command.
            var bookmarks = MainMenu.Items.OfType<MenuItem>().First(m => (string)m.Header == "Bookmarks");
            bookmarks.Items.Add(Item("Processing order", "ProcessingOrder"));
            bookmarks.Items.Add(Item("Label the selected bookmark", "LabelBookmark"));
            // Appearance and Help are added after the catalogue's groups, so they come last in the
            // menu.
            var look = new MenuItem { Header = "Appearance" };
            look.Items.Add(Item("Button colours", "ButtonColors"));
            look.Items.Add(Item("Seekbar colours", "SeekbarColors"));
            look.Items.Add(Item("Statusbar and console colours", "StatusbarColors"));
            look.Items.Add(Item("Customize seekbar", "CustomizeSeekbar"));
            look.Items.Add(Item("Customize statusbar", "CustomizeStatusbar"));
            look.Items.Add(Item("Customize console", "CustomizeConsole"));
            look.Items.Add(Item("Background picture", "BackgroundPicture"));
            MainMenu.Items.Add(look);
            var help = new MenuItem { Header = "Help" };
            help.Items.Add(Item("Diagnostics", "Diagnostics"));
            help.Items.Add(Item("What's new", "Changelog"));
            help.Items.Add(Item("Check for updates", "CheckUpdates"));
            MainMenu.Items.Add(help);
        }

        private MenuItem Item(string header, string id)
        {
            var item = new MenuItem { Header = header };
            // Each menu item runs its command through Run by id, the same path the toolbar and the
            // bindings take.
            item.Click += (_, _) => Run(id);
            return item;
        }

        /// <summary>Runs a command by id; a failure lands in the console instead of closing the app.</summary>
        public async void Run(string id)
        {
            // An id with no command does nothing.
            if (!_commands.TryGetValue(id, out var command)) return;
            // Run is async void, so the failure is caught here. The message names the action by
            // its catalogue name, or by the bare id when the catalogue does not know it.
            try { await command(); }
            catch (Exception ex) { Say($"{BindableActions.ById(id)?.Name ?? id} failed: {ex.Message}", StatusLevel.Failed); }
        }

        /// <summary>A result for the console and the status bar; a toast too when asked.</summary>
        private void Say(string text, StatusLevel level = StatusLevel.Ok, bool toast = false)
        {
            // Every message goes to the console log and replaces the status text.
            _log.Add(text, level);
            StatusText.Text = text;
            // With the flash setting on, the status bar's opacity animates from 0.4 back to 1 over
            // 400 ms.
            if (Settings.StatusbarFlash) Statusbar.BeginAnimation(OpacityProperty, new DoubleAnimation(0.4, 1, TimeSpan.FromMilliseconds(400)));
            if (toast) Toast.Show(this, text);
        }

        // --- bookmarks ---------------------------------------------------------------------------

        private List<Bookmark> Selected() => BookmarkList.SelectedItems.Cast<Bookmark>().ToList();

        /// <summary>Changes the list as one undoable step, then numbers the rows from 1 again.</summary>
        private void Edit(string what, Action<List<Bookmark>> change)
        {
            // rows is a working copy, and the undo stack gets a separate copy. change edits rows
            // in place, and a shared list would alter the saved step too.
            var rows = _bookmarks.ToList();
            _undo.Push((what, rows.ToList()));
            // A new edit clears the redo steps, because they were based on the list before this
            // edit.
            _redo.Clear();
            change(rows);
            // Show renumbers and displays the changed rows.
            Show(rows);
        }

        private void Show(List<Bookmark> rows)
        {
            // Any change to the list drops the processing order, which named the old rows.
            _order = null;
            // Rows are rebuilt with Index set to i + 1. After deleting #2 of three, the old #3
            // becomes #2; rows kept on the history stacks are renumbered again whenever they are
            // shown.
            _bookmarks.Clear();
            for (int i = 0; i < rows.Count; i++) _bookmarks.Add(rows[i] with { Index = i + 1 });
        }

        /// <summary>Steps back (negative) or forward through the changes, one at a time.</summary>
        private void Step(int offset)
        {
            // Each pass moves one step: it pops from one stack, pushes the current rows onto the
            // other and shows the popped rows. An offset of -3 undoes three steps, stopping early
            // when the stack runs out, and 0 does nothing.
            for (int i = 0; i < Math.Abs(offset); i++)
            {
                var (from, to) = offset < 0 ? (_undo, _redo) : (_redo, _undo);
                if (from.Count == 0) return;
                var (what, rows) = from.Pop();
                to.Push((what, _bookmarks.ToList()));
                Show(rows);
            }
        }

        /// <summary>The undo and redo steps as a list; a click jumps to before or after that step.</summary>
        private ContextMenu HistoryMenu()
        {
            var menu = new ContextMenu();
            // A stack enumerates from its top, so redo i = 0 is the next redo, with offset 1.
            // Reverse puts the farthest redo at the top of the menu, then the undo steps follow
            // nearest first. With two of each, the offsets read 2, 1, -1, -2, and clicking -2
            // undoes two steps.
            var entries = _redo.Select((s, i) => new HistoryEntry(s.What, i + 1)).Reverse()
                .Concat(_undo.Select((s, i) => new HistoryEntry(s.What, -(i + 1))));
            foreach (var entry in entries)
                menu.Items.Add(new MenuItem
                {
                    Header = entry.Display, ToolTip = entry.Hint,
                    Command = new RelayCommand(() => Step(entry.Offset)),
                });
            return menu;
        }

        private void LabelBookmark()
        {
            // Only the item in SelectedItem is labelled, even when several rows are selected.
            if (BookmarkList.SelectedItem is not Bookmark b) return;
            var dialog = new InputDialog("Label", $"A label for bookmark #{b.Index}:", b.Label ?? "") { Owner = this };
            // Index is 1-based, as Show sets it, so Index - 1 is the row's place in the copy. The
            // label is trimmed. Cancelling leaves the list and the history untouched.
            if (dialog.ShowDialog() is true) Edit("Label", rows => rows[b.Index - 1] = b with { Label = dialog.Value.Trim() });
        }

        /// <summary>A first press opens a mark at the playhead, the next press ends it there.</summary>
        private async Task QuickSaveLast()
        {
            // The player's duration replaces the stored one only when it is above 0; otherwise the
            // duration read from the file stays.
            var (position, duration, precise) = await _mpc.GetFreshPositionAsync();
            if (duration > 0) _duration = duration;
            // No end is given, so Mark either opens a mark here or ends the open one.
            Mark(position, null);
            // "(to the second)" is added when the player says the position is not precise.
            Say($"Bookmark at {Bookmark.FormatTime(position)}" + (precise ? "" : " (to the second)"));
        }

        /// <summary>Adds a range, or opens a mark, or ends the open mark with a point.</summary>
        private void Mark(double start, double? end)
        {
            // The open mark is the last row when its IsValid is false. A point ends it by taking
            // this time as its end; anything else adds a row whose end is the given end, or the
            // start when none is given. Index 0 is a placeholder that Show replaces.
            if (end is null && _bookmarks.LastOrDefault() is { IsValid: false } open)
                Edit("End mark", rows => rows[^1] = open with { EndSeconds = start });
            else
                Edit("Add bookmark", rows => rows.Add(new Bookmark(0, start, end ?? start)));
        }

        /// <summary>Asks for a time or range until it reads as one that fits the list.</summary>
        private async Task EnterTimeManual()
        {
            // now stays null when the player is out of reach and goes to the dialog's context as
            // such.
            double? now = null;
            try { now = (await _mpc.GetFreshPositionAsync()).Position; } catch (Exception e) when (PlayerUnreachable(e)) { }
            // seed keeps the text last typed and error the reason it was refused, so the dialog
            // reopens with both.
            string seed = "", error = "";
            while (true)
            {
                var open = _bookmarks.LastOrDefault() is { IsValid: false } o ? o : null;
                // after is the latest time in any bookmark, start or end. Rows 10–20 and 5–30 give
                // 30.
                var after = _bookmarks.Count > 0 ? _bookmarks.Max(b => Math.Max(b.StartSeconds, b.EndSeconds)) : (double?)null;
                var dialog = new EnterTimeDialog(seed, error, new TimeInput.Context(_duration, after, now)) { Owner = this };
                // Cancelling ends the loop without adding anything.
                if (dialog.ShowDialog() is not true) return;
                var parsed = dialog.Parsed;
                seed = dialog.Value;
                // A single point while a mark is open becomes that mark's end, so it must come
                // after the mark's start: with a mark open at 1:00, entering 0:50 is refused. Any
                // other input is checked for an end after its start, and an accepted one goes to
                // Mark, ending the loop.
                if (!parsed.IsRange && open is not null && parsed.Start <= open.StartSeconds)
                    error = $"The end must come after the open mark at {Bookmark.FormatTime(open.StartSeconds)}.";
                else if (parsed.End <= parsed.Start)
                    error = "The end must come after the start.";
                else { Mark(parsed.Start, parsed.End); return; }
            }
        }

        /// <summary>
        /// The bookmarks file is the video's path with a .csv extension, so clip.mp4 keeps clip.csv
        /// beside it. OpenFile reads the same file back.
        /// </summary>
        private string BookmarksFile => Path.ChangeExtension(_video!, ".csv");

        private void SaveBookmarks()
        {
            if (NeedVideo()) return;
            // Saved in list order; the processing order is not applied here.
            File.WriteAllText(BookmarksFile, CutListFormats.WriteCsv(_bookmarks));
            _log.AddFile("Bookmarks saved", BookmarksFile);
        }

        /// <summary>Writes the bookmarks, in the processing order when one is set, as CSV, YouTube chapters or EDL.</summary>
        private void ExportCutList()
        {
            // A processing order, when set, takes the place of the list order.
            var cuts = _order ?? _bookmarks.ToList();
            var dialog = new SaveFileDialog
            {
                Filter = "CSV|*.csv|YouTube chapters|*.txt|EDL|*.edl",
                FileName = Path.GetFileNameWithoutExtension(_video ?? "bookmarks"),
            };
            if (dialog.ShowDialog(this) is not true) return;
            // For YouTube chapters each problem is reported, and the file is still written.
            if (dialog.FilterIndex == 2)
                foreach (var problem in CutListFormats.YouTubeProblems(cuts)) Say(problem, StatusLevel.Failed);
            // FilterIndex is 1-based: 2 is YouTube, 3 is EDL, and 1 (CSV) takes the default arm.
            // The last argument tells the CSV and EDL writers whether a processing order was
            // applied.
            File.WriteAllText(dialog.FileName, dialog.FilterIndex switch
            {
                2 => CutListFormats.WriteYouTube(cuts),
                3 => CutListFormats.WriteEdl(cuts, _fps, Path.GetFileNameWithoutExtension(_video ?? dialog.FileName), _order is not null),
                _ => CutListFormats.WriteCsv(cuts, _order is not null),
            });
            _log.AddFile("Bookmarks exported", dialog.FileName);
        }

        /// <summary>Reads a CSV, YouTube or EDL list: in place of the bookmarks, or added to them.</summary>
        private void ReadCutList(bool replace)
        {
            var dialog = new OpenFileDialog { Filter = "Bookmarks|*.csv;*.txt;*.edl|All files|*.*" };
            if (dialog.ShowDialog(this) is not true) return;
            // Read is given the frame rate and duration of the open video. Each entry starts with
            // Index 0, which Show replaces.
            var read = CutListFormats.Read(File.ReadAllText(dialog.FileName), _fps, _duration)
                .Select(e => new Bookmark(0, e.Start, e.End, e.Label)).ToList();
            // Opening replaces the rows and importing appends to them, each as one undo step, so
            // Undo brings back the list as it was.
            Edit(replace ? "Open bookmarks" : "Import bookmarks", rows =>
            {
                if (replace) rows.Clear();
                rows.AddRange(read);
            });
            Say($"{read.Count} bookmark(s) read from {Path.GetFileName(dialog.FileName)}");
        }

        private void ProcessingOrder()
        {
            var dialog = new ProcessingOrderDialog(_bookmarks.ToList(), _order, Settings.ProcessingOrderNames) { Owner = this };
            // The order is kept only on OK. Any later change to the list drops it, through Show.
            if (dialog.ShowDialog() is true) _order = dialog.Order;
        }

        // --- the video and the operations ----------------------------------------------------------

        private async Task OpenFile()
        {
            // The filter is built from VideoFormats, one "*" plus extension per format, joined by
            // semicolons.
            var dialog = new OpenFileDialog { Filter = "Videos|" + string.Join(";", VideoFormats.All.Select(f => "*" + f.Extension)) + "|All files|*.*" };
            if (dialog.ShowDialog(this) is not true) return;
            _video = dialog.FileName;
            // The player is started on the video before FFmpeg reads its length and frame rate.
            _mpc.LaunchVideo(_video);
            _duration = await _ffmpeg.GetDurationAsync(_video);
            _fps = (await _ffmpeg.GetFrameRateRationalAsync(_video)).Rate;
            // The history is cleared so that undo cannot bring back another video's rows.
            _undo.Clear();
            _redo.Clear();
            _order = null;
            // The saved bookmarks are read only after the duration and frame rate are known, since
            // Read takes both. With no saved file the list starts empty.
            Show(File.Exists(BookmarksFile)
                ? CutListFormats.Read(File.ReadAllText(BookmarksFile), _fps, _duration).Select(e => new Bookmark(0, e.Start, e.End, e.Label)).ToList()
                : []);
            Title = "Video editor - " + Path.GetFileName(_video);
            Say($"Opened {Path.GetFileName(_video)} ({Bookmark.FormatTime(_duration)})");
        }

        private bool NeedVideo()
        {
            // Returns true, after saying why, when no video is open. Every caller stops on true.
            if (_video is null) Say("Open a video first.", StatusLevel.Failed);
            return _video is null;
        }

        /// <summary>Beside the input, "name (what).ext", numbered when that name is taken.</summary>
        private static string Beside(string input, string what, string extension) =>
            FFmpegService.OutputPath(Path.Combine(Path.GetDirectoryName(input) ?? "",
                $"{Path.GetFileNameWithoutExtension(input)} ({what}){extension}"), ConflictResult.Increment)!;

        private string[] PickFiles(string filter)
        {
            var dialog = new OpenFileDialog { Multiselect = true, Filter = filter };
            // Cancelling gives an empty array, so callers' loops do nothing.
            return dialog.ShowDialog(this) is true ? dialog.FileNames : [];
        }

        /// <summary>
        /// A fixed list of extensions, unlike the filter OpenFile builds from VideoFormats.
        /// </summary>
        private const string VideoFilter = "Videos|*.mp4;*.mkv;*.mov;*.avi;*.wmv;*.mpg;*.mpeg;*.webm|All files|*.*";

        private async Task AddWatermark()
        {
            if (NeedVideo()) return;
            var dialog = new WatermarkDialog(_watermark) { Owner = this };
            if (dialog.ShowDialog() is not true) return;
            // The spec is kept before FFmpeg runs, so the dialog reopens with it even if the run
            // fails.
            _watermark = dialog.Spec;
            // For talk.mp4 this is "talk (watermark).mp4" beside it, numbered when that name is
            // taken.
            var output = Beside(_video!, "watermark", Path.GetExtension(_video!));
            await _ffmpeg.WatermarkAsync(_video!, _watermark, output);
            Done("Watermark added", output);
        }

        private async Task RemoveSilences()
        {
            if (NeedVideo()) return;
            var dialog = new RemoveSilencesDialog(_silences) { Owner = this };
            if (dialog.ShowDialog() is not true) return;
            _silences = dialog.Settings;
            var output = Beside(_video!, "no silences", Path.GetExtension(_video!));
            await _ffmpeg.RemoveSilencesAsync(_video!, _silences, output);
            Done("Silences removed", output);
        }

        private async Task StripAudio()
        {
            if (NeedVideo()) return;
            // Yes keeps a sound file and a silent video, No only the silent video, and Cancel
            // stops.
            var keepSound = MessageBox.Show(this, "Keep the sound as a file of its own too?", "Strip audio",
                MessageBoxButton.YesNoCancel);
            if (keepSound == MessageBoxResult.Cancel) return;
            var outputs = keepSound == MessageBoxResult.Yes ? StripAudioOutputs.Both : StripAudioOutputs.SilentVideo;
            // Both paths are always worked out, such as "talk (audio).m4a" and "talk (no
            // audio).mp4"; the audio path is used only when the sound is kept.
            string audio = Beside(_video!, "audio", ".m4a"), silent = Beside(_video!, "no audio", Path.GetExtension(_video!));
            await _ffmpeg.StripAudioAsync(_video!, outputs, audio, silent);
            // The sound file is logged only when the outputs include the Audio flag, as Both does.
            if (outputs.HasFlag(StripAudioOutputs.Audio)) _log.AddFile("Audio saved", audio);
            Done("Silent video saved", silent);
        }

        /// <summary>The first selected bookmark, or the whole video, as a looping GIF or WebP.</summary>
        private async Task ExportAnimation()
        {
            if (NeedVideo()) return;
            // Yes exports WebP, No exports a GIF, and Cancel stops.
            var answer = MessageBox.Show(this, "Export as WebP? (No exports a GIF.)", "Export animation", MessageBoxButton.YesNoCancel);
            if (answer == MessageBoxResult.Cancel) return;
            var choice = new AnimationChoice(answer == MessageBoxResult.Yes, 15, 480);
            // The first selected bookmark that is a valid range is used. With none, the range runs
            // from 0 to the video's whole length.
            var range = Selected().FirstOrDefault(b => b.IsValid);
            var output = Beside(_video!, "clip", choice.Extension);
            await _ffmpeg.ExportAnimationAsync(_video!, range?.StartSeconds ?? 0, range?.EndSeconds ?? _duration, choice, output);
            Done("Animation saved", output);
        }

        private async Task Convert()
        {
            // Every picked file becomes the mp4 format with software encoding and balanced
            // quality, one file after another.
            var mp4 = VideoFormats.FromKey("mp4");
            foreach (var file in PickFiles(VideoFilter))
            {
                // The output keeps the input's folder and name with the mp4 extension, numbered
                // when that name is taken.
                var output = FFmpegService.OutputPath(Path.ChangeExtension(file, mp4.Extension), ConflictResult.Increment)!;
                await _ffmpeg.ConvertAsync(file, mp4, VideoEncoder.Software, EncodingQuality.Balanced, output);
                Done("Converted", output);
            }
        }

        /// <summary>Joins the picked videos in the order they were clicked, which the tip beside the
        /// cursor lists, and shows them as the merge list while they are joined.</summary>
        private async Task Merge()
        {
            // The tip opens before the picker, so it is there while the user clicks files.
            var tip = SelectionOrderTip.Open();
            var clicked = new List<string>();
            // This dispatcher's timers keep ticking while the modal picker is up: a name that
            // appears in its file-name box goes to the end, a name that goes is dropped.
            var watch = new DispatcherTimer(TimeSpan.FromMilliseconds(100), DispatcherPriority.Normal, (_, _) =>
            {
                var names = SelectionOrderTip.PickerNames();
                var added = names.Where(n => !clicked.Contains(n)).ToList();
                // Nothing is redrawn when no name was added and none dropped. With clicked [a, b]
                // and the box now [b, c], a is dropped and c added, giving [b, c].
                if (clicked.RemoveAll(n => !names.Contains(n)) + added.Count == 0) return;
                clicked.AddRange(added);
                tip.Show(clicked);
            }, Dispatcher);
            string[] files;
            // The timer stops and the tip closes even if the picker throws.
            try { files = PickFiles(VideoFilter); } finally { watch.Stop(); tip.Close(); }
            // Fewer than two files leave nothing to merge.
            if (files.Length < 2) return;
            // A pick the box never showed goes after the clicked ones, in the dialog's order.
            files = files.OrderBy(f => clicked.IndexOf(Path.GetFileName(f)) is int i and >= 0 ? i : int.MaxValue).ToArray();

            // Each row's index is its place in the reordered files, the same order MergeAsync
            // gets, which the progress handler compares with ItemIndex.
            var rows = files.Select((f, i) => new MergeFileItem(i, f)).ToList();
            // The merge list opens modeless with Show, so the code goes on to prepare the files
            // and merge them while it is open.
            new Window { Owner = this, Title = "Merge", Width = 460, SizeToContent = SizeToContent.Height, Content = new ListBox { ItemsSource = rows } }.Show();
            foreach (var row in rows)
            {
                // Each file's length and its first and last frames are read in turn before the
                // merge starts. The last frame is taken half a second before the end, and at 0 for
                // clips shorter than that.
                row.DurationSeconds = await _ffmpeg.GetDurationAsync(row.FullPath);
                row.Thumbnail = await Frame(row.FullPath, 0);
                row.EndThumbnail = await Frame(row.FullPath, Math.Max(0, row.DurationSeconds - 0.5));
            }
            // Files before the one being prepared are merged; the join itself (no index) ends all.
            EventHandler<FFmpegProgressEventArgs> follow = (_, e) => Dispatcher.Invoke(() =>
            {
                // With ItemIndex 2, rows 0 and 1 are Merged, row 2 is Preparing and the rest are
                // Waiting. No index counts as rows.Count, so every row is Merged.
                int at = e.ItemIndex ?? rows.Count;
                foreach (var row in rows)
                    row.State = row.Index < at ? MergeFileState.Merged : row.Index == at ? MergeFileState.Preparing : MergeFileState.Waiting;
            });
            // The output is named after the first file in the joined order.
            var output = Beside(files[0], "merged", ".mp4");
            // The handler follows only this merge and is removed in finally, even when the merge
            // fails.
            _ffmpeg.Progress += follow;
            try { await _ffmpeg.MergeAsync(files, output); } finally { _ffmpeg.Progress -= follow; }
            Done($"{files.Length} videos merged", output);
        }

        /// <summary>A small grey picture of the frame at the given second, or null.</summary>
        private async Task<ImageSource?> Frame(string path, double at) =>
            await _ffmpeg.GreyThumbnailAsync(path, at, 48, default) is { } grey
                ? BitmapSource.Create(48, 48, 96, 96, PixelFormats.Gray8, null, grey, 48) : null;

        // --- file tools, each on the folder the user picks -------------------------------------------

        private void FindDuplicates()
        {
            // The search location comes from DriveSelectDialog; cancelling it skips the search.
            var where = new DriveSelectDialog("Where should the search for duplicates look?") { Owner = this };
            if (where.ShowDialog() is true)
                new DuplicatesDialog(_ffmpeg, where.SelectedPath, _mpc) { Owner = this }.ShowDialog();
        }

        private void OrganizeFiles()
        {
            if (PickFolder() is not { } folder) return;
            var dialog = new OrganizeFilesDialog(folder) { Owner = this };
            // Nothing moves unless the dialog returns OK with a plan.
            if (dialog.ShowDialog() is not true || dialog.Plan is not { } plan) return;
            var done = FileOrganizer.Apply(plan);
            // Report adds each file the organizer could not handle to the console.
            Report($"Organized {done.Moved} file(s)", done.Failures);
        }

        private async Task SortImages()
        {
            if (PickFolder() is not { } folder) return;
            // Planning runs through Task.Run, off the window's thread, and the window waits for
            // the plan before showing the list.
            var plan = await Task.Run(() => SceneSorter.Plan(folder, false, SceneSorter.DefaultSensitivity, false));
            var window = new SceneListWindow(plan) { Owner = this };
            // There is a result to report only when the list window's run button was used.
            if (window.ShowDialog() is true && window.Result is { } result)
                Report($"Sorted {result.Renamed} picture(s)", result.Failures);
        }

        private const string ImageFilter = "Pictures|*.jpg;*.jpeg;*.png;*.webp";

        private void RotateImages()
        {
            var files = PickFiles(ImageFilter);
            if (files.Length == 0) return;
            // The dialog opens with the saved turn and save folder, and with the first picked
            // file's folder.
            var dialog = new RotateImagesDialog(Settings.RotateImagesBy, Settings.SaveToFolder, Path.GetDirectoryName(files[0]) ?? "") { Owner = this };
            if (dialog.ShowDialog() is not true) return;
            // The choices are saved before rotating, so they are kept even if the rotation fails.
            Settings.RotateImagesBy = dialog.By;
            Settings.SaveToFolder = dialog.OutputDirectory;
            _settings.Save();
            // Rotate returns the number of pictures rotated, which the message reports.
            Say($"Rotated {ImageConversionService.Rotate(files, dialog.By, dialog.OutputDirectory)} picture(s)", toast: true);
        }

        /// <summary>Each picked picture is cleaned into a numbered copy beside it.</summary>
        private void StripMetadata()
        {
            // Each output is the picture's own path passed through OutputPath with Increment, and
            // the counts of removed blocks are summed over all pictures.
            var removed = PickFiles(ImageFilter).Sum(file =>
                MetadataStripper.StripImage(file, FFmpegService.OutputPath(file, ConflictResult.Increment)!));
            Say($"{removed} metadata block(s) removed", toast: true);
        }

        private void Report(string what, IReadOnlyList<string> failures)
        {
            // Any failure marks the summary as failed, and each failure follows it in the console,
            // indented.
            Say(what, failures.Count > 0 ? StatusLevel.Failed : StatusLevel.Ok, toast: true);
            foreach (var failure in failures) _log.Add("        " + failure, StatusLevel.Failed);
        }

        private void Done(string what, string output)
        {
            // Unlike Say, this logs the output file with the message and never flashes the status
            // bar.
            _log.AddFile(what, output);
            StatusText.Text = what;
            Toast.Show(this, what);
        }

        private string? PickFolder(string? start = null)
        {
            // With no start folder given, the browser opens at an empty initial directory.
            var dialog = new OpenFolderDialog { InitialDirectory = start ?? "" };
            return dialog.ShowDialog(this) is true ? dialog.FolderName : null;
        }

        // --- appearance: each choice is saved and shown at once -------------------------------------

        private void Keep()
        {
            // Saves, then shows the layout again so the change appears at once.
            _settings.Save();
            ApplyLayout();
        }

        private void ChooseButtonColors()
        {
            var dialog = new ButtonColorsDialog(Settings.ButtonColors) { Owner = this };
            if (dialog.ShowDialog() is not true) return;
            Settings.ButtonColors = dialog.Result;
            // The new colours are applied against the current theme at once, then saved.
            ButtonColors.Apply(Settings.ButtonColors, ThemeService.Current);
            Keep();
        }

        private void ChooseSeekbarColors()
        {
            var dialog = new SeekbarColorsDialog(Settings) { Owner = this };
            if (dialog.ShowDialog() is not true) return;
            (Settings.SeekbarColor, Settings.SeekbarBorderColor, Settings.SeekbarTrackColor) = (dialog.SeekbarColor, dialog.SeekbarBorderColor, dialog.SeekbarTrackColor);
            (Settings.SeekbarMarkColor, Settings.SeekbarPlayheadColor, Settings.SeekbarWaveformColor) = (dialog.SeekbarMarkColor, dialog.SeekbarPlayheadColor, dialog.SeekbarWaveformColor);
            Keep();
        }

        private void ChooseStatusbarColors()
        {
            var s = Settings;
            // The preview applies a separate AppSettings holding the dialog's fill and text
            // colours and the saved console colours, so previewing changes no saved setting.
            var dialog = new StatusbarColorsDialog(s)
            {
                Owner = this,
                Preview = (fill, text) => StatusbarAppearance.Apply(new AppSettings
                {
                    StatusbarColor = fill, StatusbarTextColor = text, ConsoleLogColor = s.ConsoleLogColor, ConsoleLogTextColor = s.ConsoleLogTextColor,
                }, ThemeService.Current),
            };
            if (dialog.ShowDialog() is true)
            {
                (s.StatusbarColor, s.StatusbarTextColor) = (dialog.StatusbarColor, dialog.StatusbarTextColor);
                (s.ConsoleLogColor, s.ConsoleLogTextColor) = (dialog.ConsoleLogColor, dialog.ConsoleLogTextColor);
                _settings.Save();
            }
            // The saved colours are applied after either outcome, so Cancel undoes whatever the
            // preview showed.
            StatusbarAppearance.Apply(s, ThemeService.Current);
        }

        private void CustomizeSeekbar()
        {
            // The preview hides or shows the seekbar live. ApplyLayout afterwards restores the
            // saved state when the dialog is cancelled.
            var dialog = new CustomizeSeekbarDialog(Settings) { Owner = this, PreviewHidden = hidden => SeekbarHost.Visibility = hidden ? Visibility.Collapsed : Visibility.Visible };
            if (dialog.ShowDialog() is true)
            {
                (Settings.SeekbarBracketStyle, Settings.SeekbarOpacity) = (dialog.BracketStyle, dialog.SeekbarOpacity);
                (Settings.SeekbarBarEnabled, Settings.ShowSeekbar) = (dialog.SeekbarBarEnabled, !dialog.HideSeekbar);
                _settings.Save();
            }
            ApplyLayout();
        }

        private void CustomizeStatusbar()
        {
            // The preview ignores its fourth argument; only visibility, clock and height are shown
            // live.
            var dialog = new CustomizeStatusbarDialog(Settings) { Owner = this, Preview = (show, clock, height, _) => ShowStatusbar(show, clock, height) };
            if (dialog.ShowDialog() is true)
            {
                (Settings.ShowStatusbar, Settings.ShowStatusbarClock) = (dialog.ShowStatusbar, dialog.ShowClock);
                (Settings.StatusbarHeight, Settings.StatusbarFlash) = (dialog.StatusbarHeight, dialog.Animations);
                _settings.Save();
            }
            ApplyLayout();
        }

        private void CustomizeConsole()
        {
            var dialog = new CustomizeConsoleDialog(Settings) { Owner = this };
            if (dialog.ShowDialog() is not true) return;
            (Settings.ShowConsoleLog, Settings.ConsoleLogTimes, Settings.ConsoleLogHeight) = (dialog.ShowConsoleLog, dialog.ConsoleLogTimes, dialog.ConsoleLogHeight);
            Keep();
        }

        private void ChooseBackgroundPicture()
        {
            // ShowBackground serves as the live preview, and the ApplyLayout that follows restores
            // the saved picture on Cancel.
            var dialog = new BackgroundPictureDialog(Settings) { Owner = this, Preview = ShowBackground };
            if (dialog.ShowDialog() is true)
            {
                var s = Settings;
                (s.BackgroundImage, s.BackgroundImageFolder, s.BackgroundImageSource) = (dialog.Picture, dialog.Folder, dialog.Source);
                (s.BackgroundImageStrength, s.BackgroundImageBlur, s.BackgroundImageTint) = (dialog.Strength, dialog.Blur, dialog.Tint);
                s.BookmarkTextColor = dialog.TextColor;
                _settings.Save();
            }
            ApplyLayout();
        }

        /// <summary>Shows the statusbar, console, seekbar and background as the settings say.</summary>
        private void ApplyLayout()
        {
            var s = Settings;
            // The toolbar is rebuilt on every layout pass, so toggling it or changing its entries
            // shows at once.
            BuildToolbar();
            ShowStatusbar(s.ShowStatusbar, s.ShowStatusbarClock, s.StatusbarHeight);
            ConsolePanel.Visibility = s.ShowConsoleLog ? Visibility.Visible : Visibility.Collapsed;
            ConsolePanel.Height = s.ConsoleLogHeight;
            // Both templates must exist in the window's resources, since FindResource throws when
            // a key is missing.
            ConsolePanel.ItemTemplate = (DataTemplate)FindResource(s.ConsoleLogTimes ? "LineWithTime" : "LineNoTime");
            SeekbarHost.Visibility = s.ShowSeekbar ? Visibility.Visible : Visibility.Collapsed;
            DrawSeekbar();
            ShowBackground(BackgroundPicture.For(s), s.BackgroundImageStrength, s.BackgroundImageBlur, s.BackgroundImageTint, s.BookmarkTextColor);
        }

        private void ShowStatusbar(bool show, bool clock, double height)
        {
            Statusbar.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            ClockText.Visibility = clock ? Visibility.Visible : Visibility.Collapsed;
            Statusbar.Height = height;
        }

        /// <summary>The picture at strength percent, blurred, under a wash of the panel colour at tint percent; the bookmark text in the chosen colour.</summary>
        private void ShowBackground(string picture, double strength, double blur, double tint, string textColor)
        {
            // An empty path clears the picture, and a picture that cannot be read or is not
            // supported also clears it.
            try { BackdropImage.Source = picture.Length == 0 ? null : new BitmapImage(new Uri(picture)); }
            catch (Exception ex) when (ex is IOException or NotSupportedException) { BackdropImage.Source = null; }
            // Strength and tint are percentages: 60 gives an opacity of 0.6. A blur of 0 removes
            // the effect.
            BackdropImage.Opacity = strength / 100;
            BackdropImage.Effect = blur > 0 ? new BlurEffect { Radius = blur } : null;
            BackdropTint.Opacity = tint / 100;
            // Only "black" and "white" set a fixed colour. Anything else follows the TextPrimary
            // resource, which changes with the theme.
            if (textColor is "black" or "white") BookmarkList.Foreground = textColor == "black" ? Brushes.Black : Brushes.White;
            else BookmarkList.SetResourceReference(ForegroundProperty, "TextPrimary");
        }

        /// <summary>The track, the bar up to the playhead, a bracket at each end of every bookmark and the playhead.</summary>
        private void DrawSeekbar()
        {
            var s = Settings;
            double width = SeekbarHost.ActualWidth, height = SeekbarHost.ActualHeight;
            // Everything is redrawn from scratch each time.
            SeekbarHost.Children.Clear();
            // Before layout the width is 0, and nothing is drawn.
            if (width <= 0) return;
            // At turns seconds into x: with 100 s on 400 px, 25 s lands at 100. Times are clamped
            // to the track, and with no duration everything sits at 0.
            double At(double seconds) => _duration > 0 ? Math.Clamp(seconds / _duration, 0, 1) * width : 0;
            void Add(UIElement part, double left) { Canvas.SetLeft(part, left); SeekbarHost.Children.Add(part); }
            // Parts are added track first, then the bar, the brackets and the playhead, so each
            // later part draws over the earlier ones.
            Add(new Border
            {
                Width = width, Height = height, BorderThickness = new Thickness(1),
                Background = Paint(s.SeekbarTrackColor, ThemeService.Current.TimelineTrack),
                BorderBrush = Paint(s.SeekbarBorderColor, ThemeService.Current.BorderBrush),
            }, 0);
            if (s.SeekbarBarEnabled)
                Add(new Rectangle { Width = At(_position), Height = height, Opacity = s.SeekbarOpacity, Fill = Paint(s.SeekbarColor, ThemeService.Current.TimelinePosition) }, 0);
            // Marks fall back to white when no mark colour is set.
            var mark = Paint(s.SeekbarMarkColor, "#FFFFFF");
            var (open, close) = s.SeekbarBracketStyle switch
            {
                SeekbarBracketStyle.Classic => ("[", "]"),
                SeekbarBracketStyle.Lines => ("|", "|"),
                SeekbarBracketStyle.Chevrons => ("<", ">"),
                _ => ("", ""),
            };
            // A style with no glyphs, or one not listed, draws no brackets.
            if (open.Length > 0)
                foreach (var b in _bookmarks.Where(b => b.IsValid))
                {
                    Add(new TextBlock { Text = open, Foreground = mark, FontWeight = FontWeights.Bold }, At(b.StartSeconds));
                    // The closing bracket sits 6 px left of the end so it stays inside the range,
                    // while the opening bracket starts at the start.
                    Add(new TextBlock { Text = close, Foreground = mark, FontWeight = FontWeights.Bold }, At(b.EndSeconds) - 6);
                }
            // The playhead falls back to the mark colour, or to white when the mark colour is
            // "none".
            Add(new Rectangle { Width = 2, Height = height, Fill = Paint(s.SeekbarPlayheadColor, SeekbarAppearance.IsNone(s.SeekbarMarkColor) ? "#FFFFFF" : s.SeekbarMarkColor) }, At(_position));
        }

        /// <summary>A seekbar colour setting: its own colour, nothing for "none", else the theme's.</summary>
        private static Brush Paint(string setting, string themeDefault)
        {
            // "none" paints nothing.
            if (SeekbarAppearance.IsNone(setting)) return Brushes.Transparent;
            // The setting's own colour wins, then the theme's, then white. An empty setting with a
            // theme value of "#202020" paints #202020.
            var hex = ButtonColors.IsColour(setting) ? setting : ButtonColors.IsColour(themeDefault) ? themeDefault : "#FFFFFF";
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        }

        /// <summary>The toolbar entries from the settings; a button runs its action and wears its family's colours.</summary>
        private void BuildToolbar()
        {
            Toolbar.Children.Clear();
            Toolbar.Visibility = Settings.ShowToolbar ? Visibility.Visible : Visibility.Collapsed;
            foreach (var item in Settings.Toolbar)
            {
                // An entry that is not a button becomes an empty border: 12 px wide for a Spacer,
                // 0 wide for any other kind.
                if (item.Kind != ToolbarItemKind.Button) { Toolbar.Children.Add(new Border { DataContext = item, Width = item.Kind == ToolbarItemKind.Spacer ? 12 : 0 }); continue; }
                // The label is the catalogue's name for the action, or the bare id when the
                // catalogue has none.
                var button = new Button { DataContext = item, Content = BindableActions.ById(item.ActionId)?.Name ?? item.ActionId, Padding = new Thickness(8, 3, 8, 3), Margin = new Thickness(0, 0, 4, 4) };
                // The style is set by resource reference only when the family has a style key, so
                // the button restyles when that resource changes.
                if (ButtonColors.StyleKeyOf(ButtonColors.FamilyOf(item.Key)) is { } style) button.SetResourceReference(StyleProperty, style);
                // A toolbar button runs its command through Run, like the menu.
                button.Click += (_, _) => Run(item.ActionId);
                Toolbar.Children.Add(button);
            }
        }

        private void OpenSettings()
        {
            // After the modal dialog closes, the player service is rebuilt with the player path
            // and port as they now stand. FFmpeg is not rebuilt, so its folder takes effect only
            // after a restart.
            new SettingsDialog(_settings) { Owner = this }.ShowDialog();
            _mpc = new MpcHcService(Settings.PlayerPath, Settings.WebInterfacePort);
            ApplyLayout();
        }

        // --- bindings: a key or a side mouse button runs the action bound to it ------------------------

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys typed into a text box never run bindings.
            if (e.OriginalSource is TextBox) return;
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            var pressed = new HotkeyBinding(HotkeyBinding.HotkeyKind.Keyboard, key, Keyboard.Modifiers);
            // The fixed undo and redo keystrokes that BindingClash keeps from every action.
            string? id = BindingClash.Owner(pressed) is null ? BoundTo(pressed) : key == Key.Z ? "UndoEdit" : "RedoEdit";
            // An unbound key passes through unhandled.
            if (id is null) return;
            e.Handled = true;
            Run(id);
        }

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Left and right clicks never run bindings, just as capture never binds them.
            if (e.ChangedButton is MouseButton.Left or MouseButton.Right) return;
            if (BoundTo(new HotkeyBinding(HotkeyBinding.HotkeyKind.Mouse, null, Keyboard.Modifiers, e.ChangedButton)) is not { } id) return;
            e.Handled = true;
            Run(id);
        }

        /// <summary>
        /// A saved binding matches when its parsed Display equals the pressed one's, and the first
        /// match in the dictionary wins. With no match the default pair gives a null Key, so
        /// nothing runs.
        /// </summary>
        private string? BoundTo(HotkeyBinding pressed) =>
            Settings.Keybindings.FirstOrDefault(b => HotkeyBinding.Parse(b.Value).Display == pressed.Display).Key;
    }
}
