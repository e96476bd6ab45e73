/*
 * Bills orders that still lack an invoice and lists expense categories and expenses. The billing
 * pass loads a batch, hands each order and its items to Billing.SyncAsync, saves once, then clears
 * the change tracker. The expense reads use no tracking and look up category and recorder names in
 * memory.
 */
using Lab.Application.Finance;
using Lab.Domain;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace Lab.Infrastructure.Finance;

public sealed partial class FinanceService
{
    /// <summary>Bills up to 200 of the oldest orders that have no invoice yet.</summary>
    public async Task BillUninvoicedOrdersAsync(CancellationToken ct)
    {
        // Oldest first and capped at 200, so repeated calls work through a backlog in creation
        // order.
        var orders = await db.Orders.Include(o => o.Items)
            .Where(o => !db.Invoices.Any(i => i.OrderId == o.Id))
            .OrderBy(o => o.CreatedAt).Take(200).ToListAsync(ct);
        if (orders.Count == 0) return;
        var now = clock.UtcNow;
        try
        {
            // All orders share one timestamp and one save, so a unique violation drops the whole
            // batch; those orders stay uninvoiced and a later call picks them up again.
            foreach (var o in orders) await Billing.SyncAsync(db, now, null, o, o.Items, ct);
            await db.SaveChangesAsync(ct);
        }
        catch (DbUpdateException ex) when (ex.InnerException is PostgresException { SqlState: PostgresErrorCodes.UniqueViolation })
        { /* another request billed these meanwhile */ }
        finally { db.ChangeTracker.Clear(); }
    }

    public async Task<List<ExpenseCategoryDto>> ExpenseCategoriesAsync(CancellationToken ct)
        => await db.ExpenseCategories.AsNoTracking().OrderBy(c => c.Name)
            .Select(c => new ExpenseCategoryDto(c.Id, c.Name, c.IsActive, c.Version)).ToListAsync(ct);

    /// <summary>Expenses of the chosen lab days, newest first.</summary>
    public async Task<List<ExpenseDto>> ExpensesAsync(DateOnly? from, DateOnly? to, CancellationToken ct)
    {
        var (first, last) = Days(from, to);
        var rows = await db.Expenses.AsNoTracking().Where(e => e.Day >= first && e.Day <= last).OrderByDescending(e => e.CreatedAt).ToListAsync(ct);
        var categories = await db.ExpenseCategories.AsNoTracking().ToDictionaryAsync(c => c.Id, c => c.Name, ct);
        var names = await NamesAsync(rows.Select(e => e.RecordedBy), ct);
        // An unknown category or recorder id becomes an empty string.
        return rows.Select(e => new ExpenseDto(e.Id, e.ExpenseNo, e.Day, categories.GetValueOrDefault(e.CategoryId, ""), e.Amount, e.Source, e.Note, names.GetValueOrDefault(e.RecordedBy, ""), e.CreatedAt)).ToList();
    }
}
