/*
 * Builds the message explaining why a binding is refused, or null when nothing clashes: Owner
 * checks the fixed undo and redo keystrokes, and UsedBy checks other actions' saved bindings.
 */
using System.Windows;
using System.Windows.Input;
using MpcHcVideoEditor.Models;

namespace MpcHcVideoEditor.Helpers
{
    /// Why an action's binding would be refused.
    internal static class BindingClash
    {
        private static readonly (ModifierKeys Modifiers, Key Key, string Name)[] Reserved = [
            (ModifierKeys.Control, Key.Z, "undo"),
            (ModifierKeys.Control, Key.Y, "redo")
        ];
        public static string? Owner(HotkeyBinding binding)
        {
            if (binding.Kind != HotkeyBinding.HotkeyKind.Keyboard || binding.Key is not { } key) return null;
            foreach (var (modifiers, reservedKey, name) in Reserved)
                if (key == reservedKey && binding.Modifiers == modifiers) return $"{binding.Display} is {name}.";
            return null;
        }
        /// What already uses the keystroke — a shortcut or a key; mouse actions share nothing.
        public static string? UsedBy(HotkeyBinding binding, IReadOnlyDictionary<string, string> keybindings, string? skip = null)
        {
            if (binding.Kind == HotkeyBinding.HotkeyKind.Mouse) return null;
            foreach (var (id, hotkey) in keybindings)
                if (id == skip || HotkeyBinding.Parse(hotkey).Display != binding.Display) continue;
                else return $"{binding.Display} is already used by “{BindableActions.ById(id)?.Name ?? id}”.";
            return null;
        }
    }
}
