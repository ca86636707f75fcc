/*
 * Checks SceneSorter on small PNG pictures of two looks. Plan groups alike pictures into scenes.
 * The scenes can then be edited by hand and Renumber run. Apply renames the pictures and can file
 * them into set folders, and it does so even when cancelled part way.
 */
using MpcHcVideoEditor.Services;
using SkiaSharp;
using Xunit;

namespace MpcHcVideoEditor.Tests;

public sealed class SceneTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("scenes").FullName;
    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>A 32x32 picture lit left-to-right (or top-to-bottom), taken at the given minute.</summary>
    private void Shot(string name, bool across, int minute)
    {
        using var bitmap = new SKBitmap(32, 32);
        for (int x = 0; x < 32; x++)
            for (int y = 0; y < 32; y++)
            {
                byte v = (byte)((across ? x : y) * 8);
                bitmap.SetPixel(x, y, new SKColor(v, v, v));
            }
        var path = Path.Combine(_folder, name);
        using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100)) File.WriteAllBytes(path, data.ToArray());
        File.SetLastWriteTime(path, new DateTime(2024, 1, 1, 12, minute, 0));
    }

    [Fact]
    public void GroupsSimilarShotsRegroupsOneAndFilesTheSetsIntoFolders()
    {
        Shot("d.png", true, 0); Shot("c.png", true, 1); Shot("b.png", false, 2); Shot("a.png", false, 3);

        var plan = SceneSorter.Plan(_folder, false, SceneSorter.DefaultSensitivity, intoFolders: true);
        Assert.Equal(new[] { 2, 2 }, plan.Scenes.Select(s => s.Photos.Count));

        // Moves the first scene's second photo to the front of the second scene, leaving sets of 1
        // and 3; Renumber then recomputes the names for that grouping.
        var moved = plan.Scenes[0].Photos[1];
        plan.Scenes[0].Photos.Remove(moved);
        plan.Scenes[1].Photos.Insert(0, moved);
        SceneSorter.Renumber(plan);
        var result = SceneSorter.Apply(plan);

        Assert.Equal((4, 0), (result.Renamed, result.Failures.Count));
        Assert.True(File.Exists(Path.Combine(_folder, "Set 01", "set-01_001.png")));
        Assert.Equal(3, Directory.GetFiles(Path.Combine(_folder, "Set 02")).Length);
    }

    [Fact]
    public void ACancelPartWayThroughStillGivesTheStagedPicturesTheirNewNames()
    {
        Shot("b.png", true, 0); Shot("a.png", true, 1);
        var plan = SceneSorter.Plan(_folder, false, SceneSorter.DefaultSensitivity);
        using var cancel = new CancellationTokenSource();

        // The first progress report cancels, yet the picture already reported keeps its new name
        // and no staged .sorting file is left.
        var result = SceneSorter.Apply(plan, new CancelOnReport(cancel), cancel.Token);

        Assert.Equal((1, 0), (result.Renamed, result.Failures.Count));
        Assert.Empty(Directory.GetFiles(_folder, "*.sorting"));
    }

    /// <summary>Cancels the rename at its first report, on the renaming thread.</summary>
    private sealed class CancelOnReport(CancellationTokenSource cancel) : IProgress<(int Done, string Name)>
    {
        /// <summary>
        /// Implementing IProgress directly makes the cancel happen inside Report itself, where
        /// Progress&lt;T&gt; would post it to a captured context.
        /// </summary>
        public void Report((int Done, string Name) value) => cancel.Cancel();
    }
}

