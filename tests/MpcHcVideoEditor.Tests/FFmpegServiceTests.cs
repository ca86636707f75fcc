/*
 * Runs FFmpegService against real ffmpeg and ffprobe on short clips made from lavfi sources. It
 * covers probing, grey thumbnails, output naming on a conflict, watermarks, silence removal, audio
 * stripping, animation export, conversion and merging. The Clips fixture is built once for the
 * class through IClassFixture, and each test writes its outputs under random names in the
 * fixture's folder, so runs don't overwrite one another. Results are mostly checked through
 * ffprobe's stream listing.
 */
using System.Diagnostics;
using MpcHcVideoEditor.Dialogs;
using MpcHcVideoEditor.Services;
using Xunit;

namespace MpcHcVideoEditor.Tests;

/// <summary>Short clips made once with ffmpeg's lavfi sources, in a folder of their own.</summary>
public sealed class Clips : IDisposable
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("ffsvc").FullName;
    /// <summary>4 s of 160x120 test picture at 25 fps with a tone.</summary>
    public string Tone { get; }
    /// <summary>4 s of black; the tone is muted from 1 s to 3 s.</summary>
    public string Gap { get; }

    public Clips()
    {
        Tone = Make("tone.mp4", "-f", "lavfi", "-i", "testsrc=d=4:s=160x120:r=25", "-f", "lavfi", "-i", "sine=d=4");
        // The volume filter is enabled only between 1 s and 3 s and sets the level to 0 there,
        // which leaves a tone, silence, then a tone.
        Gap = Make("gap.mp4", "-f", "lavfi", "-i", "color=black:d=4:s=160x120:r=25",
            "-f", "lavfi", "-i", "sine=d=4,volume=enable='between(t,1,3)':volume=0");
    }

    public string Make(string name, params string[] inputs)
    {
        var path = Path.Combine(Folder, name);
        // Input options come first, then -y so a rerun can overwrite, then the output pixel format
        // and the path.
        Run("ffmpeg", [.. inputs, "-y", "-v", "error", "-pix_fmt", "yuv420p", path]);
        return path;
    }

    public static string Run(string tool, params string[] args)
    {
        var psi = new ProcessStartInfo(tool) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in args) psi.ArgumentList.Add(a);
        using var p = Process.Start(psi)!;
        // Stderr is read asynchronously while stdout is read to the end, so neither pipe can fill
        // up and stall the tool. A nonzero exit fails the test with stderr as the message.
        var error = p.StandardError.ReadToEndAsync();
        var output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.True(p.ExitCode == 0, error.Result);
        return output.Trim();
    }

    /// <summary>ffprobe's stream entries, one "codec_name,codec_type" line per stream, plus the container.</summary>
    public static string Streams(string path)
        => Run("ffprobe", "-v", "error", "-show_entries", "stream=codec_type,codec_name:format=format_name", "-of", "csv=p=0", path);

    public void Dispose() => Directory.Delete(Folder, true);
}

public class FFmpegServiceTests(Clips clips) : IClassFixture<Clips>
{
    private readonly FFmpegService _ffmpeg = new();
    /// <summary>
    /// Six characters of a new GUID as prefix keep outputs of different tests apart.
    /// </summary>
    private string Out(string name) => Path.Combine(clips.Folder, Guid.NewGuid().ToString("N")[..6] + name);

    [Fact]
    public async Task ReadsDurationAndFrameRateFromTheFile()
    {
        Assert.Equal(4, await _ffmpeg.GetDurationAsync(clips.Tone), 1);
        // The rate comes back both as ffprobe's rational text and as its value.
        Assert.Equal(("25/1", 25.0), await _ffmpeg.GetFrameRateRationalAsync(clips.Tone));
    }

    [Fact]
    public async Task ProbingAFileThatIsNoVideoThrows()
    {
        var text = Out(".txt");
        File.WriteAllText(text, "not a video");
        await Assert.ThrowsAsync<InvalidOperationException>(() => _ffmpeg.GetDurationAsync(text));
    }

