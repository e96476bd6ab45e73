/*
 * Immutable record of backup metadata, per-name counts, dump byte length and SHA-256 string.
 */
namespace Lab.Infrastructure.Backup;

public sealed record BackupManifest(
    int Format,
    DateTimeOffset CreatedAt,
    string App,
    string Migration,
    string Database,
    Dictionary<string, long> Counts,
    long DumpBytes,
    string DumpSha256);
