/*
 * Publishes four application-wide brushes, status bar and log panel fill and text, each from the
 * user's colour string or, failing that, from a palette brush for a fixed role. Apply stores the
 * settings and writes the four resource keys. Reapply repaints from that stored snapshot against
 * ThemeService.Current, so it does nothing until Apply has run once.
 */
namespace MpcHcVideoEditor.Services;

using System;
using System.Windows.Media;

public static class StatusbarAppearance
{
    // Keys of the two fill + two text brushes styles resolve.
    public const string Fill    = "StatusbarFill";
    public const string Text    = "StatusbarText";
    public const string LogFill = "ConsoleLogFill";
    public const string LogText = "ConsoleLogText";

    // Last snapshot, kept so a live theme switch can repaint the
    // "theme" sentinel against the new palette.
    private static AppSettings? _last;

    public static void Apply(AppSettings settings, ThemePalette theme)
    {
        var resources = System.Windows.Application.Current?.Resources;
        // With no running WPF application there is nowhere to write, and the snapshot is not
        // stored either.
        if (resources is null)
        {
            return;
        }

        // Stored before painting, so Reapply can later repaint from these same settings.
        _last = settings;
        resources[Fill]    = Paint(settings.StatusbarColor,       "PrimaryButton");
        resources[Text]    = Paint(settings.StatusbarTextColor,   "OnPrimaryButton");
        resources[LogFill] = Paint(settings.ConsoleLogColor,      "InsetBackground");
        resources[LogText] = Paint(settings.ConsoleLogTextColor,  "TextBody");
    }

    // Repaint the sentinel-backed brushes against the current palette.
    // Called from the theme switch so a live change follows the new palette.
    public static void Reapply()
    {
        if (_last is not null)
        {
            Apply(_last, ThemeService.Current);
        }
    }

    // The "theme" sentinel means "no colour of your own" - resolve against
    // the palette like any other brush, never hard-code.
    private static Brush Paint(string? setting, string role)
    {
        // Null, blank, "theme" in any letter case (such as "Theme"), or a string
        // ButtonColors.IsColour rejects all fall back to the palette brush for the role.
        if (string.IsNullOrWhiteSpace(setting)
            || string.Equals(setting, "theme", StringComparison.OrdinalIgnoreCase)
            || !ButtonColors.IsColour(setting))
        {
            return ThemeService.Brush(role);
        }

        try
        {
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(setting));
            // Frozen brushes are immutable, so one instance can sit in shared resources.
            brush.Freeze();
            return brush;
        }
        catch
        {
            // A string IsColour accepted but ColorConverter cannot parse still lands on the
            // palette brush.
            return ThemeService.Brush(role);
        }
    }
}
