/*
 * Private helpers for the finance service: batch lookups that turn invoice, user and department
 * ids into display data through untracked queries, a mapper that builds refund DTOs from those
 * lookups, and input checks for report date ranges and free text that throw AuthException with a
 * code and status 400.
 */
using Lab.Application; using Lab.Application.Finance; using Lab.Domain; using Microsoft.EntityFrameworkCore;
using Lab.Infrastructure.Security;

namespace Lab.Infrastructure.Finance;

public sealed partial class FinanceService
{
    // ------------------------------------------------------------- invoices

    private async Task<Dictionary<Guid, (string No, decimal Gross)>> InvoiceInfoAsync(
        IEnumerable<Guid> ids, CancellationToken ct)
    {
        // Deduplicating shortens the Contains list sent to the database; ids with no matching
        // invoice are simply absent from the result.
        var list = ids.Distinct().ToArray();
        return await db.Invoices.AsNoTracking().Where(x => list.Contains(x.Id))
            .ToDictionaryAsync(x => x.Id, x => (x.InvoiceNo, x.Gross), ct);
    }

    private async Task<Dictionary<Guid, string>> NamesAsync(IEnumerable<Guid> ids, CancellationToken ct)
    {
        // Empty ids are dropped, so unset users never produce a key and ToDto falls back for them.
        var list = ids.Where(id => id != Guid.Empty).Distinct().ToArray();
        return await db.Users.AsNoTracking().Where(u => list.Contains(u.Id))
            .ToDictionaryAsync(u => u.Id, u => u.DisplayName, ct);
    }

    private Task<Dictionary<Guid, string>> DepartmentCodesAsync(CancellationToken ct) =>
        db.Departments.AsNoTracking().ToDictionaryAsync(d => d.Id, d => d.Code, ct);

    /// <summary>
    /// A missing requester name becomes an empty string, while an unset or unknown decider or payer
    /// becomes null.
    /// </summary>
    private static RefundDto ToDto(Refund x, string invoiceNo, Dictionary<Guid, string> names) => new(
        x.Id, invoiceNo, x.VoucherNo, x.Amount, x.Reason, x.Status,
        names.GetValueOrDefault(x.RequestedBy, ""), x.CreatedAt,
        x.DecidedBy is { } a ? names.GetValueOrDefault(a) : null, x.DecidedAt, x.DecisionNote,
        x.PaidBy is { } b ? names.GetValueOrDefault(b) : null, x.PaidAt,
        x.Version);

    // ------------------------------------------------------------- reports

    private (DateOnly From, DateOnly To) Days(DateOnly? from, DateOnly? to)
    {
        var today = LabCalendar.Day(clock.UtcNow);
        // A single bound fills the other, so only from = 5 May gives 5–5 May, and no bounds give
        // today.
        var f = from ?? to ?? today; var t = to ?? from ?? today;
        if (t < f || t.DayNumber - f.DayNumber > 366)
            throw new AuthException("date_range_invalid", 400);
        return (f, t);
    }

    private (DateTimeOffset From, DateTimeOffset ToExclusive) Range(DateOnly? from, DateOnly? to)
    {
        var (f, t) = Days(from, to);
        // The end is the start of the day after t, so Days (5, 7) becomes [start of 5, start of 8)
        // and covers all of the last day.
        return (LabCalendar.Start(f), LabCalendar.Start(t.AddDays(1)));
    }

    private static string Reason(string? value, string code = "reason_required")
    {
        var r = Text(value, 300);
        // Blank input comes back from Text as null, so blank and too-short reasons both raise the
        // given code.
        if (r is null || r.Length < 3) throw new AuthException(code, 400);
        return r;
    }

    // LIKE with wildcards must be literal.
    private static string EscapeLike(string s) =>
        s.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");

    private static string? Text(string? value, int max)
    {
        // Trimming happens before the length check, so surrounding whitespace never counts toward
        // max.
        var v = value?.Trim();
        if (string.IsNullOrEmpty(v)) return null;
        if (v.Length > max) throw new AuthException("text_too_long", 400);
        return v;
    }
}
