/*
 * Drives the media player through its web interface on localhost. The port is the port setting
 * when it is above zero, else the one MpcHcConfig finds beside the player executable or in the
 * registry, read afresh on each use. LaunchVideo starts the player executable with the file;
 * GetFreshPositionAsync reads variables.html anew, and play/pause and seek send command.html
 * requests. A page that only has the whole-second strings yields a position marked not precise.
 */
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Text.RegularExpressions;
using MpcHcVideoEditor.Helpers;

namespace MpcHcVideoEditor.Services;

public sealed class MpcHcService
{
    private const int PlayPauseCommand = 889;
    private const int SeekCommand = -1;

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(2) };

    private readonly string _playerPath;
    private readonly int _port;

    /// <param name="playerPath">The player executable that LaunchVideo starts.</param>
    /// <param name="port">The web-interface port; 0 finds it through MpcHcConfig.</param>
    public MpcHcService(string playerPath, int port = 0)
    {
        _playerPath = playerPath;
        _port = port;
    }

    /// <summary>The port the web interface is reached at, or null when none is set or found.</summary>
    public int? WebInterfacePort => _port > 0 ? _port : MpcHcConfig.Detect(_playerPath)?.Port;

    /// <summary>Starts the player with the file; a running player takes it over itself.</summary>
    public void LaunchVideo(string path)
    {
        var psi = new ProcessStartInfo(_playerPath) { UseShellExecute = false };
        psi.ArgumentList.Add(path);
        Process.Start(psi)?.Dispose();
    }

    /// <summary>
    /// Position and duration in seconds, read from the player now. Precise is true when the page
    /// gave milliseconds, false when only the whole-second clock strings were there.
    /// </summary>
    public async Task<(double Position, double Duration, bool Precise)> GetFreshPositionAsync()
    {
        var page = await Http.GetStringAsync(Url("variables.html"));
        if (Field(page, "position") is { } ms && double.TryParse(ms, NumberStyles.Float, CultureInfo.InvariantCulture, out var position)
            && double.TryParse(Field(page, "duration"), NumberStyles.Float, CultureInfo.InvariantCulture, out var duration))
            return (position / 1000, duration / 1000, true);
        return (Clock(Field(page, "positionstring")), Clock(Field(page, "durationstring")), false);
    }

    public Task PlayPauseAsync() => Command(PlayPauseCommand, "");

    /// <summary>Moves the player to the given second.</summary>
    public Task SeekAsync(double seconds)
        => Command(SeekCommand, "&position=" + TimeSpan.FromSeconds(Math.Max(0, seconds)).ToString(@"hh\:mm\:ss\.fff", CultureInfo.InvariantCulture));

    private async Task Command(int id, string extra)
    {
        using var response = await Http.GetAsync(Url($"command.html?wm_command={id}{extra}"));
        response.EnsureSuccessStatusCode();
    }

    private string Url(string page)
        => WebInterfacePort is { } port
            ? $"http://127.0.0.1:{port}/{page}"
            : throw new InvalidOperationException("The player's web interface port is not set and could not be found; switch the web interface on in the player's options.");

    private static string? Field(string page, string id)
    {
        var match = Regex.Match(page, $"<p id=\"{id}\">([^<]*)</p>");
        return match.Success ? match.Groups[1].Value.Trim() : null;
    }

    /// <summary>Reads "hh:mm:ss" or "mm:ss" as seconds; anything else is 0.</summary>
    private static double Clock(string? text)
        => TimeSpan.TryParseExact(text, [@"hh\:mm\:ss", @"mm\:ss"], CultureInfo.InvariantCulture, out var t) ? t.TotalSeconds : 0;
}
