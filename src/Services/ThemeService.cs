/*
 * Holds the palette in use and publishes its colours as brushes in the application's resources,
 * each under the palette property's own name ("TextPrimary", "BorderBrush", ...), which are the
 * keys the XAML and the dialogs look up.
 */
using System.Windows;
using System.Windows.Media;

namespace MpcHcVideoEditor.Services;

public static class ThemeService
{
    public static ThemePalette Current { get; private set; } = ThemePalette.Daylight;

    /// <summary>The palette for a key, Daylight for any other.</summary>
    public static ThemePalette ByKey(string? key) => key == ThemePalette.Graphite.Key ? ThemePalette.Graphite : ThemePalette.Daylight;

    /// <summary>Makes the palette current and writes its brushes into the application resources.</summary>
    public static void Apply(ThemePalette palette)
    {
        Current = palette;
        ResourceDictionary? resources = Application.Current?.Resources;
        if (resources is null) return;
        foreach (var property in typeof(ThemePalette).GetProperties())
        {
            if (property.PropertyType != typeof(string) || property.Name == nameof(ThemePalette.Key)) continue;
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)property.GetValue(palette)!));
            brush.Freeze();
            resources[property.Name] = brush;
        }
    }

    /// <summary>The brush published under a key, gray where there is none.</summary>
    public static Brush Brush(string key) => Application.Current?.TryFindResource(key) as Brush ?? Brushes.Gray;
}
