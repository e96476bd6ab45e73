using Lab.Domain;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Quality;

/// <summary>
/// Identifies the controls for a (test, day) — the test's active controls — and reads their
/// latest runs. The result drives the result's <c>qc</c> state; see <see cref="QcState"/> for what
/// the states mean. An inactive control drops out here, which is how the administrator silences one.
/// </summary>
public static class QualityGate
{
    public static async Task<string> StateAsync(LabDbContext db, Guid testId, DateOnly day, CancellationToken ct)
    {
        // Only active controls count, and runs of an inactive control are never read.
        var controls = await db.QcControls.AsNoTracking()
            .Where(c => c.TestId == testId && c.IsActive)
            .Select(c => c.Id).ToListAsync(ct);

        // With no active controls the day needs no QC, and no runs are queried.
        if (controls.Count == 0) return "not_required";

        // The latest run of each control for this day — anything older is history.
        var latest = await LatestAsync(db, controls, day, ct);

        // There is one entry per active control, in query order, and null marks a control with no
        // run that day.
        return QcState.Of(controls.Select(c => latest.TryGetValue(c, out var r) ? (bool?)r.Pass : null).ToList());
    }

    /// <summary>The most recent run per control for the day — the only row that counts.</summary>
    public static async Task<Dictionary<Guid, QcRun>> LatestAsync(
        LabDbContext db, IReadOnlyCollection<Guid> controls, DateOnly day, CancellationToken ct)
    {
        var runs = await db.QcRuns.AsNoTracking()
            .Where(r => controls.Contains(r.ControlId) && r.Day == day).ToListAsync(ct);

        // "Latest" means the greatest Id, and no time is consulted. Groups are never empty, so
        // MaxBy always finds a run.
        return runs.GroupBy(r => r.ControlId).ToDictionary(g => g.Key, g => g.MaxBy(r => r.Id)!);
    }
}
