/*
 * Reports backup state for the status screen. It combines the settings row, or a new row's
 * defaults when none exists, with every backup record, read without tracking and newest first.
 */
using System.Globalization;
using Lab.Application.Backup;
using Lab.Domain;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Backup;

public sealed partial class BackupService
{
    /// <summary>Nastavení, volné místo, plán a všechny zálohy, nejnovější první.</summary>
    public async Task<BackupStatusDto> StatusAsync(CancellationToken ct)
    {
        var settings = await SettingsAsync(ct);
        // Before a password is set the defaults of a new settings row are shown.
        var shown = settings ?? new BackupSettings();
        // Records with the same StartedAt are ordered by Id, so the list order is stable between
        // calls.
        var records = await db.Set<BackupRecord>().AsNoTracking()
            .OrderByDescending(r => r.StartedAt).ThenByDescending(r => r.Id)
            .ToListAsync(ct);
        // The has-settings flag, KeyId and the next slot come only from the stored row, so they
        // stay empty until settings are saved, while the other fields may show defaults.
        return new BackupStatusDto(
            settings is not null,
            settings?.KeyId,
            shown.DailyAt.ToString("HH:mm", CultureInfo.InvariantCulture),
            options.Folder,
            shown.SecondFolder,
            shown.SecondFolder is not null && Directory.Exists(shown.SecondFolder),
            shown.KeepDaily,
            shown.KeepMonthly,
            options.FreeSpace(options.Folder),
            records.Where(r => r.Status == "ok").Max(r => r.FinishedAt),
            settings is null ? null : BackupSchedule.NextSlot(clock.UtcNow, settings.DailyAt),
            Running,
            records.Select(ToDto).ToArray(),
            shown.Version);
    }

    /// <summary>
    /// Only the first 16 characters of the hash are sent and a null hash stays null; a missing file
    /// name becomes "", and any RemovedAt value becomes true.
    /// </summary>
    public static BackupDto ToDto(BackupRecord r) => new(
        r.Id, r.StartedAt, r.Kind, r.Status, r.Problem, r.FileName ?? "", r.Bytes, r.Sha256?[..16],
        r.KeyId, r.SecondCopy, r.SecondProblem, r.RemovedAt != null,
        r.RestoreTestedAt, r.RestoreTestOk, r.RestoreTestProblem);
}
