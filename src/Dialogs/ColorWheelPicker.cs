/*
 * Reads a colour setting's text as a colour. Only '#' forms count, the same rule ButtonColors.IsColour
 * keeps, so a swatch shows exactly where a setting holds a colour of its own.
 */
using System.Windows.Media;

namespace MpcHcVideoEditor.Dialogs
{
    /// <summary>The colour picker's reading of colour text.</summary>
    public static class ColorWheelPicker
    {
        /// <summary>Whether the text is a #RGB / #RRGGBB / #AARRGGBB colour, and which.</summary>
        public static bool TryParse(string? text, out Color value)
        {
            value = default;
            if (string.IsNullOrWhiteSpace(text) || text[0] != '#') return false;
            try
            {
                value = (Color)ColorConverter.ConvertFromString(text);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
