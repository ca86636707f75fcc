/*
 * Holds the Console panel's scrollback as a bounded ObservableCollection of timestamped lines,
 * raising Added after each line it accepts. AddFile writes its two lines through Add, so the same
 * filtering and trimming apply to them.
 */
using System.Collections.ObjectModel;
using System.IO;
using MpcHcVideoEditor.Models;

namespace MpcHcVideoEditor.Services;

/// <summary>One line written to the Console panel: when, how it went, and what was said.</summary>
public sealed record ConsoleLine(DateTime At, StatusLevel Level, string Text)
{
    /// <summary>Local time only — a console answers "when did this run", not "in which zone".</summary>
    public string When => At.ToString("HH:mm:ss");

    /// <summary>
    /// Three characters, so the Text column aligns. A failure that can be read from its words
    /// does not depend on colour alone.
    /// </summary>
    public string Mark => Level switch
    {
        StatusLevel.Ok       => "ok ",
        StatusLevel.Working  => "…  ",
        StatusLevel.Failed   => "err",
        _                    => "   ",
    };

    /// <summary>
    /// AsText joins these, giving lines such as "14:02:07  err  text".
    /// </summary>
    public override string ToString() => $"{When}  {Mark}  {Text}";
}

/// <summary>
/// A scrollback of what the application is doing, shown in the Console panel.
///
/// A transport: it records what callers say, fires one event, and knows nothing about windows,
/// panels, or files.
/// </summary>
public sealed class ConsoleLog
{
    /// <summary>How many lines to keep; older lines are dropped as new ones arrive.</summary>
    public const int Keep = 500;

    /// <summary>
    /// Observable so a bound panel updates as lines are added, trimmed or cleared.
    /// </summary>
    public ObservableCollection<ConsoleLine> Lines { get; } = new();

    /// <summary>Every Add, after it was trimmed; whatever is listening decides whether to
    /// copy.</summary>
    public event Action? Added;

    public void Add(string text, StatusLevel level = StatusLevel.Normal)
    {
        // Blank text adds nothing and raises no event.
        if (string.IsNullOrWhiteSpace(text)) return;
        // Only a line repeating the previous one in both text and level is dropped. The same text
        // at another level, or after any other line, is added.
        if (Lines.Count > 0 && Lines[^1].Text == text && Lines[^1].Level == level) return;

        // Adding first and then trimming keeps the count at or below Keep. The 501st line removes
        // the oldest.
        Lines.Add(new ConsoleLine(DateTime.Now, level, text));
        while (Lines.Count > Keep) Lines.RemoveAt(0);
        // Not raised for ignored lines or by Clear.
        Added?.Invoke();
    }

    /// <summary>A line naming what was produced, then the full path on its own indented line:
    /// the panel is narrow, and a path folded into the sentence is the first thing cut off.</summary>
    public void AddFile(string what, string path,
                        StatusLevel level = StatusLevel.Ok)
    {
        // Calling AddFile twice for the same file writes both lines again: each line differs from
        // the one before it, so the repeat check never matches.
        Add($"{what}  {Path.GetFileName(path)}", level);
        // Indented eight spaces at Normal level, so it sits under its heading line without a mark.
        Add($"        {path}", StatusLevel.Normal);
    }

    /// <summary>
    /// Raises no Added event.
    /// </summary>
    public void Clear() => Lines.Clear();

    /// <summary>The scrollback as one block of text, one line per entry.</summary>
    public string AsText() => string.Join(Environment.NewLine, Lines);
}
