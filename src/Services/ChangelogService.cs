/*
 * Builds the release history for the changelog window from the CHANGELOG.md compiled into the
 * assembly, split into one entry per "## version" heading. The shipped list is parsed once and
 * kept. The cache's newer entries are read on every access and placed in front of it. Parse also
 * reads ChangelogCache's file, so both files must share its heading format.
 */
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using MpcHcVideoEditor.Helpers;

namespace MpcHcVideoEditor.Services;

/// <summary>One released version: its number, its date, and what it contained.</summary>
public sealed record ChangelogEntry(string Version, string Released, string Notes)
{
    /// <summary>Version and date on one line; just the version when there is no date.</summary>
    public string Heading => string.IsNullOrEmpty(Released) ? Version
                                                            : $"{Version}        {Released}";
}

/// <summary>
/// The history the in-app changelog window shows — every release, not only the newest.
///
/// Two sources, newest first:
///
///  • the shipped CHANGELOG.md, compiled into the assembly as a resource, which holds
///    everything up to this build and works offline;
///
///  • the on-disk update-check cache (ChangelogCache), which holds releases published
///    <em>after</em> this build. Merged in front of the shipped notes; the shipped notes win
///    for any version they know.
/// </summary>
public static class ChangelogService
{
    /// <summary>
    /// Filled on the first Entries access and kept for the life of the process. A failed read
    /// stores an empty, non-null list, so it is not retried.
    /// </summary>
    private static IReadOnlyList<ChangelogEntry>? _shipped;

    public static IReadOnlyList<ChangelogEntry> Entries
    {
        get
        {
            var shipped = _shipped ??= Read();
            // Read from disk on each access, so notes from a finished update check show up without
            // a restart.
            var newer = ChangelogCache.Entries;
            if (newer.Count == 0) return shipped;

            // Case-insensitive, so a version in both lists is shown once, with the shipped notes.
            // The cache's entries come first, newest first, then the shipped entries in file
            // order.
            var known = shipped.Select(e => e.Version).ToHashSet(StringComparer.OrdinalIgnoreCase);
            return newer.Where(e => !known.Contains(e.Version)).Concat(shipped).ToList();
        }
    }

    /// <summary>Every "## x.y.z" section of the shipped changelog, in file order.</summary>
    private static IReadOnlyList<ChangelogEntry> Read()
    {
        try
        {
            var text = LoadText();
            return string.IsNullOrWhiteSpace(text)
                   ? Array.Empty<ChangelogEntry>()
                   : Parse(text);
        }
        catch (Exception ex)
        {
            Diagnostics.Swallowed("Changelog.Read", ex);
            return Array.Empty<ChangelogEntry>();
        }
    }

    private static string? LoadText()
    {
        var name = Assembly.GetExecutingAssembly().GetName().Name;
        // A pack URI for CHANGELOG.md compiled as a resource into this assembly. Any exception is
        // caught in Read.
        var resource = System.Windows.Application.GetResourceStream(
            new Uri($"pack://application:,,,/{Uri.EscapeDataString(name ?? "")};component/CHANGELOG.md",
                    UriKind.Absolute));
        // No resource means null text, which Read turns into no entries.
        if (resource == null) return null;
        using var reader = new StreamReader(resource.Stream);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Pure, so a test can call it directly.
    ///
    /// A heading is a line "## version", optionally followed by " — date" (or " - date");
    /// everything up to the next such heading is that version's notes.
    /// </summary>
    internal static IReadOnlyList<ChangelogEntry> Parse(string text)
    {
        text = text.Replace("\r\n", "\n");
        // Multiline lets ^ and $ match at each line, which the earlier CRLF replacement allows.
        // "## 1.4.0" gives version "1.4.0" and no date. "## 1.4.0 beta" fails the $ anchor, so its
        // lines join the notes of the entry above. "### x" never matches.
        var heading = new Regex(@"^##[ \t]+(?<version>\S+)(?:[ \t]+[—-][ \t]+(?<date>.+))?$",
                                RegexOptions.Multiline);

        // A heading-like line inside a ``` fence is code, not a heading: an odd count of fence
        // lines before it means it lies inside one.
        var matches = heading.Matches(text)
            .Where(m => Regex.Matches(text[..m.Index], @"^[ \t]*```", RegexOptions.Multiline).Count % 2 == 0).ToList();
        var entries = new List<ChangelogEntry>(matches.Count);
        for (int i = 0; i < matches.Count; i++)
        {
            // Notes run from the end of this heading to the start of the next, or to the end of
            // the text. Anything before the first heading is ignored.
            int start = matches[i].Index + matches[i].Length;
            int end = i + 1 < matches.Count ? matches[i + 1].Index : text.Length;
            if (end < start) continue;

            entries.Add(new ChangelogEntry(
                matches[i].Groups["version"].Value,
                matches[i].Groups["date"].Success ? matches[i].Groups["date"].Value.Trim() : "",
                text.Substring(start, end - start).Trim('\n', '\r', ' ')));
        }
        return entries;
    }
}
