/*
 * Loads three console settings into the controls, calls Preview on every change, and stores the
 * values in its own properties only when OK is clicked.
 */
using System;
using System.Windows;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs;

public partial class CustomizeConsoleDialog : Window
{
    public bool    ShowConsoleLog    { get; private set; }
    public bool    ConsoleLogTimes   { get; private set; }
    public double  ConsoleLogHeight  { get; private set; }
    public CustomizeConsoleDialog(AppSettings current)
    {
        InitializeComponent();
        ShowConsoleCheck.IsChecked  = current.ShowConsoleLog;
        ConsoleTimesCheck.IsChecked = current.ConsoleLogTimes;
        HeightSlider.Value          = current.ConsoleLogHeight;
        // Handlers are attached after the starting values are set, so loading them sends no
        // preview.
        foreach (var c in new[] { ShowConsoleCheck, ConsoleTimesCheck })
        { c.Checked += (_, _) => Push(); c.Unchecked += (_, _) => Push(); }
        HeightSlider.ValueChanged  += (_, _) => Push();
    }
    /// <summary>
    /// Height is rounded to a whole number, so 123.6 is sent as 124.
    /// </summary>
    private void Push() => Preview?.Invoke(
        ShowConsoleCheck.IsChecked == true,
        ConsoleTimesCheck.IsChecked == true,
        Math.Round(HeightSlider.Value));
    public Action<bool,bool,double>? Preview { get; init; }
    /// <summary>
    /// Closing any other way leaves these properties at false and 0.
    /// </summary>
    private void Ok_Click(object s, RoutedEventArgs e)
    { ShowConsoleLog=ShowConsoleCheck.IsChecked==true; ConsoleLogTimes=ConsoleTimesCheck.IsChecked==true; ConsoleLogHeight=Math.Round(HeightSlider.Value); DialogResult=true; }
}
