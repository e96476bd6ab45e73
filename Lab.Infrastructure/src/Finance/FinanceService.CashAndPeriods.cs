using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Lab.Application;
using Lab.Application.Finance;
using Lab.Domain;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace Lab.Infrastructure.Finance;

/// <summary>
/// Cashier and accounting — the money half of the lab.
///
/// The cash drawer. A session is opened with a float and every cash thing that
/// happens while it is open lands on the cash movements. Closing a day counts the drawer and
/// the difference is written off into the accounting — over is 5900 income, under is 5900
/// as an expense — so a mistyped sum shows in the day's books rather than as a quiet balance
/// mismatch. The session is versioned, so two devices closing it at the same moment cannot
/// both win.
/// </summary>
public sealed partial class FinanceService
{
    /// <summary>
    /// Close a cash session. The day is counted and whatever differs from
    /// expectation is written off: over the expectation is income nobody booked (5900), under
    /// it is an expense (5900). The difference is a fact of the day, so it goes in
    /// with a note when it is not zero.
    /// </summary>
    public async Task<CashSessionDto> CloseCashAsync(Guid actor, CloseCashRequest r, CancellationToken ct)
    {
        if (!Money.IsCount(r.Counted))
        {
            throw new AuthException("amount_invalid", 400);
        }
        var session = await OpenSessionAsync(actor, ct) ?? throw new AuthException("cash_not_open", 409);
        // Handing the client's version to EF as the original makes the save check it, so the
        // second of two devices closing the same session fails with a concurrency error instead of
        // closing it again.
        db.Entry(session).Property(s => s.Version).OriginalValue = r.Version;

        var expected = await ExpectedAsync(session, ct);
        var difference = r.Counted - expected;
        // A clean count (don't reconcile down to the last tiyin
        // by guesswork) wants no apology; a difference does, and says what it means.
        var note = difference == decimal.Zero ? Text(r.Note, 300) : Reason(r.Note, "note_required");
        var now = clock.UtcNow;
        session.Status = "closed";
        session.ClosedAt = now;
        session.Expected = expected;
        session.Counted = r.Counted;
        session.CloseNote = note;

        if (difference != decimal.Zero)
        {
            // This runs only when something is posted, so a clean count closes without this check.
            await Billing.EnsureOpenAsync(db, now, ct);
            var amount = Math.Abs(difference);
            // Over means the drawer holds more cash, so 1000 is debited. Under reverses both
            // sides. Both lines carry the absolute amount so the entry balances, e.g. expected 10
            // 000 and counted 9 950 give a 50 debit to 5900 and a 50 credit to 1000.
            IReadOnlyCollection<JournalLine> lines = difference > decimal.Zero
                ? [Billing.Debit(AccountCodes.Cash, amount), Billing.Credit(AccountCodes.CashOverShort, amount)]
                : [Billing.Debit(AccountCodes.CashOverShort, amount), Billing.Credit(AccountCodes.Cash, amount)];
            Billing.Post(db, now, actor, "cash_difference",
                "CASH-" + session.Id.ToString("N")[..8].ToUpperInvariant(), lines);
        }

        Audit.Add(db, now, actor, "cash.closed", "CashSession", session.Id.ToString(), note,
            new { expected, counted = r.Counted });
        // One save, so the closed session, the journal entry and the audit row are committed
        // together or not at all.
        await db.SaveChangesAsync(ct);
        return await GetAsync(session, ct);
    }

    /// <summary>Cash sessions opened in the chosen range, newest first, at most 500.</summary>
    public async Task<List<CashSessionDto>> SessionsAsync(DateOnly? from, DateOnly? to, CancellationToken ct)
    {
        var (start, end) = Range(from, to);
        // The range is half-open: start is included, end is not.
        var rows = await db.CashSessions.AsNoTracking()
            .Where(s => s.OpenedAt >= start && s.OpenedAt < end)
            .OrderByDescending(s => s.OpenedAt)
            .Take(500)
            .ToListAsync(ct);
        var result = new List<CashSessionDto>();
        foreach (var s in rows)
        {
            // The awaits stay sequential because one DbContext cannot run queries in parallel.
            result.Add(await GetAsync(s, ct));
        }
        return result;
    }

    // ---- categories and expenses ------------------------------------------------

