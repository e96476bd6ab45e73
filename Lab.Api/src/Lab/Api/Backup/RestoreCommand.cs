/*
 * Command-line restore. It checks the file argument and the "Lab" connection string, binds the
 * "Backup" section to BackupOptions and reads the password without echoing it. It then hands
 * everything to BackupRestore.RestoreAsync and prints the per-table counts and migration it
 * returns. Afterwards it empties the sessions table of the restored database. Exit codes: 0 for a
 * passed check; 1 for a failed check, wrong password, damaged file or existing database; 2 for a
 * usage or configuration problem.
 */
using Lab.Infrastructure.Backup;
using Microsoft.Extensions.Configuration;
using Npgsql;

namespace Lab.Api.Backup;

/// <summary>
/// "Lab.Api restore &lt;file&gt;": put a backup back into a fresh database. It
/// gives up when the database already exists and never writes over it.
/// </summary>
public static class RestoreCommand
{
    public static bool Wanted(string[] args)
        => args.Length > 0 && string.Equals(args[0], "restore", StringComparison.OrdinalIgnoreCase);

    public static async Task<int> RunAsync(string[] args, IConfiguration configuration)
    {
        // A missing or nonexistent file path is a usage error (2), caught before any password is
        // asked.
        if (args.Length < 2 || !File.Exists(args[1]))
        {
            await Console.Error.WriteLineAsync("Usage: Lab.Api restore <backup file>");
            return 2;
        }

        string? connectionString = configuration.GetConnectionString("Lab");
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            await Console.Error.WriteLineAsync("The database connection is not configured (ConnectionStrings:Lab).");
            return 2;
        }

        BackupOptions options = new();
        configuration.GetSection("Backup").Bind(options);

        // With pooling off, connections opened with this builder are really closed when disposed
        // instead of being kept open in a pool.
        NpgsqlConnectionStringBuilder target = new(connectionString) { Pooling = false };

        Console.Write("Backup password: ");
        string password = ReadHidden();

        try
        {
            Application.Backup.RestoreCheckDto check = await BackupRestore.RestoreAsync(
                options, args[1], password, target, CancellationToken.None);

            foreach (Application.Backup.RestoreCountDto count in check.Counts)
            {
                // Each line is padded, e.g. "  patients                  120 / 120", found first
                // and expected after the slash.
                Console.WriteLine($"  {count.Table,-18} {count.Found,10} / {count.Expected}");
            }
            Console.WriteLine("  database version: " + check.Migration);

            // Sessions are cleared even when the check found differences, before the verdict is
            // printed.
            await SignEveryoneOutAsync(target);
            Console.WriteLine(check.Ok
                ? "Restored and checked."
                : "Restored, but the check found differences: do not use it; keep the old backup.");
            return check.Ok ? 0 : 1;
        }
        catch (BackupPasswordException)
        {
            await Console.Error.WriteLineAsync("The password does not open this backup.");
            return 1;
        }
        catch (BackupDamagedException error)
        {
            await Console.Error.WriteLineAsync("The backup is damaged: " + error.Message);
            return 1;
        }
        catch (PostgresException error) when (error.SqlState == PostgresErrorCodes.DuplicateDatabase)
        {
            await Console.Error.WriteLineAsync(
                $"The database \"{target.Database}\" already exists. A restore never writes over it.");
            return 1;
        }
    }

    /// <summary>
    /// After a restore, every saved login stops counting.
    /// </summary>
    public static async Task SignEveryoneOutAsync(NpgsqlConnectionStringBuilder target)
    {
        await using NpgsqlConnection restored = new(target.ConnectionString);
        await restored.OpenAsync();
        // No WHERE clause: every row in sessions is removed.
        await using NpgsqlCommand cmd = new("DELETE FROM \"sessions\"", restored);
        await cmd.ExecuteNonQueryAsync();
    }

    private static string ReadHidden()
    {
        // Console.ReadKey cannot be used on redirected input, so a piped password is read as one
        // plain line; end of input gives an empty password.
        if (Console.IsInputRedirected)
        {
            return Console.ReadLine() ?? "";
        }
        System.Text.StringBuilder text = new();
        while (true)
        {
            ConsoleKeyInfo key = Console.ReadKey(intercept: true);
            if (key.Key == ConsoleKey.Enter)
            {
                Console.WriteLine();
                return text.ToString();
            }
            if (key.Key == ConsoleKey.Backspace)
            {
                // Backspace removes the last typed character and does nothing when nothing was
                // typed yet.
                if (text.Length > 0)
                {
                    text.Length--;
                }
                continue;
            }
            // Control characters such as Tab or Escape, and keys with no character like the
            // arrows, are ignored.
            if (!char.IsControl(key.KeyChar))
            {
                text.Append(key.KeyChar);
            }
        }
    }
}
