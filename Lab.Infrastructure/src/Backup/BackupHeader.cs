/*
 * Immutable record holding a backup's format, creation time, key identifier and key bytes.
 */
namespace Lab.Infrastructure.Backup;

public sealed record BackupHeader(
    int Format,
    DateTimeOffset CreatedAt,
    string KeyId,
    byte[] PublicKey,
    byte[] SealedPrivateKey,
    byte[] Ephemeral);
