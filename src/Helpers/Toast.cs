/*
 * Shows a short message in a borderless, topmost window that is owned by the given window and does
 * not take focus, placed near the bottom center of the owner. Show builds a card whose colors come
 * from theme resources, wraps it in that window and positions it once its size is known. It then
 * starts a three-second timer, and either the timer tick or a left click stops the timer and
 * closes the window, whichever comes first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Helpers;

/// <summary>
/// "Toast" notifications: a brief confirmation for actions whose result is not otherwise visible
/// (for example Save As or Save to Library).
///
/// The message appears horizontally centered near the bottom of the owner window, stays for a few seconds,
/// and is dismissable by clicking it. It is a borderless owned window rather than an in-window overlay,
/// so it is ordered with its owner instead of being drawn inside a dialog that the owner holds.
/// </summary>
public static class Toast
{
    public static void Show(Window owner, string text)
    {
        // Look comes from shared theme resources so it matches every theme.
        var message = new TextBlock { Text = text, FontSize = 12.5, MaxWidth = 440, TextWrapping = TextWrapping.Wrap };
        // A resource reference, unlike a fixed brush, follows the resource if it is replaced while
        // the message is showing.
        message.SetResourceReference(TextBlock.ForegroundProperty, "TextBody");
        Border card = new Border
        {
            CornerRadius = new CornerRadius(6),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(16, 10, 16, 10),
            Child = message,
        };
        card.SetResourceReference(Border.BackgroundProperty, "InsetBackground");
        card.SetResourceReference(Border.BorderBrushProperty, "Accent");

        var tip = new Window
        {
            Owner = owner,
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            AllowsTransparency = true,
            Background = Brushes.Transparent, // the card supplies the chrome
            ShowInTaskbar = false,
            ShowActivated = false,
            Topmost = true,
            SizeToContent = SizeToContent.WidthAndHeight,
            Content = card,
        };
        // Centered horizontally, 64 units above the owner's bottom edge. Window.Left/Top are in
        // device-independent units, so placing against the owner's logical bounds keeps it right at any DPI.
        tip.Loaded += (_, _) =>
        {
            // This waits for Loaded because ActualWidth and ActualHeight are only set after
            // layout. For example, an owner at Left 100 that is 1200 wide, with a 300-wide tip,
            // gives Left = 100 + (1200 − 300) / 2 = 550. A maximized owner's Left and Top still
            // hold its restored place, so there the work area of its monitor gives its bounds.
            var bounds = new Rect(owner.Left, owner.Top, owner.ActualWidth, owner.ActualHeight);
            if (owner.WindowState == WindowState.Maximized)
            {
                var centre = owner.PointToScreen(new Point(owner.ActualWidth / 2, owner.ActualHeight / 2));
                bounds = ScreenFit.WorkAreaAt((int)centre.X, (int)centre.Y, owner);
            }
            tip.Left = bounds.Left + (bounds.Width - tip.ActualWidth) / 2;
            tip.Top = bounds.Top + bounds.Height - tip.ActualHeight - 64;
        };

        var linger = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        // Both close paths stop the timer first, so after a click no pending tick runs against the
        // closed window.
        linger.Tick += (_, _) => { linger.Stop(); tip.Close(); };
        tip.MouseLeftButtonDown += (_, _) => { linger.Stop(); tip.Close(); };

        // Because ShowActivated is false, showing the tip leaves keyboard focus with the owner.
        tip.Show();
        linger.Start();
    }
}
