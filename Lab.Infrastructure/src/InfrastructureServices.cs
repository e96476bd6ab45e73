using Lab.Application;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Lab.Infrastructure;

public static class InfrastructureServices
{
    /// <summary>
    /// The context on PostgreSQL with a retrying execution strategy (every transaction runs
    /// inside CreateExecutionStrategy), and the clock that gives the current UTC time.
    /// </summary>
    public static IServiceCollection AddInfrastructure(this IServiceCollection services, string? connectionString)
    {
        services.AddSingleton<IClock, SystemClock>();
        services.AddDbContext<LabDbContext>(o => o.UseNpgsql(connectionString, n => n.EnableRetryOnFailure()));
        return services;
    }

    private sealed class SystemClock : IClock
    {
        public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
    }
}
