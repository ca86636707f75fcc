/*
 * Option sets for the services. Each is a plain enum without explicit values (but for the alias
 * FileCategory.Video), so members count from zero in declared order, and reordering them changes
 * their numeric values.
 */
namespace MpcHcVideoEditor.Services;

public enum ButtonFamily
{
    Plain,
    Video,
    Audio,
    Image,
    Other
}

public enum CleanupMode
{
    Never,
    Ask,
    Always
}

public enum CollisionPolicy
{
    Ask,
    Increment,
    Overwrite
}

public enum DetectionMode
{
    Silence,
    BlackFrames,
    SceneChanges
}

public enum DuplicateKind
{
    Identical,
    NearIdentical,
    SameFootage,
    SameName,
    IdenticalContent,
    SameSize
}

public enum EncodingQuality
{
    Fast,
    Balanced,
    High
}

public enum FileCategory
{
    Images,
    Videos,
    Audio,
    Documents,
    Applications,
    Executables,
    Archives,
    Other,
    /// <summary>Another name for Videos.</summary>
    Video = Videos
}

/// <summary>
/// Declared in a different order from FFmpegService.WatermarkPosition, so the numbers don't match:
/// TopRight is 0 here but 1 there, and TopLeft is 1 here but 0 there.
/// </summary>
public enum OverlayCorner
{
    TopRight,
    TopLeft,
    BottomRight,
    BottomLeft
}

public enum PlaylistEntryStatus
{
    Present,
    Missing,
    Unknown
}

public enum PollSpeed
{
    Responsive,
    Balanced,
    Light
}

public enum RunMode
{
    Application,
    SystemTray
}

public enum SeekbarBracketStyle
{
    Classic,
    Lines,
    Chevrons,
    None
}

public enum StoryboardLayout
{
    Cards,
    ContactSheet,
    Detail,
    Filmstrip
}

public enum UpdateCheckStatus
{
    UpdateAvailable,
    UpToDate,
    Failed
}

public enum VideoEncoder
{
    Software,
    Nvenc,
    QuickSync,
    Amf
}

public enum WordMatchMode
{
    Precise,
    Variant,
    Irregular
}
