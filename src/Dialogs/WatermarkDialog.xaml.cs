/*
 * Collects a watermark choice in a modal window. The constructor loads an earlier spec, or a
 * default one, into the controls. The kind buttons and Browse switch between text and image. OK
 * checks each field and builds a new spec. Text and image keep separate sizes in fields, and these
 * are swapped through the one size box whenever the kind changes.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;

using Microsoft.Win32;

using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs;

/// <summary>
/// Asks for the watermark: text or a picture, where it goes, how big, how see-through.
///
/// The size is measured as a share of the picture: the height for a text, the width for an image.
/// </summary>
public partial class WatermarkDialog : Window
{
    /// <summary>
    /// These hold the size for each kind while the other kind is shown in SizeBox. Only
    /// Kind_Changed reads them back from the box.
    /// </summary>
    private double _textSize;
    private double _imageSize;
    private string? _imagePath;
    /// <summary>
    /// Stays false until the constructor has filled the controls, so Kind_Changed ignores the
    /// Checked event raised while the kind button is set.
    /// </summary>
    private bool _ready;

    /// <summary>The finished watermark; only valid after the dialog answered OK.</summary>
    public FFmpegService.WatermarkSpec Spec { get; private set; }

    public WatermarkDialog(FFmpegService.WatermarkSpec? initial)
    {
        InitializeComponent();

        Spec = initial ?? new FFmpegService.WatermarkSpec(null, null, FFmpegService.WatermarkPosition.BottomRight, 5, 0.7);
        // The text size comes from the spec unless the spec is image-only. For example, an image
        // spec at 20 gives _textSize 5 and _imageSize 20, while the default spec gives 5 and 15.
        _textSize = Spec.Text is not null || Spec.ImagePath is null ? Spec.SizePercent : 5;
        _imageSize = Spec.ImagePath is not null ? Spec.SizePercent : 15;

        MarkTextBox.Text = Spec.Text ?? string.Empty;
        _imagePath = Spec.ImagePath;
        if (_imagePath is not null)
            ImageText.Text = Path.GetFileName(_imagePath);

        // A spec that carries both a text and an image opens as text, and both stored sizes take
        // its SizePercent.
        if (Spec.ImagePath is not null && Spec.Text is null)
            UseImage.IsChecked = true;
        else
            UseText.IsChecked = true;

        (Spec.Position switch
        {
            FFmpegService.WatermarkPosition.TopLeft => TopLeft,
            FFmpegService.WatermarkPosition.TopRight => TopRight,
            FFmpegService.WatermarkPosition.BottomLeft => BottomLeft,
            FFmpegService.WatermarkPosition.Center => Center,
            _ => BottomRight
        }).IsChecked = true;

        // Opacity is stored as a fraction and shown as a whole percent, so 0.7 shows as "70".
        OpacityBox.Text = (Spec.Opacity * 100).ToString("0", CultureInfo.CurrentCulture);

        _ready = true;
        ShowSize();

        // Focus goes to the text box only on the text side. Focusing it raises Text_Focused, which
        // would flip an image spec back to text.
        Loaded += (_, _) =>
        {
            if (UseText.IsChecked == true) MarkTextBox.Focus();
        };
    }

    /// <summary>
    /// Clicking into the text box must select "text" as well - the user typed there, and
    /// expecting them to also hit the radio button first is an unnecessary step.
    /// </summary>
    private void Text_Focused(object sender, KeyboardFocusChangedEventArgs e) => UseText.IsChecked = true;

    private void Kind_Changed(object sender, RoutedEventArgs e)
    {
        if (!_ready) return;

        // Remember what the size was for whatever is being left, so switching back restores
        // it instead of starting over from the default.
        if (sender == UseImage && Read(SizeBox.Text, out var typed)) _textSize = typed;
        // If the box doesn't parse, the stored size stays as it was, and ShowSize then overwrites
        // the box.
        if (sender == UseText && Read(SizeBox.Text, out typed)) _imageSize = typed;

        ShowSize();
    }

    /// <summary>
    /// The unit is named next to the box so the user knows what one watermark size means.
    /// </summary>
    private void ShowSize()
    {
        var image = UseImage.IsChecked == true;
        // "0.##" drops trailing zeros, so 15 shows as "15" and 12.5 as "12.5".
        SizeBox.Text = (image ? _imageSize : _textSize).ToString("0.##", CultureInfo.CurrentCulture);
        SizeUnit.Text = image ? "% of the picture's width" : "% of the picture's height";
    }

    private void Browse_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Title = "Choose the watermark image",
            Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.webp|All files|*.*"
        };
        if (dialog.ShowDialog(this) != true) return;

        _imagePath = dialog.FileName;
        ImageText.Text = Path.GetFileName(_imagePath);
        // Checking Image runs Kind_Changed, which saves the typed text size and shows the image
        // size.
        UseImage.IsChecked = true;
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        var image = UseImage.IsChecked == true;

        // The checks stop at the first failure and leave the window open. Each failure message
        // replaces the previous one.
        if (!image && string.IsNullOrWhiteSpace(MarkTextBox.Text))
        {
            Fail("Type the text to put on the picture.");
            return;
        }
        if (image && (_imagePath is null || !File.Exists(_imagePath)))
        {
            Fail("Choose an image with Browse.");
            return;
        }

        // Text is capped at 50 percent of the height, and an image at 100 percent of the width.
        if (!Read(SizeBox.Text, out var size) || size < 1 || size > (image ? 100 : 50))
        {
            Fail(image ? "The size has to be between 1 and 100." : "The size has to be between 1 and 50.");
            return;
        }

        // Opacity is entered as a percentage and divided by 100 below, so 70 becomes 0.7.
        if (!Read(OpacityBox.Text, out var opacity) || opacity < 1 || opacity > 100)
        {
            Fail("The opacity has to be between 1 and 100.");
            return;
        }

        var position =
            TopLeft.IsChecked == true ? FFmpegService.WatermarkPosition.TopLeft :
            TopRight.IsChecked == true ? FFmpegService.WatermarkPosition.TopRight :
            BottomLeft.IsChecked == true ? FFmpegService.WatermarkPosition.BottomLeft :
            Center.IsChecked == true ? FFmpegService.WatermarkPosition.Center :
            FFmpegService.WatermarkPosition.BottomRight;

        Spec = new FFmpegService.WatermarkSpec(
            image ? null : MarkTextBox.Text.Trim(), image ? _imagePath : null, position, size, opacity / 100);

        // Setting DialogResult closes the window and makes ShowDialog return true.
        DialogResult = true;
    }

    /// <summary>
    /// Accepts a figure in the current culture's format and, failing that, in the invariant one.
    /// </summary>
    private static bool Read(string text, out double value) =>
        double.TryParse(text.Trim().TrimEnd('%'), NumberStyles.Float, CultureInfo.CurrentCulture, out value)
        || double.TryParse(text.Trim().TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    private void Fail(string message)
    {
        ErrorText.Text = message;
        ErrorText.Visibility = Visibility.Visible;
    }
}
