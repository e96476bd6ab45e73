/*
 * Checks the database that DbFixture migrates. Seeding must match the role, department, test and
 * account catalogues in code, and migrating again must change nothing. SchemaGuard.Unknown must
 * report a history row that this build does not know, and PostgreSQL itself must reject an
 * unbalanced journal entry.
 */
using Lab.Domain;
using Lab.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Lab.Server.Tests;

public class DataLayerTests(DbFixture f) : IClassFixture<DbFixture>
{
    [Fact]
    public async Task Migrating_an_empty_database_seeds_roles_departments_catalog_and_accounts()
    {
        await using var db = f.Db();
        Assert.Empty(await db.Database.GetPendingMigrationsAsync());
        // Pairs each stored permission with its role's code, so the grants can be compared role by
        // role against Permissions.Roles.
        var grants = await db.RolePermissions.Join(db.Roles, p => p.RoleId, r => r.Id, (p, r) => new { r.Code, p.PermissionCode })
            .ToListAsync();
        // Both sides are sorted, so the comparison ignores storage order but still catches missing
        // or extra grants.
        foreach (var role in Permissions.Roles)
            Assert.Equal(role.Permissions.Order(), grants.Where(g => g.Code == role.Code).Select(g => g.PermissionCode).Order());
        Assert.Equal(DepartmentCatalog.Create().Count(), await db.Departments.CountAsync());
        Assert.Equal(StarterCatalog.Tests.Count, await db.Tests.CountAsync());
        Assert.Equal(AccountCodes.All.Count, await db.Accounts.CountAsync());

        // A second migrate finds nothing to do.
        var applied = (await db.Database.GetAppliedMigrationsAsync()).ToList();
        // The second migrate must leave the applied list exactly as it was.
        await db.Database.MigrateAsync();
        Assert.Equal(applied, await db.Database.GetAppliedMigrationsAsync());
    }

    [Fact]
    public async Task SchemaGuard_reports_a_migration_this_build_does_not_know()
    {
        await using var db = f.Db();
        // The history row is written with raw SQL, bypassing EF, under a name no migration in this
        // assembly has; it stays in this class's database.
        await db.Database.ExecuteSqlRawAsync(
            "INSERT INTO \"__EFMigrationsHistory\" VALUES ('29991231000000_FromANewerVersion', '10.0.0')");
        // Unknown takes the applied and the known migration names and returns those only applied,
        // here just the inserted one.
        var unknown = SchemaGuard.Unknown(await db.Database.GetAppliedMigrationsAsync(), db.Database.GetMigrations());
        Assert.Equal(["29991231000000_FromANewerVersion"], unknown);
    }

    [Fact]
    public async Task An_unbalanced_journal_entry_is_refused_by_the_database()
    {
        await using var db = f.Db();
        // The debits come to 10 and the credits to 9, so the entry is off by 1.
        db.JournalEntries.Add(new JournalEntry
        {
            Kind = "charge", Reference = "T-1", Day = LabCalendar.Day(f.Clock.UtcNow), At = f.Clock.UtcNow,
            Lines = [Line(AccountCodes.Receivable, 10, 0), Line(AccountCodes.TestRevenue, 0, 9)]
        });
        // The check runs at commit, so the error comes from PostgreSQL itself.
        await Assert.ThrowsAsync<Npgsql.PostgresException>(() => db.SaveChangesAsync());
    }

    /// <summary>
    /// Builds a journal line with one side set and the other side zero.
    /// </summary>
    private static JournalLine Line(string account, decimal debit, decimal credit) =>
        new() { AccountCode = account, Debit = debit, Credit = credit };
}
