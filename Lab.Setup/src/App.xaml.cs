/*
 * Parses Setup's arguments first, then either opens the main window or runs quietly and exits with
 * the result code.
 */
using System.Windows;

namespace Lab.Setup;

public partial class App
{
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        SetupCommand.Parse(e.Args);
        if (!SetupCommand.Quiet)
        {
            new MainWindow(SetupCommand.Uninstall).Show();
            return;
        }

        // The 0 or 1 from the quiet run becomes the process exit code.
        Shutdown(await SetupCommand.RunQuietAsync());
    }
}
