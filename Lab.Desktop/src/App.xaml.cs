/*
 * Starts the client: first installs a last-chance handler for exceptions on the UI thread, then
 * loads saved settings, applies language and theme, and builds the API client, view model and main
 * window. The handler logs each exception under the user's application-data folder, shows at most
 * one error dialog, then exits with code 1.
 */
namespace Lab.Desktop;

using System.IO;
using System.Windows;
using System.Windows.Threading;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;

public partial class App : Application
{
    private bool errorShown;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        DispatcherUnhandledException += (_, args) =>
        {
            try
            {
                var logs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TalroRo", "logs");
                Directory.CreateDirectory(logs);
                File.AppendAllText(Path.Combine(logs, "desktop.log"), $"{DateTimeOffset.UtcNow:O} {args.Exception}{Environment.NewLine}");
            }
            catch (IOException) { }
            args.Handled = true;
            // A second exception raised while the dialog's own message loop runs is still logged
            // but gets no further dialog.
            if (errorShown)
            {
                return;
            }
            errorShown = true;
            _ = MessageBox.Show(args.Exception.Message, "ElraVan Lab Pro", MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown(1);
        };

        var settings = ClientSettings.Load();
        Loc.Instance.Language = settings.Language;
        Theme.Apply(settings.Theme);
        var api = new LabApiClient(settings.ServerUrl) { Outbox = new Outbox() };
        var window = new MainWindow(new MainViewModel(settings, api));
        MainWindow = window;
        window.Show();
    }
}
