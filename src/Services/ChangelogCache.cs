/*
 * Keeps release notes for versions newer than the running build in a Markdown file beside the
 * application, and hands them back for the in-app changelog. Remember checks the version against
 * this build, loads the whole file, adds the normalised notes, sorts newest first, trims to
 * Capacity and rewrites the file. Entries reads the file back and filters it against the running
 * version again, so entries left over from an older build stay hidden. Both read the file with
 * ChangelogService.Parse, so Write must keep the heading shape that parser expects. Failures in
 * either are handed to Diagnostics.Swallowed and never reach the caller.
 */
using System.IO;
using System.Text.RegularExpressions;
using MpcHcVideoEditor.Helpers;

namespace MpcHcVideoEditor.Services;

/// <summary>
/// The release notes behind the update check, kept so you can read what the next version
/// changes before getting it.
///
/// They are stored in changelog.local.md in the application folder, growing by one entry per
/// release seen. The file is plain Markdown in the same shape as the shipped CHANGELOG.md:
/// newer releases come from the cache, the release you run and everything older from the
/// build. Deleting it loses nothing; the next check rebuilds it.
/// </summary>
public static class ChangelogCache
{
    /// <summary>Releases kept, so the file stays bounded.</summary>
    private const int Capacity = 20;

    /// <summary>
    /// Worked out again on every access from PortablePaths.AppFolder, with no cached value.
    /// </summary>
    private static string Path =>
        System.IO.Path.Combine(PortablePaths.AppFolder, "changelog.local.md");

    /// <summary>Record the notes a release ships with. Called from the update check.</summary>
    public static void Remember(string version, string released, string notes)
    {
        // Reading, parsing or writing can all throw; the catch keeps a cache failure from breaking
        // the update check that called in.
        try
        {
            // A blank version or blank notes leave the file untouched.
            if (string.IsNullOrWhiteSpace(version) || string.IsNullOrWhiteSpace(notes)) return;
            // ParseVersion can return null for text it cannot read; the test below then stores
            // nothing.
            var v = UpdateCheckService.ParseVersion(version);
            var running = UpdateCheckService.ParseVersion(AppVersion.Display);
            // Only releases ahead of this build are worth keeping; the same test Entries uses,
            // applied at the door so the file never holds notes for what you already run.
            if (v == null || running == null || v <= running) return;

            // The file is always rewritten whole, so the full list is loaded and edited in memory
            // first.
            var all = Load().ToList();
            // Only the first notes seen for a version are kept. The match is an exact,
            // case-sensitive comparison of the trimmed string.
            if (all.Any(e => e.Version == version.Trim())) return;

            // A null date becomes empty, and Write then leaves the dash and date off the heading.
            all.Add(new ChangelogEntry(version.Trim(), (released ?? "").Trim(),
                                       Normalise(notes)));

            // Unparseable versions sort as 0.0, at the end, so they are the first dropped. With
            // 2.1 to 2.20 stored, adding 2.21 drops 2.1.
            Write(all.OrderByDescending(e => UpdateCheckService.ParseVersion(e.Version)
                                              ?? new Version(0, 0))
                     .Take(Capacity).ToList());
        }
        catch (Exception ex) { Diagnostics.Swallowed("ChangelogCache.Remember", ex); }
    }

    /// <summary>Notes for releases newer than this build, newest first, read straight from the
    /// cache. Empty until a check has come back — ChangelogService merges this in front of the
    /// shipped snapshot.</summary>
    public static IReadOnlyList<ChangelogEntry> Entries
    {
        get
        {
            try
            {
                // Without a readable running version nothing can be called newer, so the list is
                // empty.
                var running = UpdateCheckService.ParseVersion(AppVersion.Display);
                if (running == null) return Array.Empty<ChangelogEntry>();

                // The test is strictly greater, so notes for the running version or older are
                // hidden even though the file still holds them.
                return Load()
                       .Where(e => (UpdateCheckService.ParseVersion(e.Version)
                                    ?? new Version(0, 0)) > running)
                       .OrderByDescending(e => UpdateCheckService.ParseVersion(e.Version)
                                               ?? new Version(0, 0))
                       .ToList();
            }
            catch (Exception ex)
            {
                // An empty result leaves ChangelogService showing only the shipped notes.
                Diagnostics.Swallowed("ChangelogCache.Entries", ex);
                return Array.Empty<ChangelogEntry>();
            }
        }
    }

