namespace Lab.Domain;

/// <summary>An internal-quality-control material announced for running — one level of one
/// lot of control, bound to one analyzer for one test on one department's line. The ASTM
/// C-record the instrument's host computer sends is exactly this announcement (GeneXpert
/// even names reagent lot and control level in it): a lot sent for running means a
/// control-identification record is pending, and the run that follows is matched to it.</summary>
public sealed class QcControl : Entity
{
    /// <summary>
    /// QcRun.TestId is copied from this at save, so changing it later does not move existing runs.
    /// </summary>
    public Guid TestId { get; set; }
    /// <summary>The department's line the control is run on — its PCR_IN, its QC view, its
    /// in-control state. Carried so a read needs no join through Tests.</summary>
    public Guid DepartmentId { get; set; }
    /// <summary>The analyzer running it, when known. Null from ASTM, whose C-record does not
    /// say which unit within the department — a future per-component MSH-4 or the simulator
    /// route can fill it. Validity is read per department either way, because individual
    /// units drift out of step and a result reports no analyzer ID today (see QC.md).</summary>
    public Guid? InstrumentId { get; set; }
    /// <summary>What the instrument names this material — Cepheid's enrolled ASSAY_NAME is
    /// what its reagent-lot C-record carries, so a match is on this, not on TestCode (which
    /// is the catalogue's pack codes).</summary>
    public string ComponentCode { get; set; } = "";
    /// <summary>The physical presentation — swab, liquid, cartridge, pellet. One catalogue
    /// serves every vendor's controls and the hospital never tells them apart, so
    /// the pick screen must (GeneXpert's own control list is organised by exactly this).</summary>
    public string Material { get; set; } = "";
    /// <summary>+ / h+ / p / n — the instrument's control vocabulary.</summary>
    public string Level { get; set; } = "";
    public string LotNo { get; set; } = "";
    /// <summary>
    /// A date with no time part; nothing in this class compares it against a run's day.
    /// </summary>
    public DateOnly ExpiryDate { get; set; }
    /// <summary>The expected value range a run of this control is checked against.</summary>
    public decimal Low { get; set; }
    /// <summary>
    /// With Low this forms the inclusive range QcLimits.Passes checks. QcLimits.IsRange requires
    /// Low strictly below High.
    /// </summary>
    public decimal High { get; set; }
    public string? Unit { get; set; }
    /// <summary>Inactive = not announced any more. Its runs stay (the trail is the point),
    /// and a late C-record naming it only closes runs that are still pending — see QC.md.</summary>
    public bool IsActive { get; set; } = true;
    public Guid CreatedBy { get; set; }
}

/// <summary>A control run: one level's value on one analyzer, checked against the lot's
/// announced range. Run is the recording primitive because that is what the workflow does
/// ("record today's QC") and what the instrument does (one C/R pair per level per run);
/// whether a run is valid for reporting is a separate, derived fact — latest per control in
/// the horizon, see IQcResults.DepartmentStateAsync.</summary>
public sealed class QcRun
{
    /// <summary>BIGSERIAL — the one surrogate id a table gets when no entity carries the
    /// identity (Billing.md): a run is immutable, and no other table points at one.</summary>
    public long Id { get; set; }
    public Guid ControlId { get; set; }
    /// <summary>Denormalised from the control at save: the per-department latest is a single
    /// (test_id) window over the horizon without joining the control.</summary>
    public Guid TestId { get; set; }
    /// <summary>
    /// Checked against Low and High once, when saved. Editing the control's range afterwards leaves
    /// this run's stored Pass as it was.
    /// </summary>
    public decimal Value { get; set; }
    /// <summary>Computed at write time against the control's range and stored — it is printed
    /// and exported later, when the rule must not change under an old record.</summary>
    public bool Pass { get; set; }
    public string? Note { get; set; }
    public Guid By { get; set; }
    /// <summary>Left to the database (now()) — one clock, the instrument's received_at habit.</summary>
    public DateTimeOffset At { get; set; }
    /// <summary>The lab-local day the run counts toward: the explicit sample date of a replayed
    /// historical run, else the day-span's local today — the same two-step rule as the Operate
    /// read and the QC page, so a back-keyed run lands on its own day, never on today.</summary>
    public DateOnly Day { get; set; }
    /// <summary>What corrects a failed run — required for a fresh fail, since a recorded
    /// failure with no action is invisible in every report; kept and re-editable afterwards.</summary>
    public string? CorrectiveAction { get; set; }
    /// <summary>Who wrote CorrectiveAction and when — stamped by the service when the text
    /// changes, so the action is attributable (QC.md: "kept and attributed"), the same
    /// discipline a criticality acknowledgment keeps.</summary>
    public Guid? ActionBy { get; set; }
    /// <summary>
    /// Set together with ActionBy. Both stay null while no corrective action has been written.
    /// </summary>
    public DateTimeOffset? ActionAt { get; set; }
}

/// <summary>The in-control states a department's QC can report, and the rule that maps
/// today's control runs onto them. The validity horizon is the lab's EQAS policy: control
/// must have been recorded within the last 24 hours — computed here, never stored, so a
/// result's flag and the report's banner recompute the same way at any moment.</summary>
public static class QcState
{
    /// <summary>The department runs no ranged control for the test — nothing to check against
    /// (chem and immuno today). Backfill must distinguish this from Missing, or every
    /// department without a ranged control would be backfilled "uncontrolled".</summary>
    public const string NotRequired = "not_required";
    /// <summary>
    /// Reached only when every control has a latest run inside the horizon and every one of those
    /// runs passed.
    /// </summary>
    public const string Valid = "valid";
    /// <summary>Controls are required but none falls inside the horizon — the flag that makes
    /// uncontrolled results visible rather than silent.</summary>
    public const string Missing = "missing";
    /// <summary>
    /// Outranks Missing in Of: one failed control and one control with no run gives Failed, not
    /// Missing.
    /// </summary>
    public const string Failed = "failed";

    /// <summary>true when present-but-not-valid blocks a result from reporting without an
    /// override: failed and missing controls block; not_required never blocks.</summary>
    public static bool Blocks(string state) => state is Missing or Failed;

    /// <summary>One entry per control: the Pass of its latest run inside the horizon, or null
    /// when it has no run inside it. NotRequired when there are no controls; Failed when any
    /// latest run failed; Missing when any control has no run inside the horizon; otherwise
    /// Valid.</summary>
    public static string Of(IReadOnlyCollection<bool?> latestPerControl) =>
        latestPerControl.Count == 0    ? NotRequired
        : latestPerControl.Any(p => p == false) ? Failed
        : latestPerControl.Any(p => p is null)  ? Missing
        : Valid;
}

/// <summary>The one pass/fail rule a control run is checked by, shared by the server's
/// recording path and the client's result-row overlay so the two can never disagree. Inclusive of
/// the limit itself.</summary>
public static class QcLimits
{
    /// <summary>
    /// Inclusive at both ends. With low 10 and high 20, both 10 and 20 pass and 20.01 fails. If low
    /// is above high, no value passes, which is why IsRange exists.
    /// </summary>
    public static bool Passes(decimal value, decimal low, decimal high) =>
        value >= low && value <= high;

    /// <summary>What makes a usable control range: ordered, and both limits inside
    /// ±1,000,000,000 — a limit at an extreme value is never an acceptable configuration.</summary>
    public static bool IsRange(decimal low, decimal high) =>
        low < high && Math.Abs(low) < 1_000_000_000m && Math.Abs(high) < 1_000_000_000m;
}
