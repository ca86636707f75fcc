/*
 * Asks the releases address in the settings for the latest release (a JSON document with
 * tag_name, html_url, body and published_at), compares its version with this build's and returns
 * an UpdateCheckResult. The notes of a newer release go to ChangelogCache.Remember, so the
 * changelog window shows them. Any failure comes back as a Failed result; nothing is thrown.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using MpcHcVideoEditor.Helpers;

namespace MpcHcVideoEditor.Services;

public static class UpdateCheckService
{
    private static readonly HttpClient Http = new()
    {
        Timeout = TimeSpan.FromSeconds(15),
        DefaultRequestHeaders = { { "User-Agent", "MpcHcVideoEditor/" + AppVersion.Display } },
    };

    /// <summary>
    /// "v1.4.2", "1.4" and "1.4.2-beta+9f3c1e" all read; text after the numbers is ignored. Missing
    /// parts count as 0, so "1.4" and "1.4.0" compare equal. Null for text that holds no version.
    /// </summary>
    public static Version? ParseVersion(string? text)
    {
        var m = Regex.Match(text ?? "", @"^\s*[vV]?(\d+(?:\.\d+){0,3})");
        if (!m.Success) return null;
        var parts = m.Groups[1].Value.Split('.');
        return Version.TryParse(string.Join('.', parts.Concat(Enumerable.Repeat("0", 4 - parts.Length))),
                                out var v) ? v : null;
    }

    public static async Task<UpdateCheckResult> CheckAsync(string releasesUrl)
    {
        try
        {
            using var doc = JsonDocument.Parse(await Http.GetStringAsync(releasesUrl));
            var root = doc.RootElement;
            string Text(string name) =>
                root.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.String ? p.GetString()! : "";

            string version = Text("tag_name"), url = Text("html_url"), notes = Text("body");
            var latest = ParseVersion(version);
            if (latest == null)
                return new(UpdateCheckStatus.Failed, null, null, $"The release has no readable version ('{version}').",
                           Array.Empty<string>());

            var running = ParseVersion(AppVersion.Display);
            if (running != null && latest <= running)
                return new(UpdateCheckStatus.UpToDate, version, url, null, Array.Empty<string>());

            // "2025-03-01T10:00:00Z" is kept as its date only, the form of the changelog headings.
            var published = Text("published_at");
            ChangelogCache.Remember(version, published.Length >= 10 ? published[..10] : published, notes);
            var highlights = ChangelogCache.Normalise(notes).Split('\n')
                                           .Where(l => l.StartsWith("- ")).Select(l => l[2..]).ToList();
            return new(UpdateCheckStatus.UpdateAvailable, version, url, null, highlights);
        }
        catch (Exception ex)
        {
            return new(UpdateCheckStatus.Failed, null, null, ex.Message, Array.Empty<string>());
        }
    }
}
