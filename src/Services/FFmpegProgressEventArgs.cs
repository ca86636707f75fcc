/*
 * Carries one progress update from an encoding run, with step counts, message text and the batch
 * item it concerns.
 */
using System.IO;

namespace MpcHcVideoEditor.Services;

public class FFmpegProgressEventArgs : EventArgs
{
    public int Current { get; init; }
    public int Total { get; init; }
    public string Message { get; init; } = "";
    public string? Detail { get; init; }
    /// <summary>Display name of the media this progress refers to (batch label).</summary>
    public string? File { get; init; }
    /// <summary>Batch item index (for routing to the right queue row state).</summary>
    public int? ItemIndex { get; init; }
    /// <summary>
    /// Casting before dividing avoids integer division: 3 of 4 gives 75, and a Total of 0 gives 0
    /// instead of dividing by zero.
    /// </summary>
    public double Percent => Total > 0 ? (double)Current / Total * 100 : 0;
}
