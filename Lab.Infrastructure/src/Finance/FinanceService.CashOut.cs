/*
 * Pays out an approved refund, or records an operating expense, inside one database transaction
 * run through EF Core's execution strategy, so a retried attempt repeats the whole block. When
 * cash is used, both paths first check that the actor's open cash session expects enough money.
 * They then add a negative cash movement, post a two-line journal entry and write an audit row.
 * One SaveChanges and commit finish the work.
 */
using Lab.Application.Finance;
using Lab.Domain;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Finance;

public sealed partial class FinanceService
{
    /// <summary>استرداد نقدی سرور فقط وقتی می‌گوید موجودی کافی است؛ مراجع خیال موجودی نیست</summary>
    public async Task<RefundDto> PayRefundAsync(Guid refundId, Guid actor, uint version, CancellationToken ct)
    {
        // The license check runs before the transactional core, so a refused license stops the
        // call before any write is attempted.
        await license.EnsureCanRecordAsync(ct);
        var (refund, invoiceNo) = await PayRefundCoreAsync(refundId, actor, version, ct);
        // Display names are loaded only after the commit, for the requester, the decider and the
        // paying actor.
        var names = await NamesAsync([refund.RequestedBy, refund.DecidedBy ?? Guid.Empty, actor], ct);
        return ToDto(refund, invoiceNo, names);
    }

    private Task<(Refund Refund, string InvoiceNo)> PayRefundCoreAsync(
        Guid refundId, Guid actor, uint version, CancellationToken ct)
        => db.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
        {
            // Clearing tracked entities means a retried attempt reloads fresh rows instead of
            // reusing entities changed by the failed attempt.
            db.ChangeTracker.Clear();
            await using var tx = await db.Database.BeginTransactionAsync(ct);
            var refund = await db.Refunds.SingleOrDefaultAsync(x => x.Id == refundId, ct)
                         ?? throw new AuthException("finance_request_not_found", 404);
            // The loaded row's original Version is replaced with the caller's value, so the update
            // is checked against the version the client last saw.
            db.Entry(refund).Property(x => x.Version).OriginalValue = version;
            if (refund.Status != "approved") throw new AuthException("refund_not_approved", 409);

            var session = await OpenSessionAsync(actor, ct)
                          ?? throw new AuthException("cash_not_open", 409);
            // Example: if the session expects 500 and the refund is 600, the call fails with
            // cash_not_enough and nothing is written.
            if (await ExpectedAsync(session, ct) < refund.Amount)
                throw new AuthException("cash_not_enough", 409);

            var invoice = await db.Invoices.SingleAsync(i => i.Id == refund.InvoiceId, ct);
            // The refund may not exceed what is still unrefunded; with Paid 1000 and Refunded 700,
            // at most 300 can go out, so 400 is rejected.
            if (refund.Amount > invoice.Paid - invoice.Refunded)
                throw new AuthException("refund_too_large", 400);

            var now = clock.UtcNow;
            // The period check uses the same timestamp that is stamped on the refund, the movement
            // and the journal.
            await Billing.EnsureOpenAsync(db, now, ct);

            // The voucher number is drawn inside the transaction, so a rollback discards it
            // together with the refund.
            refund.VoucherNo = await NextNumberAsync("B", ct);
            refund.Status = "paid";
            refund.PaidBy = actor;
            refund.PaidAt = now;
            refund.CashSessionId = session.Id;
            invoice.Refunded += refund.Amount;
            TouchCash(session);
            db.CashMovements.Add(new CashMovement
            {
                CashSessionId = session.Id, Kind = "refund", SourceId = refund.Id,
                Amount = -refund.Amount, At = now,
            });
            // Equal debit and credit amounts keep the entry balanced: receivable up, cash down.
            Billing.Post(db, now, actor, "refund", refund.VoucherNo, new[]
            {
                Billing.Debit(AccountCodes.Receivable, refund.Amount),
                Billing.Credit(AccountCodes.Cash, refund.Amount),
            });
            Audit.Add(db, now, actor, "refund.paid", "Invoice", invoice.InvoiceNo, null,
                      new { voucher = refund.VoucherNo, amount = refund.Amount });
            // Any exception before this point leaves the transaction uncommitted, so none of the
            // changes above persist.
            await db.SaveChangesAsync(ct);
            await tx.CommitAsync(ct);
            return (refund, invoice.InvoiceNo);
        });

    /// <summary>هزینه‌ی عملیاتی</summary>
    public Task<Expense> RecordExpenseAsync(RecordExpenseRequest r, Guid actor, ExpenseCategory category, string? note, CancellationToken ct)
        => db.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
        {
            db.ChangeTracker.Clear();
            await using var tx = await db.Database.BeginTransactionAsync(ct);
            CashSession? session = null;
            // Only a "cash" source touches a session; any other source skips the cash checks and
            // the cash movement.
            if (r.Source == "cash")
            {
                session = await OpenSessionAsync(actor, ct) ?? throw new AuthException("cash_not_open", 409);
                if (await ExpectedAsync(session, ct) < r.Amount) throw new AuthException("cash_not_enough", 409);
                TouchCash(session);
            }

            var now = clock.UtcNow;
            await Billing.EnsureOpenAsync(db, now, ct);
            var expense = new Expense
            {
                ExpenseNo = await NextNumberAsync("E", ct),
                CategoryId = category.Id,
                Amount = r.Amount,
                Source = r.Source,
                CashSessionId = session?.Id,
                Note = note,
                RecordedBy = actor,
                Day = LabCalendar.Day(now),
            };
            db.Expenses.Add(expense);
            if (session is not null) db.CashMovements.Add(new CashMovement
            {
                CashSessionId = session.Id, Kind = "expense", SourceId = expense.Id,
                Amount = -r.Amount, At = now,
            });
            Billing.Post(db, now, actor, "expense", expense.ExpenseNo, new[]
            {
                Billing.Debit(AccountCodes.Expenses, r.Amount),
                Billing.Credit(session is null ? AccountCodes.Bank : AccountCodes.Cash, r.Amount),
            });
            Audit.Add(db, now, actor, "expense.recorded", "Expense", expense.ExpenseNo, null,
                      new { category = category.Name, amount = r.Amount, source = r.Source });
            await db.SaveChangesAsync(ct);
            await tx.CommitAsync(ct);
            return expense;
        });
}
