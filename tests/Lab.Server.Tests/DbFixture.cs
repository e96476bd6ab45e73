/*
 * Gives each test class its own PostgreSQL database. The database name gets a random suffix on top
 * of the base connection. InitializeAsync migrates it from empty before any test runs, and
 * DisposeAsync drops it afterwards. Contexts and licence checks share the fixture's single
 * TestClock, so moving that clock affects everything built from the fixture.
 */
using Lab.Application;
using Lab.Infrastructure;
using Lab.Infrastructure.Licensing;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using Xunit;

namespace Lab.Server.Tests;

/// <summary>A fresh PostgreSQL database for one test class, migrated from empty; dropped after.</summary>
public sealed class DbFixture : IAsyncLifetime
{
    /// <summary>
    /// The ConnectionStrings__Lab environment variable overrides the local default.
    /// </summary>
    public static string BaseConnection =>
        Environment.GetEnvironmentVariable("ConnectionStrings__Lab")
        ?? "Host=127.0.0.1;Port=55432;Username=postgres;Password=postgres;Database=lab";

    /// <summary>
    /// Only Database is replaced, so host and credentials come from BaseConnection.
    /// </summary>
    public string ConnectionString { get; } = new NpgsqlConnectionStringBuilder(BaseConnection)
        { Database = "lab_test_" + Guid.NewGuid().ToString("N") }.ConnectionString;

    public TestClock Clock { get; } = new();

    /// <summary>
    /// Returns a new context on every call; callers own it and dispose it.
    /// </summary>
    public LabDbContext Db() =>
        new(new DbContextOptionsBuilder<LabDbContext>().UseNpgsql(ConnectionString).Options, Clock);

    /// <summary>The real licence check of an unlicensed laboratory (its trial), on this context.</summary>
    public ILicenseProvider License(LabDbContext db) => new OfflineLicenseProvider(db, Clock,
        new LicenseOptions { File = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".key"), MachineId = "test" }, new LicensePublicKey([]));

    public async Task InitializeAsync()
    {
        await using var db = Db();
        await db.Database.MigrateAsync();
    }

    public async Task DisposeAsync()
    {
        // Pooled connections to the test database would keep sessions open, so the pools are
        // cleared before the drop.
        NpgsqlConnection.ClearAllPools();
        // Connects to the postgres database instead, because PostgreSQL cannot drop the database a
        // session is connected to.
        await using var c = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(BaseConnection) { Database = "postgres" }.ConnectionString);
        await c.OpenAsync();
        // WITH (FORCE) ends any sessions still attached; IF EXISTS keeps a repeated dispose from
        // failing.
        await using var cmd = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{new NpgsqlConnectionStringBuilder(ConnectionString).Database}\" WITH (FORCE)", c);
        await cmd.ExecuteNonQueryAsync();
    }
}

public sealed class TestClock : IClock
{
    /// <summary>
    /// Starts at the real time when the clock is created and can be set by tests.
    /// </summary>
    public DateTimeOffset UtcNow { get; set; } = DateTimeOffset.UtcNow;
}
