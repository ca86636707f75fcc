/*
 * Zooms the interface by keeping one shared ScaleTransform and a scale clamped between 0.75 and
 * 2.0. Register installs a class-wide SizeChanged handler with two jobs. On a window's first size
 * change, it marks the window and resizes it if the scale is not 1. It also gives any direct child
 * of a window that has no other transform the shared transform. Set rounds and clamps the scale,
 * updates the transform, resizes every window already marked, then raises Changed.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace MpcHcVideoEditor.Helpers;

/// <summary>
/// Uniform zoom of the whole interface: the root content of every window shares one scale transform,
/// and windows already sized are resized by the change in scale.
/// </summary>
public static class UiScale
{
    public const double Minimum = 0.75;
    public const double Maximum = 2.0;

    /// <summary>The scale now in effect.</summary>
    public static double Current { get; private set; } = 1;

    /// <summary>Raised after <see cref="Set"/> applied a new scale.</summary>
    public static event Action Changed;

    /// <summary>
    /// Every window's content holds this one instance, so changing ScaleX and ScaleY rescales all
    /// of them at once.
    /// </summary>
    private static readonly ScaleTransform Transform = new ScaleTransform(1, 1);

    public static void Register()
    {
        // A class handler reaches every window and element, including windows opened after a zoom.
        EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.SizeChangedEvent, new SizeChangedEventHandler(OnSizeChanged), true);
    }

    public static void Set(double scale)
    {
        // NaN or infinity falls back to 1. For example, 1.234 rounds to 1.23, 3 clamps to 2.0 and
        // 0.5 becomes 0.75.
        if (!double.IsFinite(scale)) scale = 1;
        scale = Math.Clamp(Math.Round(scale, 2), Minimum, Maximum);
        // An unchanged scale returns early, so windows are not resized again and Changed is not
        // raised.
        if (Math.Abs(scale - Current) < 0.001) return;
        Current = scale;

        Transform.ScaleX = scale;
        Transform.ScaleY = scale;

        Application application = Application.Current;
        if (application != null)
        {
            foreach (Window window in application.Windows)
            {
                // A window whose SizedFor is still 0 has not changed size yet, and it is sized on
                // its first size change instead.
                if ((double)window.GetValue(SizedForProperty) > 0) Resize(window);
            }
        }

        Changed?.Invoke();
    }

    /// <summary>
    /// Holds 0 for a window that has not been sized yet; otherwise it holds the scale the window
    /// was last sized for.
    /// </summary>
    private static readonly DependencyProperty SizedForProperty =
        DependencyProperty.RegisterAttached("SizedFor", typeof(double), typeof(UiScale), new PropertyMetadata(0.0));

    private static void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (sender is Window window)
        {
            if ((double)window.GetValue(SizedForProperty) != 0) return;
            // The first layout is treated as done at scale 1, so Resize then grows the window from
            // 1 to the current scale.
            window.SetValue(SizedForProperty, 1.0);
            if (Current != 1) Resize(window);
        }
        else if (sender is FrameworkElement { Parent: Window } element
            && element.LayoutTransform != Transform
            && (element.LayoutTransform == null || element.LayoutTransform == System.Windows.Media.Transform.Identity))
            // Only the window's direct child gets the shared transform.
            element.LayoutTransform = Transform;
    }

    private static void Resize(Window window)
    {
        // SizedFor holds the scale this window was last sized for.
        double was = (double)window.GetValue(SizedForProperty);
        // SizedFor is recorded before the main-window and state checks, so a skipped window, such
        // as a maximized one, is never resized later by a factor it missed.
        window.SetValue(SizedForProperty, Current);
        if (window == Application.Current?.MainWindow) return;
        if (window.WindowState != WindowState.Normal || was <= 0) return;

        // Going from 1.0 to 1.25, a 400-wide window becomes 500 and moves 50 left to stay
        // centered, clamped into the work area.
        double factor = Current / was;
        Rect work = SystemParameters.WorkArea;
        // Only windows with an explicit Width, not sized to their content, are resized; windows
        // sized to their content follow their scaled content.
        if (!window.SizeToContent.HasFlag(SizeToContent.Width) && !double.IsNaN(window.Width))
        {
            double measured = window.ActualWidth > 0 ? window.ActualWidth : window.Width;
            // MinWidth is scaled as well, capped at the work-area width, so the old minimum does
            // not hold the new width back.
            if (window.MinWidth > 0) window.MinWidth = Math.Min(window.MinWidth * factor, work.Width);
            double width = Math.Min(measured * factor, work.Width);
            window.Width = width;
            window.Left = Math.Max(work.Left, Math.Min(window.Left - (width - measured) / 2, work.Right - width));
        }
        if (!window.SizeToContent.HasFlag(SizeToContent.Height) && !double.IsNaN(window.Height))
        {
            double measured = window.ActualHeight > 0 ? window.ActualHeight : window.Height;
            if (window.MinHeight > 0) window.MinHeight = Math.Min(window.MinHeight * factor, work.Height);
            double height = Math.Min(measured * factor, work.Height);
            window.Height = height;
            window.Top = Math.Max(work.Top, Math.Min(window.Top - (height - measured) / 2, work.Bottom - height));
        }
    }
}
