/*
 * Starts the app: loads the settings, registers the app-wide class handlers and opens the main
 * window.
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
            UiScale.Register();
            NegativeButtons.Register();
            new MainWindow(settings).Show();
        }
    }
}
