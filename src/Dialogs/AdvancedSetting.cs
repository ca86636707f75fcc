/*
 * Wraps one Advanced setting for data binding. A read delegate fills a cached Value, and a write
 * delegate takes new text. Setting Value raises PropertyChanged for it and for every computed
 * property derived from it. Kind comes from whether choices were passed, but an object initializer
 * can replace it. Write does not update Value, so Refresh is what brings a written value back into
 * view. Capturing and Pending override what Shown displays.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using MpcHcVideoEditor.Models;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs
{
    /// <summary>One choice an Advanced setting offers, shown by its label.</summary>
    public sealed record AdvancedChoice(string Key, string Label)
    {
        /// <summary>
        /// A control that displays items through ToString shows the label rather than the key.
        /// </summary>
        public override string ToString() => Label;
    }

    /// <summary>
    /// One editable setting in the Advanced list, read through one delegate and
    /// written back through another.
    /// </summary>
    public sealed class AdvancedSetting : INotifyPropertyChanged
    {
        public AdvancedSetting(string name, string accepts, Func<string> read, Func<string, bool> write,
            IReadOnlyList<AdvancedChoice> choices = null, Func<string, bool> allows = null)
        {
            Name = name;
            Accepts = accepts;
            Choices = choices;
            _allows = allows;
            // An initializer can still replace Kind, but it runs after this constructor. The
            // Refresh below therefore sees the Kind chosen here.
            Kind = choices is null ? AdvancedKind.Text : AdvancedKind.Choice;
            _read = read;
            _write = write;
            // Runs before any initializer or subscriber exists, so its notifications reach no one.
            Refresh();
        }

        private readonly Func<string> _read;
        private readonly Func<string, bool> _write;
        private readonly Func<string, bool> _allows;

        public string Name { get; }
        public string Accepts { get; }
        public IReadOnlyList<AdvancedChoice> Choices { get; }
        public AdvancedKind Kind { get; init; }

        /// <summary>
        /// A swatch of the value, for a colour setting whose value parses as a colour;
        /// null otherwise.
        /// </summary>
        public Brush Swatch => Kind == AdvancedKind.Color && ColorWheelPicker.TryParse(Value, out var value)
            ? new SolidColorBrush(value) : null;

        /// <summary>
        /// The three ways a colour setting can be set: follow the theme, no colour,
        /// or a colour of its own.
        /// </summary>
        public static IReadOnlyList<AdvancedChoice> ColourModes { get; } = new[]
        {
            new AdvancedChoice(ModeTheme, "Follow theme"),
            new AdvancedChoice(ModeNone, "No colour"),
            new AdvancedChoice(ModeCustom, "Custom"),
        };

        public const string ModeTheme = "theme", ModeNone = "none", ModeCustom = "custom";

        /// <summary>
        /// Which of the three a value stands for: a colour of its own, none at all, or
        /// otherwise the theme's.
        /// </summary>
        public string Mode => ButtonColors.IsColour(Value) ? ModeCustom
            : string.Equals(Value, ModeNone, StringComparison.OrdinalIgnoreCase) ? ModeNone : ModeTheme;

        /// <summary>Whether the value is a colour of its own.</summary>
        public bool IsCustom => Mode == ModeCustom;

        /// <summary>The theme's colour for this setting, where it has one.</summary>
        public Func<string> ThemeColour { get; init; }

        /// <summary>The last custom colour chosen.</summary>
        public string LastCustom { get; set; }

        private bool _capturing;
        public bool Capturing
        {
            get => _capturing;
            set { _capturing = value; Notify(nameof(Capturing)); Notify(nameof(Shown)); }
        }

        private string _pending;
        public string Pending
        {
            get => _pending;
            set { _pending = value; Notify(nameof(Pending)); Notify(nameof(Shown)); Notify(nameof(CanApply)); }
        }

        /// <summary>
        /// Null means nothing is pending. An empty string still counts as pending.
        /// </summary>
        public bool CanApply => _pending is not null;

        /// <summary>
        /// Precedence: the capture prompt, then the pending text, then "(not set)" for an empty
        /// hotkey, else Value. For example, a hotkey with Value "" and no pending text shows "(not
        /// set)".
        /// </summary>
        public string Shown => _capturing ? "Press a key or mouse button…"
            : _pending ?? (Kind == AdvancedKind.Hotkey && Value.Length == 0 ? "(not set)" : Value);

        /// <summary>
        /// Starts empty, so a first read that returns "" raises no notifications.
        /// </summary>
        private string _value = "";
        public string Value
        {
            get => _value;
            private set
            {
                // An unchanged value raises nothing.
                if (_value == value) return;
                _value = value;
                // These computed properties derive from Value, so bindings must hear that each may
                // have changed.
                Notify(nameof(Value)); Notify(nameof(Swatch)); Notify(nameof(Mode)); Notify(nameof(IsCustom)); Notify(nameof(Shown));
            }
        }

        /// <summary>Whether the box accepts this text.</summary>
        public bool Allows(string text) => _allows is null || _allows(text);

        /// <summary>True where the box takes any text at all.</summary>
        public bool TakesAnyText => _allows is null;

        /// <summary>
        /// Reads and writes whether the setting is kept globally, where the setting
        /// has that choice.
        /// </summary>
        public Func<bool> ReadGlobal { get; init; }
        public Func<bool, bool> WriteGlobal { get; init; }
        /// <summary>
        /// The keys match GlobalValue's "1" and "0", so a choice control bound by key selects the
        /// matching entry.
        /// </summary>
        public static IReadOnlyList<AdvancedChoice> GlobalChoices { get; } =
            new[] { new AdvancedChoice("1", "1"), new AdvancedChoice("0", "0"), };

        /// <summary>True where the setting has a choice of where it is kept at all.</summary>
        public bool HasGlobe => ReadGlobal is not null;

        /// <summary>
        /// Calls ReadGlobal on every get and is false when there is none.
        /// </summary>
        public bool IsGlobal => ReadGlobal?.Invoke() ?? false;

        /// <summary>
        /// The choice, carried as the number the setting keeps on rather than as a
        /// word whose only job would be to be translated back.
        /// </summary>
        public string GlobalValue => IsGlobal ? "1" : "0";

        /// <summary>Repaints the global choice.</summary>
        public void RefreshGlobe()
        {
            // Only raises notifications. Bindings then re-fetch IsGlobal, which calls ReadGlobal
            // again.
            Notify(nameof(IsGlobal)); Notify(nameof(GlobalValue));
        }

        /// <summary>Takes the actual value again, for the window opening afresh.</summary>
        public void Refresh()
        {
            // Goes through the Value setter, so bindings only hear of the value when it actually
            // changed.
            Value = _read();
            RefreshGlobe();
        }

        /// <summary>Writes the trimmed text and reports whether it was written.</summary>
        public bool Write(string text)
        {
            // For example, "  F5 " is passed to the write delegate as "F5". Value is left as it
            // was; call Refresh to show what was stored.
            return _write(text.Trim());
        }

        /// <summary>
        /// With no subscribers, the null-conditional call does nothing.
        /// </summary>
        private void Notify(string name) => PropertyChanged?.Invoke(this, new(name));
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
