/*
 * Checks that SettingsService saves choices to a JSON file and reads them back, falling back to
 * defaults when the file is missing or unreadable. Also checks that HotkeyBinding parses and
 * prints key and mouse bindings. BindingClash must refuse a binding that undo, redo or another
 * action already holds.
 */
using MpcHcVideoEditor.Helpers;
using MpcHcVideoEditor.Models;
using MpcHcVideoEditor.Services;
using Xunit;

namespace MpcHcVideoEditor.Tests;

public sealed class SettingsTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("settings").FullName;
    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void ChoicesAreFoundAgainAfterARestart()
    {
        // The file sits in a folder that does not exist yet, so Save has to create it.
        var path = Path.Combine(_folder, "sub", "settings.json");
        var settings = new SettingsService(path);
        settings.Current.Keybindings["TogglePause"] = HotkeyBinding.Parse("Ctrl+Shift+K").ToSettingsString();
        settings.Current.Keybindings["QuickSaveLast"] = "Mouse:XButton1";
        settings.Current.Hotkey = HotkeyBinding.Parse("Alt+F5");
        settings.Current.ButtonColors["video"] = "#AA0000";
        settings.Current.SeekbarBracketStyle = SeekbarBracketStyle.Chevrons;
        settings.Current.SeekbarOpacity = 0.8;
        settings.Current.ShowSeekbar = false;
        settings.Current.StatusbarColor = "#102030";
        settings.Current.BackgroundImageSource = "folder";
        settings.Current.Toolbar = [new(ToolbarItemKind.Button, "StripAudio", "strip-audio"), new(ToolbarItemKind.Expander)];
        settings.Current.RotateImagesBy = ImageConversionService.RotateBy.Half;
        settings.Save();

        // A second service on the same path reads what the first one saved.
        var again = new SettingsService(path).Current;

        Assert.Equal("Ctrl+Shift+K", again.Keybindings["TogglePause"]);
        Assert.Equal(HotkeyBinding.HotkeyKind.Mouse, HotkeyBinding.Parse(again.Keybindings["QuickSaveLast"]).Kind);
        Assert.Equal(HotkeyBinding.Parse("Alt+F5"), again.Hotkey);
        Assert.Equal("#AA0000", again.ButtonColors["video"]);
        Assert.Equal((SeekbarBracketStyle.Chevrons, 0.8, false), (again.SeekbarBracketStyle, again.SeekbarOpacity, again.ShowSeekbar));
        Assert.Equal(("#102030", "folder"), (again.StatusbarColor, again.BackgroundImageSource));
        // The toolbar items compare as records, one by one.
        Assert.Equal(settings.Current.Toolbar, again.Toolbar);
        Assert.Equal(ImageConversionService.RotateBy.Half, again.RotateImagesBy);
    }

    [Fact]
    public void AMissingOrUnreadableFileGivesTheDefaults()
    {
        var broken = Path.Combine(_folder, "broken.json");
        File.WriteAllText(broken, "{ not json");

        // A missing file and one with bad JSON give the same defaults: seekbar shown at 0.5
        // opacity, status bar colour theme, no key bindings and no hotkey.
        foreach (var path in new[] { Path.Combine(_folder, "none.json"), broken })
        {
            var settings = new SettingsService(path).Current;
            Assert.Equal((true, 0.5, "theme"), (settings.ShowSeekbar, settings.SeekbarOpacity, settings.StatusbarColor));
            Assert.Empty(settings.Keybindings);
            Assert.Equal(HotkeyBinding.None, settings.Hotkey);
        }
    }

    [Fact]
    public void AHotkeyReadsBackAsItWasWrittenAndAnythingElseAsNone()
    {
        foreach (var text in new[] { "Ctrl+Shift+K", "Alt+F5", "Space", "Ctrl+Mouse:XButton2" })
            Assert.Equal(text, HotkeyBinding.Parse(text).ToSettingsString());
        // Parsing ignores spaces and letter case; Display writes modifiers in a fixed order and
        // shows the mouse prefix with a space.
        Assert.Equal("Ctrl+Alt+F5", HotkeyBinding.Parse(" ctrl + alt + f5 ").Display);
        Assert.Equal("Ctrl+Mouse XButton2", HotkeyBinding.Parse("Ctrl+Mouse:XButton2").Display);
        // Empty or null text, a dangling +, an unknown modifier, key or mouse button, and the word
        // None all read as None.
        foreach (var text in new[] { "", null, "Ctrl+", "Hyper+K", "Ctrl+Nothing", "Mouse:Wheel", "None" })
            Assert.Equal(HotkeyBinding.None, HotkeyBinding.Parse(text));
    }

    [Fact]
    public void ABindingClashesWithUndoRedoAndWithAnotherActionsKeyButNotItsOwnOrAMouseButton()
    {
        // Ctrl+K belongs to TogglePause and the first mouse side button to QuickSaveLast.
        var saved = new Dictionary<string, string> { ["TogglePause"] = "Ctrl+K", ["QuickSaveLast"] = "Mouse:XButton1" };

        Assert.Equal("Ctrl+Z is undo.", BindingClash.Owner(HotkeyBinding.Parse("Ctrl+Z")));
        Assert.Equal("Ctrl+Y is redo.", BindingClash.Owner(HotkeyBinding.Parse("Ctrl+Y")));
        Assert.Null(BindingClash.Owner(HotkeyBinding.Parse("Ctrl+Shift+Z")));
        Assert.Equal($"Ctrl+K is already used by “{BindableActions.ById("TogglePause")!.Name}”.",
            BindingClash.UsedBy(HotkeyBinding.Parse("ctrl+k"), saved, "SelectAll"));
        // No clash arises with the action's own key, with a mouse button even if it is already
        // saved, or with a key nobody holds when no action is given.
        Assert.Null(BindingClash.UsedBy(HotkeyBinding.Parse("Ctrl+K"), saved, "TogglePause"));
        Assert.Null(BindingClash.UsedBy(HotkeyBinding.Parse("Mouse:XButton1"), saved, "SelectAll"));
        Assert.Null(BindingClash.UsedBy(HotkeyBinding.Parse("Shift+K"), saved));
    }
}
