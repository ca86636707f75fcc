/*
 * Lets the user choose a quarter turn left or right or a half turn, plus an output folder, then
 * hands both back to the caller. The constructor checks the radio button matching the given
 * rotation, sends any value other than Left or Half to Right, and fills the folder picker. Picker
 * changes then toggle OK. On OK the choice is copied into By and OutputDirectory and the dialog
 * closes with true, so callers read those properties only after that result.
 */
using MpcHcVideoEditor.Services;
using ImageOps = MpcHcVideoEditor.Services.ImageConversionService;

namespace MpcHcVideoEditor.Dialogs;

public partial class RotateImagesDialog
{
    public ImageOps.RotateBy By { get; private set; }
    public string OutputDirectory { get; private set; } = string.Empty;

    public RotateImagesDialog(ImageOps.RotateBy by, string saveToFolder, string initialDirectory)
    {
        InitializeComponent();
        // Fitting runs once the window's native source exists.
        SourceInitialized += (_, _) => ScreenFit.Cap(this, 24d);
        Where.SaveTo = saveToFolder;
        Where.Preselect(initialDirectory);
        Where.ChoiceChanged += RefreshOk;
        (by == ImageOps.RotateBy.Left    ? TurnLeft
       : by == ImageOps.RotateBy.Half ? TurnHalf
                                      : TurnRight).IsChecked = true;
    }

    private void RefreshOk()
    {
        if (OkButton is not null) OkButton.IsEnabled = Where.IsReady;
    }

    private void Ok_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // The button's state alone isn't trusted, so OK does nothing while the picker isn't ready.
        if (!Where.IsReady) return;
        By = TurnLeft.IsChecked == true ? ImageOps.RotateBy.Left
           : TurnHalf.IsChecked == true ? ImageOps.RotateBy.Half
                                        : ImageOps.RotateBy.Right;
        OutputDirectory = Where.Directory;
        DialogResult = true;
    }

    private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e) => DialogResult = false;
}
