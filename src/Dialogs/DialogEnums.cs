/*
 * Enums for the dialogs. StripAudioOutputs is a flag set in which Both equals Audio | SilentVideo
 * (1 | 2 = 3).
 */
namespace MpcHcVideoEditor.Dialogs;

public enum AdvancedKind
{
    Text,
    List,
    Flag,
    Folder,
    Hotkey,
    Color,
    Choice
}

public enum ConflictResult
{
    Overwrite,
    Increment,
    Rename,
    Cancel
}

[Flags]
public enum StripAudioOutputs
{
    None = 0,
    Audio = 1,
    SilentVideo = 2,
    Both = 3
}