    /// <summary>
    /// Add or rename an expense category. The name must be unique regardless of case.
    /// </summary>
    public async Task<ExpenseCategoryDto> SaveCategoryAsync(Guid actor, Guid? id, SaveExpenseCategoryRequest r, CancellationToken ct)
    {
        var name = Text(r.Name, 100) ?? throw new AuthException("category_name_required", 400);
        ExpenseCategory category;
        if (id is { } existing)
        {
            category = await db.ExpenseCategories.SingleOrDefaultAsync(c => c.Id == existing, ct)
                       ?? throw new AuthException("category_not_found", 404);
            db.Entry(category).Property(c => c.Version).OriginalValue = r.Version;
        }
        else
        {
            category = new ExpenseCategory();
            db.ExpenseCategories.Add(category);
        }
        // Excludes the category itself so a rename to a different case of its own name passes. Two
        // savers can both pass this check, which is why 23505 is caught below.
        if (await db.ExpenseCategories.AnyAsync(c => c.Id != category.Id && c.Name.ToLower() == name.ToLower(), ct))
        {
            throw new AuthException("category_name_taken", 409);
        }

        category.Name = name;
        category.IsActive = r.IsActive;
        Audit.Add(db, clock.UtcNow, actor, "expense_category.saved", "ExpenseCategory", category.Id.ToString(), null,
            new { name, active = r.IsActive });
        try
        {
            await db.SaveChangesAsync(ct);
        }
        catch (DbUpdateException e) when (e.InnerException is PostgresException { SqlState: PostgresErrorCodes.UniqueViolation })
        {
            // The optimistic version is clear, so this is the case-insensitive name — concurrently.
            throw new AuthException("category_name_taken", 409);
        }
        return new ExpenseCategoryDto(category.Id, category.Name, category.IsActive, category.Version);
    }

    // ---- reporting ---------------------------------------------------------------

    /// <summary>The daybook, entry by entry with its lines.</summary>
    public async Task<List<JournalEntryDto>> JournalAsync(DateOnly? from, DateOnly? to, int? take, CancellationToken ct)
    {
        var (first, last) = Days(from, to);
        // Defaults to 500 and is held between 1 and 5000.
        var limit = Math.Clamp(take ?? 500, 1, 5000);
        var entries = await db.JournalEntries.AsNoTracking().Include(e => e.Lines)
            .Where(e => e.Day >= first && e.Day <= last)
            .OrderByDescending(e => e.Id).Take(limit).ToListAsync(ct);
        // Guid.Empty stands in for a missing creator only to keep the id list non-nullable. Such
        // entries still get a null name below.
        var names = await NamesAsync(entries.Select(e => e.CreatedBy ?? Guid.Empty), ct);
        var codes = await DepartmentCodesAsync(ct);
        return entries.Select(e => new JournalEntryDto(
            e.Id, e.Day, e.At, e.Kind, e.Reference,
            e.CreatedBy is { } who ? names.GetValueOrDefault(who) : null,
            e.Lines.OrderBy(l => l.Credit > 0).ThenBy(l => l.AccountCode)
             .Select(l => new JournalLineDto(l.AccountCode, l.Debit, l.Credit,
                 l.DepartmentId is { } department ? codes.GetValueOrDefault(department) : null)).ToArray()))
             .ToList();
    }

    /// <summary>
    /// Close a finished month. Only a month that has already finished can be closed — the
    /// current one is still open.
    /// </summary>
    public async Task<PeriodLockDto> LockPeriodAsync(Guid actor, LockPeriodRequest r, CancellationToken ct)
    {
        if (r.Year is < 2000 or > 2100 || r.Month is < 1 or > 12)
        {
            throw new AuthException("period_invalid", 400);
        }
        var month = new DateOnly(r.Year, r.Month, 1);
        var now = clock.UtcNow;
        // A month is finished only once its successor has begun, e.g. locking June needs the lab
        // day to be July 1 or later.
        if (month.AddMonths(1) > LabCalendar.Day(now))
        {
            throw new AuthException("period_not_finished", 400);
        }
        // This pre-check gives the usual answer. A concurrent lock of the same month reaches the
        // unique index instead and is caught below.
        if (await db.FinancePeriodLocks.AnyAsync(l => l.Month == month, ct))
        {
            throw new AuthException("period_already_locked", 409);
        }
        db.FinancePeriodLocks.Add(new FinancePeriodLock { Month = month, LockedBy = actor, LockedAt = now });
        Audit.Add(db, now, actor, "period.locked", "FinancePeriod",
            month.ToString("yyyy-MM", CultureInfo.InvariantCulture), null, null);
        try
        {
            await db.SaveChangesAsync(ct);
        }
        catch (DbUpdateException e) when (e.InnerException is PostgresException { SqlState: PostgresErrorCodes.UniqueViolation })
        {
            throw new AuthException("period_already_locked", 409);
        }
        var user = await db.Users.AsNoTracking().Where(u => u.Id == actor).Select(u => u.DisplayName).SingleAsync(ct);
        return new PeriodLockDto(month, user, now);
    }

    // ---- internals ---------------------------------------------------------------

    private async Task<Invoice> LoadAsync(Guid id, uint version, CancellationToken ct)
    {
        var invoice = await db.Invoices.Include(i => i.Lines).SingleOrDefaultAsync(i => i.Id == id, ct)
                      ?? throw new AuthException("invoice_not_found", 404);
        // A stale version is rejected before any change is made. The next line keeps the same
        // check at save time.
        if (invoice.Version != version)
        {
            throw new DbUpdateConcurrencyException();
        }
        db.Entry(invoice).Property(i => i.Version).OriginalValue = version;
        return invoice;
    }

