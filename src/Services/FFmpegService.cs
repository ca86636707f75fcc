/*
 * Runs the real ffprobe and ffmpeg, found in the folder a setting names or else on PATH, for the
 * facts the app reads from a file (duration, frame rate, a small grey thumbnail) and for the
 * operations on a video. Long runs report through Progress with FFmpegProgressEventArgs, counting
 * milliseconds of output written against the expected length. It also holds the watermark types
 * that the dialog fills: a position enum and a positional record carrying either a text or an
 * image path.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace MpcHcVideoEditor.Services;

/// <summary>
/// Opacity in WatermarkSpec is a fraction, so the dialog turns 70 percent into 0.7.
/// </summary>
public sealed class FFmpegService
{
    /// <summary>Where on the picture the watermark sits.</summary>
    public enum WatermarkPosition { TopLeft, TopRight, BottomLeft, BottomRight, Center }

    /// <summary>
    /// One watermark: either a text or an image, one position, its size and its transparency.
    ///
    /// The size is a share of the picture - the height for a text, the width for an image.
    /// </summary>
    public sealed record WatermarkSpec(
        string? Text, string? ImagePath, WatermarkPosition Position, double SizePercent, double Opacity);

    private readonly string? _folder;

    /// <param name="folder">The folder holding ffmpeg and ffprobe; empty or null finds them on PATH.</param>
    public FFmpegService(string? folder = null) => _folder = string.IsNullOrWhiteSpace(folder) ? null : folder;

    public event EventHandler<FFmpegProgressEventArgs>? Progress;

    private string Tool(string name) => _folder is null ? name : Path.Combine(_folder, name);

    /// <summary>The container's duration in seconds, as ffprobe reads it.</summary>
    public async Task<double> GetDurationAsync(string path)
        => double.Parse(await ProbeAsync(path, null, "format=duration"), CultureInfo.InvariantCulture);

    /// <summary>The first video stream's frame rate, as written ("30000/1001") and as a number.</summary>
    public async Task<(string Rational, double Rate)> GetFrameRateRationalAsync(string path)
    {
        var rational = await ProbeAsync(path, "v:0", "stream=r_frame_rate");
        var parts = rational.Split('/');
        double rate = double.Parse(parts[0], CultureInfo.InvariantCulture)
                      / (parts.Length > 1 ? double.Parse(parts[1], CultureInfo.InvariantCulture) : 1);
        return (rational, rate);
    }

    /// <summary>
    /// The frame at the given second shrunk to size × size grey pixels, one byte each, or null when
    /// no frame could be decoded there.
    /// </summary>
    public async Task<byte[]?> GreyThumbnailAsync(string path, double at, int size, CancellationToken ct)
    {
        var psi = Start(Tool("ffmpeg"), "-v", "error", "-ss", Seconds(at), "-i", path, "-frames:v", "1",
            "-vf", $"scale={size}:{size},format=gray", "-f", "rawvideo", "pipe:1");
        using var process = Process.Start(psi)!;
        using var pixels = new MemoryStream();
        var stderr = process.StandardError.ReadToEndAsync(ct);
        try
        {
            await process.StandardOutput.BaseStream.CopyToAsync(pixels, ct);
            await process.WaitForExitAsync(ct);
        }
        catch (OperationCanceledException) { process.Kill(true); throw; }
        await stderr;
        return process.ExitCode == 0 && pixels.Length >= size * size ? pixels.ToArray() : null;
    }

    /// <summary>One ffprobe entry of the file (or of one stream), trimmed; throws when ffprobe fails.</summary>
    private async Task<string> ProbeAsync(string path, string? stream, string entry)
    {
        var args = new List<string> { "-v", "error" };
        if (stream is not null) args.AddRange(["-select_streams", stream]);
        args.AddRange(["-show_entries", entry, "-of", "csv=p=0", path]);
        var (code, output, error) = await RunAsync(Tool("ffprobe"), args);
        var value = output.Trim().Split('\n')[0].Trim().TrimEnd(',');
        if (code != 0 || value.Length == 0)
            throw new InvalidOperationException($"ffprobe could not read {Path.GetFileName(path)}: {error.Trim()}");
        return value;
    }

    private static async Task<(int Code, string Output, string Error)> RunAsync(string exe, IEnumerable<string> args, CancellationToken ct = default)
    {
        using var process = Process.Start(Start(exe, args.ToArray()))!;
        var output = process.StandardOutput.ReadToEndAsync(ct);
        var error = process.StandardError.ReadToEndAsync(ct);
        try { await process.WaitForExitAsync(ct); }
        catch (OperationCanceledException) { process.Kill(true); throw; }
        return (process.ExitCode, await output, await error);
    }

    /// <summary>
    /// Runs ffmpeg with -progress on stdout and raises Progress with the milliseconds written so
    /// far out of totalSeconds; a failed run throws with the end of ffmpeg's error text.
    /// </summary>
    private async Task RunFFmpegAsync(IEnumerable<string> args, double totalSeconds, string message,
        string file, int? itemIndex, CancellationToken ct)
    {
        var all = new List<string> { "-hide_banner", "-y", "-nostats", "-progress", "pipe:1" };
        all.AddRange(args);
        using var process = Process.Start(Start(Tool("ffmpeg"), all.ToArray()))!;
        var error = process.StandardError.ReadToEndAsync(ct);
        int total = (int)(totalSeconds * 1000);
        try
        {
            while (await process.StandardOutput.ReadLineAsync(ct) is { } line)
            {
                // out_time_us counts microseconds despite its older twin out_time_ms.
                if (line.StartsWith("out_time_us=") && long.TryParse(line[12..], out var us))
                    Report(Math.Clamp((int)(us / 1000), 0, total), total, message, file, itemIndex);
            }
            await process.WaitForExitAsync(ct);
        }
        catch (OperationCanceledException) { process.Kill(true); throw; }
        var text = await error;
        if (process.ExitCode != 0)
            throw new InvalidOperationException($"ffmpeg failed on {file}: {LastLines(text)}");
        Report(total, total, message, file, itemIndex);
    }

    private void Report(int current, int total, string message, string file, int? itemIndex)
        => Progress?.Invoke(this, new FFmpegProgressEventArgs
        { Current = current, Total = total, Message = message, File = file, ItemIndex = itemIndex });

    private static string LastLines(string text)
        => string.Join(" ", text.Trim().Split('\n').TakeLast(3).Select(l => l.Trim()));

    private static ProcessStartInfo Start(string exe, params string[] args)
    {
        var psi = new ProcessStartInfo(exe)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        foreach (var arg in args) psi.ArgumentList.Add(arg);
        return psi;
    }

    private static string Seconds(double seconds) => seconds.ToString("0.###", CultureInfo.InvariantCulture);
}
