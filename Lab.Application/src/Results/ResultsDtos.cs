
namespace Lab.Application.Results;

// ---- queries ----
/// <summary>Work-queue: which of one's OWN departments have unfinished orders.</summary>
public sealed record DepartmentQueueDto(
    Guid DepartmentId, string DepartmentCode, string DepartmentName,
    int Pending, int InProgress, int AwaitingVerification);

/// <summary>One lab item for result entry / verify / release (+ permission flags).
/// The result-review fields default to "nothing reviewed": callers that do not compute
/// QC or an interpretation (the tech worklist, for one) simply omit them.</summary>
public sealed record ResultItemDto(
    Guid OrderItemId, string TestCode, string TestName, Guid DepartmentId,
    string DepartmentCode, string WorkStatus,
    Guid OrderId, string OrderNo, string Priority, string? OrderNotes,
    string PatientNo, string PatientName, string? PatientSex,
    int? AgeNow, string AgeNowUnit, bool BirthKnown,
    Guid? SpecimenId, string? SpecimenNo, string? SpecimenType, string? SpecimenStatus,
    string? Condition, string? ConditionNote, string? SetupProblem,
    int? TestVersionNo, string? Method,
    ResultPartDto[] Parts, ResultVersionDto[] Versions,
    bool CanEnter, bool CanRelease, bool CanReturn,
    // Results Entry (spec §7.6): extra permissions, so the table stays data-driven.
    bool CanAmend, bool CanCall, bool WroteThisVersion, uint Version,
    // QC at ENTRY time (spec §7.9 / ADR 006) — result-review context, like the amendment
    // fields above: "whatever the screen needs to talk about a result, so the editor reads ONE
    // shape and the table stays data-driven". Entry must show "this test is out of control"
    // WHILE you enter, not after — so the worklist COMPUTES this the same way release does (one
    // evaluator, not a duplicated copy, so they cannot disagree). Defaults keep it optional:
    // callers that review no QC still construct the list.
    string QcState = "not_required", bool CanOverrideQc = false,
    // expert-system suggestion (Lab.Application/Analysers/ExpertSystem.md) — reviewable, NEVER applied.
    ResultInterpretationDto? Interpretation = null);
