/*
 * Finds the player's web-server settings, trying ini files beside a given executable before the
 * current user's registry, and returns the first source that yields a numeric port, or null when
 * none does. Only the [Settings] section of an ini file is parsed, and a file without a numeric
 * WebServerPort is passed over like a missing one. Each call reads afresh, and nothing is cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace MpcHcVideoEditor.Helpers;

public sealed record MpcHcWebConfig(bool Enabled, int Port, bool LocalhostOnly, string Source);

/// <summary>
/// Reads the MPC-HC web-interface settings the same way the player does: from the ini
/// file sitting next to mpc-hc.exe when one exists (portable), falling back to the
/// registry, and never assuming the default port.
/// </summary>
public static class MpcHcConfig
{
    /// <summary>
    /// Order is precedence: the first subkey holding an integer WebServerPort wins, even if a later
    /// one also has settings.
    /// </summary>
    static readonly string[] RegistryPaths =
    {
        @"Software\MPC-HC\MPC-HC\Settings",
        @"Software\MPC-BE\Settings",
        @"Software\Gabest\Media Player Classic\Settings",
    };

    public static MpcHcWebConfig? Detect(string? playerExePath = null)
        => FromPortableIni(playerExePath) ?? FromRegistry();

    static MpcHcWebConfig? FromPortableIni(string? playerExePath)
    {
        if (string.IsNullOrWhiteSpace(playerExePath)) return null;
        try
        {
            var dir = Path.GetDirectoryName(playerExePath);
            if (string.IsNullOrEmpty(dir)) return null;

            // The first name follows the executable, so mpc-hc64.exe yields mpc-hc64.ini, which
            // repeats a fixed entry. The Distinct below drops such repeats before any file is
            // read.
            var candidates = new[]
            {
                Path.Combine(dir, Path.GetFileNameWithoutExtension(playerExePath) + ".ini"),
                Path.Combine(dir, "mpc-hc64.ini"),
                Path.Combine(dir, "mpc-hc.ini"),
                Path.Combine(dir, "mpc-be64.ini"),
                Path.Combine(dir, "mpc-be.ini"),
            };
            foreach (var path in candidates.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                if (!File.Exists(path)) continue;
                var settings = ReadIniSection(path, "Settings");
                if (settings.TryGetValue("WebServerPort", out var port) && int.TryParse(port, out var p))
                {
                    // Enabled is true only for the exact text 1, while a missing
                    // WebServerLocalhostOnly counts as 1, so LocalhostOnly defaults to true.
                    return new MpcHcWebConfig(
                        Enabled: settings.GetValueOrDefault("EnableWebServer") == "1",
                        Port: p,
                        LocalhostOnly: settings.GetValueOrDefault("WebServerLocalhostOnly", "1") == "1",
                        Source: Path.GetFileName(path));
                }
            }
        }
        catch { /* fall through to the registry */ }
        return null;
    }

    static MpcHcWebConfig? FromRegistry()
    {
        foreach (var sub in RegistryPaths)
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(sub);
                // A missing subkey, a missing value, or one stored as text rather than a DWORD all
                // fail the int pattern, so the next subkey is tried.
                if (key?.GetValue("WebServerPort") is not int port) continue;
                return new MpcHcWebConfig(
                    Enabled: (key.GetValue("EnableWebServer") as int? ?? 0) != 0,
                    Port: port,
                    LocalhostOnly: (key.GetValue("WebServerLocalhostOnly") as int? ?? 1) != 0,
                    Source: @"HKCU\" + sub);
            }
            catch { }
        }
        return null;
    }

    /// <summary>
    /// Keys compare case-insensitively, lines outside the section are ignored, and a repeated key
    /// keeps its last value.
    /// </summary>
    static Dictionary<string, string> ReadIniSection(string path, string section)
    {
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        bool inSection = false;
        foreach (var raw in File.ReadAllLines(path))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line[0] == ';' || line[0] == '#') continue;
            if (line[0] == '[' && line[^1] == ']')
            {
                inSection = string.Equals(line[1..^1].Trim(), section, StringComparison.OrdinalIgnoreCase);
                continue;
            }
            if (!inSection) continue;
            var eq = line.IndexOf('=');
            // A line with no '=' or with an empty key, such as =5, is skipped. WebServerPort =
            // 13579 becomes key WebServerPort and value 13579.
            if (eq <= 0) continue;
            values[line[..eq].Trim()] = line[(eq + 1)..].Trim();
        }
        return values;
    }
}
