/*
 * The rule the seekbar's colour settings share: besides "theme" and a colour, a part can be set to
 * "none", the same word ButtonColors uses for no colour, and is then not drawn.
 */
namespace MpcHcVideoEditor.Services;

public static class SeekbarAppearance
{
    public static bool IsNone(string? setting) =>
        string.Equals(setting?.Trim(), ButtonColors.NoColour, System.StringComparison.OrdinalIgnoreCase);
}
