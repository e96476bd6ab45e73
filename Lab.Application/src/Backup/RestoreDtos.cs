namespace Lab.Application.Backup;

// === Backups ===============================================================
//
// Requests and results shared by the backup endpoints.

/// <summary>The password used to open a backup for a test restore.</summary>
public sealed record TestRestoreRequest(string Password);

/// <summary>Whether a backup file is readable and matches the lab.</summary>
public sealed record RestoreCheckDto(bool Ok, string Problem, string Migration, RestoreCountDto[] Counts);

/// <summary>How many rows we found beside what the file says we must have.</summary>
public sealed record RestoreCountDto(string Table, long Expected, long Found);

/// <summary>A folder at the root of the system drive.</summary>
public static class DriveFolder
{
    /// <summary>
    /// This is recomputed on each read. With a system directory of C:\Windows\system32 it gives
    /// C:\TalroRo-Drive. If the root comes back null, C:\ is used in its place.
    /// </summary>
    public static string Path => global::System.IO.Path.Combine(
        global::System.IO.Path.GetPathRoot(global::System.Environment.SystemDirectory) ?? "C:\\", "TalroRo-Drive");
}
