/*
 * Loads the settings from one JSON file at start and writes them back on Save. A missing or
 * unreadable file gives the defaults of a fresh install.
 */
using System.IO;
using System.Text.Json;
using MpcHcVideoEditor.Helpers;
using MpcHcVideoEditor.Models;

namespace MpcHcVideoEditor.Services;

public sealed class SettingsService
{
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        Converters = { new HotkeyBindingJsonConverter() },
    };

    public string FilePath { get; }
    public AppSettings Current { get; private set; } = new();

    public SettingsService(string? filePath = null)
    {
        FilePath = filePath ?? Path.Combine(PortablePaths.AppFolder, "settings.json");
        try
        {
            if (File.Exists(FilePath))
                Current = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath), Options) ?? new();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            Diagnostics.Swallowed("Settings.Load", ex);
        }
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(Current, Options));
    }
}
