/*
 * Tests DuplicateScanner in a temporary folder that Dispose deletes after each test.
 * Byte-identical files must be found across subfolders, and the same footage encoded at two
 * qualities must be found as near-identical, which needs ffmpeg on the PATH. Folders with the same
 * name must be grouped whatever their letter case.
 */
using System.Diagnostics;
using MpcHcVideoEditor.Services;
using Xunit;

namespace MpcHcVideoEditor.Tests;

public sealed class DuplicateTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("dupes").FullName;
    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// Each file repeats a single byte, so the same fill and length give identical content, and
    /// 200,000 bytes make the files the same size.
    /// </summary>
    private string Write(string name, byte fill, int length = 200_000)
    {
        var path = Path.Combine(_folder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var data = new byte[length];
        Array.Fill(data, fill);
        File.WriteAllBytes(path, data);
        return path;
    }

    [Fact]
    public async Task FindsIdenticalFilesButNotASameSizedOther()
    {
        // c.mp4 has the same size but a different fill, so it must stay out of the group;
        // FindFiles is asked to include the "sub" folder.
        var a = Write("a.mp4", 1); var b = Write(Path.Combine("sub", "b.mp4"), 1); Write("c.mp4", 2);
        var files = DuplicateScanner.FindFiles(_folder, true);

        var groups = await new DuplicateScanner(new FFmpegService()).FindIdenticalAsync(files);

        var group = Assert.Single(groups);
        Assert.Equal(new[] { a, b }, group.Files.Select(f => f.Path).Order());
    }

    [Fact]
    public async Task FindsTheSameFootageEncodedTwice()
    {
        // The same two-second test pattern at CRF 18 and CRF 30 gives files that differ byte for
        // byte but show the same pictures.
        string Encode(string name, int crf)
        {
            var path = Path.Combine(_folder, name);
            using var run = Process.Start(new ProcessStartInfo("ffmpeg",
                $"-v error -f lavfi -i testsrc=size=64x48:rate=10:duration=2 -c:v libx264 -crf {crf} \"{path}\"")
                { RedirectStandardError = true })!;
            run.WaitForExit();
            return path;
        }
        var files = new[] { Encode("one.mp4", 18), Encode("two.mp4", 30) };

        var groups = await new DuplicateScanner(new FFmpegService()).FindNearIdenticalAsync(files);

        Assert.Equal(2, Assert.Single(groups).Files.Count);
    }

    [Fact]
    public void GroupsSameNamedFoldersAsUndeletableRows()
    {
        // The two names differ only in case and must still form one SameName group of folder rows.
        Directory.CreateDirectory(Path.Combine(_folder, "x", "Holiday"));
        Directory.CreateDirectory(Path.Combine(_folder, "y", "holiday"));

        var group = Assert.Single(DuplicateScanner.FindFoldersByName(_folder, true));

        Assert.Equal(DuplicateKind.SameName, group.Kind);
        Assert.All(group.Files, f => Assert.True(f.IsFolder));
    }
}
