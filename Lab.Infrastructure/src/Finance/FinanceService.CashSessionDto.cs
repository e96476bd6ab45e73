/*
 * Builds a cash session summary by totalling the session's movements per kind in one grouped
 * query, fetching the cashier's display name and deriving expected cash and any counted
 * difference.
 */
using Lab.Application.Finance;
using Lab.Domain;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Finance;

public sealed partial class FinanceService
{
    public async Task<CashSessionDto> GetAsync(CashSession s, CancellationToken ct)
    {
        // One row per kind present; kinds with no movements produce no row.
        var moves = await db.CashMovements.AsNoTracking()
            .Where(m => m.CashSessionId == s.Id)
            .GroupBy(m => m.Kind)
            .Select(g => new { Kind = g.Key, Sum = g.Sum(m => m.Amount), Count = g.Count() })
            .ToListAsync(ct);
        // SingleAsync throws when no user has the cashier id.
        var user = await db.Users.AsNoTracking()
            .Where(u => u.Id == s.CashierId)
            .Select(u => u.DisplayName)
            .SingleAsync(ct);

        // Absent kinds count as zero.
        decimal Of(string kind) => moves.SingleOrDefault(m => m.Kind == kind)?.Sum ?? 0;
        // Adds every kind's sum as stored, e.g. opening 100, payment 50, refund -20 gives 130.
        decimal expected = s.OpeningBalance + moves.Sum(m => m.Sum);
        // The difference is null until counted and prefers the session's stored Expected over the
        // fresh total.
        return new CashSessionDto(
            s.Id,
            user,
            s.Status,
            s.OpeningBalance,
            s.OpenedAt,
            s.ClosedAt,
            Of("payment"),
            -Of("refund"),
            -Of("expense") - Of("supplier"),
            expected,
            s.Counted,
            s.Counted is { } c ? c - (s.Expected ?? expected) : null,
            s.CloseNote,
            moves.SingleOrDefault(m => m.Kind == "payment")?.Count ?? 0,
            s.Version);
    }
}
