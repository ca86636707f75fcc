/*
 * Sorts a file into a FileCategory by its extension, and names the folder each category is filed
 * into. Programs and installers share one folder. MediaKind names the category the picture tools
 * ask for.
 */
using System.IO;

namespace MpcHcVideoEditor.Services;

public static class FileCategories
{
    /// <summary>Every category, in the enum's order.</summary>
    public static IReadOnlyList<FileCategory> All { get; } =
    [
        FileCategory.Images, FileCategory.Videos, FileCategory.Audio, FileCategory.Documents,
        FileCategory.Applications, FileCategory.Executables, FileCategory.Archives, FileCategory.Other
    ];

    /// <summary>The category of a file, by its extension; case is ignored.</summary>
    public static FileCategory Of(string path) => Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".jpg" or ".jpeg" or ".png" or ".gif" or ".bmp" or ".webp" or ".tif" or ".tiff" or ".heic" => FileCategory.Images,
        ".mp4" or ".mkv" or ".mov" or ".avi" or ".wmv" or ".mpg" or ".mpeg" or ".webm" or ".m4v" or ".ts" => FileCategory.Videos,
        ".mp3" or ".wav" or ".flac" or ".aac" or ".m4a" or ".ogg" or ".opus" or ".wma" => FileCategory.Audio,
        ".pdf" or ".doc" or ".docx" or ".txt" or ".rtf" or ".odt" or ".xls" or ".xlsx" or ".ppt" or ".pptx" or ".md" => FileCategory.Documents,
        ".msi" or ".msix" or ".appx" or ".apk" => FileCategory.Applications,
        ".exe" or ".bat" or ".cmd" or ".com" or ".ps1" => FileCategory.Executables,
        ".zip" or ".rar" or ".7z" or ".tar" or ".gz" => FileCategory.Archives,
        _ => FileCategory.Other,
    };

    /// <summary>The folder a category is filed into.</summary>
    public static string FolderName(FileCategory category) => category switch
    {
        FileCategory.Images => "Images",
        FileCategory.Videos => "Videos",
        FileCategory.Audio => "Audio",
        FileCategory.Documents => "Documents",
        FileCategory.Applications or FileCategory.Executables => "Programs",
        FileCategory.Archives => "Archives",
        _ => "Other",
    };
}

/// <summary>The category the picture tools look for.</summary>
public static class MediaKind
{
    public const FileCategory Image = FileCategory.Images;
}
