/*
 * Where the app keeps its own files. A copy run from a folder holding a "portable" marker file keeps
 * them beside itself; otherwise they live in the user's application-data folder.
 */
using System.IO;

namespace MpcHcVideoEditor.Helpers;

public static class PortablePaths
{
    public static bool IsPortable => File.Exists(Path.Combine(AppContext.BaseDirectory, "portable"));

    public static string AppFolder => IsPortable
        ? AppContext.BaseDirectory
        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MpcHcVideoEditor");
}
