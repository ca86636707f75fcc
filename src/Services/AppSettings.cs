/*
 * Holds extra settings as a plain bag of properties with default values. Nothing here checks or
 * limits what is assigned.
 */
using MpcHcVideoEditor.Models;

namespace MpcHcVideoEditor.Services
{
    /// <summary>
    /// Extra settings, each starting at the value a fresh install gets.
    /// </summary>
    public sealed class AppSettings
    {
        /// <summary>
        /// Defaults to false.
        /// </summary>
        public bool      BlockHotkeyInPlayer { get; set; }

        /// <summary>
        /// Folder paths start as empty strings rather than null.
        /// </summary>
        public string SaveToFolder  { get; set; } = "";

        public string QuickSaveFolder { get; set; } = "";

        public string PlaylistFolder { get; set; } = "";

        /// <summary>
        /// The hotkey starts as HotkeyBinding.None.
        /// </summary>
        public HotkeyBinding Hotkey { get; set; } = HotkeyBinding.None;

        /// <summary>Action id → its binding's settings string; none at first.</summary>
        public System.Collections.Generic.Dictionary<string, string> Keybindings { get; set; } = new();

        public bool ShowToolbar { get; set; } = true;
        public System.Collections.Generic.List<ToolbarItem> Toolbar { get; set; } = new()
        {
            new(ToolbarItemKind.Button, "MergeSelected", "merge"), new(ToolbarItemKind.Button, "ConvertFiles", "convert"),
            new(ToolbarItemKind.Button, "StripAudio", "strip-audio"), new(ToolbarItemKind.Button, "ExportAnimation", "export-animation"),
            new(ToolbarItemKind.Button, "RotateImages", "rotate-images"), new(ToolbarItemKind.Button, "SortImages", "sort-images"),
            new(ToolbarItemKind.Expander), new(ToolbarItemKind.Button, "OpenSettings"),
        };

        // --- the way the clips are viewed, and what the seek bar is painted in -----

        /// <summary>How the clip list is shown; "list" by default.</summary>
        public string View { get; set; } = "list";

        // Each part of the seek bar can be given a colour of its own. "theme" means
        // the theme's colour and is what a fresh install gets.
        public string SeekbarColor       { get; set; } = "theme";
        /// <summary>
        /// "theme" is the same word the seek-bar dialog's Reset writes and that its Resolve treats
        /// as following the theme.
        /// </summary>
        public string SeekbarBorderColor { get; set; } = "theme";
        public string SeekbarTrackColor  { get; set; } = "theme";
        public string SeekbarMarkColor   { get; set; } = "theme";
        public string SeekbarPlayheadColor { get; set; } = "theme";
        public string SeekbarWaveformColor { get; set; } = "theme";
        public SeekbarBracketStyle SeekbarBracketStyle { get; set; } = SeekbarBracketStyle.Classic;
        public double SeekbarOpacity { get; set; } = 0.5;
        public bool SeekbarBarEnabled { get; set; } = true;
        public bool ShowSeekbar { get; set; } = true;

        public bool ShowStatusbar { get; set; } = true;
        /// <summary>
        /// The two heights default to 160 and 30. The status bar, its clock and its flash start on.
        /// </summary>
        public double ConsoleLogHeight { get; set; } = 160;
        public bool ConsoleLogTimes { get; set; } = true;
        public bool ShowStatusbarClock { get; set; } = true;
        public bool StatusbarFlash { get; set; } = true;
        public double StatusbarHeight { get; set; } = 30;

        public string StatusbarColor { get; set; } = "theme";
        public string StatusbarTextColor { get; set; } = "theme";
        public string ConsoleLogColor { get; set; } = "theme";
        public string ConsoleLogTextColor { get; set; } = "theme";
        /// <summary>
        /// Starts as an empty dictionary, not null.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> ButtonColors { get; set; } = new();
        public string BackgroundImage { get; set; } = "";
        public string BackgroundImageFolder { get; set; } = "";
        public string BackgroundImageSource { get; set; } = "image";
        /// <summary>
        /// The three numeric background settings default to 0.
        /// </summary>
        public double BackgroundImageStrength { get; set; }
        public double BackgroundImageBlur { get; set; }
        public double BackgroundImageTint { get; set; }
        public string BookmarkTextColor { get; set; } = "theme";
        /// <summary>
        /// Off by default, while ShowStatusbar defaults to on.
        /// </summary>
        public bool ShowConsoleLog { get; set; }
        /// <summary>
        /// The player executable a video is opened with; its usual install path at first.
        /// </summary>
        public string PlayerPath { get; set; } = @"C:\Program Files\MPC-HC\mpc-hc64.exe";
        /// <summary>
        /// The player's web-interface port; 0, the default, reads it from the player's own settings.
        /// </summary>
        public int WebInterfacePort { get; set; }
        /// <summary>
        /// The folder holding ffmpeg and ffprobe; empty, the default, finds them on PATH.
        /// </summary>
        public string FFmpegFolder { get; set; } = "";
        /// <summary>
        /// The processing order reads each clip with its bookmark's label, not only its number.
        /// </summary>
        public bool ProcessingOrderNames { get; set; } = true;
        /// <summary>
        /// Where the update check reads the latest release. Starts at the stand-in release server
        /// (stubs/release_server.py) on this machine until the real releases address is known.
        /// </summary>
        public string ReleasesUrl { get; set; } = "http://127.0.0.1:8790/releases/latest";

        // --- bulk rename: the words dialog's blacklist and rules, and whether a scan uses them ---

        /// <summary>No blacklisted words, no rules, precise non-regex matching, rules off.</summary>
        public System.Collections.Generic.List<string> RenameBlacklist { get; set; } = new();
        public WordMatchMode RenameWordMatchMode { get; set; } = WordMatchMode.Precise;
        public bool RenameWordsAreRegex { get; set; }
        public WordMatchMode RenameBlacklistMatchMode { get; set; } = WordMatchMode.Precise;
        public bool RenameBlacklistIsRegex { get; set; }
        public System.Collections.Generic.List<RenameRule> RenameRules { get; set; } = new();
        public bool RenameUseCustomRules { get; set; }
        public ImageConversionService.RotateBy RotateImagesBy { get; set; } = ImageConversionService.RotateBy.Right;
    }
}
