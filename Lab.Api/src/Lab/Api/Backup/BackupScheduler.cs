/*
 * Hosted background loop. On every start it first removes unfinished backup files through
 * BackupService.CleanPartials. Then, only when options.Schedule is on, it waits 30 seconds and
 * asks BackupService.RunIfDueAsync once a minute whether a backup is due, logging any file made.
 * Each check gets a fresh DI scope, so no scoped service lives longer than one tick.
 */
using Lab.Infrastructure.Backup;
using Microsoft.Extensions.Options;

namespace Lab.Api.Backup;

/// <summary>
/// The daily backup check and the clean-up of files an earlier stop left unfinished.
/// </summary>
public sealed class BackupScheduler(
    IServiceScopeFactory scopes, BackupOptions options, ILogger<BackupScheduler> log) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        await using (AsyncServiceScope clean = scopes.CreateAsyncScope())
        {
            int removed = clean.ServiceProvider.GetRequiredService<BackupService>().CleanPartials();
            if (removed > 0)
            {
                log.LogWarning("Removed {Count} unfinished backup file(s) left by an earlier stop.", removed);
            }
        }

        if (!options.Schedule)
        {
            return;
        }
        try
        {
            // Being cancelled during the first wait means the host is stopping, so the loop is
            // never entered.
            await Task.Delay(TimeSpan.FromSeconds(30), stoppingToken);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        using PeriodicTimer timer = new(TimeSpan.FromMinutes(1));
        // The do/while runs the first check right after the 30-second wait, a minute before the
        // timer's first tick.
        do
        {
            try
            {
                await using AsyncServiceScope scope = scopes.CreateAsyncScope();
                if (await scope.ServiceProvider.GetRequiredService<BackupService>()
                    .RunIfDueAsync(stoppingToken) is { } done)
                {
                    log.LogInformation("Daily backup {File} made.", done.FileName);
                }
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                return;
            }
            catch (Exception problem)
            {
                // One failed check must not stop the next.
                log.LogError(problem, "The daily backup check failed.");
            }
        }
        while (await timer.WaitForNextTickAsync(stoppingToken).ConfigureAwait(false));
    }
}
