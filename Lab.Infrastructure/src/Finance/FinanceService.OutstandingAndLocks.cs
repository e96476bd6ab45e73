using Lab.Application.Finance;
using Lab.Domain;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Finance;

public sealed partial class FinanceService
{
    /// <summary>Bills pending old orders first, then lists invoices whose balance is not zero, oldest first (at most 2000).</summary>
    public async Task<List<OutstandingDto>> OutstandingAsync(CancellationToken ct = default)
    {
        // Runs first so invoices billed from old orders appear in this list.
        await BillUninvoicedOrdersAsync(ct);
        // Negative balances are listed too: gross 100, discount 10, paid 120, refunded 0 gives
        // -30. The inner join drops invoices with no matching patient.
        return await db.Invoices
            .AsNoTracking()
            .Where(i => i.Gross - i.Discount - i.Paid + i.Refunded != 0)
            .Join(
                db.Patients,
                i => i.PatientId,
                p => p.Id,
                (i, p) => new { i, p }
            )
            .OrderBy(x => x.i.CreatedAt)
            .Select(x => new OutstandingDto(
                x.i.Id,
                x.i.InvoiceNo,
                x.p.PatientNo,
                x.i.CreatedAt,
                x.i.Gross - x.i.Discount,
                x.i.Paid,
                x.i.Refunded,
                x.i.Gross - x.i.Discount - x.i.Paid + x.i.Refunded))
            .Take(2000)
            .ToListAsync(ct);
    }

#if false // a repeat of DecideRefundAsync's approval with no caller; its ApproveRefundCoreAsync was never written
    /// <summary>Approves a refund request inside the execution strategy, then maps it with the names of requester, decider and actor.</summary>
    public async Task<RefundDto> ApproveRefundAsync(Guid refundId, uint version, Guid actor, CancellationToken ct)
    {
        await license.EnsureCanRecordAsync(ct);
        // A retrying strategy may run the delegate again, so the whole approval sits inside it and
        // the name lookup stays outside.
        var (refund, reason) = await db.Database.CreateExecutionStrategy()
            .ExecuteAsync(() => ApproveRefundCoreAsync(refundId, version, actor, ct));
        var names = await NamesAsync([refund.RequestedBy, refund.DecidedBy ?? Guid.Empty, actor], ct);
        return ToDto(refund, reason, names);
    }
#endif

    public async Task<List<PeriodLockDto>> PeriodLockListAsync(CancellationToken ct)
    {
        // Inner join: a lock whose LockedBy matches no user is left out. Newest month comes first,
        // with no limit.
        return await db.FinancePeriodLocks.AsNoTracking()
            .Join(
                db.Users,
                l => l.LockedBy,
                u => u.Id,
                (l, u) => new { l, u }
            )
            .OrderByDescending(x => x.l.Month)
            .Select(x => new PeriodLockDto(
                x.l.Month,
                x.u.DisplayName,
                x.l.LockedAt
            ))
            .ToListAsync(ct);
    }
}
