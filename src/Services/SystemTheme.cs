/*
 * Maps the Windows light or dark app mode to the Daylight or Graphite palette key, and relays
 * system preference changes through Changed. Watch must run before Changed can fire.
 */
namespace MpcHcVideoEditor.Services;

using System;
using Microsoft.Win32;

// Reads and tracks the Windows colour-mode setting, so "follow system"
// can move the application to whichever of its palettes suits the system
// at any moment - no fixed split, just the current mode.
public static class SystemTheme
{
    // HKCU\...\Themes\Personalize\AppsUseLightTheme - 1 light, 0 dark.
    private const string KeyPath   = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
    private const string ValueName = "AppsUseLightTheme";

    private static bool _watching;

    // Raised when the user changes the general Windows preferences,
    // which include the colour mode.
    public static event Action? Changed;

    // True when the system prefers its light colour mode. Defaults to true
    // - light is the Windows default - if the value is absent.
    public static bool IsLight()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(KeyPath);
            // A missing key, a missing value or a non-integer value counts as light; any nonzero
            // integer is light and 0 is dark.
            return (key?.GetValue(ValueName) is int light) ? light != 0 : true;
        }
        catch
        {
            // A failed registry read also falls back to light.
            return true;
        }
    }

    // The palette to follow the current system mode.
    public static string ResolveThemeKey() => IsLight()
        ? ThemePalette.Daylight.Key : ThemePalette.Graphite.Key;

    // Start listening for colour-mode changes; callable more than once.
    public static void Watch()
    {
        if (_watching)
        {
            return;
        }

        // The flag is set when subscribing, so repeated Watch calls add no second handler.
        _watching = true;
        SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
    }

    private static void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
    {
        // The General category covers more than colour mode, so listeners should re-read IsLight
        // rather than assume the mode flipped.
        if (e.Category == UserPreferenceCategory.General)
        {
            Changed?.Invoke();
        }
    }
}
