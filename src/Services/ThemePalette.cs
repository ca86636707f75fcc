/*
 * The two palettes the window wears, light (Daylight) and dark (Graphite). Every colour is a hex
 * string; ThemeService publishes each one as a brush under its property name.
 */
namespace MpcHcVideoEditor.Services;

/// <summary>
/// ThemeService.Apply reads every string property here except Key by reflection and publishes it
/// under the property's own name. Adding a string property therefore adds a resource, and renaming
/// one changes the key the XAML must look up. Apply converts each value with ColorConverter and
/// catches no error, so every colour property must be set to parsable colour text in both palettes.
/// </summary>
public sealed class ThemePalette
{
    /// <summary>
    /// ThemeService.ByKey compares this with Graphite's key: only "graphite" selects Graphite, and
    /// any other key falls back to Daylight. Apply skips it when publishing brushes.
    /// </summary>
    public string Key { get; init; } = "";
    public string TextPrimary { get; init; } = "";
    public string TextSecondary { get; init; } = "";
    public string TextMuted { get; init; } = "";
    public string TextBody { get; init; } = "";
    public string BorderBrush { get; init; } = "";
    public string PanelBackground { get; init; } = "";
    public string ControlBackground { get; init; } = "";
    public string ControlHover { get; init; } = "";
    public string InsetBackground { get; init; } = "";
    public string Accent { get; init; } = "";
    public string AccentBright { get; init; } = "";
    public string OnAccent { get; init; } = "";
    public string OnPrimaryButton { get; init; } = "";
    public string PrimaryButton { get; init; } = "";
    public string PrimaryButtonBorder { get; init; } = "";
    public string StatusOk { get; init; } = "";
    public string StatusWarn { get; init; } = "";
    public string StatusError { get; init; } = "";
    public string ValueGreen { get; init; } = "";
    public string ValueYellow { get; init; } = "";
    public string ToastBackground { get; init; } = "";
    public string TimelineTrack { get; init; } = "";
    public string TimelinePosition { get; init; } = "";
    /// <summary>
    /// The four Operation colours are the fills ButtonColors gives each button family when no
    /// colour is saved. In both palettes OperationOther repeats ControlBackground, which matches
    /// ButtonColorsTests' expectation that an Other button with no choice is filled with
    /// ControlBackground.
    /// </summary>
    public string OperationVideo { get; init; } = "";
    public string OperationAudio { get; init; } = "";
    public string OperationImage { get; init; } = "";
    public string OperationOther { get; init; } = "";

    /// <summary>
    /// ThemeService.Current starts as this palette, and ByKey returns it for any unknown key.
    /// </summary>
    public static ThemePalette Daylight { get; } = new()
    {
        Key = "daylight",
        TextPrimary = "#1E1C1A", TextSecondary = "#4A4641", TextMuted = "#8A847C", TextBody = "#2C2926",
        BorderBrush = "#C9C3BA", PanelBackground = "#F4F1EC", ControlBackground = "#E8E4DD",
        ControlHover = "#DCD6CD", InsetBackground = "#FFFFFF", Accent = "#2F6FB3", AccentBright = "#3C86D6",
        OnAccent = "#FFFFFF", OnPrimaryButton = "#FFFFFF", PrimaryButton = "#2F6FB3", PrimaryButtonBorder = "#245A93",
        StatusOk = "#2E7D32", StatusWarn = "#B26A00", StatusError = "#C62828", ValueGreen = "#2E7D32", ValueYellow = "#9A6B00", ToastBackground = "#FFFDF8",
        TimelineTrack = "#D9D3CA", TimelinePosition = "#2F6FB3",
        OperationVideo = "#3A6EA5", OperationAudio = "#2E8B57", OperationImage = "#B5651D", OperationOther = "#E8E4DD",
    };

    /// <summary>
    /// ButtonColorsTests resolves all its cases against this palette, so changing these values
    /// changes what those tests expect.
    /// </summary>
    public static ThemePalette Graphite { get; } = new()
    {
        Key = "graphite",
        TextPrimary = "#ECE8E2", TextSecondary = "#BDB7AE", TextMuted = "#857F77", TextBody = "#DAD5CE",
        BorderBrush = "#4A4642", PanelBackground = "#262422", ControlBackground = "#34312E",
        ControlHover = "#403C38", InsetBackground = "#1C1B19", Accent = "#5B9BE0", AccentBright = "#7DB2EC",
        OnAccent = "#101010", OnPrimaryButton = "#FFFFFF", PrimaryButton = "#3C7CC4", PrimaryButtonBorder = "#5B9BE0",
        StatusOk = "#66BB6A", StatusWarn = "#FFB74D", StatusError = "#EF5350", ValueGreen = "#81C784", ValueYellow = "#FFD54F", ToastBackground = "#302D2A",
        TimelineTrack = "#3A3733", TimelinePosition = "#5B9BE0",
        OperationVideo = "#4C82BD", OperationAudio = "#3FA36B", OperationImage = "#C9792F", OperationOther = "#34312E",
    };
}
