/*
 * Shared by the long file jobs (duplicates, bulk rename): the elapsed-time text beside their
 * progress line.
 */
namespace MpcHcVideoEditor.Services;

public static class JobProgress
{
    /// <summary>"0:07" under an hour, "1:02:07" from an hour on.</summary>
    public static string FormatElapsed(TimeSpan elapsed) => elapsed.TotalHours >= 1
        ? $"{(int)elapsed.TotalHours}:{elapsed.Minutes:D2}:{elapsed.Seconds:D2}"
        : $"{elapsed.Minutes}:{elapsed.Seconds:D2}";
}
