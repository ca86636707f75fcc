/*
 * Stands in for the one WPF piece ScenePlanner reaches (the shell icon of a picture), which a
 * net10.0 test cannot reference: no icon is given.
 */
namespace System.Windows.Media
{
    public class ImageSource { }
}

namespace MpcHcVideoEditor.Helpers
{
    internal static class ShellIcons
    {
        public static System.Windows.Media.ImageSource? For(string path, bool isFolder) => null;
    }
}
