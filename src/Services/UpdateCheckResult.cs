/*
 * Bundles one update check's outcome; the nullable fields may be empty depending on status.
 */
namespace MpcHcVideoEditor.Services
{
    public sealed record UpdateCheckResult(
        UpdateCheckStatus Status,
        string? LatestVersion,
        string? ReleaseUrl,
        string? Error,
        IReadOnlyList<string> Highlights);
}
