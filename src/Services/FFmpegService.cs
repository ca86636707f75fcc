/*
 * Holds the watermark types that the dialog fills: a position enum and a positional record
 * carrying either a text or an image path.
 */
namespace MpcHcVideoEditor.Services;

/// <summary>
/// Opacity in WatermarkSpec is a fraction, so the dialog turns 70 percent into 0.7.
/// </summary>
public sealed class FFmpegService
{
    /// <summary>Where on the picture the watermark sits.</summary>
    public enum WatermarkPosition { TopLeft, TopRight, BottomLeft, BottomRight, Center }

    /// <summary>
    /// One watermark: either a text or an image, one position, its size and its transparency.
    ///
    /// The size is a share of the picture - the height for a text, the width for an image.
    /// </summary>
    public sealed record WatermarkSpec(
        string? Text, string? ImagePath, WatermarkPosition Position, double SizePercent, double Opacity);
}
