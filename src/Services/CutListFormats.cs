/*
 * Turns a set of bookmarks into CSV rows, chapter lines or an EDL, and parses any of those texts
 * back into start, end and label entries. Each writer first sends the bookmarks through Usable, so
 * output follows start time whatever order the input had, unless the CSV or EDL writer is asked to
 * keep a processing order. Read calls Detect to choose a parser,
 * and all the parsers share the same line splitting, time parsing and trimming helpers. Numbers
 * are parsed and formatted with the invariant culture, so the same text reads back the same way
 * under any regional settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MpcHcVideoEditor.Models;

namespace MpcHcVideoEditor.Services;

/// <summary>Writing and reading cut lists in the formats editors and publishing platforms already use,
/// so the edit is usable wherever it goes next rather than only back in this app.</summary>
public static class CutListFormats
{
    /// <summary>
    /// Writes one row per usable bookmark with no header: start, end, then label, with times at up
    /// to three decimals (12.5 stays 12.5). ReadCsv skips any row whose first two fields are not
    /// times, so a header added by hand is ignored on reading.
    /// </summary>
    public static string WriteCsv(IEnumerable<Bookmark> cuts, bool keepOrder = false)
    {
        var sb = new StringBuilder();
        foreach (var cut in Usable(cuts, keepOrder))
        {
            sb.AppendLine($"{Num(cut.StartSeconds)},{Num(cut.EndSeconds)},{CsvField(cut.Label)}");
        }
        return sb.ToString();
    }

    /// <summary>Chapter lines for a publishing platform; the first chapter always starts at 0:00.</summary>
    public static string WriteYouTube(IEnumerable<Bookmark> cuts)
    {
        var usable = Usable(cuts);
        var sb = new StringBuilder();
        for (int i = 0; i < usable.Count; i++)
        {
            // The first chapter is always written at 0:00 even if its bookmark starts later, so
            // any footage before it becomes part of chapter one.
            double start = i == 0 ? 0 : usable[i].StartSeconds;
            sb.AppendLine($"{YouTubeTime(start)} {Heading(usable[i], i + 1)}");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Reports problems as messages instead of throwing. The loop stops at the first chapter that
    /// is too short, so at most two messages come back.
    /// </summary>
    public static List<string> YouTubeProblems(IEnumerable<Bookmark> cuts)
    {
        var usable = Usable(cuts);
        var problems = new List<string>();
        if (usable.Count < 3)
        {
            problems.Add($"YouTube needs at least three chapters; this is {usable.Count}.");
        }
        for (int i = 0; i < usable.Count; i++)
        {
            double start = i == 0 ? 0 : usable[i].StartSeconds;
            // A chapter's length runs to the next chapter's start, and only the last one uses its
            // own end. For example, starts of 0, 8 and 40 give chapter 1 a length of 8 and report
            // it.
            double end = i + 1 < usable.Count ? usable[i + 1].StartSeconds : usable[i].EndSeconds;
            if (end - start < 10)
            {
                problems.Add($"Chapter {i + 1} is shorter than the ten seconds YouTube requires.");
                break;
            }
        }
        return problems;
    }

    public static string WriteEdl(IEnumerable<Bookmark> cuts, double fps, string title, bool keepOrder = false)
    {
        var usable = Usable(cuts, keepOrder);
        // A frame rate of zero or less falls back to 25, which keeps Timecode from dividing by
        // zero frames per second.
        double rate = fps > 0 ? fps : 25.0;
        var sb = new StringBuilder();
        sb.AppendLine($"TITLE: {EdlTitle(title)}");
        sb.AppendLine("FCM: NON-DROP FRAME");
        sb.AppendLine();
        // Tracks the position on the output timeline so the kept segments play back to back. For
        // example, keeps at 10-20 and 50-55 get record spans of 0-10 and then 10-15.
        double record = 0;
        int number = 1;
        foreach (var cut in usable)
        {
            double length = cut.EndSeconds - cut.StartSeconds;
            // Event number padded to three digits, reel AX, video track, cut transition, then
            // source in and out, then record in and out.
            sb.AppendLine($"{number:D3}  AX       V     C        {Timecode(cut.StartSeconds, rate)} {Timecode(cut.EndSeconds, rate)} {Timecode(record, rate)} {Timecode(record + length, rate)}");
            if (!string.IsNullOrWhiteSpace(cut.Label))
            {
                sb.AppendLine($"* FROM CLIP NAME: {cut.Label.Trim()}");
            }
            record += length;
            number++;
        }
        return sb.ToString();
    }

    /// <summary>The kind a text is, judged from its own lines: EDL headers or event numbers first,
    /// then chapter lines (`0:00 Title`), and CSV otherwise.</summary>
    public enum Kind { Csv, YouTube, Edl }

    /// <summary>
    /// Multiline makes ^ match at the start of every line, so one matching line anywhere decides
    /// the kind. EDL is tested before chapters, and chapters before CSV.
    /// </summary>
    public static Kind Detect(string text)
    {
        if (Regex.IsMatch(text, @"^\s*(TITLE:|FCM:|\d{3}\s)", RegexOptions.Multiline)) return Kind.Edl;
        if (Regex.IsMatch(text, @"^\s*\d{1,2}(:\d{2}){1,2}\s+\S", RegexOptions.Multiline)) return Kind.YouTube;
        return Kind.Csv;
    }

    /// <summary>What is in the text as (begin, end) spans, whatever format it is in.</summary>
    public static List<Entry> Read(string text, double fps, double duration) => Detect(text) switch
    {
        Kind.YouTube => ReadYouTube(text, duration),
        Kind.Edl => ReadEdl(text, fps),
        _ => ReadCsv(text),
    };

    /// <summary>
    /// A parsed span in seconds. Label is null when the source gave no label or only whitespace.
    /// </summary>
    public readonly record struct Entry(double Start, double End, string? Label);

    /// <summary>
    /// A line is dropped silently if its first two fields are not times or its end is not after its
    /// start. Fields after the third are ignored.
    /// </summary>
    public static List<Entry> ReadCsv(string text)
    {
        var spans = new List<Entry>();
        var row = "";
        foreach (var line in Lines(text))
        {
            // A quoted field may hold a line break, so while a quote is open the next line
            // belongs to the same row.
            row = row.Length == 0 ? line : row + "\n" + line;
            if (row.Count(c => c == '"') % 2 == 1) continue;
            var fields = SplitCsv(row);
            row = "";
            if (fields.Count >= 2 && TryTime(fields[0], out var begin)
                                  && TryTime(fields[1], out var end) && end > begin)
            {
                spans.Add(new Entry(begin, end, fields.Count > 2 ? Trimmed(fields[2]) : null));
            }
        }
        return spans;
    }

    /// <summary>Publishing platforms' chapter format: a list of start times the rest of the film runs
    /// up to, and the last one is not dropped — it is the footage after the last point, and losing it
    /// silently is how a final chapter stops existing.</summary>
    public static List<Entry> ReadYouTube(string text, double duration)
    {
        var starts = new List<(double Seconds, string? Label)>();
        foreach (var line in Lines(text))
        {
            // Matches m:ss or h:mm:ss, then an optional hyphen or dash, then the title. For
            // example, "1:05 - Intro" gives 65 seconds and the label "Intro".
            var m = Regex.Match(line.Trim(), @"^(\d{1,2}(?::\d{2}){1,2})\s*[-–—]?\s*(.*)$");
            if (m.Success && TryTime(m.Groups[1].Value, out var t))
            {
                starts.Add((t, Trimmed(m.Groups[2].Value)));
            }
        }
        // Sorting before pairing means lines that are out of order still give each chapter an end
        // at the next later start.
        starts.Sort((a, b) => a.Seconds.CompareTo(b.Seconds));
        var spans = new List<Entry>();
        for (int i = 0; i < starts.Count; i++)
        {
            // The last chapter runs to the given duration. Any span whose end is not after its
            // start is skipped, which also drops the earlier of two chapters with the same start
            // time.
            double end = i + 1 < starts.Count ? starts[i + 1].Seconds : duration;
            if (end > starts[i].Seconds)
            {
                spans.Add(new Entry(starts[i].Seconds, end, starts[i].Label));
            }
        }
        return spans;
    }

    /// <summary>Rebuilds keeps out of an EDL from the source in and out of each video (V) or
    /// both (B) event; a `* FROM CLIP NAME:` line labels the event before it.</summary>
    public static List<Entry> ReadEdl(string text, double fps)
    {
        double rate = fps > 0 ? fps : 25.0;
        var spans = new List<Entry>();
        // Whether the last event line added a span, the one its clip-name line then labels.
        bool added = false;
        // The groups are the event number, reel, track, a transition that must be C, and the
        // source in and out. Events with any other transition do not match.
        var eventPattern = new Regex(
            @"^\s*(\d{1,4})\s+(\S+)\s+(\S+)\s+(C)\s+(\d{2}[:;]\d{2}[:;]\d{2}[:;]\d{2})\s+(\d{2}[:;]\d{2}[:;]\d{2}[:;]\d{2})",
            RegexOptions.IgnoreCase);
        foreach (var line in Lines(text))
        {
            var label = Regex.Match(line, @"^\s*\*\s*FROM CLIP NAME:\s*(.+)$", RegexOptions.IgnoreCase);
            // A clip-name line replaces the label of the span its event just added. After a skipped
            // event, or before any span, it falls through to the event match, fails, and is skipped.
            if (label.Success && added)
            {
                var last = spans[spans.Count - 1];
                spans[spans.Count - 1] = last with { Label = Trimmed(label.Groups[1].Value) };
                continue;
            }
            var ev = eventPattern.Match(line);
            if (!ev.Success) continue;
            added = false;
            string source = ev.Groups[3].Value.ToUpperInvariant();
            // Accepts V, V1, V2 and so on, or B. Audio-only events are skipped.
            if (!(source.StartsWith("V") || source == "B")) continue;
            double begin = FromTimecode(ev.Groups[5].Value, rate);
            double end = FromTimecode(ev.Groups[6].Value, rate);
            added = end > begin;
            if (added) spans.Add(new Entry(begin, end, null));
        }
        return spans;
    }

    /// <summary>
    /// Rounds to whole frames first, then divides by frames per hour, minute and second, with no
    /// drop-frame adjustment. For example, 65.5 s at 25 fps gives 1637.5, which rounds to 1638
    /// frames and becomes 00:01:05:13.
    /// </summary>
    public static string Timecode(double seconds, double fps)
    {
        long frames = (long)Math.Round(seconds * fps);
        long perHour = (long)Math.Round(fps * 3600);
        long perMinute = (long)Math.Round(fps * 60);
        long perSecond = (long)Math.Round(fps);
        long hours = frames / perHour; frames %= perHour;
        long minutes = frames / perMinute; frames %= perMinute;
        long secs = frames / perSecond; frames %= perSecond;
        return $"{hours:D2}:{minutes:D2}:{secs:D2}:{frames:D2}";
    }

    /// <summary>
    /// The inverse of Timecode: back to a frame count with the same whole frames per hour, minute
    /// and second, so 29.97 fps reads back what it wrote. It returns 0 unless there are exactly four
    /// fields, and a non-numeric field counts as 0. For example, 00:01:05:13 at 25 fps gives 65.52.
    /// </summary>
    private static double FromTimecode(string tc, double fps)
    {
        double Number(string p) => double.TryParse(p, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;
        var parts = tc.Split(':', ';');
        if (parts.Length != 4) return 0;
        return (Number(parts[0]) * Math.Round(fps * 3600) + Number(parts[1]) * Math.Round(fps * 60)
                + Number(parts[2]) * Math.Round(fps) + Number(parts[3])) / fps;
    }

    private static string YouTubeTime(double seconds)
    {
        // Floors to whole seconds and shows hours only from one hour up. For example, 65.9 gives
        // "1:05" and 3725 gives "1:02:05".
        var t = TimeSpan.FromSeconds(Math.Max(0, Math.Floor(seconds)));
        return t.TotalHours >= 1 ? $"{(int)t.TotalHours}:{t.Minutes:D2}:{t.Seconds:D2}" : $"{t.Minutes}:{t.Seconds:D2}";
    }

    /// <summary>
    /// Accepts plain seconds, or two or three colon parts, each earlier part worth 60 of the next.
    /// For example, "1:02:03.5" gives 3723.5.
    /// </summary>
    private static bool TryTime(string text, out double seconds)
    {
        seconds = 0;
        var s = text.Trim();
        if (s.Length == 0) return false;
        if (s.Contains(':'))
        {
            var parts = s.Split(':');
            if (parts.Length is < 2 or > 3) return false;
            double value = 0;
            foreach (var part in parts)
            {
                if (!double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out var p)) return false;
                value = value * 60 + p;
            }
            seconds = value;
            return true;
        }
        return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds);
    }

    /// <summary>
    /// Drops bookmarks whose IsValid is false and sorts the rest by start into a list, so the
    /// writers can index it and take its Count; a kept order leaves the rows as handed.
    /// </summary>
    private static List<Bookmark> Usable(IEnumerable<Bookmark> cuts, bool keepOrder = false)
    {
        var valid = cuts.Where(b => b.IsValid);
        return (keepOrder ? valid : valid.OrderBy(b => b.StartSeconds)).ToList();
    }

    /// <summary>
    /// Handles both \n and \r\n line endings and drops lines that are blank or only whitespace.
    /// </summary>
    private static IEnumerable<string> Lines(string text) =>
        text.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Trim().Length > 0);

    private static string? Trimmed(string s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    private static string Heading(Bookmark b, int number) =>
        string.IsNullOrWhiteSpace(b.Label) ? $"Chapter {number}" : b.Label.Trim();

    private static string Num(double seconds) => seconds.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>EDL titles cannot hold a newline, so line breaks become spaces.</summary>
    private static string EdlTitle(string title) =>
        title.Replace('\r', ' ').Replace('\n', ' ').Trim();

    private static string CsvField(string? value)
    {
        if (string.IsNullOrEmpty(value)) return string.Empty;
        // Quotes the value when it holds a comma, quote or newline, and doubles any inner quotes.
        // For example, He said "hi" becomes "He said ""hi""".
        return value.Contains(',') || value.Contains('"') || value.Contains('\n')
            ? "\"" + value.Replace("\"", "\"\"") + "\""
            : value;
    }

    /// <summary>
    /// Parses a single line. Inside quotes, a doubled quote becomes a literal quote. Outside
    /// quotes, a quote switches quoting on and is not kept.
    /// </summary>
    private static List<string> SplitCsv(string line)
    {
        var fields = new List<string>();
        var field = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if (quoted)
            {
                if (c == '"')
                {
                    if (i + 1 < line.Length && line[i + 1] == '"') { field.Append('"'); i++; }
                    else quoted = false;
                }
                else field.Append(c);
            }
            else if (c == '"') quoted = true;
            else if (c == ',') { fields.Add(field.ToString()); field.Clear(); }
            else field.Append(c);
        }
        // The last field is added after the loop, so "a,b" gives two fields and a trailing comma
        // gives an empty third.
        fields.Add(field.ToString());
        return fields;
    }
}
