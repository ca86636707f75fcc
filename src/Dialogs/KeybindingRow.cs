/*
 * Wraps one bindable action as a grid row, computing its display text from the binding and capture
 * state and raising a change notification for each derived property that one of its setters
 * affects.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using MpcHcVideoEditor.Models;

namespace MpcHcVideoEditor.Dialogs;

/// <summary>One row of the bindings grid.</summary>
public sealed class KeybindingRow : INotifyPropertyChanged
{
    public required BindableAction Action { get; init; }
    public string Name => Action.Name;
    public string Group => Action.Group;
    public required bool ShowsGroup { get; init; }

    private HotkeyBinding _binding = HotkeyBinding.None;
    /// <summary>
    /// Shown, HasBinding and IsMouse are computed from the binding, so each must be notified here
    /// as well, or its column would keep the old value.
    /// </summary>
    public HotkeyBinding Binding { get => _binding; set { _binding = value; Changed(); Changed(nameof(Shown)); Changed(nameof(HasBinding)); Changed(nameof(IsMouse)); } }

    public bool HasBinding => Binding.Kind != HotkeyBinding.HotkeyKind.None;
    public bool IsMouse => Binding.Kind == HotkeyBinding.HotkeyKind.Mouse;

    private bool _isGlobal;
    public bool IsGlobal { get => _isGlobal; set { _isGlobal = value; Changed(); } }

    private bool _capturing;
    /// <summary>
    /// Capturing also changes the Shown text, so that property is notified too.
    /// </summary>
    public bool Capturing { get => _capturing; set { _capturing = value; Changed(); Changed(nameof(Shown)); } }

    /// <summary>
    /// Capturing takes priority: a bound row being captured shows the prompt; otherwise a binding
    /// of kind None shows "(not set)".
    /// </summary>
    public string Shown => Capturing ? "press a key…" : (HasBinding ? Binding.Display : "(not set)");

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// CallerMemberName supplies the calling setter's property name when Changed() is called
    /// without an argument.
    /// </summary>
    private void Changed([CallerMemberName] string? name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
