using Lab.Application.Finance;
using Lab.Domain;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace Lab.Infrastructure.Finance;

public sealed partial class FinanceService
{
    /// <summary>Bills up to 200 of the oldest orders that have no invoice yet.</summary>
    public async Task CatchUpArgReleasedAsync(CancellationToken ct)
    {
        var refs = await db.Orders.Include(o => o.Items)
            .Where(o => !db.Invoices.Any(i => i.OrderId == o.Id))
            .OrderBy(o => o.CreatedAt).Take(200).ToListAsync(ct);
        if (refs.Count == 0) return;
        var now = clock.UtcNow;
        // The finally clears tracked invoices even after a conflict, so this context never saves
        // them again.
        try
        {
            foreach (var o in refs) await Billing.SyncAsync(db, now, null, o, o.Items, ct);
            // One SaveChanges is all-or-nothing, so a duplicate-key conflict on any order drops
            // the whole batch and leaves the rest for a later run.
            await db.SaveChangesAsync(ct);
        }
        catch (DbUpdateException ex) when (ex.InnerException is PostgresException { SqlState: "23505" })
        { /* another request billed these meanwhile */ }
        finally { db.ChangeTracker.Clear(); }
    }

    public async Task<List<ExpenseCategoryDto>> List(CancellationToken ct)
        => await db.ExpenseCategories.AsNoTracking().OrderBy(c => c.Name)
            .Select(c => new ExpenseCategoryDto(c.Id, c.Name, c.IsActive, c.Version)).ToListAsync(ct);
}
