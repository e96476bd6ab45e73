namespace Lab.Domain;

/// <summary>Where a result stands in its lifecycle.</summary>
public static class ResultStatus
{
    /// <summary>
    /// IsOpen treats only Entered and Returned as editable. Released and Superseded are closed.
    /// </summary>
    public const string Entered = "entered";
    public const string Returned = "returned";
    public const string Released = "released";
    public const string Superseded = "superseded";

    /// <summary>true while the result can still be edited: entered or returned.</summary>
    public static bool IsOpen(string status) => status is Entered or Returned;

    public static readonly IReadOnlyList<string> All = [Entered, Returned, Released, Superseded];
}

/// <summary>One order item's result across its whole report/flag/edit lifecycle: a Return
/// for correction or an amendment after release re-enters as a new ResultVersion, never as an
/// edit of the previous version's row in place (Shell.md "Lifecycle observations never mutate
/// the original observation").</summary>
public sealed class LabResult : Entity
{
    public Guid OrderItemId { get; set; }
    public Guid OrderId { get; set; }
    /// <summary>The order's department, denormalised: it is what a department's result queue
    /// and a department-scoped report set filter on.</summary>
    public Guid DepartmentId { get; set; }
    /// <summary>entered | returned | released | superseded — an amendment after release
    /// leaves the released row's own status as released and adds a sibling version instead
    /// (Shell.md: "existing report versions remain immutable").</summary>
    public string Status { get; set; } = ResultStatus.Entered;
    /// <summary>
    /// Starts at 1, so the first ResultVersion is numbered 1, not 0.
    /// </summary>
    public int LatestVersionNo { get; set; } = 1;
    /// <summary>The version the current report actually prints — null until the first
    /// release.</summary>
    public int? ReleasedVersionNo { get; set; }

    /// <summary>The result's versions — joined on ResultVersion.ResultId == LabResult.Id.</summary>
    public List<ResultVersion> Versions { get; set; } = [];
}

/// <summary>One version of a result: who entered it, its return/release/amendment trail,
/// the QC state it was released under, its interpretation and its component values.</summary>
public sealed class ResultVersion : Entity
{
    public Guid ResultId { get; set; }
    public int VersionNo { get; set; }
    public string Status { get; set; } = ResultStatus.Entered;
    public Guid TestVersionId { get; set; }
    public Guid SpecimenId { get; set; }
    public Guid EnteredBy { get; set; }
    public DateTimeOffset EnteredAt { get; set; }
    /// <summary>
    /// Defaults to an empty list, so a version that was never edited has no editors rather than
    /// null.
    /// </summary>
    public List<Guid> EditedBy { get; set; } = [];
    public int Revision { get; set; }
    public string? ReturnReason { get; set; }
    public Guid? ReturnedBy { get; set; }
    public DateTimeOffset? ReturnedAt { get; set; }
    public Guid? ReleasedBy { get; set; }
    public DateTimeOffset? ReleasedAt { get; set; }
    public bool SelfApproved { get; set; }
    public string? AmendReason { get; set; }
    /// <summary>One of the QcState values, as it stood for this version.</summary>
    public string? QcState { get; set; }
    /// <summary>
    /// Kept with QcOverrideBy so an override of a blocking QcState records both why and who.
    /// </summary>
    public string? QcOverrideReason { get; set; }
    public Guid? QcOverrideBy { get; set; }
    public Guid? InterpretationId { get; set; }
    public string? InterpretationKu { get; set; }
    public string? InterpretationAr { get; set; }
    public string? InterpretationEn { get; set; }
    public List<ResultValue> Values { get; set; } = [];
}

/// <summary>One component's value in one result version, linked to ResultVersion.Id.</summary>
public sealed class ResultValue
{
    /// <summary>
    /// Gets a fresh Guid at construction, so each value has its own id before it is saved.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid ResultVersionId { get; set; }
    /// <summary>The version's own component id — kept so repeat runs match components by the
    /// id they share rather than by name, which an edit on the day could have changed.</summary>
    public Guid ComponentId { get; set; }
    /// <summary>
    /// The key a TypedValue's Code and a ValueProblem's Code are matched against.
    /// </summary>
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Section { get; set; }
    public string? Unit { get; set; }
    /// <summary>The print order the linked TestVersion declared for this component. Carried
    /// here, not read back from lab.TestComponents at load time, because a version must keep
    /// printing the way it was authored even if the catalogue this points at is edited
    /// afterwards (Shell.md 'immutable observations' / 'no silent replacement').</summary>
    public int SortOrder { get; set; }
    /// <summary>
    /// Defaults to "numeric". Number and Text hold the value for either type.
    /// </summary>
    public string ResultType { get; set; } = "numeric";
    public decimal? Number { get; set; }
    public string? Text { get; set; }
    /// <summary>N | H | L | HH | LL | C | A | null — computed once at entry time, not
    /// recomputed at every print.</summary>
    public string? Flag { get; set; }
    /// <summary>The normal range that produced Flag, frozen — satisfies "reference range in
    /// effect" without requiring a separate result_reference_ranges table yet.</summary>
    public decimal? NormalLow { get; set; }
    /// <summary>
    /// Null bounds mean no numeric limit on that side. NormalText carries a non-numeric range.
    /// </summary>
    public decimal? NormalHigh { get; set; }
    public string? NormalText { get; set; }
    /// <summary>The critical range that produced Flag's LL/HH (when it did), frozen exactly
    /// like NormalLow/NormalHigh so a value's own record carries both — today's consumers
    /// (acknowledgment, staleness) read the flag, not the numbers; this is the claim that the
    /// ranges themselves travel with the value.</summary>
    public decimal? CriticalLow { get; set; }
    /// <summary>
    /// Like the normal range, copied at entry, so a later catalogue edit cannot change the range
    /// this value was flagged under.
    /// </summary>
    public decimal? CriticalHigh { get; set; }
    public string? CriticalText { get; set; }

    /// <summary>Whether anything was entered — a component left blank is not a recorded
    /// value.</summary>
    public bool HasValue => Number is not null || !string.IsNullOrEmpty(Text);
    /// <summary>
    /// Only LL and HH count as critical. H, L, C and A do not.
    /// </summary>
    public bool IsCritical => Flag is "LL" or "HH";
}

/// <summary>A value as typed for one component code.</summary>
public sealed record TypedValue(string Code, string Value);

/// <summary>A problem found with one component's value, identified by its code.</summary>
public sealed record ValueProblem(string Code, string Component);
