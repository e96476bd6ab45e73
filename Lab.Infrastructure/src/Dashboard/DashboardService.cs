using Lab.Application;
using Lab.Application.Dashboard;
using Lab.Application.Finance;
using Lab.Application.Inventory;
using Lab.Application.Licensing;
using Lab.Application.Network;
using Lab.Application.Quality;
using Lab.Domain;
using Lab.Infrastructure.Finance;
using Lab.Infrastructure.Inventory;
using Lab.Infrastructure.Licensing;
using Lab.Infrastructure.Quality;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Dashboard;

/// <summary>One answer, one round trip: what needs a human now, gathered from every module
/// for whoever is signed in. It reads nothing of anyone's work — counts and states,
/// at a glance. A section the signed-in user holds no permission for is simply missing.</summary>
public sealed partial class DashboardService(
    LabDbContext db,
    IClock clock,
    SecurityOptions security,
    ILicenseProvider license,
    QualityService quality,
    FinanceService finance,
    InventoryService inventory)
{
    public async Task<DashboardDto> GetAsync(CurrentUser user, CancellationToken ct)
    {
        // The day is taken once so every section counts against the same date.
        var today = LabCalendar.Day(clock.UtcNow);
        // Sections run one after another because they share one DbContext, which does not allow
        // concurrent operations.
        var clinical = await ClinicalAsync(user, today, ct);
        var cash = await CashAsync(user, today, ct);
        var stock = await StockAsync(user, ct);
        var admin = await AdminAsync(user, ct);
        return new(today, clinical, cash, stock, admin);
    }

    private static readonly string[] BenchPermissions =
        ["results.enter", "results.review", "results.release", "results.amend", "critical.notify"];

    private async Task<CashCountsDto?> CashAsync(CurrentUser user, DateOnly day, CancellationToken ct)
    {
        bool ownCash = user.Can("cash.manage") || user.Can("payments.write"), reports = user.Can("finance.reports"),
            onDiscounts = user.Can("discounts.approve"), onRefunds = user.Can("refunds.approve");
        // The whole cash section is null unless at least one of the four permissions is held.
        if (!ownCash && !reports && !onDiscounts && !onRefunds) return null;
        bool? open = null;
        decimal? received = null, expected = null, cashIn = null, refundsOut = null;
        int? payments = null, discountsWaiting = null, refundsWaiting = null;
        if (ownCash)
        {
            var session = (await finance.CurrentCashAsync(user.Id, ct)).Session;
            // With no session open, open is false and the session figures stay null.
            open = session is not null;
            received = session?.Received;
            payments = session?.PaymentCount;
            expected = session?.ExpectedNow;
        }
        if (reports)
        {
            // The summary covers today only, from and to the same day.
            var summary = await finance.SummaryAsync(day, day, ct);
            cashIn = summary.CashIn;
            refundsOut = summary.RefundsOut;
        }
        // This counts every pending request, not only those this user raised.
        if (onDiscounts) discountsWaiting = await db.DiscountRequests.AsNoTracking().CountAsync(d => d.Status == "pending", ct);
        if (onRefunds) refundsWaiting = await db.Refunds.AsNoTracking().CountAsync(r => r.Status == "pending", ct);
        return new(open, received, payments, expected, cashIn, refundsOut, discountsWaiting, refundsWaiting);
    }

    /// <summary>The part of the stock the lab has to act on: below its floor, expiring soon,
    /// or already expired.</summary>
    private async Task<StockCountsDto?> StockAsync(CurrentUser user, CancellationToken ct)
    {
        if (!user.Can("inventory.manage")) return null;
        var alerts = await inventory.AlertsAsync(ct);
        return new(alerts.Low.Length, alerts.ExpiringSoon.Length, alerts.Expired.Length, alerts.ExpiringSoonDays);
    }

    /// <summary>The room's shape, for whoever answers for the install — the computers online and the
    /// people on them, here only in number; and the state of the licence.</summary>
    private async Task<AdminCountsDto?> AdminAsync(CurrentUser user, CancellationToken ct)
    {
        if (!user.Can("settings.manage") && !user.Can("users.manage")) return null;
        var computers = await ComputersAsync(ct);
        var status = await license.StatusAsync(ct);
        // People is summed per computer, so a user signed in on two computers counts twice here.
        return new(computers.Count, computers.Sum(c => c.People), status.State, status.DaysLeft, status.Until);
    }

    /// <summary>The computers with a live session seen within the idle window,
    /// tallied by the name each named itself under; whoever never did tallies under "?".</summary>
    public async Task<List<ComputerDto>> ComputersAsync(CancellationToken ct)
    {
        var now = clock.UtcNow;
        var since = now - TimeSpan.FromMinutes(security.IdleMinutes);
        // Only sessions that are not revoked, not yet expired and seen within the idle window
        // count as online.
        var online = await db.Sessions.AsNoTracking()
            .Where(s => s.RevokedAt == null && s.ExpiresAt > now && s.LastSeenAt > since)
            .Select(s => new { s.UserId, s.ClientName, s.LastSeenAt })
            .ToListAsync(ct);
        // Names are trimmed and compared ignoring case, so "Desk 1" and " desk 1 " are one
        // computer, and blank names fall under "?". People counts distinct users, so one user with
        // two sessions there counts once.
        return online.GroupBy(s => string.IsNullOrWhiteSpace(s.ClientName) ? "?" : s.ClientName.Trim(),
                StringComparer.OrdinalIgnoreCase)
            .Select(g => new ComputerDto(g.Key, g.Select(s => s.UserId).Distinct().Count(), g.Max(s => s.LastSeenAt)))
            .OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
