/*
 * The Settings window. Keys lists every bindable action with its saved binding; a double-click
 * starts capture, and the next key or side mouse button becomes the binding unless BindingClash
 * refuses it, whose message is then shown. Advanced lists AdvancedSettings over AppSettings, each
 * read and written through its delegates. Every accepted change is saved at once.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using MpcHcVideoEditor.Models;
using MpcHcVideoEditor.Services;
using MpcHcVideoEditor.Helpers;

namespace MpcHcVideoEditor.Dialogs;

public partial class SettingsDialog : Window
{
    /// <summary>
    /// Every row reads and writes the Current settings of this service, and its Save persists each
    /// accepted change at once.
    /// </summary>
    private readonly SettingsService _settings;
    private AppSettings Settings => _settings.Current;

    public SettingsDialog(SettingsService settings)
    {
        InitializeComponent();
        _settings = settings;
        // group holds the group of the row built just before, so ShowsGroup is true only on the
        // first row of each run of actions with the same non-null group; the assignment inside the
        // condition moves group on. For groups A, A, B the heading shows on the first and third
        // rows. ToList keeps one fixed set of row objects, so the Capturing flag set on a row is
        // still there when Capturing looks the rows up again.
        string? group = null;
        Bindings.ItemsSource = BindableActions.All.Select(a => new KeybindingRow
        {
            Action = a,
            ShowsGroup = a.Group != group && (group = a.Group) is not null,
            Binding = HotkeyBinding.Parse(Settings.Keybindings.GetValueOrDefault(a.Id)),
        }).ToList();
        // Each AdvancedSetting becomes one row in the Advanced panel, in the order Advanced yields
        // them.
        foreach (var setting in Advanced()) AdvancedRows.Children.Add(Row(setting));
    }

    // --- keys --------------------------------------------------------------------------------

    private KeybindingRow? Capturing => Bindings.ItemsSource.Cast<KeybindingRow>().FirstOrDefault(r => r.Capturing);

    /// <summary>
    /// Only one row captures at a time. Starting capture on the double-clicked row first stops any
    /// other row and clears the last clash message.
    /// </summary>
    private void Bindings_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (Bindings.SelectedItem is not KeybindingRow row) return;
        if (Capturing is { } other) other.Capturing = false;
        ClashText.Text = "";
        row.Capturing = true;
    }

    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // These preview events reach the window before the focused control. When no row is
        // capturing, the key passes on untouched.
        if (Capturing is not { } row) return;
        // Alt combinations arrive as Key.System with the real key in SystemKey, so Alt+F is taken
        // as F with the Alt modifier, not as System.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        // A modifier on its own does not end capture. Holding Ctrl and then pressing S arrives as
        // one S press with Ctrl in Keyboard.Modifiers.
        if (key is Key.LeftCtrl or Key.RightCtrl or Key.LeftShift or Key.RightShift or Key.LeftAlt or Key.RightAlt or Key.LWin or Key.RWin) return;
        e.Handled = true;
        // Escape cancels and keeps the old binding, Delete or Backspace clears it, and any other
        // key binds with the modifiers held now. Because these three keys are taken here, none of
        // them can itself be bound.
        if (key == Key.Escape) row.Capturing = false;
        else if (key is Key.Delete or Key.Back) Bind(row, HotkeyBinding.None);
        else Bind(row, new HotkeyBinding(HotkeyBinding.HotkeyKind.Keyboard, key, Keyboard.Modifiers));
    }

    private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Left and right clicks pass through, so the list stays usable while capturing. Any other
        // button binds with the modifiers held.
        if (Capturing is not { } row || e.ChangedButton is MouseButton.Left or MouseButton.Right) return;
        e.Handled = true;
        Bind(row, new HotkeyBinding(HotkeyBinding.HotkeyKind.Mouse, null, Keyboard.Modifiers, e.ChangedButton));
    }

    /// <summary>Takes the binding unless it clashes, in which case the row keeps its old one and the reason shows.</summary>
    private void Bind(KeybindingRow row, HotkeyBinding binding)
    {
        // Capture ends whether or not the binding is taken.
        row.Capturing = false;
        // Clearing a binding never clashes. Otherwise BindingClash.Owner is asked first and UsedBy
        // only when Owner gives nothing; UsedBy gets the saved bindings and this row's id.
        var clash = binding.Kind == HotkeyBinding.HotkeyKind.None ? null
            : BindingClash.Owner(binding) ?? BindingClash.UsedBy(binding, Settings.Keybindings, row.Action.Id);
        ClashText.Text = clash ?? "";
        if (clash is not null) return;
        row.Binding = binding;
        // Clearing removes the entry, so the action has no saved binding at all rather than an
        // empty one.
        if (binding.Kind == HotkeyBinding.HotkeyKind.None) Settings.Keybindings.Remove(row.Action.Id);
        else Settings.Keybindings[row.Action.Id] = binding.ToSettingsString();
        _settings.Save();
    }

    // --- advanced ----------------------------------------------------------------------------

    private IEnumerable<AdvancedSetting> Advanced()
    {
        // Every row's read and write delegates close over this one settings object.
        var s = Settings;
        // Every write goes through Keep, so a value is saved the moment it is written.
        bool Keep(Action write) { write(); _settings.Save(); return true; }
        // A row marked Folder gets a browse button from Row.
        AdvancedSetting Folder(string name, Func<string> read, Action<string> write) =>
            new(name, "a folder, or empty", read, v => Keep(() => write(v))) { Kind = AdvancedKind.Folder };
        // A flag reads as "True" or "False" through bool.ToString. It offers those two keys, shown
        // as On and Off, so Row gives it a list, and the chosen key is written back through
        // bool.Parse.
        AdvancedSetting Flag(string name, Func<bool> read, Action<bool> write) =>
            new(name, "on or off", () => read().ToString(), v => Keep(() => write(bool.Parse(v))),
                [new("True", "On"), new("False", "Off")]) { Kind = AdvancedKind.Flag };

        yield return new("Player", "the player's program file", () => s.PlayerPath, v => Keep(() => s.PlayerPath = v));
        // The port is shown and parsed in the invariant culture. Allows accepts only 0 to 65535:
        // "8080" is written, while "70000" is refused and the box shows the old value again.
        yield return new("Web interface port", "a port number; 0 reads it from the player", () => s.WebInterfacePort.ToString(CultureInfo.InvariantCulture),
            v => Keep(() => s.WebInterfacePort = int.Parse(v, CultureInfo.InvariantCulture)), allows: v => int.TryParse(v, out var port) && port is >= 0 and <= 65535);
        yield return Folder("FFmpeg folder (after a restart)", () => s.FFmpegFolder, v => s.FFmpegFolder = v);
        yield return Folder("Save into", () => s.SaveToFolder, v => s.SaveToFolder = v);
        yield return Folder("Quick save folder", () => s.QuickSaveFolder, v => s.QuickSaveFolder = v);
        yield return Folder("Playlist folder", () => s.PlaylistFolder, v => s.PlaylistFolder = v);
        yield return Flag("Processing order reads labels", () => s.ProcessingOrderNames, v => s.ProcessingOrderNames = v);
        // The choices are the enum's names, shown as themselves; the chosen name is turned back
        // into the value with Enum.Parse.
        yield return new("Rotate images by", "a turn", () => s.RotateImagesBy.ToString(),
            v => Keep(() => s.RotateImagesBy = Enum.Parse<ImageConversionService.RotateBy>(v)),
            Enum.GetNames<ImageConversionService.RotateBy>().Select(n => new AdvancedChoice(n, n)).ToList());
        // Only an absolute URI passes, so a relative text such as "releases" is refused.
        yield return new("Releases address", "the address the update check reads", () => s.ReleasesUrl, v => Keep(() => s.ReleasesUrl = v),
            allows: v => Uri.TryCreate(v, UriKind.Absolute, out _));
    }

    /// <summary>A name, then a list for a setting with choices, else a box that writes on leaving it.</summary>
    private UIElement Row(AdvancedSetting setting)
    {
        var row = new DockPanel { Margin = new Thickness(0, 0, 0, 8) };
        row.Children.Add(new TextBlock { Text = setting.Name, ToolTip = setting.Accepts, Width = 200, VerticalAlignment = VerticalAlignment.Center });
        // A setting with choices gets a ComboBox keyed by AdvancedChoice.Key and preselected with
        // the current value. Every change of selection writes at once.
        if (setting.Choices is not null)
        {
            var list = new ComboBox { ItemsSource = setting.Choices, SelectedValuePath = nameof(AdvancedChoice.Key), SelectedValue = setting.Value };
            list.SelectionChanged += (_, _) => { setting.Write((string)list.SelectedValue); setting.Refresh(); };
            row.Children.Add(list);
            return row;
        }
        var box = new TextBox { Text = setting.Value, ToolTip = setting.Accepts };
        if (setting.Kind == AdvancedKind.Folder)
        {
            var browse = new Button { Content = "…", Width = 28, Margin = new Thickness(4, 0, 0, 0) };
            browse.Click += (_, _) =>
            {
                // Browsing starts from the folder in the box. A picked folder only fills the box;
                // focusing the box again means the write happens when the box next loses focus.
                var dialog = new OpenFolderDialog { InitialDirectory = box.Text };
                if (dialog.ShowDialog(this) is true) box.Text = dialog.FolderName;
                box.Focus();
            };
            DockPanel.SetDock(browse, Dock.Right);
            row.Children.Add(browse);
        }
        // When the box loses focus, the trimmed text must pass Allows before it is written. Either
        // way the box then shows the setting's value again, so refused text such as a port of
        // "abc" disappears and the old value returns.
        box.LostFocus += (_, _) =>
        {
            if (setting.Allows(box.Text.Trim())) setting.Write(box.Text);
            setting.Refresh();
            box.Text = setting.Value;
        };
        row.Children.Add(box);
        return row;
    }
}
