/*
 * Installs, updates or removes the program on a Windows machine by running bundled and system
 * programs as child processes and by writing files and the 64-bit machine registry. Run checks the
 * source against its manifest and against the installed version. It then either prepares the
 * server or, for a lab computer, only copies the desktop files; both paths end in Finish. Server
 * preparation stops the running server, copies files, sets up the database, writes settings,
 * optionally restores a backup, registers and starts the scheduled task, and polls the health
 * endpoint. Every child program goes through Run, and every line goes through Log, which masks the
 * passwords gathered in the shared Secrets list.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using Microsoft.Win32;

namespace Lab.Setup;

/// <summary>
/// The engine behind the window: installs the server or a lab computer from the source folder, or
/// uninstalls. A step that fails throws a SetupException with the SetupText key for it.
/// </summary>
public sealed class Installer(string sourceFolder, SetupPaths paths, Action<string> log)
{
    /// <summary>Passwords made or typed during this run; the log never shows them.</summary>
    private static readonly List<string> Secrets = [];

    /// <summary>
    /// Top-level folders copied from the source for a server install; Copy skips any the source
    /// lacks, so a missing one is not an error.
    /// </summary>
    private static readonly string[] ServerFolders = ["dotnet", "Server", "Desktop", "pgsql", "Guides", "Tools", "Updates"];
    /// <summary>
    /// A lab computer gets no Server folder, which is why IsServerInstalled stays false after such
    /// an install.
    /// </summary>
    private static readonly string[] ComputerFolders = ["dotnet", "Desktop", "Guides"];

    /// <summary>
    /// Falls back to 1.0 when the assembly has no version; the value is compared with the installed
    /// DisplayVersion and also written as it.
    /// </summary>
    private static Version Version => typeof(Installer).Assembly.GetName().Version ?? new Version(1, 0);

    /// <summary>
    /// Opens the 64-bit registry view, so the uninstall entry lands in the same place however this
    /// process is built.
    /// </summary>
    private static RegistryKey Machine => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

    /// <summary>
    /// The shortcut sits on the all-users desktop, so Finish and Uninstall reach the same file.
    /// </summary>
    private static string Shortcut => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), SetupNames.ShortcutName);

    public bool IsInstalled
    {
        get
        {
            // The uninstall key is written only at the end of Finish, so a run that failed before
            // that point does not count as installed.
            using var key = Machine.OpenSubKey(SetupNames.UninstallKey);
            return key is not null;
        }
    }

    /// <summary>Only a server install has the server program.</summary>
    public bool IsServerInstalled => File.Exists(paths.ServerExe);

    /// <summary>
    /// Runs the blocking work on a thread-pool thread; a SetupException thrown inside surfaces when
    /// the returned task is awaited.
    /// </summary>
    public Task RunAsync(SetupChoice choice) => Task.Run(() => Run(choice));

    /// <summary>Appends the failure to setup.log. It never throws: the caller is already handling one.</summary>
    public static void LogFailure(SetupPaths paths, Exception exception)
    {
        try
        {
            // Append masks the known secrets too, so an exception text that echoes a password is
            // hidden here as well.
            Append(paths, "Failed: " + exception);
        }
        catch (Exception)
        {
            // Nowhere left to write it; the error card still shows.
        }
    }

    private void Run(SetupChoice choice)
    {
        // Registered before the first Log, so every later line, child program output included, has
        // the backup password masked.
        if (!string.IsNullOrEmpty(choice.BackupPassword)) Secrets.Add(choice.BackupPassword);
        Log($"Setup {Version}: {choice.Mode} from {sourceFolder}");
        if (choice.Mode == SetupMode.Uninstall)
        {
            Uninstall();
            return;
        }

        // Every mode but Uninstall checks the source against its manifest first; mismatched
        // entries are logged by name and nothing is copied.
        var bad = SetupPlan.Verify(sourceFolder);
        if (bad.Count > 0)
        {
            Log("Not as in " + SetupPlan.ManifestName + ": " + string.Join(", ", bad));
            throw new SetupException("ErrPayload");
        }

        using (var key = Machine.OpenSubKey(SetupNames.UninstallKey))
        {
            // A missing key gives an empty version string; the check refuses to put this build
            // over a newer one already registered.
            if (SetupPlan.IsOlderThanInstalled(Version, key?.GetValue("DisplayVersion") as string ?? ""))
                throw new SetupException("ErrNewerInstalled");
        }

        if (choice.Mode == SetupMode.Server)
        {
            Server(choice);
            return;
        }

        // A computer install is refused on a machine that already has the server program.
        if (IsServerInstalled) throw new SetupException("ErrIsServer");
        // A null from ServerAddress means the typed address is unusable, and the run stops before
        // any file is copied.
        var address = SetupPlan.ServerAddress(choice.ServerAddress ?? "") ?? throw new SetupException("ErrAddress");
        Copy(ComputerFolders);
        Finish(address);
    }

    private void Server(SetupChoice choice)
    {
        // Classified once up front; the same state later decides whether SetUpDatabase keeps,
        // wipes or creates the cluster.
        var state = DatabaseState();
        // A restore is only allowed where there is neither an installed server nor a laboratory
        // database, so no existing data is replaced.
        if (choice.BackupFile is not null && (IsServerInstalled || state == DatabaseFolderState.Laboratory))
            throw new SetupException("ErrRestoreOverExisting");
        if (state == DatabaseFolderState.Unknown) throw new SetupException("ErrDatabaseFolder");

        // Before an update the data is backed up; exit code 3 means backups are not set up yet.
        if (IsServerInstalled && Run(paths.ServerExe, ["backup"], paths.Server).Code is not (0 or 3))
            throw new SetupException("ErrBackupBeforeUpdate");
        // Read before anything is changed; a non-null value marks an update, whose https and plain
        // ports are kept below.
        var settings = File.Exists(paths.ServerSettings) ? File.ReadAllText(paths.ServerSettings) : null;
        // Ending the task and stopping the database service releases their files so the copy can
        // overwrite them.
        StopServer();

        Log("Copying the files.");
        Copy(ServerFolders);
        // Staged where the server serves the update from (/api/update/setup).
        if (Environment.GetEnvironmentVariable(SetupPlan.OneFileVariable) is { } oneFile && File.Exists(oneFile))
            CopyFile(oneFile, paths.UpdateSetup);
        // 1638: a newer one is there already; 3010: it is in, after a restart.
        var redist = Path.Combine(sourceFolder, "vc_redist.x64.exe");
        // Only run when the source ships the redistributable; its absence is not an error.
        if (File.Exists(redist) && Run(redist, ["/install", "/quiet", "/norestart"]).Code is not (0 or 1638 or 3010))
            throw new SetupException("ErrRuntime");

        // Made before icacls runs, so the grant below reaches them.
        foreach (var folder in new[] { paths.Database, paths.Backups, paths.Logs }) Directory.CreateDirectory(folder);
        // (OI)(CI)M grants modify rights that new files and folders inherit; /T covers what
        // already exists and /C carries on past entries it cannot change.
        Must("ErrPermissions", Run("icacls.exe", [paths.DataRoot, "/grant", $"*{SetupNames.ServiceAccountSid}:(OI)(CI)M", "/T", "/C", "/Q"]));

        Log("Preparing the database.");
        // A new role password on every run, registered as a secret before any log line can contain
        // it; the role and the settings both get it.
        var password = SetupPlan.NewSecret();
        Secrets.Add(password);
        var databasePort = SetUpDatabase(state, password);
        // An update keeps the ports the server has; a new server takes the first free ones.
        var https = settings is null ? SetupPlan.FreePort(5443, SetupPlan.PortInUse, databasePort) : SetupPlan.PortsOf(settings).https;
        var plain = settings is null ? SetupPlan.FreePort(5080, SetupPlan.PortInUse, databasePort, https) : SetupPlan.PortsOf(settings).plain;
        // Rewritten on every run, because the role password is new each time.
        File.WriteAllText(paths.ServerSettings, SetupPlan.ServerSettings(databasePort, password, paths.PostgresBin, paths.Backups, https, plain));

        // Before the server's first start, which would make an empty database in its place.
        if (choice.BackupFile is not null)
        {
            Log("Restoring " + choice.BackupFile);
            // The backup password, if any, goes to the program's standard input rather than onto
            // its command line.
            if (Run(paths.ServerExe, ["restore", choice.BackupFile], paths.Server, input: choice.BackupPassword).Code != 0)
                throw new SetupException("ErrRestore");
        }

        // Only the https port is passed to the firewall script.
        Must("ErrRun", Run("powershell.exe", ["-NoProfile", "-ExecutionPolicy", "Bypass", "-File", paths.Firewall, "-Port", https.ToString()]));
        var task = Path.Combine(Path.GetTempPath(), "ShowDayLab-task.xml");
        // /F on the create below replaces a task of the same name, so an update re-registers it
        // from this definition.
        File.WriteAllText(task, SetupPlan.ServerTaskXml(paths.ServerExe, paths.Server), Encoding.Unicode);
        Must("ErrRun", Run("schtasks.exe", ["/Create", "/F", "/TN", SetupNames.ServerTask, "/XML", task]));
        File.Delete(task);
        Must("ErrRun", Run("schtasks.exe", ["/Run", "/TN", SetupNames.ServerTask]));

        Log("Waiting for the server.");
        // Polls the plain port on localhost, the same address written into this machine's client
        // defaults.
        WaitForServer(plain);
        Finish($"http://localhost:{plain}");
    }

    private DatabaseFolderState DatabaseState()
    {
        var folder = paths.Database;
        // The four facts are whether the folder holds anything, whether PG_VERSION is present,
        // whether the unfinished marker is left over, and whether the admin secret file exists;
        // DatabaseFolder maps them to a state.
        return SetupPlan.DatabaseFolder(
            Directory.Exists(folder) && Directory.EnumerateFileSystemEntries(folder).Any(),
            File.Exists(Path.Combine(folder, "PG_VERSION")),
            File.Exists(paths.DatabaseUnfinished),
            File.Exists(paths.DatabaseAdminSecret));
    }

    /// <summary>Makes the database, or keeps the one there, runs its service and gives the server's role
    /// this password. Returns the database's port.</summary>
    private int SetUpDatabase(DatabaseFolderState state, string password)
    {
        try
        {
            var settings = Path.Combine(paths.Database, "postgresql.conf");
            int port;
            if (state == DatabaseFolderState.Laboratory)
            {
                // A kept cluster keeps its port from postgresql.conf, or 5432 when none can be
                // read from it.
                port = SetupPlan.PortFromPostgresSettings(File.ReadAllText(settings)) ?? 5432;
            }
            else
            {
                // The marker is written before initdb and deleted only after the role is set, so a
                // run stopped anywhere in between leaves a folder the next run sees as Unfinished
                // and clears.
                File.WriteAllText(paths.DatabaseUnfinished, "");
                if (state == DatabaseFolderState.Unfinished)
                {
                    // An interrupted cluster is discarded and the folder remade empty, since
                    // initdb needs an empty target.
                    Directory.Delete(paths.Database, true);
                    Directory.CreateDirectory(paths.Database);
                }

                // The superuser password reaches initdb through a file, not the command line; the
                // file stays and is read back below.
                File.WriteAllText(paths.DatabaseAdminSecret, SetupPlan.NewSecret());
                Must("ErrDatabase", Run(Path.Combine(paths.PostgresBin, "initdb.exe"), ["-D", paths.Database, "-U", "postgres",
                    "-E", "UTF8", "--no-locale", "-A", "scram-sha-256", "--pwfile=" + paths.DatabaseAdminSecret]));
                port = SetupPlan.FreePort(5432, SetupPlan.PortInUse);
                // Appended at the end of postgresql.conf, where a later setting overrides an
                // earlier one.
                File.AppendAllText(settings, SetupPlan.PostgresSettings(port));
            }

            // Read back in both branches: for a kept cluster it is the secret written when that
            // cluster was made.
            var admin = File.ReadAllText(paths.DatabaseAdminSecret).Trim();
            Secrets.Add(admin);
            // An empty state means sc.exe knows no such service, so it is registered to start
            // automatically under the service account; an existing registration is reused.
            if (PostgresState() == "")
                Must("ErrDatabase", Run(Path.Combine(paths.PostgresBin, "pg_ctl.exe"), ["register", "-N", SetupNames.PostgresService,
                    "-U", SetupNames.ServiceAccountName, "-D", paths.Database, "-S", "auto"]));
            // The result is not checked here; WaitFor decides, so a service that was already
            // running passes too.
            Run("sc.exe", ["start", SetupNames.PostgresService]);
            if (!WaitFor("RUNNING")) throw new SetupException("ErrDatabase");

            // A kept cluster already has the role and gets the Reset statement; a fresh one gets
            // the creating statement.
            var sql = state == DatabaseFolderState.Laboratory
                ? SetupPlan.ResetDatabaseUserSql(password)
                : SetupPlan.DatabaseUserSql(password);
            // ON_ERROR_STOP=1 makes psql exit non-zero on the first failing statement, so Must
            // sees it; -X skips any psqlrc, and the superuser password goes through PGPASSWORD.
            Must("ErrDatabase", Run(Path.Combine(paths.PostgresBin, "psql.exe"), ["-h", "localhost", "-p", port.ToString(),
                "-U", "postgres", "-d", "postgres", "-X", "-q", "-v", "ON_ERROR_STOP=1"], input: sql, password: admin));
            File.Delete(paths.DatabaseUnfinished);
            return port;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Log(e.Message);
            throw new SetupException("ErrDatabase");
        }
    }

    /// <summary>Ends the server task and stops the database service, where there are any.</summary>
    private void StopServer()
    {
        // Attempted even when no task exists; a non-zero exit is only logged, because Run does not
        // throw on one.
        Run("schtasks.exe", ["/End", "/TN", SetupNames.ServerTask]);
        // An empty state means no service is registered.
        if (PostgresState() is "" or "STOPPED") return;
        Run("sc.exe", ["stop", SetupNames.PostgresService]);
        // A service that is not stopped after about a minute ends the run before any file is
        // overwritten.
        if (!WaitFor("STOPPED")) throw new SetupException("ErrDatabaseStop");
    }

    /// <summary>
    /// Callers treat an empty result as no such service.
    /// </summary>
    private string PostgresState() => SetupPlan.ServiceState(Run("sc.exe", ["query", SetupNames.PostgresService]).Output);

    private bool WaitFor(string state)
    {
        // Up to 60 polls one second apart, about a minute, returning on the first match.
        for (var i = 0; i < 60; i++)
        {
            if (PostgresState() == state) return true;
            Thread.Sleep(1000);
        }

        return false;
    }

    private static void WaitForServer(int port)
    {
        // Each try costs at most 5 seconds plus a 2-second pause, so the 90 tries allow between
        // about 3 and 10.5 minutes.
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        // The first start migrates the database and makes the certificate, which takes a while.
        for (var i = 0; i < 90; i++)
        {
            try
            {
                // A non-success status, a refused connection and a timeout all count as not ready
                // and lead to another try.
                using var answer = http.Send(new HttpRequestMessage(HttpMethod.Get, $"http://localhost:{port}/api/health"));
                if (answer.IsSuccessStatusCode) return;
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
            {
                // Not listening yet.
            }

            Thread.Sleep(2000);
        }

        throw new SetupException("ErrServer");
    }

    /// <summary>What both kinds of install end with: the desktop's server, the shortcut and the uninstall entry.</summary>
    private void Finish(string serverUrl)
    {
        // DataRoot may not exist yet on a lab computer, where the server branch never created it.
        Directory.CreateDirectory(paths.DataRoot);
        // On a lab computer this is the typed address; on the server it is the local plain port.
        File.WriteAllText(paths.ClientDefaults, SetupPlan.ClientDefaults(serverUrl));
        try
        {
            // The COM object is bound late through dynamic; any failure, including a missing
            // ProgID that throws because of the true argument, becomes a shortcut error.
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true)!)!;
            var link = shell.CreateShortcut(Shortcut);
            link.TargetPath = paths.DesktopExe;
            link.WorkingDirectory = paths.Desktop;
            link.Save();
        }
        catch (Exception e)
        {
            Log(e.Message);
            throw new SetupException("ErrShortcut");
        }

        // Written last, so IsInstalled turns true only after every earlier step succeeded.
        using (var key = Machine.CreateSubKey(SetupNames.UninstallKey))
        {
            key.SetValue("DisplayName", "ShowDay Lab Pro");
            key.SetValue("DisplayVersion", Version.ToString(3));
            key.SetValue("DisplayIcon", paths.DesktopExe);
            key.SetValue("InstallLocation", paths.ProgramRoot);
            // Starts the Setup copy made by Copy, quoted so paths with spaces work.
            key.SetValue("UninstallString", $"\"{paths.SetupCopy}\" /uninstall");
            key.SetValue("NoModify", 1);
            key.SetValue("NoRepair", 1);
        }

        // When the source was unpacked into a temporary folder from a one-file package, that
        // folder is removed after this process exits.
        if (SetupPlan.IsThrowawayUnpack(sourceFolder, Environment.GetEnvironmentVariable(SetupPlan.OneFileVariable) ?? "", Path.GetTempPath()))
            DeleteLater(sourceFolder);
        Log("Done.");
    }

    /// <summary>Removes the program, the database service, the task, the firewall rule, the shortcut and the
    /// uninstall entry. DataRoot stays.</summary>
    private void Uninstall()
    {
        // StopServer comes first so files are released; if the database will not stop, the
        // uninstall ends before anything is removed.
        StopServer();
        Run("schtasks.exe", ["/Delete", "/F", "/TN", SetupNames.ServerTask]);
        if (PostgresState() != "") Run("sc.exe", ["delete", SetupNames.PostgresService]);
        // The firewall script lives in the installed program, so it is only called while it is
        // still there.
        if (File.Exists(paths.Firewall))
            Run("powershell.exe", ["-NoProfile", "-ExecutionPolicy", "Bypass", "-File", paths.Firewall, "-Remove"]);
        // File.Delete does nothing when the shortcut is already gone.
        File.Delete(Shortcut);
        if (Directory.Exists(paths.ProgramRoot))
        {
            try
            {
                // Subfolders go first and whole, then top-level files, skipping the running
                // executable, which Windows keeps locked.
                foreach (var folder in Directory.GetDirectories(paths.ProgramRoot)) Directory.Delete(folder, true);
                foreach (var file in Directory.GetFiles(paths.ProgramRoot))
                    if (!string.Equals(file, Environment.ProcessPath, StringComparison.OrdinalIgnoreCase)) File.Delete(file);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                Log(e.Message);
                throw new SetupException("ErrFileInUse");
            }

            // A Setup.exe running from ProgramRoot cannot delete itself; the rest goes once it has closed.
            DeleteLater(paths.ProgramRoot);
        }

        // false makes a missing key no error, so a repeated uninstall still completes.
        Machine.DeleteSubKeyTree(SetupNames.UninstallKey, false);
        Log("Removed. The data stays in " + paths.DataRoot);
    }

    private void Copy(string[] folders)
    {
        // Each file keeps its path relative to the source, e.g. Server/app.dll lands at
        // ProgramRoot/Server/app.dll.
        foreach (var folder in folders.Select(f => Path.Combine(sourceFolder, f)).Where(Directory.Exists))
        {
            foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                CopyFile(file, Path.Combine(paths.ProgramRoot, Path.GetRelativePath(sourceFolder, file)));
        }

        // The uninstall entry starts this copy.
        if (Environment.ProcessPath is { } self) CopyFile(self, paths.SetupCopy);
    }

    private void CopyFile(string from, string to)
    {
        // When Setup runs from the installed copy, source and target are the same file and nothing
        // is copied.
        if (SetupPlan.SameFile(from, to)) return;
        Directory.CreateDirectory(Path.GetDirectoryName(to)!);
        // IOException is retried up to ten times, one second apart; the tenth failure, or an
        // UnauthorizedAccessException at once, ends in ErrFileInUse.
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                File.Copy(from, to, true);
                return;
            }
            catch (IOException) when (attempt < 10)
            {
                Thread.Sleep(1000);         // The desktop that started an update may still be closing.
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                Log(e.Message);
                throw new SetupException("ErrFileInUse");
            }
        }
    }

    /// <summary>Deletes the folder once this Setup has exited.</summary>
    private static void DeleteLater(string folder)
    {
        // Waits for this process to exit, then removes the folder; single quotes in the path are
        // doubled for the PowerShell single-quoted string.
        var script = $"Wait-Process -Id {Environment.ProcessId} -ErrorAction SilentlyContinue; " +
                     $"Remove-Item -LiteralPath '{folder.Replace("'", "''")}' -Recurse -Force";
        // Neither waited for nor read, so it outlives this process.
        Process.Start(new ProcessStartInfo("powershell.exe") { ArgumentList = { "-NoProfile", "-Command", script }, CreateNoWindow = true });
    }

    private static void Must(string key, (int Code, string Output) result)
    {
        if (result.Code != 0) throw new SetupException(key);
    }

    /// <summary>Runs a Windows or bundled program; what it says is logged when it fails. Input goes to its
    /// standard input, a password to PGPASSWORD.</summary>
    private (int Code, string Output) Run(string file, string[] args, string? folder = null, string? input = null, string? password = null)
    {
        // Without a given folder, WorkingFolderFor picks one from the program's path and the
        // system directory.
        var start = new ProcessStartInfo(file)
        {
            WorkingDirectory = folder ?? SetupPlan.WorkingFolderFor(file, Environment.SystemDirectory),
            CreateNoWindow = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = input is not null,
        };
        foreach (var arg in args) start.ArgumentList.Add(arg);
        // Set only in this child's environment, keeping the password off its command line.
        if (password is not null) start.Environment["PGPASSWORD"] = password;
        try
        {
            using var process = Process.Start(start)!;
            // Standard error drains in the background while standard output is read here, so
            // neither pipe fills up and blocks the child.
            var error = process.StandardError.ReadToEndAsync();
            if (input is not null)
            {
                // Closing standard input after writing lets programs that read to end of input,
                // such as psql, finish.
                process.StandardInput.WriteLine(input);
                process.StandardInput.Close();
            }

            var output = process.StandardOutput.ReadToEnd() + error.Result;
            process.WaitForExit();
            // Only failing runs are logged with their output, and Log masks any secrets in it.
            if (process.ExitCode != 0) Log($"{Path.GetFileName(file)} {string.Join(' ', args)}: exit {process.ExitCode}{Environment.NewLine}{output}");
            return (process.ExitCode, output);
        }
        catch (Win32Exception e)
        {
            // Thrown when the program cannot be started at all, e.g. a missing executable.
            Log(file + ": " + e.Message);
            throw new SetupException("ErrRun");
        }
    }

    private void Log(string text)
    {
        // Every password gathered so far is masked before the line reaches the window.
        var line = SetupPlan.Hide(text, [.. Secrets]);
        log(line);
        try
        {
            Append(paths, line);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // The window still shows the line.
        }
    }

    private static void Append(SetupPaths paths, string text)
    {
        Directory.CreateDirectory(paths.Logs);
        // Hide runs again here because LogFailure calls Append with text that Log never saw.
        File.AppendAllText(paths.SetupLog,
            $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {SetupPlan.Hide(text, [.. Secrets])}{Environment.NewLine}");
    }
}
