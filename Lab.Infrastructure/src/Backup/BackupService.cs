/*
 * Creates, schedules, copies, prunes and test-restores encrypted PostgreSQL dumps, and manages the
 * password-sealed key pair they are encrypted with. SetPasswordAsync creates or reseals the single
 * settings row, and every other operation needs that row to exist. A backup run goes RunIfDueAsync
 * or RunAsync, then WriteBackupAsync, which streams pg_dump into BackupFile under an exported
 * snapshot, then SecondCopyAsync, audit and ThinOutAsync. The static Gate is shared by every
 * instance in the process, so a backup and a restore check never overlap. Failures are stored on
 * the BackupRecord and surfaced as AuthException codes with HTTP-like statuses.
 */
using System.Data;
using System.Globalization;
using Lab.Application;
using Lab.Application.Backup;
using Lab.Domain;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;

namespace Lab.Infrastructure.Backup;

/// <summary>
/// Záloha a obnova databáze.
///
/// Záloha je soubor .sdlbak — šifrovaný výstup pg_dump --format=custom.
/// pg_dump jde rourou do šifrovacího proudu, takže na disk se nikdy nenapíše čitelná
/// databáze. Soubor se píše jako .partial a až po doběhnutí se přejmenuje, takže nikdy
/// nevznikne polovičatá záloha, kterou by ostatní brali jako dobrou.
///
/// Soukromý klíč je zalitý heslem a nikdy se neukládá nezalitý; obnova z něj nevypustí
/// nic, dokud nezadáte heslo, které jste si k němu sám nastavil.
/// </summary>
public sealed partial class BackupService(
    LabDbContext db,
    IClock clock,
    BackupOptions options,
    ILogger<BackupService> log
)
{
    // Jen jedna záloha naráz.
    private static readonly SemaphoreSlim Gate = new(1, 1);

    /// <summary>
    /// True while a backup or restore check holds the gate. It is only a momentary reading, so
    /// RunAsync still does its own non-blocking WaitAsync.
    /// </summary>
    public static bool Running => Gate.CurrentCount == 0;

    /// <summary>
    /// Marks files still being written. CleanPartials deletes anything in the main folder ending
    /// with it.
    /// </summary>
    private const string Partial = ".partial";

    /// <summary>
    /// Returns null until the first password is set, and callers treat null as
    /// "backup_not_configured" or skip the run.
    /// </summary>
    private async Task<BackupSettings?> SettingsAsync(CancellationToken ct) =>
        await db.Set<BackupSettings>().SingleOrDefaultAsync(s => s.Id == BackupSettings.SingletonId, ct);

    /// <summary>
    /// The first call generates the key pair. Later calls only reseal the private key under the new
    /// password, so PublicKey and KeyId stay the same and older backups remain restorable.
    /// </summary>
    public async Task SetPasswordAsync(Guid actor, SetBackupPasswordRequest request, CancellationToken ct)
    {
        // Rejects null, anything under 10 characters, and whitespace-only input. For example,
        // twelve spaces pass the length test but fail the whitespace test.
        if (request.Password is null || request.Password.Length < 10 || string.IsNullOrWhiteSpace(request.Password))
        {
            throw new AuthException("backup_password_too_short", 400);
        }
        var settings = await SettingsAsync(ct);
        var now = clock.UtcNow;
        if (settings is null)
        {
            var key = BackupFile.NewKey(request.Password);
            settings = new BackupSettings
            {
                PublicKey = key.PublicKey,
                SealedPrivateKey = key.SealedPrivateKey,
                KeyId = key.KeyId,
                CreatedAt = now,
            };
            db.Add(settings);
            Audit.Add(db, now, actor, "backup.password_set", "Backup", settings.KeyId);
        }
        else
        {
            // An empty current password gets the same error code as a wrong one, so the caller
            // cannot tell the two apart.
            if (string.IsNullOrEmpty(request.CurrentPassword))
            {
                throw new AuthException("backup_password_wrong", 400);
            }
            try
            {
                // Reseal needs the current password. A BackupPasswordException from it becomes
                // backup_password_wrong, and nothing is saved.
                settings.SealedPrivateKey = BackupFile.Reseal(settings.SealedPrivateKey, settings.PublicKey,
                    request.CurrentPassword, request.Password);
            }
            catch (BackupPasswordException)
            {
                throw new AuthException("backup_password_wrong", 400);
            }
            Audit.Add(db, now, actor, "backup.password_changed", "Backup", settings.KeyId);
        }
        settings.UpdatedAt = now;
        settings.UpdatedBy = actor;
        // Klíč pro zápis se nemění, takže předchozí zálohy se dál obnoví — jen novým heslem
        // od soukromého klíče. Heslo není ani v záznamu ani v logu.
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Needs the settings row (409 without it). The time and the second folder are validated before
    /// anything on the row changes.
    /// </summary>
    public async Task SaveSettingsAsync(Guid actor, SaveBackupSettingsRequest request, CancellationToken ct)
    {
        var settings = await SettingsAsync(ct)
            ?? throw new AuthException("backup_not_configured", 409);
        // Exact invariant "HH:mm" after trimming: "07:30" parses, "7:30" and "07:30:00" fail with
        // backup_bad_time.
        if (!TimeOnly.TryParseExact(request.DailyAt?.Trim(), "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var at))
        {
            throw new AuthException("backup_bad_time", 400);
        }
        // Blank means no second copy. Trailing separators are trimmed so "D:\Copies\" and
        // "D:\Copies" end up the same value.
        var second = string.IsNullOrWhiteSpace(request.SecondFolder) ? null : request.SecondFolder.Trim().TrimEnd('\\', '/');
        if (second is not null)
        {
            // Relative paths are rejected, as are paths over 240 characters or with invalid path
            // characters.
            if (second.Length > 240 || !Path.IsPathFullyQualified(second) || second.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                throw new AuthException("backup_folder_invalid", 400);
            }
            // The second folder may not be the main folder or lie under it, compared
            // case-insensitively. With main C:\Lab\Bak, C:\Lab\Bak\x is refused, but C:\Lab\BakOld
            // passes because a separator is appended before StartsWith.
            var own = Path.GetFullPath(options.Folder).TrimEnd('\\', '/');
            var full = Path.GetFullPath(second);
            if (full.Equals(own, StringComparison.OrdinalIgnoreCase)
                || full.StartsWith(own + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new AuthException("backup_folder_invalid", 400);
            }
            // The folder must already exist; it is never created here.
            if (!Directory.Exists(full))
            {
                throw new AuthException("backup_second_folder_missing", 400);
            }
            // The resolved full path is stored, not the text as typed.
            second = full;
        }

        // Puts the Version the client last saw in as the original value, so EF Core's concurrency
        // check on save compares against that rather than the freshly loaded row.
        db.Entry(settings).Property(s => s.Version).OriginalValue = request.Version;
        // Captured before the assignments below, so the audit entry holds a real before/after
        // pair.
        var before = new { DailyAt = settings.DailyAt.ToString("HH:mm", CultureInfo.InvariantCulture), settings.SecondFolder };
        settings.DailyAt = at;
        settings.SecondFolder = second;
        settings.UpdatedAt = clock.UtcNow;
        settings.UpdatedBy = actor;
        Audit.Add(db, clock.UtcNow, actor, "backup.settings_changed", "Backup", settings.KeyId,
            null, new { before, after = new { DailyAt = at.ToString("HH:mm", CultureInfo.InvariantCulture), SecondFolder = second } });
        await db.SaveChangesAsync(ct);
    }

    /// <summary>Spustí plánovanou zálohu, pokud je na řadě; jinak nic.</summary>
    public async Task<BackupDto?> RunIfDueAsync(CancellationToken ct)
    {
        // Returns null when not configured, when a run is in progress, or when the schedule says
        // it is not time yet.
        var settings = await SettingsAsync(ct);
        if (settings is null || Running || !await DueAsync(settings, ct))
        {
            return null;
        }
        try
        {
            // The catch below also swallows the AuthException that RunAsync throws for a failed
            // backup or a lost race for the gate. The failure itself is still kept in the record
            // and the audit.
            return await RunAsync(null, "scheduled", ct);
        }
        catch (AuthException)
        {
            return null;
        }
    }

    /// <summary>
    /// Gathers the latest successful finish of any kind, the latest scheduled start, and the number
    /// of scheduled failures since the current slot, then lets BackupSchedule.Due decide.
    /// </summary>
    private async Task<bool> DueAsync(BackupSettings settings, CancellationToken ct)
    {
        var now = clock.UtcNow;
        var slot = BackupSchedule.LastSlot(now, settings.DailyAt);
        var records = db.Set<BackupRecord>().AsNoTracking();
        // Projecting to a nullable type makes MaxAsync return null on an empty table instead of
        // throwing.
        var lastOk = await records.Where(r => r.Status == "ok").MaxAsync(r => (DateTimeOffset?)r.FinishedAt, ct);
        var lastTry = await records.Where(r => r.Kind == "scheduled").MaxAsync(r => (DateTimeOffset?)r.StartedAt, ct);
        var missed = await records.CountAsync(r =>
            r.Kind == "scheduled" && r.Status == "failed" && r.StartedAt >= slot, ct);
        return BackupSchedule.Due(now, settings.DailyAt, settings.CreatedAt, lastOk, lastTry, missed);
    }

    public async Task<BackupDto> RunAsync(Guid? actor, string kind, CancellationToken ct)
    {
        var settings = await SettingsAsync(ct)
            ?? throw new AuthException("backup_not_configured", 409);
        // A zero timeout makes this non-blocking: a second caller gets 409 at once instead of
        // queuing.
        if (!await Gate.WaitAsync(0, ct))
        {
            throw new AuthException("backup_running", 409);
        }
        try
        {
            var now = clock.UtcNow;
            // The row is saved as failed/"backup_interrupted" before any work starts. If the
            // process dies mid-dump, the history already shows the interruption, and saving also
            // assigns the Id used in the file name.
            var record = new BackupRecord
            {
                StartedAt = now,
                Day = LabCalendar.Day(now),
                Kind = kind,
                Status = "failed",
                Problem = "backup_interrupted",
                StartedBy = actor,
                KeyId = settings.KeyId,
            };
            db.Add(record);
            await db.SaveChangesAsync(ct);

            try
            {
                await WriteBackupAsync(settings, record, ct);
                record.Status = "ok";
                record.Problem = null;
            }
            catch (Exception e) when (e is AuthException or IOException or UnauthorizedAccessException
                or NpgsqlException or BackupDamagedException or InvalidOperationException or System.ComponentModel.Win32Exception)
            {
                // An AuthException keeps its own code, an IOException for a full disk becomes
                // backup_disk_full, and everything else becomes backup_failed.
                record.Problem = e is AuthException a ? a.Code
                    : e is IOException io && IsDiskFull(io) ? "backup_disk_full"
                    : "backup_failed";
                log.LogError(e, "Backup {Id} failed: {Code}", record.Id, record.Problem);
            }

            record.FinishedAt = clock.UtcNow;
            if (record.Status == "ok")
            {
                // A second-copy failure does not fail the backup. It only sets SecondCopy and
                // SecondProblem, which are saved in the same SaveChanges as the audit.
                await SecondCopyAsync(settings, record, ct);
                // The audit keeps the first 16 hex characters of the SHA-256.
                Audit.Add(db, clock.UtcNow, actor, "backup.created", "Backup", record.Id.ToString(CultureInfo.InvariantCulture),
                    null, new { record.Kind, record.FileName, record.Bytes, sha256 = record.Sha256[..16], record.SecondCopy, record.SecondProblem });
                await db.SaveChangesAsync(ct);
                // Runs after the save, so the query inside ThinOutAsync sees the new record as
                // "ok".
                await ThinOutAsync(settings, record, ct);
            }
            else
            {
                Audit.Add(db, clock.UtcNow, actor, "backup.failed", "Backup", record.Id.ToString(CultureInfo.InvariantCulture),
                    record.Problem, new { record.Kind });
                await db.SaveChangesAsync(ct);
                // Thrown only after the failure is persisted: 507 for a full disk, 500 for
                // anything else.
                throw new AuthException(record.Problem!, record.Problem == "backup_disk_full" ? 507 : 500);
            }
            return ToDto(record);
        }
        finally
        {
            Gate.Release();
        }
    }

    /// <summary>
    /// HResult carries the Win32 error code in its low 16 bits, so masking extracts it.
    /// </summary>
    private static bool IsDiskFull(IOException e) =>
        // 39 a 112 jsou systémové kódy plného disku.
        (e.HResult & 0xFFFF) is 0x27 or 0x70;

    private async Task<string> WriteBackupAsync(BackupSettings settings, BackupRecord record, CancellationToken ct)
    {
        Directory.CreateDirectory(options.Folder);
        // Pooling is off so disposing the connection really ends the server session. The same
        // builder also gives pg_dump its connection details.
        var connection = new NpgsqlConnectionStringBuilder(db.Database.GetConnectionString()!) { Pooling = false };
        var pgDump = PgTools.Find(options, "pg_dump");

        await using var source = new NpgsqlConnection(connection.ConnectionString);
        await source.OpenAsync(ct);
        // Jedna transakce na čtení celé databáze v jediném okamžiku, a z ní snapshot pro
        // pg_dump; dokud pg_dump neskončí, musí transakce žít.
        await using var tx = await source.BeginTransactionAsync(IsolationLevel.RepeatableRead, ct);

        // Free space must cover the whole database size plus ReserveBytes. For example, a 2 GB
        // database with a 1 GB reserve needs 3 GB free, and the run fails before any file is
        // created.
        await using (var cmd = new NpgsqlCommand("SELECT pg_database_size(current_database())", source, tx))
        {
            var size = (long)(await cmd.ExecuteScalarAsync(ct))!;
            if (options.FreeSpace(options.Folder) < size + options.ReserveBytes)
            {
                throw new AuthException("backup_disk_full", 507);
            }
        }
        string snapshot;
        // pg_dump --snapshot can attach to this snapshot only while the exporting transaction is
        // open, which is why tx outlives the process.
        await using (var cmd = new NpgsqlCommand("SELECT pg_export_snapshot()", source, tx))
        {
            snapshot = (string)(await cmd.ExecuteScalarAsync(ct))!;
        }

        // Od této chvíle jsou počty, migrace i snapshot jedna společná pravda.
        var counts = await BackupRestore.CountAsync(source, tx, ct);
        var migration = await BackupRestore.MigrationAsync(source, tx, ct);

        // Local time plus the Id padded to six digits, so Id 42 ends in "-000042.sdlbak".
        var local = LabCalendar.Local(record.StartedAt);
        var name = $"ShowDayLab-{local:yyyy-MM-dd-HHmm}-{record.Id:D6}.sdlbak";
        var path = Path.Combine(options.Folder, name);
        var partial = path + Partial;

        var key = new BackupKey(settings.PublicKey, settings.SealedPrivateKey, settings.KeyId);
        try
        {
            // --no-owner and --no-privileges leave ownership and grants out of the dump, so it can
            // be restored under a different role.
            using (var process = PgTools.Start(pgDump, connection, [
                "--dbname=" + connection.Database,
                "--format=custom", "--no-owner", "--no-privileges",
                "--snapshot=" + snapshot,
            ], false, true))
            {
                // stderr is drained concurrently with stdout, so pg_dump cannot stall on a full
                // error pipe while its output is being encrypted.
                var errors = process.StandardError.ReadToEndAsync(ct);
                // CreateNew throws if a partial with this name already exists, instead of
                // overwriting it.
                await using var file = new FileStream(partial, FileMode.CreateNew, FileAccess.Write,
                    FileShare.None, 64 * 1024, FileOptions.Asynchronous);
                // BackupFile encrypts pg_dump's stdout as it streams. The manifest comes from a
                // callback because the byte count and hash are known only after the stream ends.
                await BackupFile.WriteAsync(file, key, record.StartedAt,
                    (bytes, hash) => new BackupManifest(1, record.StartedAt,
                        "ShowDay Lab Pro", migration, connection.Database ?? "", counts, bytes, hash),
                    process.StandardOutput.BaseStream, ct);
                // The exit code is checked only after stdout is consumed. A non-zero code logs
                // stderr and throws, and the outer catch then deletes the partial.
                await process.WaitForExitAsync(ct);
                if (process.ExitCode != 0)
                {
                    log.LogError("pg_dump failed: {Errors}", (await errors).Trim());
                    throw new AuthException("backup_failed", 500);
                }
                await file.FlushAsync(ct);
                // Forces the OS buffers to disk before the rename, so a power cut cannot leave a
                // renamed but empty backup.
                file.Flush(flushToDisk: true);
            }

            // Transakci zahazujeme až teď — snapshot musel žít, dokud pg_dump četl.
            await tx.CommitAsync(ct);

            // Move without overwrite throws if the final name already exists, and the catch below
            // then removes the partial.
            File.Move(partial, path); // na stejném svazku; od této chvíle existuje jen celý soubor
        }
        catch
        {
            // Runs for every exception, cancellation included, and rethrow keeps the original
            // stack.
            TryDelete(partial);
            throw;
        }

        // The hash is taken from the final encrypted file. SecondCopyAsync and TestRestoreAsync
        // both compare against this value.
        record.FileName = name;
        record.Bytes = new FileInfo(path).Length;
        record.Sha256 = await BackupFile.HashFileAsync(path, ct);
        // The sidecar uses the sha256sum layout: hash, two spaces, file name.
        await File.WriteAllTextAsync(path + ".sha256", record.Sha256 + "  " + name + Environment.NewLine, ct);
        return name;
    }

    /// <summary>Druhá kopie pouští do druhé složky až výsledek OVĚŘENÝ hashem.</summary>
    private async Task SecondCopyAsync(BackupSettings settings, BackupRecord record, CancellationToken ct)
    {
        // No second folder configured is recorded as "none", not as a failure.
        if (settings.SecondFolder is null)
        {
            record.SecondCopy = "none";
            return;
        }
        // A folder that has disappeared since settings were saved is reported, not recreated.
        if (!Directory.Exists(settings.SecondFolder))
        {
            record.SecondCopy = "failed";
            record.SecondProblem = "backup_second_folder_missing";
            return;
        }
        var target = Path.Combine(settings.SecondFolder, record.FileName!);
        var partial = target + Partial;
        try
        {
            var source = Path.Combine(options.Folder, record.FileName!);
            // Only a quarter of the reserve is required here. With a 1 GB reserve, a 300 MB backup
            // needs 550 MB free.
            if (options.FreeSpace(settings.SecondFolder) < record.Bytes + options.ReserveBytes / 4)
            {
                throw new AuthException("backup_disk_full", 400);
            }
            // Copies from the primary file. FileMode.Create, unlike the primary's CreateNew,
            // overwrites a partial left over from an earlier attempt.
            await using (var input = File.OpenRead(source))
            await using (var output = new FileStream(partial, FileMode.Create, FileAccess.Write,
                FileShare.None, 64 * 1024, FileOptions.Asynchronous))
            {
                await input.CopyToAsync(output, ct);
                await output.FlushAsync(ct);
                output.Flush(flushToDisk: true);
            }
            // Kopie, která se neshoduje s originálem, se nepřejmenuje na platnou zálohu.
            if (await BackupFile.HashFileAsync(partial, ct) != record.Sha256)
            {
                throw new AuthException("backup_file_damaged", 400);
            }
            // overwrite replaces any existing file of the same name in the second folder.
            File.Move(partial, target, overwrite: true);
            await File.WriteAllTextAsync(target + ".sha256", record.Sha256 + "  " + record.FileName + Environment.NewLine, ct);
            record.SecondCopy = "copied";
            record.SecondProblem = null;
        }
        catch (Exception e) when (e is AuthException or IOException or UnauthorizedAccessException)
        {
            // A failed copy never leaves a partial behind, and the main backup stays "ok".
            TryDelete(partial);
            record.SecondCopy = "failed";
            record.SecondProblem = e is AuthException a ? a.Code
                : e is IOException io && IsDiskFull(io) ? "backup_disk_full"
                : "backup_failed";
            log.LogWarning(e, "Second copy of backup {Id} failed: {Code}", record.Id, record.SecondProblem);
        }
    }

    /// <summary>
    /// Loads every surviving "ok" backup newest first. Keep picks the survivors, and the rest lose
    /// their files in both folders and get RemovedAt set.
    /// </summary>
    private async Task ThinOutAsync(BackupSettings settings, BackupRecord current, CancellationToken ct)
    {
        var all = await db.Set<BackupRecord>()
            .Where(r => r.Status == "ok" && r.RemovedAt == null && r.FileName != null)
            .OrderByDescending(r => r.StartedAt)
            .ToListAsync(ct);
        // Uses KeepDaily and KeepMonthly from the settings row.
        var keep = Keep(all.Select(r => (r.Id, r.Day, r.StartedAt)), settings.KeepDaily, settings.KeepMonthly);
        // Čerstvě napsaná záloha se nesmaže, i kdyby si kalendář spletl.
        keep.Add(current.Id);
        var removed = 0;
        foreach (var r in all.Where(r => !keep.Contains(r.Id)))
        {
            // A null or missing second folder is skipped, so pruning still works for the main
            // folder alone.
            foreach (var folder in new[] { options.Folder, settings.SecondFolder })
            {
                if (folder is null || !Directory.Exists(folder))
                {
                    continue;
                }
                // TryDelete swallows IO and access errors, so one undeletable file does not stop
                // the loop.
                TryDelete(Path.Combine(folder, r.FileName!));
                TryDelete(Path.Combine(folder, r.FileName!) + ".sha256");
            }
            // Záznam v databázi zůstává; jen se označí jako odstraněný.
            r.RemovedAt = clock.UtcNow;
            removed++;
        }
        // Saves only when at least one row was marked.
        if (removed > 0)
        {
            await db.SaveChangesAsync(ct);
        }
    }

    /// <summary>
    /// Které zálohy si nechat: všechny z posledních <paramref name="days"/> dnů, kdy nějaká
    /// vznikla, a nejstarší zálohu z každého z posledních <paramref name="months"/> měsíců.
    /// </summary>
    public static HashSet<long> Keep(IEnumerable<(long Id, DateOnly Day, DateTimeOffset StartedAt)> backups, int days, int months)
    {
        // Example with days=2, months=2: this month has ids 5 and 6 on the latest day, 4 on the
        // day before and 3 on an earlier day, and last month has ids 1 (older) and 2. Keep returns
        // 5, 6 and 4 by day, plus 3 and 1 as the oldest of each month, so only 2 is dropped.
        var all = backups.ToList();
        // víc záloh téhož dne se počítá jako jeden den
        var keepDays = all.Select(b => b.Day).Distinct().OrderByDescending(d => d).Take(days).ToHashSet();
        HashSet<long> keep = all.Where(b => keepDays.Contains(b.Day)).Select(b => b.Id).ToHashSet();
        // u každého měsíce rozhoduje nejstarší záloha toho měsíce
        foreach (var month in all
            .GroupBy(b => (b.Day.Year, b.Day.Month))
            .OrderByDescending(g => g.Key)
            .Take(months))
        {
            // The earliest StartedAt wins within each month group.
            keep.Add(month.OrderBy(b => b.StartedAt).First().Id);
        }
        return keep;
    }

    /// <summary>Uklidí nedokončenou zálohu po pádu, zabití nebo vypnutí elektřiny.</summary>
    public int CleanPartials()
    {
        // Cleans the main folder only. Partials in the second folder are removed by
        // SecondCopyAsync's own catch.
        if (!Directory.Exists(options.Folder))
        {
            return 0;
        }
        var removed = 0;
        // The count is of matching files found; TryDelete's result is not checked.
        foreach (var path in Directory.EnumerateFiles(options.Folder, "*" + Partial))
        {
            TryDelete(path);
            removed++;
        }
        return removed;
    }

    /// <summary>
    /// Vyzkouší, že se záloha dá obnovit, do databáze, kterou pak smaže — produkční se nedotkne.
    /// </summary>
    public async Task<RestoreCheckDto> TestRestoreAsync(Guid actor, long id, TestRestoreRequest request, CancellationToken ct)
    {
        // A missing, failed or pruned backup, or one without a file name, all give the same 404.
        var record = await db.Set<BackupRecord>().SingleOrDefaultAsync(r => r.Id == id, ct)
            ?? throw new AuthException("backup_not_found", 404);
        if (record.Status != "ok" || record.RemovedAt.HasValue || record.FileName is null)
        {
            throw new AuthException("backup_not_found", 404);
        }
        var settings = await SettingsAsync(ct);
        // Tries the main folder first and then the second one; the first copy that exists is used.
        var file = (new[] { options.Folder, settings?.SecondFolder }.OfType<string>())
            .Select(f => Path.Combine(f, record.FileName))
            .FirstOrDefault(File.Exists)
            ?? throw new AuthException("backup_file_missing", 404);

        // Takes the same gate as RunAsync, so a restore check cannot run alongside a backup.
        if (!await Gate.WaitAsync(0, ct))
        {
            throw new AuthException("backup_running", 409);
        }
        RestoreCheckDto result;
        try
        {
            // Poškození se zjistí dřív, než na soubor vůbec někdo pustí heslo.
            if (await BackupFile.HashFileAsync(file, ct) != record.Sha256)
            {
                result = new RestoreCheckDto(false, "backup_file_damaged", "", []);
            }
            else
            {
                // Restores into a separately named database on the same server, built from the
                // app's own connection.
                var connection = new NpgsqlConnectionStringBuilder(db.Database.GetConnectionString()!) { Pooling = false };
                var target = PgTools.ForDatabase(connection, BackupRestore.CheckName());
                try
                {
                    // A null password is passed as "", which goes to the restore like any other
                    // password.
                    result = await BackupRestore.RestoreAsync(options, file, request.Password ?? "", target, ct);
                }
                catch (BackupPasswordException)
                {
                    // A wrong password propagates after the finally blocks drop the database and
                    // release the gate. The record and the audit are left unchanged.
                    throw new AuthException("backup_password_wrong", 400);
                }
                catch (BackupDamagedException e)
                {
                    log.LogError(e, "Restore check of backup {Id} failed", id);
                    result = new RestoreCheckDto(false, "backup_file_damaged", "", []);
                }
                finally
                {
                    // Zkušební databáze se maže při každém výsledku.
                    await BackupRestore.DropAsync(connection, target.Database!, CancellationToken.None);
                }
            }
        }
        finally
        {
            Gate.Release();
        }

        // Reached for both ok and damaged results, so a failed check is recorded just like a
        // passing one.
        record.RestoreTestedAt = clock.UtcNow;
        record.RestoreTestedBy = actor;
        record.RestoreTestOk = result.Ok;
        record.RestoreTestProblem = result.Problem;
        Audit.Add(db, clock.UtcNow, actor, "backup.restore_tested", "Backup", id.ToString(CultureInfo.InvariantCulture),
            result.Problem, new { result.Ok, result.Migration });
        await db.SaveChangesAsync(ct);
        return result;
    }

    /// <summary>
    /// A file that is already gone is not an error, and IO and access errors are ignored so cleanup
    /// paths never throw.
    /// </summary>
    private static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
        }
    }
}
