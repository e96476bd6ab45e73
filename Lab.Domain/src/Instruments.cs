namespace Lab.Domain;

/// <summary>One analyzer or reader registered with the lab. Onboarding one is a data
/// entry (see docs/INSTRUMENTS.md), not a code change: a new one is a new row, or at most
/// a new adapter behind IInstrumentAdapter — never an if-branch in the result flow.</summary>
public sealed class Instrument : Entity
{
    /// <summary>The instrument's department — what Operate, Instruments and the universal
    /// inbox filter on. The one-workflow-with-modular-services commitment means no service
    /// keeps its own lab-wide list of instruments.</summary>
    public Guid DepartmentId { get; set; }
    /// <summary>
    /// Code and Name default to empty strings, never null, so an instrument created without them
    /// still has non-null text.
    /// </summary>
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    /// <summary>analyzer | reader — what it does with messages, not how it speaks.</summary>
    public string Kind { get; set; } = "analyzer";
    /// <summary>Present so an operator can tell two identical analyzers apart. Null from a
    /// caller or an import that does not know either.</summary>
    public string? Model { get; set; }
    /// <summary>
    /// Nullable for the same reason as Model: a caller or import may not know it.
    /// </summary>
    public string? SerialNo { get; set; }
    /// <summary>Only active instruments accept messages; retiring one keeps its history —
    /// its received messages stay, its onboarding row is not deleted.</summary>
    public bool IsActive { get; set; } = true;
}

/// <summary>What a maintenance or calibration event on an instrument was about. Kept as
/// constants rather than an enum: Postgres stores the text, operators pick from the list,
/// and the inspection query filters on the same values.</summary>
public static class MaintenanceKind
{
    /// <summary>Scheduled or corrective cleaning/servicing of the analyzer itself.</summary>
    public const string Maintenance = "maintenance";
    /// <summary>A calibration run against calibrators — results that feed QC validity.</summary>
    public const string Calibration = "calibration";
    public const string Repair = "repair";
    public const string Other = "other";

    /// <summary>
    /// A kind added as a constant but not listed here is absent from All. The order here is the
    /// order of the list.
    /// </summary>
    public static readonly IReadOnlyList<string> All = [Maintenance, Calibration, Repair, Other];
}

/// <summary>One maintenance or calibration event on an analyzer, recorded against the
/// instrument rather than the test — the same analyzer can serve several tests, so its
/// history is its own and the QC trail hangs off it rather than off any one test.</summary>
public sealed class MaintenanceEvent : Entity
{
    public Guid InstrumentId { get; set; }
    /// <summary>What was done — a defined list a caller or a future admin UI picks from.</summary>
    public string Kind { get; set; } = "maintenance";
    /// <summary>Free text is what inspection and an operator actually read — required at the
    /// service boundary, since an empty row here would be a hole in the audit trail.</summary>
    public string Description { get; set; } = "";
    public Guid By { get; set; }
    /// <summary>
    /// At is the instant and Day is the lab-local day. Nothing here derives one from the other, so
    /// a writer must set both.
    /// </summary>
    public DateTimeOffset At { get; set; }
    /// <summary>The lab-local day it happened, so "all events on 2026-05-07" is a plain filter
    /// rather than a time-zone computation at query time.</summary>
    public DateOnly Day { get; set; }
}
