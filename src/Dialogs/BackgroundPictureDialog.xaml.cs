/*
 * Lets the user set up a picture behind the main window, reading the starting values from an
 * AppSettings and handing the results back through read-only properties. Every change to a slider,
 * text colour, source choice or path calls Push, which sends the current picture, the rounded
 * slider values and the colour to the Preview callback, if one was given. Picture and Folder
 * follow the user's choices as they happen, while Strength, Blur, Tint, TextColor and Source are
 * only filled in when OK is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor.Dialogs;

/// <summary>
/// A picture behind the window. One picture, or a folder to pick from at random.
/// 
/// When you choose one and the strength is almost nothing, it's turned up right away,
/// and the preview follows as you go.
/// </summary>
public partial class BackgroundPictureDialog : Window {
	public double Strength { get; private set; }

	public double Blur { get; private set; }

	public double Tint { get; private set; }

	public string Picture { get; private set; } = "";

	public string Folder { get; private set; } = "";

	public string Source { get; private set; } = "image";

	public string TextColor { get; private set; } = "theme";

	public BackgroundPictureDialog(AppSettings current) {
		InitializeComponent();

		Picture = current.BackgroundImage ?? "";
		Folder = current.BackgroundImageFolder ?? "";

		// Which one wins is the "Use" setting — keyed off that, so both can be
		// chosen and you just pick which to use.
		if (string.Equals(current.BackgroundImageSource, "folder", StringComparison.OrdinalIgnoreCase))
			UseFolder.IsChecked = true;
		else
			UseImage.IsChecked = true;

		StrengthSlider.Value = current.BackgroundImageStrength;
		BlurSlider.Value = current.BackgroundImageBlur;
		TintSlider.Value = current.BackgroundImageTint;

		// Text on the image: the theme's, black or white.
		var color = (current.BookmarkTextColor ?? "theme").Trim().ToLowerInvariant();
		// Anything other than black or white, a missing value included, lands on Theme; the trim
		// and lower-casing let " White " match white.
		switch (color) {
			case "black":
				TextBlack.IsChecked = true;
				break;
			case "white":
				TextWhite.IsChecked = true;
				break;
			default:
				TextTheme.IsChecked = true;
				break;
		}

		// Hooked up only after the starting values are set, so loading fills the controls without
		// calling Push or Reshuffle.
		StrengthSlider.ValueChanged += (_, _) => Push();
		BlurSlider.ValueChanged += (_, _) => Push();
		TintSlider.ValueChanged += (_, _) => Push();
		foreach (var text in new RadioButton[] { TextTheme, TextBlack, TextWhite })
			text.Checked += (_, _) => Push();

		// Switching what's turned up picks a fresh one of it.
		foreach (var radio in new RadioButton[] { UseImage, UseFolder })
			radio.Checked += (_, _) => {
				BackgroundPicture.Reshuffle();
				Push();
			};

		ShowPaths();
	}

	private void Ok_Click(object sender, RoutedEventArgs e) {
		// Rounded the same way Push rounds them, so what's kept matches the last preview;
		// Math.Round takes halves to even, so 34.5 becomes 34 and 35.5 becomes 36.
		Strength = Math.Round(StrengthSlider.Value);
		Blur = Math.Round(BlurSlider.Value);
		Tint = Math.Round(TintSlider.Value);
		TextColor = Chosen();
		// Either one can be chosen — it's this that decides which is turned up.
		Source = Using();
		DialogResult = true;
	}

	/// <summary>
	/// Which one's to be turned up — "folder" or "image".
	/// </summary>
	private string Using() => UseFolder.IsChecked == true ? "folder" : "image";

	// ---------------------------------------------------------------------
	// The two choices
	// ---------------------------------------------------------------------

	private void ShowPaths() {
		PicturePathText.Text = string.IsNullOrWhiteSpace(Picture)
			? "No picture chosen"
			: Picture;
		FolderPathText.Text = string.IsNullOrWhiteSpace(Folder)
			? "No folder chosen"
			: Folder;
	}

	private void ChoosePicture_Click(object sender, RoutedEventArgs e) {
		var dialog = new OpenFileDialog {
			Title = "Choose a background picture",
			Filter = "Pictures|*.jpg;*.jpeg;*.png;*.bmp;*.webp;*.gif;*.tif;*.tiff|All Files|*.*",
		};
		if (dialog.ShowDialog(this) != true) return;
		Picture = dialog.FileName;
		// Picking a picture also switches Use to it; if that radio wasn't checked already, its
		// Checked handler reshuffles and pushes as well.
		UseImage.IsChecked = true;
		// A strength under 5 would leave the new picture barely there, so it's raised: 2 becomes
		// 35. Moving the slider fires its own Push before the one below.
		if (StrengthSlider.Value < 5) StrengthSlider.Value = 35;
		ShowPaths();
		Push();
	}

	private void ChooseFolder_Click(object sender, RoutedEventArgs e) {
		var dialog = new OpenFolderDialog { Title = "Choose a folder of pictures" };
		if (dialog.ShowDialog(this) != true) return;
		Folder = dialog.FolderName;
		UseFolder.IsChecked = true;
		BackgroundPicture.Reshuffle();
		if (StrengthSlider.Value < 5) StrengthSlider.Value = 35;
		ShowPaths();
		Push();
	}

	private void ClearPicture_Click(object sender, RoutedEventArgs e) {
		// Only the path is emptied; the Use choice stays as it was.
		Picture = "";
		ShowPaths();
		Push();
	}

	private void ClearFolder_Click(object sender, RoutedEventArgs e) {
		Folder = "";
		BackgroundPicture.Reshuffle();
		ShowPaths();
		Push();
	}

	// ---------------------------------------------------------------------
	// Preview
	// ---------------------------------------------------------------------

	private string Showing() => BackgroundPicture.For(new AppSettings {
		BackgroundImage = Picture,
		BackgroundImageFolder = Folder,
		BackgroundImageSource = Using(),
	});

	/// <summary>
	/// Called with the picture from Showing, then strength, blur and tint rounded, then the text
	/// colour; with none set, Push does nothing.
	/// </summary>
	public Action<string, double, double, double, string>? Preview { get; init; }

	/// <summary>
	/// The chosen text colour: "theme", "black" or "white".
	/// </summary>
	private string Chosen() => TextBlack.IsChecked == true
		? "black"
		: TextWhite.IsChecked == true
			? "white"
			: "theme";

	/// <summary>
	/// Shows what it'll look like behind the window, as the sliders are moved.
	/// </summary>
	private void Push() {
		Preview?.Invoke(
			Showing(),
			Math.Round(StrengthSlider.Value),
			Math.Round(BlurSlider.Value),
			Math.Round(TintSlider.Value),
			Chosen());
	}
}
