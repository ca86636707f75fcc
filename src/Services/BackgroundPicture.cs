/*
 * Says which picture goes behind the main window. With the source "folder" it is one picture from
 * that folder, picked at random and kept until Reshuffle; otherwise it is the one chosen picture.
 * An empty string means no picture.
 */
using System;
using System.IO;
using System.Linq;

namespace MpcHcVideoEditor.Services;

public static class BackgroundPicture
{
    private static readonly string[] Extensions = [".jpg", ".jpeg", ".png", ".bmp", ".webp", ".gif", ".tif", ".tiff"];

    private static string? _picked, _pickedFrom;

    public static string For(AppSettings settings)
    {
        if (!string.Equals(settings.BackgroundImageSource, "folder", StringComparison.OrdinalIgnoreCase))
            return File.Exists(settings.BackgroundImage) ? settings.BackgroundImage : "";
        var folder = settings.BackgroundImageFolder;
        if (_picked is not null && _pickedFrom == folder) return _picked;
        var pictures = Directory.Exists(folder)
            ? Directory.EnumerateFiles(folder).Where(f => Extensions.Contains(Path.GetExtension(f).ToLowerInvariant())).ToArray()
            : [];
        _pickedFrom = folder;
        _picked = pictures.Length == 0 ? "" : pictures[Random.Shared.Next(pictures.Length)];
        return _picked;
    }

    /// <summary>Forgets the folder's pick, so the next <see cref="For"/> draws again.</summary>
    public static void Reshuffle() => _picked = null;
}