    [Theory]
    [InlineData(1.0, true)]
    [InlineData(60.0, false)]
    public async Task GreyThumbnailIsSizeSquaredBytesOrNullPastTheEnd(double at, bool found)
    {
        // A size of 8 gives an 8×8 grey picture, which is 64 bytes; 60 s lies past the 4 s clip,
        // so the result is null.
        var pixels = await _ffmpeg.GreyThumbnailAsync(clips.Tone, at, 8, CancellationToken.None);
        Assert.Equal(found ? 64 : (int?)null, pixels?.Length);
    }

    [Theory]
    [InlineData(ConflictResult.Overwrite, "a.mp4")]
    [InlineData(ConflictResult.Increment, "a (3).mp4")]
    [InlineData(ConflictResult.Rename, null)]
    [InlineData(ConflictResult.Cancel, null)]
    public void OutputNameFollowsTheConflictChoice(ConflictResult choice, string? expected)
    {
        // With a.mp4 and "a (2).mp4" already present, Increment skips the taken number and picks
        // 3. Rename and Cancel give null. A free name such as b.mp4 comes back unchanged even with
        // Cancel.
        var dir = Directory.CreateTempSubdirectory("conflict").FullName;
        File.WriteAllText(Path.Combine(dir, "a.mp4"), "");
        File.WriteAllText(Path.Combine(dir, "a (2).mp4"), "");
        Assert.Equal(expected, Path.GetFileName(FFmpegService.OutputPath(Path.Combine(dir, "a.mp4"), choice)));
        Assert.Equal(Path.Combine(dir, "b.mp4"), FFmpegService.OutputPath(Path.Combine(dir, "b.mp4"), ConflictResult.Cancel));
        Directory.Delete(dir, true);
    }

    [Theory]
    [InlineData(false, FFmpegService.WatermarkPosition.Center, 40)]
    [InlineData(true, FFmpegService.WatermarkPosition.TopLeft, 50)]
    public async Task WatermarkBrightensTheBlackPictureWhereItSits(bool image, FFmpegService.WatermarkPosition at, double size)
    {
        // The image case makes a one-frame white 40×30 PNG.
        var mark = image ? clips.Make(Guid.NewGuid() + ".png", "-f", "lavfi", "-i", "color=white:s=40x30", "-frames:v", "1") : null;
        var output = Out("mark.mp4");
        await _ffmpeg.WatermarkAsync(clips.Gap, new(image ? null : "W%W", mark, at, size, 1), output);

        var before = (await _ffmpeg.GreyThumbnailAsync(clips.Gap, 1, 8, default))!;
        var after = (await _ffmpeg.GreyThumbnailAsync(output, 1, 8, default))!;
        // TopLeft at half the width covers the top-left pixel; a centred text brightens the middle.
        int probe = at == FFmpegService.WatermarkPosition.TopLeft ? 0 : 3 * 8 + 3;
        // Index 27 is row 3, column 3 of the 8×8 thumbnail. Across the 64 pixels the total must
        // rise by more than 200, and the audio must still be present as AAC.
        Assert.True(after.Sum(b => b) > before.Sum(b => b) + 200 && after[probe] > before[probe]);
        Assert.Contains("aac,audio", Clips.Streams(output));
    }

    [Fact]
    public async Task RemovingSilencesKeepsTheToneAndThePaddingOnly()
    {
        var output = Out("short.mp4");
        // Without the 2 s silence, a 4 s clip keeps about 2.3 s.
        await _ffmpeg.RemoveSilencesAsync(clips.Gap, SilenceSettings.Default, output);
        // 1 s of tone + 0.15 s padding on both sides of the 2 s silence + 1 s of tone.
        Assert.Equal(2.3, await _ffmpeg.GetDurationAsync(output), 0.15);
    }

