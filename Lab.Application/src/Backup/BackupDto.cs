/*
 * Immutable positional records that carry backup status, the details of each backup, and two
 * request shapes for setting a password and saving settings; they hold data only and define no
 * behavior.
 */
namespace Lab.Application.Backup;

public sealed record BackupStatusDto(
    bool Configured,
    string? KeyId,
    string DailyAt,
    string Folder,
    string? SecondFolder,
    bool SecondFolderReachable,
    int KeepDaily,
    int KeepMonthly,
    long FreeBytes,
    DateTimeOffset? LastOk,
    DateTimeOffset? NextRun,
    bool Running,
    BackupDto[] Backups,
    uint Version);

/// <summary>
/// RestoreTestOk is a nullable bool, so a backup can carry no test outcome at all, besides true or
/// false.
/// </summary>
public sealed record BackupDto(
    long Id,
    DateTimeOffset StartedAt,
    string Kind,
    string Status,
    string? Problem,
    string FileName,
    long Bytes,
    string? ShortHash,
    string? KeyId,
    string? SecondCopy,
    string? SecondProblem,
    bool Removed,
    DateTimeOffset? RestoreTestedAt,
    bool? RestoreTestOk,
    string? RestoreTestProblem);

public sealed record SetBackupPasswordRequest(string Password, string? CurrentPassword);

public sealed record SaveBackupSettingsRequest(string DailyAt, string? SecondFolder, uint Version);
