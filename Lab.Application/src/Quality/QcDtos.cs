/*
 * Immutable value-equal records for QC runs: a full run row with its acceptance range and optional
 * corrective action, plus two request shapes.
 */
namespace Lab.Application.Quality;

public sealed record QcRunDto(long Id, Guid ControlId, string TestCode, string ComponentCode, string Material,
    string Level, string LotNo, decimal Value, decimal Low, decimal High, string Unit, bool Pass, string Note,
    string By, DateTimeOffset At, DateOnly Day, string? CorrectiveAction, string? ActionBy, DateTimeOffset? ActionAt);

/// <summary>
/// Carries only the control, value and note, while the limits, pass flag and author fields appear
/// on QcRunDto.
/// </summary>
public sealed record AddQcRunRequest(Guid ControlId, decimal Value, string Note);

public sealed record CorrectiveActionRequest(string Action);
