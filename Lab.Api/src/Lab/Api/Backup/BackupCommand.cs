/*
 * Runs a single backup from the command line and turns its outcome into a process exit code: 0
 * when a file was made, NotSetUp when the backup service reports the "backup_not_configured" code,
 * and 1 for any other AuthException. Other exceptions are not caught here.
 */
using Lab.Application.Backup;
using Lab.Infrastructure.Backup;
using Lab.Infrastructure.Security;

namespace Lab.Api.Backup;

/// <summary>
/// "Lab.Api backup": make one backup now, then exit.
/// </summary>
public static class BackupCommand
{
    /// <summary>
    /// A separate exit code, apart from 1, lets a calling script tell "no backup password yet" from
    /// a failed backup.
    /// </summary>
    public const int NotSetUp = 3;

    public static bool Wanted(string[] args)
        => args.Length > 0 && string.Equals(args[0], "backup", StringComparison.OrdinalIgnoreCase);

    public static async Task<int> RunAsync(IServiceProvider services)
    {
        using IServiceScope scope = services.CreateScope();
        // The service comes from a scope of its own, which is disposed when RunAsync returns.
        BackupService service = scope.ServiceProvider.GetRequiredService<BackupService>();
        try
        {
            BackupDto made = await service.RunAsync(null, "manual", CancellationToken.None);
            Console.WriteLine("Backup made: " + made.FileName);
            return 0;
        }
        catch (AuthException error) when (error.Code == "backup_not_configured")
        {
            Console.WriteLine("Backups are not set up yet (no backup password): none made.");
            return NotSetUp;
        }
        catch (AuthException error)
        {
            await Console.Error.WriteLineAsync("The backup failed: " + error.Code);
            return 1;
        }
    }
}
