/*
 * Edits the silence threshold, shortest silence and padding as one SilenceSettings value (its own
 * file, so the service that makes the cut can use it without the window). The
 * constructor fills the three boxes from the initial settings. OK parses each box, checks its
 * range and then how padding relates to the shortest silence. Only after all of these pass does it
 * replace Settings and close, so a cancelled dialog leaves Settings equal to the initial value.
 */
using System;
using System.Globalization;
using System.Windows;

namespace MpcHcVideoEditor.Dialogs;

/// <summary>
/// The three figures the silences cut is made on: how quiet counts as silence, the
/// shortest silence worth cutting, and how much of the speech is kept around each cut.
/// </summary>
public partial class RemoveSilencesDialog : Window
{
    public SilenceSettings Settings { get; private set; }

    public RemoveSilencesDialog(SilenceSettings initial)
    {
        InitializeComponent();
        Settings = initial;

        // The "0.##" format drops trailing zeros and uses the culture's decimal separator, so 0.5
        // shows as "0.5" in English and "0,5" where a comma is used.
        ThresholdBox.Text = initial.ThresholdDb.ToString("0.##", CultureInfo.CurrentCulture);
        MinSilenceBox.Text = initial.MinSilenceSeconds.ToString("0.##", CultureInfo.CurrentCulture);
        PaddingBox.Text = initial.PaddingSeconds.ToString("0.##", CultureInfo.CurrentCulture);

        // Deferred to Loaded so focus is set once the window is shown.
        Loaded += (_, _) => { ThresholdBox.Focus(); ThresholdBox.SelectAll(); };
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        // Accepted range is -90 up to but not including 0, so 0 dB itself is refused.
        if (!Read(ThresholdBox.Text, out double threshold) || threshold >= 0 || threshold < -90)
        {
            Fail("The loudness has to be a number below zero, such as -30.");
            return;
        }
        if (!Read(MinSilenceBox.Text, out double minSilence) || minSilence < 0.1 || minSilence > 60)
        {
            Fail("The shortest silence has to be between 0.1 and 60 seconds.");
            return;
        }
        if (!Read(PaddingBox.Text, out double pad) || pad < 0 || pad > 5)
        {
            Fail("The time kept around speech has to be between 0 and 5 seconds.");
            return;
        }
        // Pad on both sides of a cut that is shortest-silence wide removes nothing.
        if (pad * 2 >= minSilence)
        {
            // With a 0.5 s shortest silence, padding of 0.25 or more is refused here, while 0.24
            // passes.
            Fail("The time kept around speech has to be less than half the shortest silence, " +
                 "or nothing would be removed.");
            return;
        }

        Settings = new SilenceSettings(threshold, minSilence, pad);
        DialogResult = true;
    }

    /// <summary>
    /// Tries the current culture first, then the invariant one, so "0.5" is still accepted where
    /// the culture's decimal separator is a comma.
    /// </summary>
    private static bool Read(string text, out double value)
    {
        return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out value)
            || double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// The message stays visible until a later failure replaces it; a successful OK closes the
    /// dialog instead.
    /// </summary>
    private void Fail(string message)
    {
        ErrorText.Text = message;
        ErrorText.Visibility = Visibility.Visible;
    }
}
