/*
 * A topmost, borderless window that never activates and lets clicks pass through lists the picked
 * file paths in merge order and keeps itself beside the mouse cursor. Open builds it, shows the
 * empty-state instructions and starts a 30 ms timer. Each tick and each Show call runs Follow,
 * which converts the cursor position from device pixels and keeps the panel inside the work area
 * that ScreenFit.WorkAreaAt returns. Callers pass the whole current ordered list to Show each
 * time, and the panel rebuilds every line from it; PickerNames reads the picks from the open
 * dialog's file-name box. Closing the window stops the timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Views;

/// <summary>
/// The ordered-selection readout that floats by the cursor while the picker is up.
/// NoActivate + WS_EX_TOOLWINDOW + WS_EX_TRANSPARENT keep it from taking focus or clicks.
/// </summary>
internal sealed class SelectionOrderTip : Window
{
    private const int GwlExStyle   = -20;
    private const int WsExNoActivate = 0x08000000;
    private const int WsExToolWindow = 0x00000080;
    private const int WsExTransparent = 0x00000020;

    /// <summary>
    /// Caps how many names are listed; the rest collapse into one line, so 15 picks show 12 names
    /// and "and 3 more".
    /// </summary>
    private const int MostListed = 12;

    private readonly StackPanel _lines = new();
    /// <summary>
    /// The timer keeps the panel following the cursor even while the list stays the same.
    /// </summary>
    private readonly DispatcherTimer _follow = new() { Interval = TimeSpan.FromMilliseconds(30) };

    private SelectionOrderTip()
    {
        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        ShowActivated = false;
        ShowInTaskbar = false;
        Topmost = true;
        SizeToContent = SizeToContent.WidthAndHeight;
        Focusable = false;

        Content = new Border
        {
            Background = ThemeService.Brush("ToastBackground"),
            BorderBrush = ThemeService.Brush("AccentBright"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(12, 9, 14, 10),
            Child = _lines,
        };

        _follow.Tick += (_, _) => Follow();

        // Extended styles need a real window handle, which exists only from SourceInitialized on.
        // OR-ing onto the current bits keeps the extended styles WPF already set.
        SourceInitialized += (_, _) =>
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            if (hwnd == IntPtr.Zero) return;
            SetWindowLong(hwnd, GwlExStyle,
                GetWindowLong(hwnd, GwlExStyle) | WsExNoActivate | WsExToolWindow | WsExTransparent);
        };
    }

    public static SelectionOrderTip Open()
    {
        var tip = new SelectionOrderTip();
        // Shows the empty-state instructions at once, before any file is picked.
        tip.Show(ThemeService.Brush("TextSecondary"), Array.Empty<string>());
        tip._follow.Start();
        return tip;
    }

    protected override void OnClosed(EventArgs e)
    {
        // Without this, timer ticks would keep calling Follow on the closed window.
        _follow.Stop();
        base.OnClosed(e);
    }

    public void Show(IReadOnlyList<string> ordered)
        => Show(ThemeService.Brush("TextSecondary"), ordered);

    private void Show(Brush muted, IReadOnlyList<string> ordered)
    {
        // Nothing carries over between calls; the header, names and hints are built again from the
        // list passed in.
        _lines.Children.Clear();

        _lines.Children.Add(new TextBlock
        {
            Text = ordered.Count == 0 ? "Merge order" : $"Merge order  ({ordered.Count})",
            Foreground = ThemeService.Brush("AccentBright"),
            FontWeight = FontWeights.SemiBold,
            FontSize = 12,
            Margin = new Thickness(0, 0, 0, 6),
        });

        if (ordered.Count == 0)
        {
            // The empty state is the moment the feature has to be learned, so it says what to do.
            _lines.Children.Add(new TextBlock
            {
                Text = "Hold Ctrl and click the files in the order you want them joined.",
                Foreground = muted,
                FontSize = 12,
            });
        }

        // Numbering is 1-based, and only the file-name part of each path is shown.
        for (var i = 0; i < ordered.Count && i < MostListed; i++)
        {
            _lines.Children.Add(new TextBlock
            {
                Text = $"{i + 1}.  {Path.GetFileName(ordered[i])}",
                Foreground = ThemeService.Brush("TextBody"),
                FontSize = 12,
                Margin = new Thickness(0, 1, 0, 1),
            });
        }

        if (ordered.Count > 0)
        {
            // Names both selection gestures once something has been picked.
            _lines.Children.Add(new TextBlock
            {
                Text = "Ctrl+click to add one — Shift+click to add a run",
                Foreground = muted,
                FontSize = 11,
                Margin = new Thickness(0, 6, 0, 0),
            });
        }

        // This line is added after the gesture hint, so it appears below that hint.
        if (ordered.Count > MostListed)
            _lines.Children.Add(new TextBlock
            {
                Text = $"and {ordered.Count - MostListed} more",
                Foreground = muted,
                FontSize = 12,
                Margin = new Thickness(0, 2, 0, 0),
            });

        // The parameterless Window.Show runs only the first time; later calls just refresh the
        // content and position.
        if (!IsVisible) Show();
        Follow();
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct Point32 { public int X, Y; }

    [DllImport("user32.dll")] private static extern int GetWindowLong(IntPtr hWnd, int index);
    [DllImport("user32.dll")] private static extern int SetWindowLong(IntPtr hWnd, int index, int newStyle);
    [DllImport("user32.dll")] private static extern bool GetCursorPos(out Point32 point);

    private delegate bool WindowVisitor(IntPtr hWnd, IntPtr data);
    [DllImport("user32.dll")] private static extern bool EnumThreadWindows(uint thread, WindowVisitor visit, IntPtr data);
    [DllImport("kernel32.dll")] private static extern uint GetCurrentThreadId();
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetClassName(IntPtr hWnd, StringBuilder name, int max);
    [DllImport("user32.dll")] private static extern bool IsWindowVisible(IntPtr hWnd);
    [DllImport("user32.dll")] private static extern IntPtr GetDlgItem(IntPtr dialog, int id);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr after, string? className, string? title);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetWindowTextLength(IntPtr hWnd);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int max);

    /// <summary>
    /// The names in the file-name box of the open dialog that this thread shows, in the order the
    /// box lists them: "a.mp4" "b.mp4" for several picks, a bare name for one, none without a dialog.
    /// </summary>
    public static IReadOnlyList<string> PickerNames()
    {
        var text = "";
        EnumThreadWindows(GetCurrentThreadId(), (hWnd, _) =>
        {
            var name = new StringBuilder(16);
            GetClassName(hWnd, name, name.Capacity);
            if (name.ToString() != "#32770" || !IsWindowVisible(hWnd)) return true;
            // The file-name box (control 0x47C) holds an edit, directly or inside a combo box.
            IntPtr box = GetDlgItem(hWnd, 0x47C), combo = FindWindowEx(box, IntPtr.Zero, "ComboBox", null);
            IntPtr edit = FindWindowEx(combo == IntPtr.Zero ? box : combo, IntPtr.Zero, "Edit", null);
            var typed = new StringBuilder(GetWindowTextLength(edit) + 1);
            GetWindowText(edit, typed, typed.Capacity);
            text = typed.ToString();
            return false;
        }, IntPtr.Zero);
        var quoted = Regex.Matches(text, "\"([^\"]+)\"").Select(m => m.Groups[1].Value).ToList();
        return quoted.Count > 0 || text.Trim().Length == 0 ? quoted : [text.Trim()];
    }

    private void Follow()
    {
        if (!GetCursorPos(out var p)) return;

        var src = PresentationSource.FromVisual(this);
        // Before the window has a presentation source, the identity matrix is used. At 150%
        // scaling M11 is 1.5, so a cursor at pixel 1500 gives cx 1000.
        var dpi = src?.CompositionTarget?.TransformToDevice ?? Matrix.Identity;
        var cx = p.X / dpi.M11;
        var cy = p.Y / dpi.M22;

        // Kept within the work area of the monitor the cursor is on.
        var area = ScreenFit.WorkAreaAt(p.X, p.Y, this);

        // The panel sits 22 units right of the cursor and flips to the left side when it would
        // come within 8 units of the right edge.
        var left = cx + 22;
        if (left + ActualWidth > area.Right - 8) left = cx - 22 - ActualWidth;
        var top = cy + 22;
        // Flips above the cursor rather than running past the bottom edge as files get added.
        if (top + ActualHeight > area.Bottom - 8) top = cy - 22 - ActualHeight;
        // The clamps keep the panel at least 8 units inside the left and top edges, even after a
        // flip.
        Left = Math.Max(area.Left + 8, left);
        Top = Math.Max(area.Top + 8, top);
    }
}
