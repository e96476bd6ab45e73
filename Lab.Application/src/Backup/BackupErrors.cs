/*
 * Error codes for backups, kept as string constants that all start with backup_. Because they are
 * const, each value is copied into every assembly that references it when that assembly is
 * compiled, so changing a string means rebuilding those callers.
 */
namespace Lab.Application.Backup;

public static class BackupErrors
{
    public const string NotConfigured = "backup_not_configured";
    public const string PasswordTooShort = "backup_password_too_short";
    public const string PasswordWrong = "backup_password_wrong";
    public const string BadTime = "backup_bad_time";
    public const string FolderInvalid = "backup_folder_invalid";
    public const string SecondFolderMissing = "backup_second_folder_missing";
    public const string DiskFull = "backup_disk_full";
    public const string ToolMissing = "backup_tool_missing";
    public const string Failed = "backup_failed";
    public const string Running = "backup_running";
    public const string FileDamaged = "backup_file_damaged";
    public const string FileMissing = "backup_file_missing";
    /// <summary>
    /// ArchiveErrors.NotFound has the same member name, but its value is archive_not_found, so the
    /// two are separate codes.
    /// </summary>
    public const string NotFound = "backup_not_found";
    public const string CountsDiffer = "backup_counts_differ";
}
