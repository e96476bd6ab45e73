/*
 * Derives every install location from two roots, one for program files and one for machine-wide
 * data, so setup code reads its paths from one record instead of building them. The instance
 * properties are computed on each access from ProgramRoot or DataRoot. DriveFolder is static and
 * depends only on the system drive.
 */
using System.IO;

namespace Lab.Setup;

public sealed record SetupPaths(string ProgramRoot, string DataRoot)
{
    /// <summary>
    /// Each access builds a new instance, with program files under Program Files\ElraVan Lab Pro
    /// and data under CommonApplicationData\ElraVanLab.
    /// </summary>
    public static SetupPaths Default => new(
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "ElraVan Lab Pro"),
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ElraVanLab"));

    public string DotNet => Path.Combine(ProgramRoot, "dotnet");
    public string Server => Path.Combine(ProgramRoot, "Server");
    public string Desktop => Path.Combine(ProgramRoot, "Desktop");
    public string Postgres => Path.Combine(ProgramRoot, "pgsql");
    public string PostgresBin => Path.Combine(Postgres, "bin");
    public string Guides => Path.Combine(ProgramRoot, "Guides");
    public string Tools => Path.Combine(ProgramRoot, "Tools");
    public string SetupCopy => Path.Combine(ProgramRoot, "Setup.exe");
    public string ServerSettings => Path.Combine(Server, "appsettings.Production.json");
    public string ServerExe => Path.Combine(Server, "Lab.Api.exe");
    public string DesktopExe => Path.Combine(Desktop, "ElraVanLab.exe");
    public string Firewall => Path.Combine(Tools, "firewall.ps1");
    public string UpdateSetup => Path.Combine(ProgramRoot, "Updates", "ElraVanLab-Setup.exe");

    public string Database => Path.Combine(DataRoot, "pgdata");
    public string Backups => Path.Combine(DataRoot, "Backups");
    public string Logs => Path.Combine(DataRoot, "logs");
    public string SetupLog => Path.Combine(Logs, "setup.log");
    public string ClientDefaults => Path.Combine(DataRoot, "client-defaults.json");
    public string DatabaseAdminSecret => Path.Combine(DataRoot, "db-admin.dat");
    public string DatabaseUnfinished => Path.Combine(DataRoot, "database-setup.unfinished");
    /// <summary>
    /// Takes the root of the system directory: for example, C:\Windows\system32 gives C:\ and so
    /// C:\ElraVanLab-Drive. If no root is returned, C:\ is used.
    /// </summary>
    public static string DriveFolder => Path.Combine(
        Path.GetPathRoot(Environment.SystemDirectory) ?? "C:\\", "ElraVanLab-Drive");
}
