/*
 * STAND-IN for src/Services/RecycleBin.cs off Windows, where there is no Recycle Bin: link it
 * instead of that file and a "deleted" file is moved into a ".trash" folder beside it.
 */
namespace MpcHcVideoEditor.Services;

public static class RecycleBin
{
    public static bool SendToBin => true;

    public static Task<(bool Ok, string Reason)> TryDeleteAsync(string path)
    {
        try
        {
            var trash = Path.Combine(Path.GetDirectoryName(path) ?? "", ".trash");
            Directory.CreateDirectory(trash);
            File.Move(path, Path.Combine(trash, Guid.NewGuid().ToString("N") + "_" + Path.GetFileName(path)));
            return Task.FromResult((true, ""));
        }
        catch (Exception ex) { return Task.FromResult((false, ex.Message)); }
    }
}
