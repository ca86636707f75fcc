/*
 * Runs MpcHcService against the script at Stub, which it launches as the player and reaches
 * through its web interface. The script is copied beside an ini naming a free port. Port lookup,
 * launch, play-pause, seek and position reads are then checked end to end. The second test shows
 * the error given when no port can be found.
 */
using System.Net;
using System.Net.Sockets;
using MpcHcVideoEditor.Services;
using Xunit;

namespace MpcHcVideoEditor.Tests;

/// <summary>Runs against the player stand-in (stubs/player/player.py), copied beside an ini naming a free port.</summary>
public class MpcHcServiceTests(Clips clips) : IClassFixture<Clips>
{
    private static readonly string Stub = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/player/player.py"));

    [Fact]
    public async Task OpensAVideoAndFollowsPauseSeekAndASecondFile()
    {
        var port = FreePort();
        var dir = Directory.CreateTempSubdirectory("player").FullName;
        var player = Path.Combine(dir, "player.py");
        File.Copy(Stub, player);
        File.SetUnixFileMode(player, File.GetUnixFileMode(Stub) | UnixFileMode.UserExecute);
        // The ini takes the copied file's name, and WebInterfacePort is later checked against the
        // port written here.
        File.WriteAllText(Path.Combine(dir, "player.ini"), $"[Settings]\nEnableWebServer=1\nWebServerPort={port}\n");
        var mpc = new MpcHcService(player);
        try
        {
            mpc.LaunchVideo(clips.Tone);
            var (_, duration, precise) = await Answer(mpc);
            Assert.Equal((4.0, true), (Math.Round(duration, 1), precise));
            Assert.Equal(port, mpc.WebInterfacePort);

            await mpc.PlayPauseAsync();
            await mpc.SeekAsync(2.5);
            await Task.Delay(300);
            // While paused, the position stays exactly at the seek target; after 300 ms of playing
            // it must have moved past 2.7.
            Assert.Equal(2.5, (await mpc.GetFreshPositionAsync()).Position);
            await mpc.PlayPauseAsync();
            await Task.Delay(300);
            Assert.InRange((await mpc.GetFreshPositionAsync()).Position, 2.7, 4);

            // A second launch hands the file to the running player.
            mpc.LaunchVideo(clips.Make("two.mp4", "-f", "lavfi", "-i", "testsrc=d=2:s=64x48"));
            await Task.Delay(1500);
            Assert.Equal(2, (await mpc.GetFreshPositionAsync()).Duration, 1);
        }
        finally
        {
            using var http = new HttpClient();
            // Runs even when an assertion fails, sending a command to the player on the test's
            // port before its folder is removed.
            await http.GetAsync($"http://127.0.0.1:{port}/command.html?wm_command=816");
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public async Task WithoutAPortSetOrFoundReadingThePositionSaysWhy()
    {
        // A fresh GUID folder that does not exist, so no ini sits beside the player and no port
        // can be read.
        var mpc = new MpcHcService(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "player.exe"));
        var error = await Assert.ThrowsAsync<InvalidOperationException>(mpc.GetFreshPositionAsync);
        Assert.Contains("web interface", error.Message);
    }

    /// <summary>The stand-in needs a moment to start; its first answer is awaited.</summary>
    private static async Task<(double, double, bool)> Answer(MpcHcService mpc)
    {
        for (int i = 0; ; i++)
        {
            try { return await mpc.GetFreshPositionAsync(); }
            catch (HttpRequestException) when (i < 50) { await Task.Delay(100); }
        }
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
