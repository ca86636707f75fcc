/*
 * Turns each of four button families' stored colour choice into three brushes (fill, label ink and
 * edge) and writes them into the application's resources. Each family's choice is resolved on its
 * own. A missing key takes the family default. The no-colour word takes the theme's neutral
 * control colours. The theme word, or any string that fails the colour check, takes the theme's
 * colour for that family; anything else is used as the fill. For every fill except the neutral
 * one, ink and edge are computed from its WCAG relative luminance. Apply records the choices in
 * Chosen so that Reapply can rerun the same resolution against whatever theme is current.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace MpcHcVideoEditor.Services;

/// <summary>
/// User-chosen colours for the buttons.
///
/// Every coloured action in the window belongs to one of four families —
/// <see cref="ButtonFamily.Video"/>, <see cref="ButtonFamily.Audio"/>,
/// <see cref="ButtonFamily.Image"/> or <see cref="ButtonFamily.Other"/> — and
/// each family has three knobs: its <b>Fill</b>, the <b>Ink</b> of its label
/// and the <b>Edge</b> it is drawn in.
///
/// Besides an explicit colour, two spellings are understood:
/// <list type="bullet">
///   <item><description><see cref="FollowTheme"/> — take the current theme's colour for that family (the default);</description></item>
///   <item><description><see cref="NoColour"/> — no colour: the button wears the neutral control colour and its normal ink.</description></item>
///   <item><description>any <c>#RRGGBB</c> / <c>#AARRGGBB</c> — an explicit colour.</description></item>
/// </list>
///
/// <b>Ink and edge are generated from the family's fill.</b> The three colours
/// are published as application resources named <c>{family}Fill</c>,
/// <c>{family}Ink</c> and <c>{family}Edge</c>.
/// </summary>
public static class ButtonColors
{
    /// <summary>Take the current theme's colour for the family. The default.</summary>
    public const string FollowTheme = "theme";

    /// <summary>No colour — the neutral control colour and the normal ink.</summary>
    public const string NoColour = "none";

    /// <summary>
    /// The two candidate label colours. InkFor and BestInkContrast both compare against exactly
    /// these, so changing either one changes every generated label on every family.
    /// </summary>
    public const string DarkInk = "#141210";
    public const string LightInk = "#F7F4F0";

    /// <summary>The family → colour choices, as last applied.</summary>
    public static IReadOnlyDictionary<string, string> Chosen { get; private set; }

    /// <summary>
    /// Re-skins every button for the active theme — needed exactly when a
    /// <see cref="FollowTheme"/> button's colour has to change.
    /// </summary>
    public static void Reapply()
    {
        // If Apply has never run, Chosen is null, and Resolve then gives every family its default.
        Apply(Chosen, ThemeService.Current);
    }

    // ------------------------------------------------------------------
    // The families
    // ------------------------------------------------------------------

    /// <summary>Every family, in the order the editor lists them.</summary>
    public static readonly ButtonFamily[] Families = { ButtonFamily.Video, ButtonFamily.Audio, ButtonFamily.Image, ButtonFamily.Other };

    /// <summary>The settings key of one family's colour (lower-cased, which is all the file needs to be tidy).</summary>
    public static string KeyOf(ButtonFamily family) => family.ToString().ToLowerInvariant();

    /// <summary>The family's name as the editor lists it.</summary>
    public static string NameOf(ButtonFamily family) => family switch
        {
            ButtonFamily.Video => "Video",
            ButtonFamily.Audio => "Audio",
            ButtonFamily.Image => "Images",
            ButtonFamily.Other => "Everything else",
            _ => "Plain",
        };

    /// <summary>
    /// Which buttons the family colours — a reminder for someone without
    /// their eyes on the window, which one coloured button is which.
    /// </summary>
    public static string Describe(ButtonFamily family) => family switch
        {
            ButtonFamily.Video => "Merge · Split · Convert video · Crop · Chapters",
            ButtonFamily.Audio => "Strip audio",
            ButtonFamily.Image => "GIF / WebP · Save frame · Thumbnails · Convert images · Resize images · Rotate images · Sort images · Image info",
            ButtonFamily.Other => "Every other button on the toolbar — timestamps, the modifiers, select all, the naming tags",
            _ => string.Empty,
        };

    /// <summary>The commands a family colours, by command key.</summary>
    static readonly Dictionary<string, ButtonFamily> Membership =
        new()
        {
            ["merge"] = ButtonFamily.Video,
            ["split"] = ButtonFamily.Video,
            ["convert"] = ButtonFamily.Video,
            ["crop"] = ButtonFamily.Video,
            ["export-chapters"] = ButtonFamily.Video,
            ["strip-audio"] = ButtonFamily.Audio,
            ["export-animation"] = ButtonFamily.Image,
            ["save-frame"] = ButtonFamily.Image,
            ["thumbnails"] = ButtonFamily.Image,
            ["convert-images"] = ButtonFamily.Image,
            ["resize-images"] = ButtonFamily.Image,
            ["rotate-images"] = ButtonFamily.Image,
            ["sort-images"] = ButtonFamily.Image,
            ["image-info"] = ButtonFamily.Image,
        };

    /// <summary>The family a command belongs to.</summary>
    public static ButtonFamily FamilyOf(string? key) => key is not null && Membership.TryGetValue(key, out ButtonFamily family) ? family : ButtonFamily.Other;

    /// <summary>The colour a family starts with — the theme's, for all of them but the plain one.</summary>
    public static string DefaultFor(ButtonFamily family) => family == ButtonFamily.Other ? NoColour : FollowTheme;

    /// <summary>
    /// The style key a family paints with — <c>{Family}Button</c> — or
    /// <see langword="null"/> for the plain family, which paints the ordinary button.
    /// </summary>
    public static string? StyleKeyOf(ButtonFamily family) => family == ButtonFamily.Other ? null : $"{family}Button";

    // ------------------------------------------------------------------
    // Applying
    // ------------------------------------------------------------------

    /// <summary>
    /// Sets every button's colour — the fill and its generated ink and edge.
    /// The ink is either <see cref="LightInk"/> or <see cref="DarkInk"/>,
    /// whichever prints more clearly against the fill (by WCAG contrast),
    /// and the edge is the same colour lifted or lowered a little by
    /// luminance so the fill is always outlined against it. An explicit
    /// colour does not depend on the theme — the same red is the same red on
    /// the dark theme and on the light one.
    /// </summary>
    public static void Apply(IReadOnlyDictionary<string, string> chosen, ThemePalette theme)
    {
        // Stored before the early return, so Reapply still uses these choices even when no
        // application resources were there to write to.
        Chosen = chosen;

        ResourceDictionary? resources = Application.Current?.Resources;
        if (resources is null) // no application means no window probably
        {
            return;
        }

        // Families holds all four enum values, so every family's three resource entries are
        // rewritten on each call, including families whose choice did not change.
        foreach (ButtonFamily family in Families)
        {
            Look look = Resolve(family, chosen, theme);
            // Resource names use the enum's own spelling, such as "VideoFill" or "ImageFill", not
            // the lower-case settings key or the display name.
            resources[$"{family}Fill"] = Frozen(look.Fill);
            resources[$"{family}Ink"] = Frozen(look.Ink);
            resources[$"{family}Edge"] = Frozen(look.Edge);
        }
    }

    /// <summary>The colours a family is painted with under the given theme.</summary>
    public static Look Resolve(ButtonFamily family, IReadOnlyDictionary<string, string>? chosen, ThemePalette theme)
    {
        // Choices are looked up under the lower-case key, such as "video", using whatever comparer
        // the caller's dictionary has.
        string? key = KeyOf(family);
        // With no entry, Other falls back to NoColour and the other three families to FollowTheme.
        string choice = chosen is not null && chosen.TryGetValue(key, out string? found) ? found : DefaultFor(family);

        // The neutral case takes fill, ink and edge from the theme as they are, so the
        // contrast-based ink and the luminance-based edge are not computed here.
        if (string.Equals(choice, NoColour, StringComparison.OrdinalIgnoreCase))
        {
            return new(theme.ControlBackground, theme.TextPrimary, theme.BorderBrush);
        }

        // An unusable value such as "red" or "#12" is not an error here; it quietly takes the
        // theme's colour, exactly as FollowTheme does.
        string fill = string.Equals(choice, FollowTheme, StringComparison.OrdinalIgnoreCase) || !IsColour(choice)
            ? ThemeColour(family, theme)
            : choice;
        return new(fill, InkFor(fill), EdgeFor(fill));
    }

    /// <summary>
    /// The default arm covers only enum values outside the four named ones.
    /// </summary>
    private static string ThemeColour(ButtonFamily family, ThemePalette theme) => family switch
        {
            ButtonFamily.Video => theme.OperationVideo,
            ButtonFamily.Audio => theme.OperationAudio,
            ButtonFamily.Image => theme.OperationImage,
            ButtonFamily.Other => theme.OperationOther,
            _ => theme.ControlBackground,
        };

    /// <summary>Whether the value is a colour the window can print as a brush.</summary>
    public static bool IsColour(string? value)
    {
        // The '#' test runs first, so colour names and other forms that ColorConverter might
        // accept are still rejected.
        if (string.IsNullOrWhiteSpace(value) || value[0] != '#')
        {
            return false;
        }

        try
        {
            // The converted value is discarded; only whether the conversion throws matters.
            _ = ColorConverter.ConvertFromString(value);
            return true;
        }
        catch
        {
            return false;
        }
    }

    // ------------------------------------------------------------------
    // The colours that are not the user's
    // ------------------------------------------------------------------

    /// <summary>
    /// The ink against a fill — whichever of white and near-black reads more
    /// clearly by WCAG contrast.
    /// </summary>
    public static string InkFor(string fill) => Contrast(fill, LightInk) >= Contrast(fill, DarkInk) ? LightInk : DarkInk;

    /// <summary>
    /// The colour a fill is outlined in — the same hue, lifted towards white
    /// on a dark fill and towards black on a light one, so the fill is always
    /// edged by something.
    /// </summary>
    private static string EdgeFor(string fill)
    {
        Color colour = Parse(fill);
        // 0.45 splits dark from light fills. For example, #0000FF has a luminance of about 0.07,
        // so it gets +40 per channel.
        int lift = Luminance(fill) < 0.45 ? 40 : -40;

        // Clamping keeps a channel that is already saturated in range. In the #0000FF example,
        // blue becomes 295 and is clamped to 255, giving #2828FF.
        byte Shift(byte value) => (byte)Math.Clamp(value + lift, 0, 255);

        // The edge is always a six-digit opaque colour, because any alpha in the fill is dropped.
        // A light fill such as #F0F0F0 gives #C8C8C8.
        return $"#{Shift(colour.R):X2}{Shift(colour.G):X2}{Shift(colour.B):X2}";
    }

    /// <summary>The WCAG contrast ratio between two colours, from their sRGB hex codes.</summary>
    public static double Contrast(string a, string b)
    {
        // Luminance ignores alpha, so a translucent fill is judged as if it were opaque.
        double la = Luminance(a), lb = Luminance(b);
        double high = Math.Max(la, lb), low = Math.Min(la, lb);
        // The +0.05 keeps black from producing a zero divisor. The ratio runs from 1 for equal
        // colours to 21 for white against black: 1.05 / 0.05.
        return (high + 0.05) / (low + 0.05);
    }

    /// <summary>The better of the two inks against a fill, as a contrast ratio.</summary>
    public static double BestInkContrast(string fill) => Math.Max(Contrast(fill, LightInk), Contrast(fill, DarkInk));

    /// <summary>The WCAG relative luminance of an sRGB colour — 0 (black) to 1 (white).</summary>
    private static double Luminance(string hex)
    {
        double Channel(byte value)
        {
            double v = value / 255.0;
            // This is the sRGB linearisation: a straight segment for very dark values and a 2.4
            // power curve above it. For example, 255 gives 1.0.
            return v <= 0.03928 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4);
        }

        Color c = Parse(hex);
        // The three weights add up to 1, so white scores 1, black scores 0, and green counts for
        // most of the brightness.
        return (0.2126 * Channel(c.R)) + (0.7152 * Channel(c.G)) + (0.0722 * Channel(c.B));
    }

    private static Color Parse(string hex)
    {
        try
        {
            return (Color)ColorConverter.ConvertFromString(hex);
        }
        catch
        {
            // An unparseable hex becomes gray, so luminance, contrast, edge and brush all still
            // produce a value instead of throwing.
            return Colors.Gray;
        }
    }

    /// <summary>A frozen brush for the colour — shareable across threads.</summary>
    private static SolidColorBrush Frozen(string hex)
    {
        SolidColorBrush brush = new(Parse(hex));
        // Once frozen, the brush cannot be changed, so a new colour is always published by
        // replacing the resource entry with a new brush.
        brush.Freeze();
        return brush;
    }

    /// <summary>The fill, label ink and edge a family is painted with.</summary>
    public sealed record Look(string Fill, string Ink, string Edge);
}