    private static IReadOnlyList<ChangelogEntry> Load()
    {
        var path = Path;
        // A missing file counts as no entries rather than an error.
        return File.Exists(path) ? ChangelogService.Parse(File.ReadAllText(path))
                                 : Array.Empty<ChangelogEntry>();
    }

    private static void Write(IReadOnlyList<ChangelogEntry> entries)
    {
        // The file is itself a changelog — heading per version, notes beneath — so it
        // parses with the same reader as the shipped one.
        var sb = new System.Text.StringBuilder();
        // This intro has no "## " heading, so Parse skips it when the file is read back.
        sb.AppendLine("# Newer releases");
        sb.AppendLine();
        sb.AppendLine("Notes for versions published after this build, kept from the update");
        sb.AppendLine("check. Safe to delete; it is rebuilt on the next check and discarded");
        sb.AppendLine("once the build catches up.");
        sb.AppendLine();

        foreach (var e in entries)
        {
            // Written as "## version — date" to match Parse's heading pattern.
            sb.Append("## ").Append(e.Version);
            if (!string.IsNullOrEmpty(e.Released)) sb.Append(" — ").Append(e.Released);
            sb.AppendLine();
            sb.AppendLine();
            sb.AppendLine(e.Notes);
            sb.AppendLine();
        }

        // Overwrites the previous file whole, making the app folder first on a new profile.
        Directory.CreateDirectory(PortablePaths.AppFolder);
        File.WriteAllText(Path, sb.ToString());
    }

    /// <summary>
    /// Release notes reduced to what an in-app dialog can show:
    ///
    ///  • the banner heading ("# MPC-HC Video Editor …" or "# MPC-BE Video Editor …") is dropped;
    ///  • bullets that were hard-wrapped over several lines are joined into one bullet;
    ///  • every bullet is written with "- ";
    ///  • headings are pushed below the level of the entry's own heading;
    ///  • fenced code is left exactly as it was;
    ///  • runs of blank lines collapse to one.
    ///
    /// Internal rather than private so tests can drive it directly.
    /// </summary>
    internal static string Normalise(string body)
    {
        // Tested against the untrimmed line, so only a banner at the very start of a line is
        // dropped.
        var banner = new Regex(@"^#\s*(MPC-HC|MPC-BE)\s+Video\s+Editor",
                               RegexOptions.IgnoreCase);
        var heading = new Regex(@"^#{1,6}\s");
        var bullet = new Regex(@"^[-*]\s");

        var outLines = new List<string>();
        var run = new List<string>();
        // Joins the lines of the current bullet with spaces, strips any leading "- " or "* " and
        // writes one "- " bullet. ["* Fixed crash when", "opening files"] becomes "- Fixed crash
        // when opening files". A plain paragraph also comes out as one bullet.
        void Flush()
        {
            if (run.Count == 0) return;
            var t = string.Join(" ", run).Trim();
            run.Clear();
            if (t.Length == 0) return;
            outLines.Add("- " + bullet.Replace(t, "").TrimStart());
        }

        // Flips at each ``` line. Lines inside a fence are kept with only trailing whitespace
        // trimmed.
        bool fenced = false;
        foreach (var raw in body.Replace("\r\n", "\n").Split('\n'))
        {
            var line = raw.TrimEnd();
            var l = line.TrimStart();

            if (l.StartsWith("```"))
            {
                Flush();
                outLines.Add(line);
                fenced = !fenced;
                continue;
            }
            if (fenced) { outLines.Add(line); continue; }
            // Any banner line outside a fence is dropped, not only the first line.
            if (banner.IsMatch(line)) continue;

            // The level is read from the untrimmed line. "## Fixes" becomes "### Fixes", "# Notes"
            // becomes "### Notes", and "### Detail" is unchanged, so no heading can pass for an
            // entry heading when Parse reads the file.
            if (heading.IsMatch(l))
            {
                Flush();
                // Headings sit below the "## version" heading each entry is written under.
                outLines.Add(line.StartsWith("## ") ? "#" + line
                           : line.StartsWith("# ")  ? "##" + line
                           : line);
                continue;
            }
            // A blank line ends the bullet and is kept as a separator.
            if (l.Length == 0) { Flush(); outLines.Add(""); continue; }

            // A new bullet closes the one it follows; other lines continue it.
            if (bullet.IsMatch(l)) Flush();
            run.Add(l);
        }
        Flush();

        // Three or more newlines collapse to two, so at most one blank line remains, and leading
        // and trailing newlines are removed.
        return Regex.Replace(string.Join("\n", outLines), @"\n{3,}", "\n\n").Trim('\n');
    }
}
