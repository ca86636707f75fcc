/*
 * Exercises ChangelogService.Parse on the shipped CHANGELOG.md and on made-up text, then
 * ChangelogCache, which keeps the notes of releases newer than this build. It also covers version
 * parsing and a full update check against a one-shot HttpListener on a loopback port. The
 * constructor clears the cache file before each test, so each cache assertion sees only what that
 * test stored.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using MpcHcVideoEditor.Helpers;
using MpcHcVideoEditor.Services;
using Xunit;

namespace MpcHcVideoEditor.Tests;

// One class, so the tests that share the cache file run one after another.
public class ChangelogTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this reset runs before every one.
    /// </summary>
    public ChangelogTests()
    {
        // The "portable" marker keeps PortablePaths.AppFolder, and so the cache file, in the test folder.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "portable"), "");
        File.Delete(Path.Combine(PortablePaths.AppFolder, "changelog.local.md"));
    }

    [Fact]
    public void ShippedChangelogStartsWithTheRunningVersion()
    {
        var entries = ChangelogService.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "CHANGELOG.md")));
        // This ties the shipped changelog's first heading to AppVersion.Display, so raising the
        // version needs a matching new heading.
        Assert.Equal(AppVersion.Display, entries[0].Version);
        Assert.NotEmpty(entries[0].Released);
        Assert.StartsWith("- ", entries[0].Notes);
    }

    [Fact]
    public void ParseSplitsAtVersionHeadingsOnly()
    {
        // Both the em dash and the plain hyphen separate a version from its date, and CRLF line
        // ends come out as LF. The intro before the first heading is dropped, while "### Fixes"
        // and "## 1.1.0 beta" stay inside the notes because they are not version headings. A
        // heading with no date gives an empty Released.
        var entries = ChangelogService.Parse(
            "# Changelog\nintro\n\n## 1.2.0 — 2026-09-01\n- a\n### Fixes\n- b\n" +
            "## 1.1.0 - 2026-08-15\r\n- c\r\n## 1.1.0 beta\n- d\n## 1.0.0\n- e\n");
        Assert.Equal(new[] { ("1.2.0", "2026-09-01", "- a\n### Fixes\n- b"),
                             ("1.1.0", "2026-08-15", "- c\n## 1.1.0 beta\n- d"),
                             ("1.0.0", "", "- e") },
                     entries.Select(e => (e.Version, e.Released, e.Notes)));
    }

    [Fact]
    public void CacheKeepsNewerReleasesNewestFirstWithTheirFirstNotes()
    {
        // Expected: 0.5.0 is dropped as older than this build, and the second 2.9.0 keeps the
        // first notes. 2.10.0 sorts above 2.9.0 because versions compare as numbers, and the "* "
        // bullet becomes "- " with its wrapped line joined on.
        ChangelogCache.Remember("2.9.0", "", "- a");
        ChangelogCache.Remember("2.10.0", "2026-10-01", "* b\n  wrapped");
        ChangelogCache.Remember("0.5.0", "", "- older than this build");
        ChangelogCache.Remember("2.9.0", "", "- again");
        Assert.Equal(new[] { ("2.10.0", "2026-10-01", "- b wrapped"), ("2.9.0", "", "- a") },
                     ChangelogCache.Entries.Select(e => (e.Version, e.Released, e.Notes)));
    }

    /// <summary>
    /// "99999999999.1" matches the pattern, but its first part overflows a Version component, so
    /// TryParse fails and the result is null.
    /// </summary>
    [Theory]
    [InlineData("v1.4.2", "1.4.2.0")]
    [InlineData("1.4", "1.4.0.0")]
    [InlineData("1.4.2-beta+9f3c1e", "1.4.2.0")]
    [InlineData("unknown", null)]
    [InlineData("", null)]
    [InlineData("99999999999.1", null)]
    public void ParseVersionReadsTheLeadingNumbers(string text, string? expected)
    {
        Assert.Equal(expected, UpdateCheckService.ParseVersion(text)?.ToString());
    }

    /// <summary>
    /// "v9.9.0" is taken as newer than this build and "v1.0" as not newer, while "nightly" holds no
    /// version and fails.
    /// </summary>
    [Theory]
    [InlineData("v9.9.0", UpdateCheckStatus.UpdateAvailable)]
    [InlineData("v1.0", UpdateCheckStatus.UpToDate)]
    [InlineData("nightly", UpdateCheckStatus.Failed)]
    public async Task CheckReadsTheLatestReleaseAndCachesNewerNotes(string tag, UpdateCheckStatus expected)
    {
        int port = FreePort();
        using var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        // The listener answers exactly one request, and the task is awaited so the listener is not
        // disposed before its reply is written.
        var serving = Task.Run(async () =>
        {
            var context = await server.GetContextAsync();
            var body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new
            {
                tag_name = tag, html_url = "http://127.0.0.1/release", body = "* Faster cuts\n* Fixed merge",
                published_at = "2026-12-01T10:00:00Z",
            }));
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        });

        var result = await UpdateCheckService.CheckAsync($"http://127.0.0.1:{port}/releases/latest");
        await serving;

        Assert.Equal(expected, result.Status);
        bool newer = expected == UpdateCheckStatus.UpdateAvailable;
        // Highlights are the "* " lines with the marker removed; only a newer release yields any.
        Assert.Equal(newer ? new[] { "Faster cuts", "Fixed merge" } : Array.Empty<string>(), result.Highlights);
        // The published_at value is cut to "2026-12-01". UpToDate and Failed results store
        // nothing, so the cache stays as empty as the constructor left it.
        Assert.Equal(newer ? new[] { ("v9.9.0", "2026-12-01") } : Array.Empty<(string, string)>(),
                     ChangelogCache.Entries.Select(e => (e.Version, e.Released)));
    }

    [Fact]
    public async Task CheckWithNoServerRunningReportsAFailure()
    {
        // The port was just freed, so nothing listens there; the refused connection is caught and
        // comes back as Failed with its message.
        var result = await UpdateCheckService.CheckAsync($"http://127.0.0.1:{FreePort()}/releases/latest");
        Assert.Equal(UpdateCheckStatus.Failed, result.Status);
        Assert.NotEmpty(result.Error!);
    }

    private static int FreePort()
    {
        // Binding to port 0 lets the system pick an unused port, and stopping the listener
        // releases it for the test's own server.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