    [Theory]
    [InlineData(StripAudioOutputs.Audio)]
    [InlineData(StripAudioOutputs.SilentVideo)]
    [InlineData(StripAudioOutputs.Both)]
    public async Task StripAudioWritesWhatTheFlagsSay(StripAudioOutputs outputs)
    {
        string audio = Out("sound.m4a"), video = Out("silent.mp4");
        await _ffmpeg.StripAudioAsync(clips.Tone, outputs, audio, video);
        // Each file must exist exactly when its flag is set, and a written file must lack the
        // other kind of stream.
        Assert.Equal(outputs.HasFlag(StripAudioOutputs.Audio), File.Exists(audio));
        Assert.Equal(outputs.HasFlag(StripAudioOutputs.SilentVideo), File.Exists(video));
        if (File.Exists(audio)) Assert.DoesNotContain("video", Clips.Streams(audio));
        if (File.Exists(video)) Assert.DoesNotContain("audio", Clips.Streams(video));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task AnimationExportHasTheFramesOfTheRangeAtTheChosenFps(bool webp)
    {
        // The range from 1 s to 3 s at 10 fps should give 20 frames, and the range of 19 to 21
        // allows one frame either way.
        var choice = new AnimationChoice(webp, 10, 80);
        var output = Out(choice.Extension);
        await _ffmpeg.ExportAnimationAsync(clips.Tone, 1, 3, choice, output);
        // ffmpeg reads no animated WebP, so its frames are counted by their ANMF chunks.
        int frames = webp
            ? System.Text.RegularExpressions.Regex.Matches(System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(output)), "ANMF").Count
            : int.Parse(Clips.Run("ffprobe", "-v", "error", "-count_frames", "-show_entries", "stream=nb_read_frames,width", "-of", "csv=p=0", output).Split(',')[1]);
        Assert.InRange(frames, 19, 21);
    }

    [Theory]
    [InlineData("mkv", "h264,video", "matroska")]
    [InlineData("avi", "mpeg4,video", "avi")]
    [InlineData("webm", "vp9,video", "webm")]
    public async Task ConvertWritesTheFormatsCodecAndContainer(string key, string codec, string container)
    {
        var format = VideoFormats.FromKey(key);
        var output = Out(format.Extension);
        // The codec and container names are the ones ffprobe reports for each format key.
        await _ffmpeg.ConvertAsync(clips.Tone, format, VideoEncoder.Software, EncodingQuality.Fast, output);
        var streams = Clips.Streams(output);
        Assert.Contains(codec, streams);
        Assert.Contains(container, streams);
    }

    [Fact]
    public async Task MergeJoinsFilesOfOtherSizesAndNoSoundInOrderWithProgressPerItem()
    {
        // The second clip differs in size and frame rate and has no audio; the merge must still
        // join it after the 4 s clip to make 6 s.
        var mute = clips.Make("mute.mp4", "-f", "lavfi", "-i", "testsrc2=d=2:s=320x180:r=30");
        var output = Out("merged.mp4");
        var events = new List<FFmpegProgressEventArgs>();
        _ffmpeg.Progress += (_, e) => events.Add(e);
        await _ffmpeg.MergeAsync([clips.Tone, mute], output);

        Assert.Equal(6, await _ffmpeg.GetDurationAsync(output), 0.2);
        // The merged picture takes the first clip's 160×120.
        Assert.Equal("160,120", Clips.Run("ffprobe", "-v", "error", "-select_streams", "v", "-show_entries", "stream=width,height", "-of", "csv=p=0", output));
        // Per-item progress must report both items, 0 and 1, and the last event must reach 100
        // percent.
        Assert.Equal([0, 1], events.Where(e => e.ItemIndex is not null).Select(e => e.ItemIndex!.Value).Distinct());
        Assert.Equal(100, events[^1].Percent);
    }
}
