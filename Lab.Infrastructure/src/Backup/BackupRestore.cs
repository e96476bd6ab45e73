using Lab.Application;
using Lab.Application.Backup;
using Npgsql;

namespace Lab.Infrastructure.Backup;

/// <summary>
/// Puts a backup back into a database of its own, using the tools that come
/// with the database. This checks that the backup restores whole.
/// </summary>
public static class BackupRestore
{
    public const string CheckPrefix = "showday_restore_check_";

    /// <summary>
    /// The tables whose rows are counted, in the order they are read. No
    /// user-entered string is joined in; the names are these constants alone.
    /// </summary>
    public static readonly string[] CountedTables =
    [
        "users", "patients", "orders", "specimens", "results", "result_versions",
        "report_versions", "invoices", "payments", "journal_entries",
        "stock_movements", "qc_runs", "audit_events"
    ];

    public static async Task<Dictionary<string, long>> CountAsync(NpgsqlConnection connection,
        NpgsqlTransaction? tx, CancellationToken ct)
    {
        var counts = new Dictionary<string, long>();
        foreach (var table in CountedTables)
        {
            await using var cmd = new NpgsqlCommand($"SELECT count(*) FROM \"{table}\"", connection, tx);
            counts[table] = (long)(await cmd.ExecuteScalarAsync(ct))!;
        }
        return counts;
    }

    /// <summary>The newest migration applied to the database, or an empty string.</summary>
    public static async Task<string> MigrationAsync(NpgsqlConnection connection, NpgsqlTransaction? tx,
        CancellationToken ct)
    {
        await using var cmd = new NpgsqlCommand(
            "SELECT \"MigrationId\" FROM \"__EFMigrationsHistory\" ORDER BY \"MigrationId\" DESC LIMIT 1",
            connection, tx);
        return (string?)(await cmd.ExecuteScalarAsync(ct)) ?? "";
    }

    /// <summary>
    /// Puts the copy back into a new, empty database beside the lab's own. It
    /// then checks the row counts and the migration against what the copy says
    /// it holds.
    /// </summary>
    public static async Task<RestoreCheckDto> RestoreAsync(BackupOptions options, string file,
        string password, NpgsqlConnectionStringBuilder target, CancellationToken ct)
    {
        var database = target.Database ?? throw new ArgumentException("No database named.", nameof(target));

        // The whole file is opened and checked before the new database is created.
        {
            await using var check = File.OpenRead(file);
            // This full read, with no output, makes a wrong password or any damage fail before a
            // database exists. The second read streams boxes into pg_restore before the final
            // checks.
            await BackupFile.ReadAsync(check, password, null, ct);
        }

        var restore = PgTools.Find(options, "pg_restore");

        await using (var admin = new NpgsqlConnection(PgTools.ForDatabase(target, "postgres").ConnectionString))
        {
            await admin.OpenAsync(ct);
            await using var create = new NpgsqlCommand(
                $"CREATE DATABASE \"{database.Replace("\"", "\"\"")}\" TEMPLATE template0 ENCODING 'UTF8'", admin);
            await create.ExecuteNonQueryAsync(ct);
        }

        // The dump is passed into the restoring program as it is read, so the
        // whole of it is never held in memory at once, and a damaged one stops it.
        BackupManifest manifest;
        using (var process = PgTools.Start(restore, target, ["--dbname=" + database, "--no-owner", "--no-privileges",
                   "--exit-on-error", "--single-transaction"], input: true, output: false))
        {
            // Stderr is drained from the start so pg_restore cannot stall on a full error pipe
            // while its input is written.
            var errors = process.StandardError.ReadToEndAsync(ct);
            var stdin = process.StandardInput.BaseStream;
            try
            {
                await using var source = File.OpenRead(file);
                manifest = await BackupFile.ReadAsync(source, password, stdin, ct);
                // Closing stdin marks the end of the dump so pg_restore can finish.
                stdin.Close();
            }
            catch (IOException) when (process.HasExited || process.WaitForExit(5000))
            {
                var failed = await errors;
                throw new BackupDamagedException("pg_restore: " + failed.Trim());
            }
            catch
            {
                try { process.Kill(entireProcessTree: true); }
                catch (InvalidOperationException) { }
                throw;
            }
            await process.WaitForExitAsync(ct);
            if (process.ExitCode != 0)
            {
                var failed = await errors;
                throw new BackupDamagedException("pg_restore: " + failed.Trim());
            }
        }

        await using var restored = new NpgsqlConnection(PgTools.ForDatabase(target, database).ConnectionString);
        await restored.OpenAsync(ct);
        var found = await CountAsync(restored, null, ct);
        var migration = await MigrationAsync(restored, null, ct);
        var counts = manifest.Counts.Select(c =>
            new RestoreCountDto(c.Key, c.Value, found.GetValueOrDefault(c.Key, -1))).ToArray();
        var ok = counts.All(c => c.Expected == c.Found) && migration == manifest.Migration;
        return new RestoreCheckDto(ok, ok ? null : "backup_counts_differ", migration, counts);
    }

    public static async Task DropAsync(NpgsqlConnectionStringBuilder connection, string database,
        CancellationToken ct)
    {
        // Only a database made for a restore check, never the lab's own or any other.
        if (!database.StartsWith(CheckPrefix, StringComparison.Ordinal))
            throw new InvalidOperationException("Only a restore-check database is removed.");
        await using var admin = new NpgsqlConnection(PgTools.ForDatabase(connection, "postgres").ConnectionString);
        await admin.OpenAsync(ct);
        await using var drop = new NpgsqlCommand(
            $"DROP DATABASE IF EXISTS \"{database.Replace("\"", "\"\"")}\" WITH (FORCE)", admin);
        await drop.ExecuteNonQueryAsync(ct);
    }

    /// <summary>
    /// The 22-character prefix plus 12 hex characters makes 34, within PostgreSQL's 63-byte
    /// identifier limit, and the name always passes DropAsync's prefix test.
    /// </summary>
    public static string CheckName() => CheckPrefix + Guid.NewGuid().ToString("N")[..12];
}
