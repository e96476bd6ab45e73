using System.Diagnostics;
using System.IO;

namespace Lab.Setup;

/// <summary>
/// What Setup was started with. The desktop's update passes /client "&lt;server&gt;" /quiet /start;
/// the uninstall entry passes /uninstall.
/// </summary>
public static class SetupCommand
{
    /// <summary>The folder with the payload and payload.sha256: the one Setup.exe runs from.</summary>
    public static string SourceFolder => AppContext.BaseDirectory.TrimEnd('\\', '/');

    public static string? Client { get; private set; }
    public static bool Quiet { get; private set; }
    public static bool Start { get; private set; }
    public static bool Uninstall { get; private set; }

    public static void Parse(string[] args)
    {
        for (var i = 0; i < args.Length; i++)
        {
            switch (args[i].ToLowerInvariant())
            {
                case "/client" when i + 1 < args.Length: Client = args[++i]; break;
                case "/quiet": Quiet = true; break;
                case "/start": Start = true; break;
                case "/uninstall": Uninstall = true; break;
            }
        }
    }

    /// <summary>Runs without a window; the outcome goes to setup.log only. Returns the exit code.</summary>
    public static async Task<int> RunQuietAsync()
    {
        var paths = SetupPaths.Default;
        var mode = Uninstall ? SetupMode.Uninstall : Client is null ? SetupMode.Server : SetupMode.Computer;
        try
        {
            await new Installer(SourceFolder, paths, _ => { }).RunAsync(new SetupChoice(mode, Client));
        }
        catch (Exception exception)
        {
            Installer.LogFailure(paths, exception);
            return 1;
        }

        // Through explorer.exe, so the new program starts un-elevated.
        if (Start && mode != SetupMode.Uninstall && File.Exists(paths.DesktopExe))
            Process.Start(new ProcessStartInfo("explorer.exe") { ArgumentList = { paths.DesktopExe } });
        return 0;
    }
}
