/*
 * Shows the status bar settings through four controls declared in XAML and reports every change
 * straight away. The constructor loads the current settings into the controls, then attaches
 * handlers that call Push, which passes all four values to Preview. Ok_Click reads the same four
 * values into the public properties and rounds the height the same way Push does.
 */
using System.Windows;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs;

/// <summary>
/// Statusbar checkboxes and a height slider, pushed live to the parent
/// through Preview. Height is rounded to whole pixels.
/// </summary>
public partial class CustomizeStatusbarDialog : Window
{
    public bool ShowStatusbar { get; private set; }
    public bool ShowClock { get; private set; }
    public double StatusbarHeight { get; private set; }
    public bool Animations { get; private set; }

    public CustomizeStatusbarDialog(AppSettings current)
    {
        InitializeComponent();
        ShowStatusbarCheck.IsChecked = current.ShowStatusbar;
        ClockCheck.IsChecked = current.ShowStatusbarClock;
        HeightSlider.Value = current.StatusbarHeight;
        // The values are loaded before any handler is attached, so loading raises no Push. A
        // stored height outside 16-40 is held to the slider's XAML range.
        AnimateCheck.IsChecked = current.StatusbarFlash;

        // Every change goes to the parent as it happens.
        foreach (var cb in new[] { ShowStatusbarCheck, ClockCheck, AnimateCheck })
        {
            cb.Checked += (_, _) => Push();
            cb.Unchecked += (_, _) => Push();
        }
        HeightSlider.ValueChanged += (_, _) => Push();
    }

    private void Push()
    {
        // Preview is init-only, so it is set in an object initializer after the constructor has
        // run; the ?. skips the call while it is null.
        Preview?.Invoke(
            ShowStatusbarCheck.IsChecked == true,
            ClockCheck.IsChecked == true,
            Math.Round(HeightSlider.Value),
            AnimateCheck.IsChecked == true);
    }

    /// <summary>Show ShowStatusbar, ShowClock, StatusbarHeight, Animations onto the live window. Called on every change.</summary>
    public Action<bool, bool, double, bool>? Preview { get; init; }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        ShowStatusbar = ShowStatusbarCheck.IsChecked == true;
        ShowClock = ClockCheck.IsChecked == true;
        StatusbarHeight = Math.Round(HeightSlider.Value);
        Animations = AnimateCheck.IsChecked == true;
        DialogResult = true;
    }
}
