/*
 * Holds a fixed catalogue of actions that a hotkey can be bound to, and finds an action
 * by its identifier. Each entry pairs a stable identifier with a display name and a group label.
 * The catalogue is built once, when the class is first used. Grouping is not a separate structure:
 * entries that share the same group text form a group, so a misspelt label would make a new group.
 */
using System.Collections.Generic;
using System.Linq;

namespace MpcHcVideoEditor.Models
{
    // A thing a hotkey can be bound to.
    public sealed record BindableAction(string Id, string Name, string Group);

    /// <summary>
    /// Only static members, so every caller sees the same single list, and the lookup below always
    /// searches that list.
    /// </summary>
    public static class BindableActions
    {
        /// <summary>
        /// Walks the list in order and returns the first entry whose Id matches exactly under
        /// ordinal comparison, or null when nothing matches. Case matters, so "selectall" finds
        /// nothing while "SelectAll" finds the Select all entry. A null id also gives null, because
        /// an ordinal comparison against a non-null Id is false. If two entries ever shared an Id,
        /// the earlier one would win. The search is linear, which suits a list of this size.
        /// </summary>
        public static BindableAction? ById(string id) =>
            All.FirstOrDefault(a => string.Equals(a.Id, id, System.StringComparison.Ordinal));

        /// <summary>
        /// Entries of each group sit next to each other, and the groups come in this order: While
        /// watching, Bookmarks, Operations, Clip effects, Files and tools, View, Playlists.
        /// Anything that reads the list in sequence gets them in that order. An Id should stay
        /// unchanged once in use, because the lookup above matches it exactly. The Name is only
        /// display text and can be reworded.
        /// </summary>
        public static IReadOnlyList<BindableAction> All { get; } = new BindableAction[]
        {
            // While watching.
            new("QuickSaveLast", "Quick save the last bookmark", "While watching"),
            new("UndoLastBookmark", "Undo the last bookmark", "While watching"),
            new("SplitAtPlayhead", "Split at the playhead", "While watching"),
            new("SaveCurrentFrame", "Save the current frame", "While watching"),
            new("BringEditorToFront", "Bring this window to the front", "While watching"),
            new("BringPlayerToFront", "Bring MPC-HC to the front", "While watching"),
            new("TogglePause", "Play / pause", "While watching"),

            // Everything else.
            new("SelectAll", "Select all", "Bookmarks"),
            new("SelectNone", "Select none", "Bookmarks"),
            new("ToggleSelectAll", "Toggle the selection", "Bookmarks"),
            new("DeleteSelected", "Delete the selected bookmarks", "Bookmarks"),
            new("UndoEdit", "Undo", "Bookmarks"),
            new("RedoEdit", "Redo", "Bookmarks"),
            new("SaveBookmarks", "Save the bookmarks file", "Bookmarks"),
            new("EnterTimeManual", "Enter a time or range", "Bookmarks"),
            new("EditBookmarks", "Edit bookmarks", "Bookmarks"),

            new("PlaySelected", "Play the selected bookmarks", "Bookmarks"),
            new("PlayAll", "Play all bookmarks", "Bookmarks"),
            new("DetectBookmarks", "Scan for bookmarks", "Bookmarks"),
            new("ScanEditPoints", "Mark bookmarks", "Bookmarks"),
            new("ExportCutList", "Export bookmarks", "Bookmarks"),
            new("ImportCutList", "Import bookmarks", "Bookmarks"),

            new("MergeSelected", "Merge", "Operations"),
            new("SplitSelected", "Split", "Operations"),
            new("ConvertFiles", "Convert to MP4", "Operations"),
            new("StripAudio", "Strip audio", "Operations"),
            new("RemoveSilences", "Remove silences", "Operations"),
            new("CompressToSize", "Compress to a size", "Operations"),
            new("ExportAnimation", "Export as GIF / WebP", "Operations"),
            new("SaveThumbnails", "Save thumbnails", "Operations"),
            new("ExportChapters", "Export chapters", "Operations"),
            new("AddWatermark", "Add a watermark", "Operations"),
            new("StripMetadata", "Strip metadata", "Operations"),

            new("CropSelected", "Crop", "Clip effects"),
            new("RotateSelected", "Rotate", "Clip effects"),
            new("ToggleFlip", "Flip", "Clip effects"),
            new("FadeIn", "Fade in", "Clip effects"),
            new("FadeOut", "Fade out", "Clip effects"),
            new("ToggleFade", "Fade both ends", "Clip effects"),
            new("ToggleMute", "Mute", "Clip effects"),

            new("OpenFile", "Open a video", "Files and tools"),
            new("OpenBookmarkFile", "Open a bookmarks file", "Files and tools"),
            new("RevealVideo", "Show the video in Explorer", "Files and tools"),
            new("FindDuplicates", "Find duplicates", "Files and tools"),
            new("BulkRename", "Rename files", "Files and tools"),
            new("OrganizeFiles", "Organize files", "Files and tools"),
            new("ConvertImages", "Convert images", "Files and tools"),
            new("ResizeImages", "Resize images", "Files and tools"),
            new("RotateImages", "Rotate images", "Files and tools"),
            new("SortImages", "Sort images", "Files and tools"),
            new("OpenSettings", "Settings", "Files and tools"),

            new("ShowFullView", "Show the full view", "View"),
            new("ToggleSeekbar", "Show or hide the seekbar", "View"),
            new("ToggleToolbar", "Show or hide the toolbar", "View"),
            new("ShowListView", "List", "View"),
            new("ShowSlidesView", "Slides", "View"),
            new("ShowCompactView", "Compact", "View"),
            new("ShowFilmView", "Film", "View"),
            new("ShowDetailedView", "Detailed", "View"),

            new("LoadPlaylistFile", "Load a playlist", "Playlists"),
            new("AddCurrentToPlaylist", "Add the current video", "Playlists"),
        };
    }
}
