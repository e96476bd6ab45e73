namespace Lab.Application.Results;

/// <summary>Save a draft's analyte values (full replacement, with the editor's IF_MATCH version). Only while Pending
/// (permission results.edit — DESIGN §5.9 / §14; throws ResultWorkflowException state_not_open otherwise).
/// In the same transaction as the values: if <see cref="Interpretation"/> is given and the wire carries
/// nothing to keep, the rule-engine interpretation is (re)created (DESIGN §26.2 — a resave without it
/// keeps the existing one; an amend resets to a fresh regeneration); if auto-validation is on, the retest-by-rule
/// approach (DESIGN §13.7) runs, and chain propagation (load §3) — off-wire, between tests only.</summary>
/// <param name="Values">The draft analyte values (analyte code → value, "&lt;" second decimal for censored).</param>
/// <param name="Version">The draft main-row Version from the client's last read (DESIGN §24.2).</param>
/// <param name="Interpretation">The wire's optional interpretation (rule mode, DESIGN §26.2) — carried
/// into the replacing draft; null keeps the pending row's (on a resave), an amend regenerates.</param>
public sealed record SaveResultRequest(ValueDto[] Values, uint Version, ResultInterpretationDto? Interpretation = null);

/// <summary>The wire shape of a result interpretation (DESIGN §26.2) — the client writes exactly this into
/// resultinterpretation. <see cref="Id"/> is the CLIENT-GENERATED id the wire carries (Guid v7, minted before
/// the body — so the result and its interpretation reference each other: the checksum then covers
/// interpretation_id and the tamper probe reaches the child too); <see cref="En"/> is the composed English
/// text, <see cref="Ku"/> its Sorani rendering, <see cref="Ar"/> stored NULL until an Arabic translation
/// source exists.</summary>
/// <param name="Id">The client-generated interpretation id (null/empty → the server mints one).</param>
/// <param name="Ku">The composed Sorani text.</param>
/// <param name="Ar">Optional Arabic text (NULL until an Arabic translation source exists).</param>
/// <param name="En">The composed English text.</param>
public sealed record ResultInterpretationDto(Guid? Id, string Ku, string Ar, string En);

/// <summary>One analyte value (code + the protocol's textual value, "&lt;" + second decimal for censored).</summary>
/// <param name="Code">Analyte code.</param>
/// <param name="Value">The protocol's textual value ("&lt;" + second decimal for censored).</param>
public sealed record ValueDto(string Code, string Value);

/// <summary>Release a result check (a self-check on a qualified reference versions straight to validated —
/// DESIGN §8.2; others go to validated pending qc; the QC override reason is optional — DESIGN §14).</summary>
/// <param name="Version">The result Version (pending — DESIGN §24.2).</param>
/// <param name="QcOverrideReason">Optional QC override reason.</param>
public sealed record ReleaseRequest(uint Version, string? QcOverrideReason = null);

/// <summary>Return a result (DESIGN §13.4) for a re-measurement (DESIGN §14.2 b).
/// Reason is REQUIRED; Version = the latest (validated); the critical call resets
/// (critical-reset).</summary>
/// <param name="Reason">The required reason.</param>
/// <param name="Version">The latest result Version.</param>
public sealed record ReturnResultRequest(string Reason, uint Version);

/// <summary>Amend a validated result (DESIGN §13.4): a new version of the same family; REASON REQUIRED;
/// Version = the latest (validated); the critical call resets (critical-reset).</summary>
/// <param name="Reason">The required reason.</param>
/// <param name="Version">The latest result Version.</param>
public sealed record AmendRequest(string Reason, uint Version);

/// <summary>Record the critical call (critical-ack, DESIGN §14.3): a validated critical value is verbally
/// reported to the ordering physician with a read-back — {person} reported using {method} + note:
/// {read back to person}; read-back required; note OPTIONAL (when absent the client previews "; read back
/// to person"); from ANY state — the phone call comes after the final result; the row is immutable after.</summary>
/// <param name="Person">The person reported to (required).</param>
/// <param name="Method">The method (required).</param>
/// <param name="ReadBack">Whether the value was read back (required).</param>
/// <param name="Note">Read-back note (optional).</param>
/// <param name="Version">The result Version.</param>
public sealed record CriticalCallRequest(string Person, string Method, bool ReadBack, string? Note, uint Version);

/// <summary>One member of the per-(owner, analyte) problem state sent WITH a detector-loss condition
/// ("a problem becomes a CONDITION" — DESIGN §27.10, fixed decision 13): the problem's value_code
/// (qualitative: uninterpretable / cartridge_fault / sample_carryover / temporary; positive_adjacent is the
/// detector's) + its component name. The client serializes ALL recorded problems of the analyte
/// — the pending condition's problem JSON is exactly what a later resolutions entry maps back to
/// (RecordResolutionRequest.ProvidedProblems).</summary>
/// <param name="Code">value_code (qualitative).</param>
/// <param name="Component">The problem's component name (null for a whole-result problem).</param>
public sealed record ValueProblemDto(string Code, string? Component);
