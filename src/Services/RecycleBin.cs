/*
 * Deletes a file by sending it to the Recycle Bin, so a wrong delete can be put back. A failure
 * comes back as its reason instead of an exception.
 */
using Microsoft.VisualBasic.FileIO;

namespace MpcHcVideoEditor.Services;

public static class RecycleBin
{
    /// <summary>True: deleted files go to the Recycle Bin and can be restored.</summary>
    public static bool SendToBin => true;

    public static Task<(bool Ok, string Reason)> TryDeleteAsync(string path)
    {
        try
        {
            FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            return Task.FromResult((true, ""));
        }
        catch (Exception ex) { return Task.FromResult((false, ex.Message)); }
    }
}
