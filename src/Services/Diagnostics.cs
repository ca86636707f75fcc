/*
 * Records the exceptions that the app catches and carries on past, so the Diagnostics dialog can show
 * them. Only the newest entries are kept.
 */
namespace MpcHcVideoEditor.Services;

public static class Diagnostics
{
    private const int Capacity = 100;
    private static readonly Queue<string> Entries = new();

    public static bool HasEntries { get { lock (Entries) return Entries.Count > 0; } }

    public static void Swallowed(string where, Exception ex)
    {
        lock (Entries)
        {
            Entries.Enqueue($"{DateTime.Now:HH:mm:ss} {where}: {ex.GetType().Name}: {ex.Message}");
            if (Entries.Count > Capacity) Entries.Dequeue();
        }
    }

    public static string Report() { lock (Entries) return string.Join(Environment.NewLine, Entries); }
}
