/*
 * Plain enums for the models. Each member's value is its declared position, starting at zero.
 */
namespace MpcHcVideoEditor.Models;

public enum MergeFileState
{
    Waiting,
    Preparing,
    Merged
}

public enum Rotation
{
    None,
    Clockwise,
    Counterclockwise,
    UpsideDown
}

public enum StatusLevel
{
    Normal,
    Ok,
    Working,
    Failed
}

public enum ToolbarItemKind
{
    Button,
    Spacer,
    Expander,
    RowBreak
}
