/*
 * Stands in for the WPF types that the linked files name and a net10.0 test cannot reference.
 * ChangelogService's Application.GetResourceStream finds no resource, so the shipped list reads as
 * empty here; there is no running Application, so ButtonColors.Apply and ThemeService write nowhere. The input
 * enums carry the names HotkeyBinding parses, and ColorConverter reads the #RGB, #ARGB, #RRGGBB and
 * #AARRGGBB strings the settings hold.
 */
namespace System.Windows
{
    internal sealed class Application
    {
        public static Application? Current => null;
        public ResourceDictionary Resources { get; } = new();
        public object? TryFindResource(object key) => null;
        public static System.Windows.Resources.StreamResourceInfo? GetResourceStream(Uri uri) => null;
    }

    internal sealed class ResourceDictionary : Dictionary<object, object>;
}

namespace System.Windows.Input
{
    [Flags] public enum ModifierKeys { None = 0, Alt = 1, Control = 2, Shift = 4, Windows = 8 }
    public enum MouseButton { Left, Middle, Right, XButton1, XButton2 }
    public enum Key { None, Back, Tab, Enter, Escape, Space, Delete, A, K, Y, Z, F5 }
}

namespace System.Windows.Media
{
    public readonly record struct Color(byte A, byte R, byte G, byte B);

    internal static class Colors
    {
        public static Color Gray => new(255, 128, 128, 128);
    }

    internal static class ColorConverter
    {
        public static object ConvertFromString(string text)
        {
            var hex = text.TrimStart('#');
            if (hex.Length is 3 or 4) hex = string.Concat(hex.Select(c => $"{c}{c}"));
            if (hex.Length == 6) hex = "FF" + hex;
            if (!text.StartsWith('#') || hex.Length != 8) throw new FormatException(text);
            var argb = uint.Parse(hex, Globalization.NumberStyles.HexNumber);
            return new Color((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }

    public abstract class Brush;

    internal static class Brushes
    {
        public static Brush Gray { get; } = new SolidColorBrush(Colors.Gray);
    }

    public sealed class SolidColorBrush(Color color) : Brush
    {
        public Color Color => color;
        public void Freeze() { }
    }
}

namespace System.Windows.Resources
{
    internal sealed class StreamResourceInfo
    {
        public IO.Stream Stream => IO.Stream.Null;
    }
}
