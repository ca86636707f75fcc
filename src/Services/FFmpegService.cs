/*
 * Runs the real ffprobe and ffmpeg, found in the folder a setting names or else on PATH, for the
 * facts the app reads from a file (duration, frame rate, a small grey thumbnail) and for the
 * operations on a video. Long runs report through Progress with FFmpegProgressEventArgs, counting
 * milliseconds of output written against the expected length, and OutputPath names their output
 * as the conflict choice says. It also holds the watermark types that the dialog fills: a
 * position enum and a positional record carrying either a text or an image path.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using MpcHcVideoEditor.Dialogs;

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

    /// <summary>The file a tool runs from: in the folder, or else where a bare name is found (the
    /// app's own folder, which Windows tries first, then PATH); null when there is none.</summary>
    public string? Locate(string name) =>
        (_folder is not null ? [_folder]
            : new[] { AppContext.BaseDirectory }.Concat((Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator)))
        .SelectMany(dir => new[] { Path.Combine(dir, name), Path.Combine(dir, name + ".exe") })
        .FirstOrDefault(File.Exists);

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
        using var process = Process.Start(StartInfo(Tool("ffmpeg"), "-v", "error", "-ss", Num(at), "-i", path, "-frames:v", "1",
            "-vf", $"scale={size}:{size},format=gray", "-f", "rawvideo", "pipe:1"))!;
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

    /// <summary>
    /// The path an operation writes to when its usual name may be taken: the name itself when it
    /// is free or is to be overwritten, the first free "name (2)", "name (3)"... for Increment, and
    /// null for Rename (the caller asks for a name) and Cancel.
    /// </summary>
    public static string? OutputPath(string wanted, ConflictResult choice)
    {
        if (!File.Exists(wanted) || choice == ConflictResult.Overwrite) return wanted;
        if (choice != ConflictResult.Increment) return null;
        var stem = Path.Combine(Path.GetDirectoryName(wanted) ?? "", Path.GetFileNameWithoutExtension(wanted));
        for (int n = 2; ; n++)
            if (!File.Exists($"{stem} ({n}){Path.GetExtension(wanted)}")) return $"{stem} ({n}){Path.GetExtension(wanted)}";
    }

    /// <summary>Draws the text or lays the image over the picture; the sound is copied as it is.</summary>
    public async Task WatermarkAsync(string input, WatermarkSpec spec, string output, CancellationToken ct = default)
    {
        double duration = await GetDurationAsync(input);
        var args = new List<string> { "-i", input };
        string opacity = Num(spec.Opacity), filter;
        string? textFile = null;
        if (spec.ImagePath is not null)
        {
            int width = int.Parse(await ProbeAsync(input, "v:0", "stream=width"), CultureInfo.InvariantCulture);
            args.AddRange(["-i", spec.ImagePath]);
            var (x, y) = Place(spec.Position, "overlay_w", "overlay_h");
            filter = $"[1:v]scale={Math.Max(1, (int)(width * spec.SizePercent / 100))}:-1,format=rgba," +
                     $"colorchannelmixer=aa={opacity}[mark];[0:v][mark]overlay={x}:{y}[v]";
        }
        else
        {
            // A text file spares escaping the user's text inside the filter; expansion=none draws
            // its % signs and backslashes as written.
            textFile = Path.GetTempFileName();
            await File.WriteAllTextAsync(textFile, spec.Text, ct);
            var (x, y) = Place(spec.Position, "text_w", "text_h");
            filter = $"[0:v]drawtext=textfile='{FilterPath(textFile)}':expansion=none:fontsize=main_h*{Num(spec.SizePercent / 100)}:" +
                     $"fontcolor=white@{opacity}:x={x}:y={y}[v]";
        }
        args.AddRange(["-filter_complex", filter, "-map", "[v]", "-map", "0:a?", "-c:a", "copy", output]);
        try { await RunFFmpegAsync(args, duration, "Adding the watermark", Path.GetFileName(input), null, ct); }
        finally { if (textFile is not null) File.Delete(textFile); }
    }

    /// <summary>Filter expressions for the top-left corner, keeping 3% of the height off the edges.</summary>
    private static (string X, string Y) Place(WatermarkPosition position, string w, string h)
    {
        const string m = "main_h*0.03";
        return position switch
        {
            WatermarkPosition.TopLeft => (m, m),
            WatermarkPosition.TopRight => ($"main_w-{w}-{m}", m),
            WatermarkPosition.BottomLeft => (m, $"main_h-{h}-{m}"),
            WatermarkPosition.Center => ($"(main_w-{w})/2", $"(main_h-{h})/2"),
            _ => ($"main_w-{w}-{m}", $"main_h-{h}-{m}"),
        };
    }

    /// <summary>A file path as a filter option takes it: forward slashes, the drive colon escaped.</summary>
    private static string FilterPath(string path) => path.Replace('\\', '/').Replace(":", "\\:");

    /// <summary>
    /// Finds the silences with silencedetect and keeps the rest, with the padding left on each side
    /// of every cut; a silence still running at the end lasts to the end.
    /// </summary>
    public async Task RemoveSilencesAsync(string input, SilenceSettings settings, string output, CancellationToken ct = default)
    {
        double duration = await GetDurationAsync(input);
        var (code, _, log) = await RunAsync(Tool("ffmpeg"), ["-hide_banner", "-nostats", "-i", input, "-vn", "-af",
            $"silencedetect=noise={Num(settings.ThresholdDb)}dB:d={Num(settings.MinSilenceSeconds)}", "-f", "null", "-"], ct);
        if (code != 0) throw new InvalidOperationException($"ffmpeg could not listen to {Path.GetFileName(input)}: {LastLines(log)}");

        var keep = new List<(double From, double To)>();
        double from = 0;
        foreach (Match start in Regex.Matches(log, @"silence_start: (-?[\d.]+)"))
        {
            var end = Regex.Match(log[start.Index..], @"silence_end: ([\d.]+)");
            double silenceStart = Number(start.Groups[1].Value), silenceEnd = end.Success ? Number(end.Groups[1].Value) : duration;
            if (silenceStart + settings.PaddingSeconds > from) keep.Add((from, silenceStart + settings.PaddingSeconds));
            from = silenceEnd - settings.PaddingSeconds;
        }
        if (from < duration) keep.Add((from, duration));

        var between = string.Join("+", keep.Select(k => $"between(t,{Num(k.From)},{Num(k.To)})"));
        await RunFFmpegAsync(["-i", input, "-vf", $"select='{between}',setpts=N/FRAME_RATE/TB",
            "-af", $"aselect='{between}',asetpts=N/SR/TB", output],
            keep.Sum(k => k.To - k.From), "Removing silences", Path.GetFileName(input), null, ct);
    }

    /// <summary>Writes the sound alone, the picture alone (copied), or both, as the flags say.</summary>
    public async Task StripAudioAsync(string input, StripAudioOutputs outputs, string? audioOutput, string? videoOutput,
        CancellationToken ct = default)
    {
        double duration = await GetDurationAsync(input);
        if (outputs.HasFlag(StripAudioOutputs.Audio))
            await RunFFmpegAsync(["-i", input, "-vn", audioOutput!], duration, "Saving the audio", Path.GetFileName(input), null, ct);
        if (outputs.HasFlag(StripAudioOutputs.SilentVideo))
            await RunFFmpegAsync(["-i", input, "-an", "-c:v", "copy", videoOutput!], duration, "Saving the silent video", Path.GetFileName(input), null, ct);
    }

    /// <summary>Exports start..end as a looping GIF (with its own palette) or WebP at the chosen fps and width.</summary>
    public Task ExportAnimationAsync(string input, double start, double end, AnimationChoice choice, string output,
        CancellationToken ct = default)
    {
        var scale = $"fps={choice.Fps},scale={choice.Width}:-2:flags=lanczos";
        var args = new List<string> { "-ss", Num(start), "-t", Num(end - start), "-i", input, "-an" };
        if (choice.Webp) args.AddRange(["-vf", scale]);
        else args.AddRange(["-filter_complex", scale + ",split[a][b];[a]palettegen[p];[b][p]paletteuse"]);
        args.AddRange(["-loop", "0", output]);
        return RunFFmpegAsync(args, end - start, choice.Webp ? "Exporting WebP" : "Exporting GIF", Path.GetFileName(input), null, ct);
    }

    /// <summary>Re-encodes into the format, its H.264 codec and quality following the encoder settings.</summary>
    public async Task ConvertAsync(string input, VideoFormats.Format format, VideoEncoder encoder, EncodingQuality quality,
        string output, CancellationToken ct = default)
    {
        var codec = encoder switch
        {
            VideoEncoder.Nvenc => "h264_nvenc",
            VideoEncoder.QuickSync => "h264_qsv",
            VideoEncoder.Amf => "h264_amf",
            _ => "libx264",
        };
        var qualityArgs = encoder == VideoEncoder.Software
            ? quality switch { EncodingQuality.Fast => "-preset veryfast -crf 23", EncodingQuality.Balanced => "-preset medium -crf 20", _ => "-preset slow -crf 18" }
            : quality switch { EncodingQuality.Fast => "-b:v 4M", EncodingQuality.Balanced => "-b:v 8M", _ => "-b:v 12M" };
        var args = new List<string> { "-i", input };
        args.AddRange(VideoFormats.ApplyEncoder(format, codec, qualityArgs).Split(' ', StringSplitOptions.RemoveEmptyEntries));
        args.Add(output);
        await RunFFmpegAsync(args, await GetDurationAsync(input), "Converting to " + format.Key.ToUpperInvariant(), Path.GetFileName(input), null, ct);
    }

    /// <summary>
    /// Joins the files in the given order. Each is first brought to the first file's picture size
    /// and frame rate with a stereo track (silence where it has none), reporting its index as
    /// ItemIndex, so the prepared parts can then be joined without encoding again.
    /// </summary>
    public async Task MergeAsync(IReadOnlyList<string> files, string output, CancellationToken ct = default)
    {
        var (rate, _) = await GetFrameRateRationalAsync(files[0]);
        var size = (await ProbeAsync(files[0], "v:0", "stream=width,height")).Split(',');
        string w = size[0], h = size[1];
        var temp = Directory.CreateTempSubdirectory("merge");
        try
        {
            var list = new StringBuilder();
            double total = 0;
            for (int i = 0; i < files.Count; i++)
            {
                double duration = await GetDurationAsync(files[i]);
                total += duration;
                bool sound = (await RunAsync(Tool("ffprobe"), ["-v", "error", "-select_streams", "a", "-show_entries", "stream=index", "-of", "csv=p=0", files[i]], ct)).Output.Trim().Length > 0;
                var part = Path.Combine(temp.FullName, $"{i}.mkv");
                var args = new List<string> { "-i", files[i] };
                if (!sound) args.AddRange(["-f", "lavfi", "-i", "anullsrc=r=48000:cl=stereo"]);
                args.AddRange(["-map", "0:v:0", "-map", sound ? "0:a:0" : "1:a", "-t", Num(duration),
                    "-vf", $"scale={w}:{h}:force_original_aspect_ratio=decrease,pad={w}:{h}:(ow-iw)/2:(oh-ih)/2,setsar=1,fps={rate}",
                    "-c:v", "libx264", "-pix_fmt", "yuv420p", "-c:a", "aac", "-ar", "48000", "-ac", "2", part]);
                await RunFFmpegAsync(args, duration, "Preparing", Path.GetFileName(files[i]), i, ct);
                list.Append("file '").Append(part.Replace("'", "'\\''")).Append("'\n");
            }
            var listFile = Path.Combine(temp.FullName, "list.txt");
            await File.WriteAllTextAsync(listFile, list.ToString(), ct);
            await RunFFmpegAsync(["-f", "concat", "-safe", "0", "-i", listFile, "-c", "copy", output],
                total, "Joining", Path.GetFileName(output), null, ct);
        }
        finally { temp.Delete(true); }
    }

    private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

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
        using var process = Process.Start(StartInfo(exe, args.ToArray()))!;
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
        using var process = Process.Start(StartInfo(Tool("ffmpeg"), all.ToArray()))!;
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

    private static ProcessStartInfo StartInfo(string exe, params string[] args)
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

    private static string Num(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);
}
