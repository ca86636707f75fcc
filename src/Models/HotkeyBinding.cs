/*
 * One binding of an action: a keystroke with its modifiers, a mouse button, or nothing. It is kept in
 * the settings as one string ("Ctrl+Shift+K", "Mouse:XButton1", "" for none) that Parse reads back.
 */
using System.Windows.Input;

namespace MpcHcVideoEditor.Models;

public sealed record HotkeyBinding(HotkeyBinding.HotkeyKind Kind, Key? Key = null, ModifierKeys Modifiers = ModifierKeys.None, MouseButton? Button = null)
{
    public enum HotkeyKind { None, Keyboard, Mouse }

    public static HotkeyBinding None { get; } = new(HotkeyKind.None);

    private const string MousePrefix = "Mouse:";

    /// <summary>What the grid shows, and what two bindings are compared by.</summary>
    public string Display => Kind switch
    {
        HotkeyKind.Keyboard => string.Concat(ModifierNames().Select(m => m + "+")) + Key,
        HotkeyKind.Mouse => string.Concat(ModifierNames().Select(m => m + "+")) + "Mouse " + Button,
        _ => "",
    };

    public string ToSettingsString() => Kind == HotkeyKind.Mouse
        ? string.Concat(ModifierNames().Select(m => m + "+")) + MousePrefix + Button : Display;

    /// <summary>Reads a settings string; anything it cannot read is None.</summary>
    public static HotkeyBinding Parse(string? text)
    {
        var parts = (text ?? "").Split('+', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return None;
        var modifiers = ModifierKeys.None;
        foreach (var part in parts[..^1])
        {
            if (part.Equals("Ctrl", StringComparison.OrdinalIgnoreCase)) modifiers |= ModifierKeys.Control;
            else if (Enum.TryParse(part, true, out ModifierKeys modifier)) modifiers |= modifier;
            else return None;
        }
        string last = parts[^1];
        if (last.StartsWith(MousePrefix, StringComparison.OrdinalIgnoreCase))
            return Enum.TryParse(last[MousePrefix.Length..], true, out MouseButton button)
                ? new HotkeyBinding(HotkeyKind.Mouse, null, modifiers, button) : None;
        return Enum.TryParse(last, true, out Key key) && key != System.Windows.Input.Key.None
            ? new HotkeyBinding(HotkeyKind.Keyboard, key, modifiers) : None;
    }

    private IEnumerable<string> ModifierNames()
    {
        if (Modifiers.HasFlag(ModifierKeys.Control)) yield return "Ctrl";
        if (Modifiers.HasFlag(ModifierKeys.Shift)) yield return "Shift";
        if (Modifiers.HasFlag(ModifierKeys.Alt)) yield return "Alt";
        if (Modifiers.HasFlag(ModifierKeys.Windows)) yield return "Windows";
    }
}
