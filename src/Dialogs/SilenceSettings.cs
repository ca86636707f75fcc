/*
 * The silence-removal figures that RemoveSilencesDialog edits and FFmpegService cuts on.
 */
namespace MpcHcVideoEditor.Dialogs;

/// <summary>
/// The three figures the cut is made on. They go here rather than into a loose tuple so
/// figures passed in the wrong order do not compile.
/// </summary>
public readonly record struct SilenceSettings(
    double ThresholdDb,
    double MinSilenceSeconds,
    double PaddingSeconds)
{
    /// <summary>
    /// -30 dB, half a second and 0.15 s; these pass every check in Ok_Click, since twice 0.15 is
    /// 0.3, below 0.5.
    /// </summary>
    public static SilenceSettings Default => new(-30, 0.5, 0.15);
}
