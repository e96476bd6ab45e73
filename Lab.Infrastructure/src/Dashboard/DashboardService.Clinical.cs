using Lab.Application.Dashboard;
using Lab.Domain;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Dashboard;

public sealed partial class DashboardService
{
    /// <summary>The bench's queues: tubes to take and to receive, results to enter, returned,
    /// to release and critical values not yet called, and today's QC. Each group needs its own
    /// permission; with none of them the section is missing.</summary>
    private async Task<ClinicalCountsDto?> ClinicalAsync(CurrentUser user, DateOnly day, CancellationToken ct)
    {
        bool tubes = user.Can("specimens.write"), bench = BenchPermissions.Any(user.Can),
            qc = user.Can("qc.run") || user.Can("qc.manage");
        if (!tubes && !bench && !qc) return null;
        int? toCollect = null, toReceive = null, toEnter = null, returned = null, toRelease = null,
            critical = null, qcMissing = null, qcFailed = null;
        // Live tests of live orders only, as the collection and result worklists count them.
        var items = db.OrderItems.AsNoTracking().Where(i => i.Status == "ordered"
            && db.Orders.Any(o => o.Id == i.OrderId && o.Status == "active" && o.ArchivedAt == null));
        if (tubes)
        {
            // Orders with a test no live tube carries yet, as the collection list shows them.
            toCollect = await items.Where(i => !db.SpecimenItems.Any(s => s.OrderItemId == i.Id && s.Active))
                .Select(i => i.OrderId).Distinct().CountAsync(ct);
            toReceive = await db.Specimens.AsNoTracking().CountAsync(s => s.Status == "collected"
                && db.Orders.Any(o => o.Id == s.OrderId && o.Status == "active"), ct);
        }
        if (bench)
        {
            // Only the departments where the user holds a bench permission.
            var all = await db.Departments.AsNoTracking().Select(d => d.Id).ToListAsync(ct);
            var mine = all.Where(d => BenchPermissions.Any(p => user.CanIn(p, d))).ToArray();
            var results = db.Results.AsNoTracking()
                .Where(r => mine.Contains(r.DepartmentId) && items.Any(i => i.Id == r.OrderItemId));
            toEnter = await items.CountAsync(i => mine.Contains(i.DepartmentId)
                && !db.Results.Any(r => r.OrderItemId == i.Id)
                && db.SpecimenItems.Any(s => s.OrderItemId == i.Id && s.Active
                    && db.Specimens.Any(sp => sp.Id == s.SpecimenId && sp.Status == "received")), ct);
            returned = await results.CountAsync(r => r.Status == ResultStatus.Returned, ct);
            toRelease = await results.CountAsync(r => r.Status == ResultStatus.Entered, ct);
            // A critical value in the open version with no call against its current revision.
            critical = await db.ResultVersions.AsNoTracking().CountAsync(v =>
                results.Any(r => r.Id == v.ResultId && r.LatestVersionNo == v.VersionNo
                    && (r.Status == ResultStatus.Entered || r.Status == ResultStatus.Returned))
                && v.Values.Any(x => x.Flag == "LL" || x.Flag == "HH")
                && !db.CriticalCalls.Any(c => c.ResultVersionId == v.Id && c.Revision == v.Revision), ct);
        }
        if (qc)
        {
            var states = await quality.StatusAsync(user, day, ct);
            qcMissing = states.Count(s => s.State == QcState.Missing);
            qcFailed = states.Count(s => s.State == QcState.Failed);
        }
        return new(toCollect, toReceive, toEnter, returned, toRelease, critical, qcMissing, qcFailed);
    }
}
