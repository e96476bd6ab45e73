/*
 * Lists recent invoices with their patient and order status, after first awaiting
 * BillUninvoicedOrdersAsync; an optional query and owing flag filter the joined rows before totals
 * are computed.
 */
using Lab.Application.Finance;
using Lab.Domain;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Finance;

public sealed partial class FinanceService
{
    public async Task<List<InvoiceRowDto>> InvoicesAsync(string? query, bool owing, int? take, CancellationToken ct)
    {
        await BillUninvoicedOrdersAsync(ct);
        // A null take defaults to 100, and any value is clamped to 1..300, so 0 gives 1 and 500
        // gives 300.
        var t = Math.Clamp(take ?? 100, 1, 300);
        var invoices = db.Invoices
            .AsNoTracking()
            .Join(db.Orders, i => i.OrderId, o => o.Id, (i, o) => new { i, o })
            .Join(db.Patients, x => x.i.PatientId, p => p.Id, (x, p) => new { x.i, Status = x.o.Status, PatientNo = p.PatientNo, FullName = p.FullName, NameKey = p.NameKey });

        var q = query?.Trim() ?? "";
        if (q.Length > 0)
        {
            // A row matches if the query fits as an order number, a patient number or a name;
            // parses that fail add no condition.
            var orderNo = OrderNumber.Parse(q);
            var patientNo = PatientNumber.Parse(q);
            var key = PersonKey.Name(q);
            // Each escaped word of the key sits between % wildcards, so the words must appear in
            // this order.
            var like = key.Length == 0 ? null : "%" + string.Join("%", key.Split(' ').Select(EscapeLike)) + "%";
            invoices = invoices.Where(x =>
                (orderNo != null && x.i.InvoiceNo == orderNo)
                || (patientNo != null && x.PatientNo == patientNo)
                || (like != null && EF.Functions.Like(x.NameKey, like)));
        }

        // Any nonzero balance passes, negative ones included.
        if (owing)
            invoices = invoices.Where(x => x.i.Gross - x.i.Discount - x.i.Paid + x.i.Refunded != 0m);

        var rows = await invoices
            .OrderByDescending(x => x.i.CreatedAt)
            .Take(t)
            .Select(x => new
            {
                x.i.Id, x.i.InvoiceNo, x.PatientNo, x.FullName, x.i.CreatedAt,
                x.i.Gross, x.i.Discount, x.i.Paid, x.i.Refunded, x.Status,
                Unpriced = x.i.Lines.Any(l => l.Status == "active" && l.Price == null),
            })
            .ToListAsync(ct);
        // For gross 120, discount 20, paid 50 and refunded 0, the total is 100 and the balance 50.
        return rows.Select(x => new InvoiceRowDto(
            x.Id, x.InvoiceNo, x.PatientNo, x.FullName, x.CreatedAt,
            x.Gross - x.Discount, x.Paid, x.Gross - x.Discount - x.Paid + x.Refunded,
            x.Unpriced, x.Status == "cancelled")).ToList();
    }
}
