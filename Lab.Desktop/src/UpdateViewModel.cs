using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Input;
using Lab.Application.Updates;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;
using Path = System.IO.Path;

namespace Lab.Desktop;

/// <summary>
/// The desktop program's side of updating. Two jobs: show a notice when the SERVER's program
/// is newer than this one, and do the update when the user presses that button.
/// </summary>
/// <remarks>
/// WHAT THE USER NOTICES. On login it compares THE PROGRAM VERSIONS — nothing else; there is no question about
/// a database. When the server is newer, the user gets a small clear warning and one button that
/// downloads the server's own program, checks its fingerprint and starts it. When the server's program is OLDER the user
/// only reads the line — an old program is never installed over a newer server.
/// </remarks>
public sealed class UpdateViewModel : PageModel
{
    private readonly LabApiClient api;
    private int percent;
    private bool offered;

    /// <summary>Starts the downloaded setup program (and asks Windows to allow it). False = they did not allow it.</summary>
    public Func<string, string, bool> StartSetup { get; set; } = (file, arguments) =>
    {
        try
        {
            // UseShellExecute must be true for the "runas" verb to raise the Windows elevation
            // prompt. A declined prompt throws Win32Exception, which becomes false.
            Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = true, Verb = "runas" });
            return true;
        }
        catch (Win32Exception) { return false; }
    };

    public UpdateViewModel(LabApiClient api) { this.api = api; UpdateNow = new Command(async _ => await UpdateAsync()); }

    /// <summary>This program's version — written in the program itself (the application version).</summary>
    public static string MyVersion => ProgramVersion.Parse(Assembly.GetExecutingAssembly()
        .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion)?.ToString(3) ?? "1.0.0";

    public Func<string, bool>? Confirm { get; set; }
    public Action? CloseProgram { get; set; }

    /// <summary>"same" | "newer" | "older" — what we learned from the server.</summary>
    public string State
    {
        get => state;
        private set
        {
            if (Set(ref state, value))
            {
                OnPropertyChanged(nameof(ServerIsNewer));
                OnPropertyChanged(nameof(ServerIsOlder));
                OnPropertyChanged(nameof(Text));
            }
        }
    }

    public bool ServerIsNewer => State == "newer";
    public bool ServerIsOlder => State == "older";

    /// <summary>The version that the connected server has (shown when it is newer).</summary>
    public string ServerVersion
    {
        get => serverVersion;
        private set => Set(ref serverVersion, value);
    }

    /// <summary>How much of the download is done, 0–100 (the bar under the button).</summary>
    public int Percent
    {
        get => percent;
        private set => Set(ref percent, value);
    }

    /// <summary>
    /// The notice text, in the language shown: the newer and the older notice, each with both versions.
    /// </summary>
    public string Text => State switch
    {
        "newer" => string.Format(Loc.Instance["UpdateAvailable"], ServerVersion, MyVersion),
        "older" => string.Format(Loc.Instance["UpdateServerOlder"], MyVersion, ServerVersion),
        _       => "",
    };

    /// <summary>
    /// Both texts are read from Loc each time, so a language switch only needs the change notices.
    /// </summary>
    protected override void OnLanguageChanged()
    {
        OnPropertyChanged(nameof(Text));
        OnPropertyChanged(nameof(AboutStatus));
    }

    public ICommand UpdateNow { get; }

    /// <summary>Tells us what the server's version is (the caller decides whether to show a notice).</summary>
    public void Check(string server, bool serverIsThisComputer)
    {
        // An unreadable server version shows as an empty string.
        ServerVersion = ProgramVersion.Parse(server)?.ToString(3) ?? "";
        IsServerComputer = serverIsThisComputer;
        // When this computer is the server, the state is always "same", whatever the versions say.
        // Otherwise the raw server string is compared, not the trimmed ServerVersion.
        State = serverIsThisComputer ? "same" : ProgramVersion.Compare(MyVersion, server);
        OnPropertyChanged(nameof(AboutStatus));
    }

    // ---- the INSTALL REPORT (Settings) — this computer vs the server it is connected to ------

    /// <summary>This program's version, as a number a person reads (for example 1.1.4).</summary>
    public string ThisVersion => MyVersion;

    /// <summary>The program of THIS computer is the one written on the server.</summary>
    public bool IsServerComputer { get; private set; }

    /// <summary>The newest program on the server — asked only when someone OPENS Settings,
    /// so that the version shown there is right.</summary>
    public string NewestOnServer
    {
        get => newestOnServer;
        private set { if (Set(ref newestOnServer, value)) OnPropertyChanged(nameof(AboutStatus)); }
    }

    /// <summary>The one line under the INSTALL REPORT — update, server older, all the same, or this IS the server.</summary>
    public string AboutStatus
    {
        get
        {
            var loc = Loc.Instance;
            return State switch
            {
                "newer" => loc["AboutUpdateReady"],
                "older" => loc["AboutServerOlder"],
                _       => IsServerComputer ? loc["AboutServerHint"] : loc["AboutUpToDate"],
            };
        }
    }

    /// <summary>
    /// Called when the INSTALL REPORT opens: asks the server what it has. A server that never
    /// wrote down a program just means nothing is known — not an error worth showing.
    /// </summary>
    public async Task LoadAboutAsync()
    {
        try
        {
            var info = await api.UpdateInfoAsync();
            // A version that cannot be parsed is shown as the server sent it. No program on the
            // server gives an empty string.
            NewestOnServer = info.Available ? ProgramVersion.Parse(info.Version)?.ToString(3) ?? info.Version : "";
        }
        catch (ApiException) { NewestOnServer = ""; }
    }

    public async Task OfferAsync()
    {
        // The flag is set before awaiting, so a second call while the first update runs returns at
        // once.
        if (offered || !ServerIsNewer) return;
        offered = true; // once per login — no begging
        await UpdateAsync();
    }

    private async Task UpdateAsync()
    {
        // Busy stops a second download from starting while one is in progress.
        if (!ServerIsNewer || Busy) return;

        // No Confirm handler counts as a refusal; only an explicit true goes on.
        if (Confirm?.Invoke(string.Format(Loc.Instance["UpdateConfirm"], ServerVersion)) != true) return;

        string? file = null;
        if (!await RunAsync(async () =>
        {
            var info = await api.UpdateInfoAsync();
            // A missing fingerprint counts as no update, so nothing is ever downloaded that cannot
            // be checked.
            if (!info.Available || info.Sha256 == null) throw new ApiException("update_not_available", 404);

            var directory = Path.Combine(Path.GetTempPath(), "ShowDayLab-Update");
            Directory.CreateDirectory(directory);
            // A fresh name for each attempt, so leftovers from an earlier try or a still-running
            // installer never collide with this download.
            file = Path.Combine(directory, $"ShowDayLab-Setup-{Guid.NewGuid():N}.exe");

            // Progress raises its callback on the context where it was created, so Percent changes
            // on the UI thread when this runs there.
            var progress = new Progress<int>(p => Percent = p);
            if (!await api.DownloadUpdateAsync(file, info.Sha256, progress))
            {
                // A file whose fingerprint does not match is removed before the error, so it can
                // never be started.
                File.Delete(file);
                throw new ApiException("update_damaged", 0);
            }
        }))
            return;
        if (file is null) return;

        // /start: after the quiet install the NEW program opens by itself — the person logs in to it.
        if (!StartSetup(file, $"/client \"{api.ServerAddress}\" /quiet /start"))
        {
            Say("UpdateCancelled", error: true);
            return;
        }

        Say("UpdateRunning");
        CloseProgram?.Invoke(); // this program steps aside; the installer replaces it
    }

    private string state = "same";
    private string serverVersion = "", newestOnServer = "";
}
