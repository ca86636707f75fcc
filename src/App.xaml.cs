/*
 * Starts the app: loads the settings, paints the theme the system asks for with the user's colours
 * (and again whenever the system's mode changes), registers the app-wide class handlers and opens
 * the main window.
 */
using System.Windows;
using MpcHcVideoEditor.Helpers;
using MpcHcVideoEditor.Services;

namespace MpcHcVideoEditor
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var settings = new SettingsService();
            ApplyTheme(settings.Current);
            SystemTheme.Changed += () => Dispatcher.Invoke(() => ApplyTheme(settings.Current));
            SystemTheme.Watch();
            UiScale.Register();
            NegativeButtons.Register();
            new MainWindow(settings).Show();
        }

        private static void ApplyTheme(AppSettings settings)
        {
            ThemeService.Apply(ThemeService.ByKey(SystemTheme.ResolveThemeKey()));
            ButtonColors.Apply(settings.ButtonColors, ThemeService.Current);
            StatusbarAppearance.Apply(settings, ThemeService.Current);
        }
    }
}
