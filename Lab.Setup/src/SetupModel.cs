/*
 * Shared terms for Setup: what a database folder holds, which of three jobs the user picked, what
 * the user entered, the exception a failed step throws, and the fixed names of the service, task,
 * registry key, database, role, shortcut and run-as account. All of them are plain values with no
 * behaviour beyond construction.
 */
namespace Lab.Setup;

/// <summary>What is in the folder the database belongs in.</summary>
public enum DatabaseFolderState
{
    /// <summary>
    /// No entries at all. A folder with nothing in it cannot carry an unfinished mark, so emptiness
    /// is judged first.
    /// </summary>
    Empty,

    /// <summary>A PostgreSQL database with the laboratory's admin secret.</summary>
    Laboratory,

    /// <summary>An earlier Setup stopped halfway and left its mark.</summary>
    Unfinished,

    /// <summary>Entries but not a known kind of database.</summary>
    Unknown
}

public enum SetupMode
{
    Server,
    Computer,
    Uninstall
}

/// <summary>What the user chose: the mode, a lab computer's server address, and a backup kit to restore with its password.</summary>
public sealed record SetupChoice(SetupMode Mode, string? ServerAddress = null, string? BackupFile = null, string? BackupPassword = null);

/// <summary>A step that failed; Key names its text in SetupText.</summary>
public sealed class SetupException(string key) : Exception(key)
{
    /// <summary>
    /// The key is also the exception's message, so a log shows the text key rather than translated
    /// words.
    /// </summary>
    public string Key { get; } = key;
}

public static class SetupNames
{
    public const string PostgresService = "ShowDayLab-PostgreSQL";
    public const string ServerTask = "ShowDay Lab Pro Server";
    public const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\ShowDayLabPro";
    public const string Database = "showday_lab";
    public const string DatabaseUser = "showday_app";
    public const string ShortcutName = "ShowDay Lab Pro.lnk";
    /// <summary>
    /// The server task's XML names this SID as the account the task runs under.
    /// </summary>
    public const string ServiceAccountSid = "S-1-5-20";
    public const string ServiceAccountName = @"NT AUTHORITY\NetworkService";
}