    private void Touch(Invoice invoice) =>
        db.Entry(invoice).Property(i => i.UpdatedAt).IsModified = true;

    private void TouchCash(CashSession session) =>
        db.Entry(session).Property(s => s.UpdatedAt).IsModified = true;

    private static bool IsExpense(string account) => account is AccountCodes.Expenses or AccountCodes.SuppliesUsed or AccountCodes.StockLosses;

    /// <summary>A visit that still has an active line without a price.</summary>
    private static bool Unpriced(Invoice invoice) =>
        invoice.Lines.Any(l => l.Status == "active" && l.Price is null);

    /// <summary>What of the visit's money may still be refunded.</summary>
    private async Task<decimal> RefundableAsync(Invoice invoice, Guid? except, CancellationToken ct)
    {
        // Pending and approved refunds already hold money. The refund named by except is left out
        // so that editing it does not count it against itself, e.g. paid 1000, refunded 200,
        // pending 300 leaves 500.
        var reserved = await db.Refunds.Where(x => x.InvoiceId == invoice.Id && x.Id != except
                                                   && (x.Status == "pending" || x.Status == "approved"))
            .SumAsync(x => x.Amount, ct);
        return invoice.Paid - invoice.Refunded - reserved;
    }

    private async Task<CashSession?> OpenSessionAsync(Guid cashier, CancellationToken ct) =>
        await db.CashSessions.SingleOrDefaultAsync(s => s.CashierId == cashier && s.Status == "open", ct);

    /// <summary>What the drawer should hold: the float plus every cash movement since opening.</summary>
    private async Task<decimal> ExpectedAsync(CashSession session, CancellationToken ct) =>
        session.OpeningBalance + await db.CashMovements.Where(m => m.CashSessionId == session.Id)
            .SumAsync(m => m.Amount, ct);

    private async Task<string> NextNumberAsync(string kind, CancellationToken ct)
    {
        var today = LabCalendar.Day(clock.UtcNow);
        // One atomic upsert-increment per key: the increment takes the row
        // lock, so concurrent savers always get distinct numbers; unlike a loop-with-catch
        // it never burns a sequence value and never floods the log with constraint errors.
        var value = await db.Database.SqlQuery<int>($"""
            INSERT INTO finance_day_counters ("Kind", "Day", "Last") VALUES ({kind}, {today}, 1)
            ON CONFLICT ("Kind", "Day") DO UPDATE SET "Last" = finance_day_counters."Last" + 1
            RETURNING "Last" AS "Value"
            """).ToListAsync(ct);
        // Numbers restart at 1 for each kind and lab day.
        return FinanceNumber.Format(kind, today, value.Single());
    }

    /// <summary>
    /// A retried key must not collect twice — and must not look like a success when the request
    /// was actually different.
    /// </summary>
    private async Task<ReceiptDto?> ExistingPaymentAsync(Guid key, string hash, CancellationToken ct)
    {
        var existing = await db.Payments.AsNoTracking().SingleOrDefaultAsync(p => p.IdempotencyKey == key, ct);
        if (existing is null)
        {
            return null;
        }
        // Same key with a different fingerprint is refused rather than answered with the earlier
        // receipt.
        if (existing.RequestHash != hash)
        {
            throw new AuthException("idempotency_key_reused", 409);
        }
        return await ReceiptAsync(existing.Id, ct);
    }

    /// <summary>
    /// Invariant culture keeps the decimal separator fixed. Decimal keeps its scale, so 100 and
    /// 100.00 hash differently.
    /// </summary>
    private static string Fingerprint(Guid invoiceId, decimal amount) => Convert.ToHexString(
        SHA256.HashData(Encoding.UTF8.GetBytes(invoiceId + "|" + amount.ToString(CultureInfo.InvariantCulture))));

    // ---- mapping -----------------------------------------------------------------

    private static InvoiceLineDto ToDto(InvoiceLine l, Dictionary<Guid, string> departments) => new(
        l.Id, l.TestCode, l.TestName, departments.GetValueOrDefault(l.DepartmentId, ""), l.Price, l.Status);

    private static DiscountDto ToDto(DiscountRequest d,
        ValueTuple<string, decimal> invoice, Dictionary<Guid, string> names) =>
        new(d.Id, invoice.Item1, invoice.Item2, d.Amount, d.Reason, d.Status,
            names.GetValueOrDefault(d.RequestedBy, ""), d.CreatedAt,
            d.DecidedBy is { } by ? names.GetValueOrDefault(by) : null, d.DecidedAt,
            d.DecisionNote, d.Version);
}
