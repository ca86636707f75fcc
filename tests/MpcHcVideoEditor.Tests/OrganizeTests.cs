/*
 * Checks that FileOrganizer.Plan lists moves from a folder into kind folders and that Apply
 * carries them out, numbering a newcomer whose name is already taken.
 */
using MpcHcVideoEditor.Services;
using Xunit;

namespace MpcHcVideoEditor.Tests;

public sealed class OrganizeTests : IDisposable
{
    /// <summary>
    /// Each test gets its own folder, which Dispose deletes with everything in it.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("organize").FullName;
    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void SortsAMixedFolderIntoCategoryFoldersAndASecondPlanIsEmpty()
    {
        foreach (var name in new[] { "clip.mp4", "photo.JPG", "song.mp3", "notes.txt", "setup.exe", "odd.xyz" })
            File.WriteAllText(Path.Combine(_folder, name), name);

        var result = FileOrganizer.Apply(FileOrganizer.Plan(_folder, false));

        // All six files move: the upper-case JPG is sorted by its extension and the unknown .xyz
        // goes to Other.
        Assert.Equal((6, 0), (result.Moved, result.Failures.Count));
        Assert.True(File.Exists(Path.Combine(_folder, "Videos", "clip.mp4")));
        Assert.True(File.Exists(Path.Combine(_folder, "Images", "photo.JPG")));
        Assert.True(File.Exists(Path.Combine(_folder, "Programs", "setup.exe")));
        Assert.True(File.Exists(Path.Combine(_folder, "Other", "odd.xyz")));
        // Once sorted, a fresh plan over the same folder finds nothing left to move.
        Assert.Empty(FileOrganizer.Plan(_folder, true).Moves);
    }

    [Fact]
    public void ANameAlreadyInTheKindFolderIsKeptAndTheNewcomerNumbered()
    {
        Directory.CreateDirectory(Path.Combine(_folder, "Audio"));
        File.WriteAllText(Path.Combine(_folder, "Audio", "song.mp3"), "old");
        File.WriteAllText(Path.Combine(_folder, "song.mp3"), "new");

        FileOrganizer.Apply(FileOrganizer.Plan(_folder, false));

        Assert.Equal("old", File.ReadAllText(Path.Combine(_folder, "Audio", "song.mp3")));
        // The file already there keeps its content, and the incoming one takes the first free
        // numbered name.
        Assert.Equal("new", File.ReadAllText(Path.Combine(_folder, "Audio", "song (2).mp3")));
    }
}
