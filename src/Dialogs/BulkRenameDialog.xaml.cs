/*
 * Scans a chosen folder, optionally with its subfolders and only for video extensions, and turns
 * each file into a RenameRow carrying a name proposed by FilenameRules under the vocabulary picked
 * in RulesBox. Generate_Click lists the files and builds the proposals on worker tasks, then adds
 * the rows on the UI thread. Each row's Edited action calls Recheck, which recounts clashes per
 * folder, decides which rows may be renamed, enables the Rename button and rewrites the summary
 * line. Rename_Click moves the checked files on a worker task, marks the ones that worked as Done
 * and passes the failures to Report.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using MpcHcVideoEditor.Helpers;
using MpcHcVideoEditor.Services;
using Microsoft.Win32;

namespace MpcHcVideoEditor.Dialogs;

/// <summary>
/// One file and the name it should have, with a note on what is known about it
/// and whether it was renamed.
/// </summary>
public sealed class RenameRow : System.ComponentModel.INotifyPropertyChanged
{
	/// <summary>
	/// Run on every edited name; the dialog passes FilenameRules.Apply bound to the vocabulary of
	/// the scan that made this row.
	/// </summary>
	private readonly System.Func<string, string> _rules;
	private string _proposed;
	private string _note;
	private bool _canRename;
	private bool _done;
	private bool _isChecked;

	/// <param name="folder">The folder the file is in.</param>
	/// <param name="proposal">The name and what is known about it.</param>
	/// <param name="rules">The rules an edited name is passed through before it is
	/// taken.</param>
	public RenameRow(string folder, RenameProposal proposal, System.Func<string, string> rules)
	{
		_rules = rules;
		Folder = folder;
		Original = proposal.Original;
		// Set straight into the field, not through Proposed, so a new row neither reruns the rules
		// nor fires Edited before the dialog has wired it up.
		_proposed = proposal.Proposed;
		BaseNote = proposal.Note;
		_note = BaseNote;
	}

	/// <summary>What the rules said about the name, as opposed to whatever
	/// this window has since made of it.</summary>
	public string BaseNote { get; }

	public string Folder { get; }
	public string Original { get; }
	public string Path => System.IO.Path.Combine(Folder, Original);

	public string Proposed
	{
		get => _proposed;
		set
		{
			// Edited text goes through the rules before it is stored, so the box ends up showing
			// the cleaned form; null is treated as empty.
			var renamed = _rules(value ?? "");
			//
			// A field that could not be left empty should not be able to be.
			if (renamed.Length == 0) renamed = Original;
			// Notifying even when nothing changed makes the bound box drop what was typed and show
			// the stored name again, for example when the typed text cleans to the name already
			// held; Edited is skipped because no name moved.
			if (_proposed == renamed) { OnPropertyChanged(); return; }
			_proposed = renamed;
			OnPropertyChanged();
			// Lets the dialog recheck, since a new name can collide with another row's name or
			// stop colliding with it.
			Edited?.Invoke();
		}
	}

	public string Note
	{
		get => _note;
		set { _note = value; OnPropertyChanged(); OnPropertyChanged(nameof(NoteVisibility)); }
	}

	public Visibility NoteVisibility => string.IsNullOrEmpty(_note) ? Visibility.Collapsed : Visibility.Visible;

	/// <summary>Whether the name can be changed at all.</summary>
	public bool CanRename
	{
		get => _canRename;
		set
		{
			_canRename = value;
			// Unselects through the field, not IsChecked, so no Edited call is raised while a
			// recheck is setting this.
			if (!value) _isChecked = false;
			OnPropertyChanged();
			OnPropertyChanged(nameof(IsChecked));
			OnPropertyChanged(nameof(ActionVisibility));
		}
	}

	/// <summary>Whether there is any action to show for this row: none once it is done,
	/// or when there is nothing to change and nothing to say.</summary>
	public Visibility ActionVisibility => Done || (!CanRename && BaseNote.Length == 0) ? Visibility.Collapsed : Visibility.Visible;

	/// <summary>Whether the rename went ahead. The row stays on screen so that the
	/// original name is still there to refer to afterwards.</summary>
	public bool Done
	{
		get => _done;
		set
		{
			if (_done == value) return;
			_done = value;
			// Marking a row done also unselects it, so a second Rename click does not act on it
			// again.
			_isChecked = false;
			OnPropertyChanged();
			OnPropertyChanged(nameof(IsChecked));
			OnPropertyChanged(nameof(ActionVisibility));
			OnPropertyChanged(nameof(DoneVisibility));
		}
	}

	public Visibility DoneVisibility => _done ? Visibility.Visible : Visibility.Collapsed;

	public bool IsChecked
	{
		get => _isChecked;
		set
		{
			if (_isChecked == value) return;
			// A row that cannot be renamed refuses selection; setting true on it still notifies,
			// so the bound check box is put back to false.
			_isChecked = value && CanRename;
			OnPropertyChanged();
			// Selection decides which name a row claims in the clash count, so any change needs a
			// recheck.
			Edited?.Invoke();
		}
	}

	/// <summary>
	/// Set by the dialog to Recheck right after each row is made.
	/// </summary>
	public System.Action Edited { get; set; }

	public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

	private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
		=> PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
}

/// <summary>Renames the files in one folder, optionally with its subfolders, to the
/// form the rules ask for.
///
/// The folder is scanned off the UI thread and the scan can be stopped. Nothing is
/// renamed until the person asks, and the result stays in a panel until it is
/// dismissed.
/// </summary>
public partial class BulkRenameDialog : Window
{
	private readonly SettingsService _settings;
	private string _folder;
	private readonly ObservableCollection<RenameRow> _rows = [];
	/// <summary>
	/// Ticks call ShowWorking so the dots and elapsed time keep moving while the scan's awaits run.
	/// </summary>
	private readonly DispatcherTimer _tick = new() { Interval = System.TimeSpan.FromMilliseconds(450) };
	private readonly Stopwatch _clock = new();
	/// <summary>
	/// Source for the current scan; replaced by each scan and cancelled by Stop or by closing the
	/// window.
	/// </summary>
	private System.Threading.CancellationTokenSource _running;
	/// <summary>
	/// True while a scan runs; it turns the Scan button into Stop.
	/// </summary>
	private bool _scanning;
	private int _dots;
	/// <summary>
	/// Count of proposals gathered so far, written by the worker task and read by each timer tick.
	/// </summary>
	private int _done;
	/// <summary>
	/// Zero until the listing is complete, which keeps ShowWorking on its first step.
	/// </summary>
	private int _fileTotal;
	/// <summary>
	/// Elapsed time frozen when a scan ends, so every later recheck shows how long the scan took.
	/// </summary>
	private string _tookTime = "";
	/// <summary>
	/// Until a scan completes, Recheck leaves the progress line to ShowWorking.
	/// </summary>
	private bool _finished;
	private const int Steps = 2;

	public BulkRenameDialog(SettingsService settings, string startIn = null)
	{
		InitializeComponent();
		//
		// The rename button acts on the selection.
		SelectionButton.SetFollowsSelection(RenameButton, true);
		_settings = settings;
		RowList.ItemsSource = _rows;
		_tick.Tick += (_, _) => ShowWorking();
		//
		// The choice of rules is remembered between runs.
		RulesBox.SelectedIndex = settings.Current.RenameUseCustomRules ? 1 : 0;
		//
		// Given a folder, it opens on it. Given none, it waits for one to be chosen.
		if (!string.IsNullOrWhiteSpace(startIn) && Directory.Exists(startIn)) SetFolder(startIn);
	}

	/// <summary>
	/// Built anew on each read from the current settings, so words saved in the words dialog apply
	/// to the next scan; index 1 is the "Custom words" item.
	/// </summary>
	private FilenameVocabulary Vocabulary
		=> RulesBox.SelectedIndex == 1
			? new FilenameVocabulary
			{
				Blacklist = _settings.Current.RenameBlacklist,
				Rules = _settings.Current.RenameRules,
				MatchMode = _settings.Current.RenameWordMatchMode,
				UseRegex = _settings.Current.RenameWordsAreRegex,
				BlacklistMatchMode = _settings.Current.RenameBlacklistMatchMode,
				BlacklistUseRegex = _settings.Current.RenameBlacklistIsRegex,
			}
			: FilenameVocabulary.Empty;

	private void Rules_Changed(object sender, SelectionChangedEventArgs e)
	{
		// Guards against the event arriving before the constructor has stored the settings.
		if (_settings is null) return;
		_settings.Current.RenameUseCustomRules = RulesBox.SelectedIndex == 1;
		_settings.Save();
		//
		// Already scanned, so the folder is read again under the new rules.
		if (_rows.Count > 0) Generate_Click(sender, e);
	}

	private void SetFolder(string folder)
	{
		_folder = folder;
		FolderText.Text = folder;
	}

	private void ChooseFolder_Click(object sender, RoutedEventArgs e)
	{
		var dialog = new OpenFolderDialog { Title = "Folder to rename files in" };
		if (!string.IsNullOrEmpty(_folder)) dialog.InitialDirectory = _folder;
		if (dialog.ShowDialog(this) is true) SetFolder(dialog.FolderName);
	}

	private void Words_Click(object sender, RoutedEventArgs e)
	{
		// The words dialog gets FilesInFolder to call for the folder's listing; a rescan follows
		// only when it returns true and a scan has already produced rows.
		if (new RenameWordsDialog(_settings, FilesInFolder) { Owner = this }.ShowDialog() is true && _rows.Count > 0)
			Generate_Click(sender, e);
	}

	/// <summary>
	/// Same filter as a scan but run on the calling thread, reading the check boxes at the time of
	/// the call; a missing folder or any exception gives an empty list.
	/// </summary>
	private System.Collections.Generic.IReadOnlyList<string> FilesInFolder()
	{
		if (string.IsNullOrWhiteSpace(_folder) || !Directory.Exists(_folder))
			return System.Array.Empty<string>();
		try
		{
			var depth = RecurseCheck.IsChecked == true ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			var files = Directory.EnumerateFiles(_folder, "*", depth);
			if (VideosOnlyCheck.IsChecked == true)
				files = files.Where(f => VideoExtensions.Contains(System.IO.Path.GetExtension(f), System.StringComparer.OrdinalIgnoreCase));
			return files.ToList();
		}
		catch { return System.Array.Empty<string>(); }
	}

	// The extensions counted as video when only videos are listed.
	private static readonly string[] VideoExtensions = [".mp4", ".mkv", ".avi", ".mov", ".wmv", ".webm", ".mpeg", ".mpg", ".ts", ".m4v", ".flv", ".m2ts"];

	/// <summary>
	/// Also called by Rules_Changed and Words_Click, so if one of those fires while a scan runs,
	/// the scan is stopped, not restarted.
	/// </summary>
	private async void Generate_Click(object sender, RoutedEventArgs e)
	{
		//
		// While a scan runs, the same button stops it.
		if (_scanning) { _running?.Cancel(); return; }
		if (string.IsNullOrWhiteSpace(_folder) || !Directory.Exists(_folder))
		{
			Show("Choose a folder first.");
			return;
		}
		//
		// The folder is read off the UI thread, so that a large one does not freeze
		// the window.
		_running?.Cancel();
		// Each scan gets its own source, and its token is captured in ct so the workers watch this
		// scan's token and not a later one.
		_running = new System.Threading.CancellationTokenSource();
		var ct = _running.Token;
		ResultPanel.Visibility = Visibility.Collapsed;
		// Cleared up front so a stopped scan leaves no rows from the previous one; _finished is
		// reset so rechecks during the scan leave the progress line alone.
		_rows.Clear();
		_finished = false;
		ShowScanning(true);
		EmptyText.Visibility = Visibility.Collapsed;
		ProgressPanel.Visibility = Visibility.Visible;
		_dots = 0; _done = 0; _fileTotal = 0;
		_clock.Restart();
		_tick.Start();
		ShowWorking();
		try
		{
			//
			// The controls are read here, on the UI thread, and copied for the work
			// that runs off it.
			var depth = RecurseCheck.IsChecked == true ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			var videosOnly = VideosOnlyCheck.IsChecked == true;
			var folder = _folder;
			var vocabulary = Vocabulary;
			//
			// The listing is realised off the UI thread, so the progress below knows
			// how many files there are before the names are worked out.
			var files = await System.Threading.Tasks.Task.Run(() =>
			{
				var lazy = System.IO.Directory.EnumerateFiles(folder, "*", depth);
				if (videosOnly)
					lazy = lazy.Where(f => VideoExtensions.Contains(System.IO.Path.GetExtension(f), System.StringComparer.OrdinalIgnoreCase));
				return lazy.ToList();
			}, ct);
			// From here on ShowWorking shows step 2, counting against this total.
			_fileTotal = files.Count;
			//
			// The proposals are collected off the UI thread and shown together, so
			// that the count of what can be renamed is final when it appears. The
			// count done so far is published for the progress line as it goes.
			var gathered = await System.Threading.Tasks.Task.Run(() =>
			{
				// Grouped by folder, and each folder's names sorted, so the result does
				// not depend on the order the file system lists them in.
				var results = new System.Collections.Generic.List<(string Folder, RenameProposal Proposal)>();
				foreach (var byFolder in files.GroupBy(f => System.IO.Path.GetDirectoryName(f) ?? ""))
				{
					// Cancellation is checked once per folder, so a stop takes effect between
					// folders.
					ct.ThrowIfCancellationRequested();
					// OfType drops any null file name, and the names are sorted case-insensitively
					// before being proposed on.
					var names = byFolder.Select(System.IO.Path.GetFileName).OfType<string>().OrderBy(n => n, System.StringComparer.OrdinalIgnoreCase).ToList();
					// Each folder's proposals come from one call on that folder's whole sorted
					// name list.
					foreach (var proposal in FilenameRules.Propose(names, vocabulary))
					{
						results.Add((byFolder.Key, proposal));
						// Counts proposals, not files; ShowWorking clamps it to the file total.
						_done = results.Count;
					}
				}
				return results;
			}, ct);
			// Rows are made here, on the UI thread, because _rows is bound to RowList.
			foreach (var (gatheredFolder, proposal) in gathered)
			{
				var row = new RenameRow(gatheredFolder, proposal, n => FilenameRules.Apply(n, vocabulary));
				row.Edited = Recheck;
				_rows.Add(row);
			}
			// This first recheck settles CanRename for every row, which the selection loop below
			// reads.
			Recheck();
			//
			// Every row that can be renamed starts out selected.
			foreach (var row in _rows) row.IsChecked = row.CanRename;
			// The time is frozen and _finished set before the final recheck, so that recheck
			// writes the summary line.
			_tookTime = Elapsed;
			_finished = true;
			Recheck();
			if (_rows.Count == 0) Show("No files found in that folder.");
			else if (_rows.All(r => !r.CanRename)) Show("");
			else EmptyText.Visibility = Visibility.Collapsed;
		}
		catch (System.OperationCanceledException) { Say("", "Stopped.", Elapsed); if (_rows.Count == 0) { EmptyText.Text = "Stopped before anything was read."; EmptyText.Visibility = Visibility.Visible; } }
		catch (Exception ex)
		{
			Diagnostics.Swallowed("BulkRename.Generate", ex);
			Say("", "The folder could not be read.", Elapsed);
			Show("The folder could not be read: " + ex.Message);
		}
		finally
		{
			// Runs on success, stop and error alike, so the timer always stops and the button
			// always goes back to Scan.
			_tick.Stop();
			_clock.Stop();
			ShowScanning(false);
		}
	}

	private string Elapsed => Services.JobProgress.FormatElapsed(_clock.Elapsed);

	private void ShowScanning(bool scanning)
	{
		_scanning = scanning;
		ScanButton.Content = scanning ? "Stop" : "Scan";
		//
		// While scanning, the button turns red to show it now stops the scan; afterwards
		// it goes back to the accent look from the theme.
		if (scanning)
		{
			ScanButton.Background = new SolidColorBrush(Color.FromRgb(0xb3, 0x31, 0x2c));
			ScanButton.BorderBrush = new SolidColorBrush(Color.FromRgb(0x8e, 0x26, 0x22));
			ScanButton.Foreground = Brushes.White;
			//
			// A slightly lighter red, kept in the Tag.
			ScanButton.Tag = new SolidColorBrush(Color.FromRgb(0xc9, 0x3a, 0x34));
		}
		else
		{
			// Resource references return the button to the theme's brushes, replacing the fixed
			// ones set for scanning, and follow the theme if it changes.
			ScanButton.SetResourceReference(Button.BackgroundProperty, "PrimaryButton");
			ScanButton.SetResourceReference(Button.BorderBrushProperty, "PrimaryButtonBorder");
			ScanButton.SetResourceReference(Button.ForegroundProperty, "OnAccent");
			ScanButton.SetResourceReference(FrameworkElement.TagProperty, "PrimaryButtonBorder");
		}
	}

	/// <summary>Shows the progress line for the current step, with dots that change
	/// each time it is called.</summary>
	private void ShowWorking()
	{
		// 3 - _dots % 4 gives three, two, one, then no dots, and repeats.
		var dots = new string('.', 3 - _dots % 4);
		_dots++;
		if (_fileTotal > 0)
		{
			// Clamp keeps the shown count between 0 and the file total.
			Say("Reading names" + dots, $"Step {Steps}/{Steps} - {Math.Clamp(_done, 0, _fileTotal):N0} of {_fileTotal:N0}", Elapsed);
		}
		else Say("Finding files" + dots, $"Step {Steps - 1}/{Steps}", Elapsed);
	}

	private void Say(string stage, string info, string elapsed = "")
	{
		// An empty stage collapses to no width so the info text gets the space; a fixed width
		// otherwise keeps the info text from moving as the dots change.
		StageText.Width = stage.Length == 0 ? 0 : 158;
		StageText.Text = stage;
		InfoText.Text = info;
		ElapsedText.Text = elapsed;
	}

	private void Show(string message)
	{
		// An empty message stands for the default text below.
		EmptyText.Text = message.Length > 0 ? message : "Every file here already follows the rules.";
		// Every message shows, the default one too, with rows present or not.
		EmptyText.Visibility = Visibility.Visible;
	}

	/// <summary>Set while a recheck runs, so that the row changes it makes do not
	/// start another.</summary>
	private bool _rechecking;

	/// <summary>
	/// Also called after bulk changes to rows, where each row's own Edited call was already made.
	/// </summary>
	private void Recheck()
	{
		//
		// Setting a row's state calls back in here through its Edited action; the
		// flag keeps that from recursing.
		if (_rechecking) return;
		_rechecking = true;
		try { RecheckOnce(); }
		finally { _rechecking = false; }
	}

	private void RecheckOnce()
	{
		//
		// Flagged per folder: two files may take the same name in two different
		// folders.
		foreach (var folder in _rows.GroupBy(r => r.Folder))
		{
			var taken = new System.Collections.Generic.Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
			foreach (var row in folder)
			{
				// A row claims its new name only if it is done or selected, otherwise its
				// original; for example, a checked row proposing "x.mp4" and an unchecked row
				// already named "X.MP4" give a count of 2 under the case-insensitive key, so the
				// checked one clashes.
				var name = row.Done || row.IsChecked ? row.Proposed : row.Original;
				taken.TryGetValue(name, out var n);
				taken[name] = n + 1;
			}
			foreach (var row in folder)
			{
				//
				// A done row is a record of what was done, and is left as it is.
				if (row.Done) continue;
				// Compared ordinally, so a change of case alone counts as a change.
				var unchanged = string.Equals(row.Proposed, row.Original, System.StringComparison.Ordinal);
				var clash = !unchanged && taken.TryGetValue(row.Proposed, out var count) && count > 1;
				row.Note = clash ? "That name is already taken in this folder" : row.BaseNote;
				// A row whose rules note is non-empty is never renamable, though the note still
				// shows.
				row.CanRename = !unchanged && !clash && row.BaseNote.Length == 0;
			}
		}
		//
		// Counted here, after every row carries its decision.
		var selected = _rows.Count(r => r.IsChecked);
		var done = _rows.Count(r => r.Done);
		// Rename is enabled only when at least one row is selected.
		RenameButton.IsEnabled = selected > 0;
		if (_finished)
		{
			var renamable = _rows.Count(r => r.CanRename);
			Say("", $"Finished! Read {_rows.Count} file(s).   {renamable} can be renamed - {selected} selected" +
				(done > 0 ? $" - {done} renamed" : ""), _tookTime);
		}
	}

	private void SelectAll_Click(object sender, RoutedEventArgs e)
	{
		// Selects only renamable rows; the closing Recheck covers the case where no row changed
		// and so none called it.
		foreach (var row in _rows) row.IsChecked = row.CanRename;
		Recheck();
	}

	private void DeselectAll_Click(object sender, RoutedEventArgs e)
	{
		foreach (var row in _rows) row.IsChecked = false;
		Recheck();
	}

	//
	// A change of case only: on a case-insensitive disk the two names are the same
	// file, so the rename goes through a temporary name.
	private static void ChangeCase(string from, string to)
	{
		var folder = System.IO.Path.GetDirectoryName(to) ?? "";
		// Random names are retried until one is not in use in the target folder.
		var interim = System.IO.Path.Combine(folder, System.IO.Path.GetRandomFileName());
		while (File.Exists(interim)) interim = System.IO.Path.Combine(folder, System.IO.Path.GetRandomFileName());
		// If the second move fails, the file is moved back and the error rethrown so the caller
		// records it; if moving back fails too, the file keeps the temporary name.
		File.Move(from, interim);
		try { File.Move(interim, to); }
		catch
		{
			// Put it back: better the old name than a temporary one.
			try { File.Move(interim, from); } catch { }
			throw;
		}
	}

	private async void Rename_Click(object sender, RoutedEventArgs e)
	{
		// The checked rows are taken on the UI thread; the worker then reads only each row's
		// folder, path and proposed name.
		var rows = _rows.Where(r => r.IsChecked).ToList();
		if (rows.Count == 0) return;
		RenameButton.IsEnabled = false;
		//
		// The renames run off the UI thread, so that a long list of them does not
		// freeze the window.
		var failures = new System.Collections.Generic.List<string>();
		var failed = new System.Collections.Generic.HashSet<RenameRow>();
		var done = 0;
		await System.Threading.Tasks.Task.Run(() =>
		{
			foreach (var row in rows)
			{
				var target = System.IO.Path.Combine(row.Folder, row.Proposed);
				// Case-insensitive, so it is true both for an unchanged path and for a change of
				// case only.
				var sameName = string.Equals(row.Path, target, System.StringComparison.OrdinalIgnoreCase);
				try
				{
					// An existing file under a different name is never overwritten; the row is
					// reported as failed instead.
					if (!sameName && File.Exists(target))
					{
						failures.Add(row.Original + " — " + row.Proposed + " already exists");
						failed.Add(row);
						continue;
					}
					//
					// The same name in another case is a rename too, and needs to go
					// through a temporary one: on a case-insensitive disk the check
					// above and `File.Move` both treat the two names as one.
					if (string.Equals(row.Path, target, System.StringComparison.Ordinal)) { done++; continue; }
					// Exact matches were skipped above, so here sameName means a change of case
					// only.
					if (sameName) ChangeCase(row.Path, target);
					else File.Move(row.Path, target);
					done++;
				}
				catch (Exception ex) { failures.Add(row.Original + " — " + ex.Message); failed.Add(row); }
			}
		});
		//
		// A file that could not be renamed is left where it was and said why.
		foreach (var row in rows)
			if (!failed.Contains(row)) row.Done = true;
		// After marking, done rows claim their new names in the clash count and appear in the
		// summary.
		Recheck();
		// done also counts rows whose path already matched exactly, since they were counted
		// without a move.
		Report(done, failures);
	}

	private void Report(int done, System.Collections.Generic.IReadOnlyList<string> failures)
	{
		// For example, 3 moved and 1 failure gives "3 files renamed, 1 left alone:".
		ResultHeadline.Text = failures.Count == 0
			? $"{Count(done)} renamed."
			: $"{Count(done)} renamed, {failures.Count} left alone:";
		// Colours come from theme resources, chosen by whether anything failed.
		ResultHeadline.SetResourceReference(TextBlock.ForegroundProperty, failures.Count == 0 ? "StatusOk" : "StatusWarn");
		ResultPanel.SetResourceReference(Border.BorderBrushProperty, failures.Count == 0 ? "StatusOk" : "StatusWarn");
		ResultList.ItemsSource = failures;
		// The failure list is shown only when there is something in it.
		ResultScroll.Visibility = failures.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
		ResultPanel.Visibility = Visibility.Visible;
	}

	/// <summary>
	/// Gives "1 file" for one and "n files" otherwise, so zero reads "0 files".
	/// </summary>
	private static string Count(int n) => n == 1 ? "1 file" : $"{n} files";

	private void DismissResult_Click(object sender, RoutedEventArgs e) => ResultPanel.Visibility = Visibility.Collapsed;

	protected override void OnClosed(System.EventArgs e)
	{
		//
		// Closing mid-scan stops the scan.
		_running?.Cancel();
		// Stops the ticks so ShowWorking is not called on a closed window.
		_tick.Stop();
		base.OnClosed(e);
	}
}
