/*
 * Stands in for the one WPF call of ChangelogService (Application.GetResourceStream), which a
 * net10.0 test cannot reference: no resource is found, so the shipped list reads as empty here.
 */
namespace System.Windows
{
    internal static class Application
    {
        public static Resources.StreamResourceInfo? GetResourceStream(Uri uri) => null;
    }
}

namespace System.Windows.Resources
{
    internal sealed class StreamResourceInfo
    {
        public IO.Stream Stream => IO.Stream.Null;
    }
}
