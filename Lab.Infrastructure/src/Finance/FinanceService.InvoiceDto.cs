using Lab.Application.Finance;
using Lab.Domain;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Finance;

public sealed partial class FinanceService
{
    private async Task<InvoiceDto> ToDtoAsync(Invoice i, CancellationToken ct)
    {
        var patient = await db.Patients.AsNoTracking().Where(p => p.Id == i.PatientId).Select(p => new { p.PatientNo, p.FullName }).SingleAsync(ct);
        var orderStatus = await db.Orders.AsNoTracking().Where(o => o.Id == i.OrderId).Select(o => o.Status).SingleAsync(ct);
        var departments = await DepartmentCodesAsync(ct);
        var discounts = await db.DiscountRequests.AsNoTracking().Where(d => d.InvoiceId == i.Id).OrderBy(d => d.CreatedAt).ToListAsync(ct);
        var payments = await db.Payments.AsNoTracking().Where(p => p.InvoiceId == i.Id).OrderBy(p => p.CreatedAt).Select(p => new { p.Id, p.ReceiptNo, p.Amount, p.BalanceAfter, p.CreatedAt, p.ReceivedBy, Prints = db.ReceiptPrints.Count(x => x.PaymentId == p.Id) }).ToListAsync(ct);
        var refunds = await db.Refunds.AsNoTracking().Where(x => x.InvoiceId == i.Id).OrderBy(x => x.CreatedAt).ToListAsync(ct);
        var names = await NamesAsync(discounts.SelectMany(d => new[] { d.RequestedBy, d.DecidedBy ?? Guid.Empty }).Concat(payments.Select(p => p.ReceivedBy)).Concat(refunds.SelectMany(x => new[] { x.RequestedBy, x.DecidedBy ?? Guid.Empty, x.PaidBy ?? Guid.Empty })), ct);
        return new(i.Id, i.InvoiceNo, patient.PatientNo, patient.FullName, orderStatus, i.CreatedAt, i.Gross, i.Discount, i.Net, i.Paid, i.Refunded, i.Balance, Unpriced(i),
            i.Lines.OrderBy(l => l.Status == "cancelled").ThenBy(l => l.CreatedAt).ThenBy(l => l.TestCode).Select(l => ToDto(l, departments)).ToArray(),
            discounts.Select(d => ToDto(d, (i.InvoiceNo, i.Gross), names)).ToArray(),
            payments.Select(p => new PaymentDto(p.Id, p.ReceiptNo, p.Amount, p.BalanceAfter, p.CreatedAt, names.GetValueOrDefault(p.ReceivedBy, ""), p.Prints)).ToArray(),
            refunds.Select(x => ToDto(x, i.InvoiceNo, names)).ToArray(), i.Version);
    }

#if false // a repeat of ToDtoAsync above, written against another model of the invoice lines, discounts and refunds
    /// <summary>
    /// Lines are read from the passed invoice as loaded, not queried here.
    /// </summary>
    public async Task<InvoiceDto> DetailAsync(Invoice i, CancellationToken ct)
    {
        // SingleAsync throws if the patient or order row is missing.
        var patient = await db.Patients.AsNoTracking().Where(p => p.Id == i.PatientId).Select(p => new { p.PatientNo, p.FullName }).SingleAsync(ct);
        var orderStatus = await db.Orders.AsNoTracking().Where(o => o.Id == i.OrderId).Select(o => o.Status).SingleAsync(ct);
        var departments = await DepartmentCodesAsync(ct);
        var discounts = await db.DiscountRequests.AsNoTracking().Where(d => d.InvoiceId == i.Id).OrderBy(d => d.CreatedAt).ToListAsync(ct);
        // The print count runs inside the same query, one count per payment.
        var payments = await db.Payments.AsNoTracking().Where(p => p.InvoiceId == i.Id).OrderBy(p => p.CreatedAt).Select(p => new { p.Id, p.ReceiptNo, p.Amount, p.BalanceAfter, p.CreatedAt, p.ReceivedBy, Prints = db.ReceiptPrints.Count(x => x.PaymentId == p.Id) }).ToListAsync(ct);
        var refunds = await db.Refunds.AsNoTracking().Where(x => x.InvoiceId == i.Id).OrderBy(x => x.CreatedAt).ToListAsync(ct);
        // Every staff id looked up below is gathered here. Missing deciders and payers become
        // Guid.Empty, while the name lookups below run only when the id is present.
        var names = await NamesAsync(discounts.SelectMany(d => new[] { d.RequestedBy, d.DecidedBy ?? Guid.Empty }).Concat(payments.Select(p => p.ReceivedBy)).Concat(refunds.SelectMany(x => new[] { x.RequestedBy, x.DecidedBy ?? Guid.Empty, x.PaidBy ?? Guid.Empty })), ct);
        // false sorts before true, so cancelled lines go last. Only active lines without a TestId
        // get a department code; a null DepartmentId falls back to Laboratory, and an unknown one
        // gives null.
        var lines = i.Lines.OrderBy(l => l.Status == "cancelled").ThenBy(l => l.CreatedAt).ThenBy(l => l.TestCode).Select(l => new InvoiceLineDto(l.Id, l.TestCode, l.CreatedAt, l.ListPrice, l.Discount, l.Net, l.Status, l.CancelReason, l.CancelledAt, l.CreatedBy,
            l.Status == "cancelled" || l.TestId != null ? null : l.DepartmentId == null ? departments[Department.Laboratory] : departments.TryGetValue(l.DepartmentId.Value, out var d) ? d : null)).ToArray();
        return new(i.Id, i.InvoiceNo, patient.PatientNo, patient.FullName, orderStatus, i.CreatedAt, i.Gross, i.Discount, i.Net, i.Paid, i.Refunded, i.Balance, Unpriced(i), lines,
            discounts.Select(d => new DiscountDto(d.Id, d.State, d.AmountBefore, d.AmountAfter, d.Reason, d.RequestedBy, names[d.RequestedBy], d.CreatedAt, d.DecidedBy, d.DecidedBy is { } b ? names[b] : null, d.DecidedAt, d.DecisionReason, d.Version)).ToArray(),
            payments.Select(p => new PaymentDto(p.Id, p.ReceiptNo, p.Amount, p.BalanceAfter, p.CreatedAt, p.ReceivedBy, names[p.ReceivedBy], p.Prints)).ToArray(),
            refunds.Select(x => new RefundDto(x.Id, x.State, x.Amount, x.Reason, x.RequestedBy, names[x.RequestedBy], x.CreatedAt, x.DecidedBy, x.DecidedBy is { } b ? names[b] : null, x.DecidedAt, x.DecisionReason, x.PaidBy, x.PaidBy is { } p ? names[p] : null, x.PaidAt, x.Version)).ToArray(), i.Version);
    }
#endif
}
