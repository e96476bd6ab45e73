/*
 * Immutable records carry instrument and maintenance-event data; the save request leaves out the
 * Id and DepartmentCode that the instrument record carries.
 */
namespace Lab.Application.Quality;

public sealed record InstrumentDto(
    Guid Id,
    string Code,
    string Name,
    Guid DepartmentId,
    string DepartmentCode,
    string Kind,
    string Model,
    string SerialNo,
    bool IsActive,
    uint Version);

/// <summary>
/// Callers that omit IsActive and Version get true and 0.
/// </summary>
public sealed record SaveInstrumentRequest(
    string Code,
    string Name,
    Guid DepartmentId,
    string Kind,
    string Model,
    string SerialNo,
    bool IsActive = true,
    uint Version = 0);

public sealed record MaintenanceEventDto(
    Guid Id,
    Guid InstrumentId,
    string InstrumentCode,
    string Kind,
    string Description,
    string By,
    DateTimeOffset At);
