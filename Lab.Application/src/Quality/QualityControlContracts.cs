/*
 * Immutable records describing QC control materials: a read shape with test, department,
 * instrument and lot details, a create request without id, department or version, and small
 * requests for maintenance entries and active-state changes.
 */
namespace Lab.Application.Quality;

/// <summary>A configured QC control material with the derived "expired" flag.</summary>
public sealed record QcControlDto(
    Guid Id,
    Guid TestId,
    string TestCode,
    string TestName,
    Guid DepartmentId,
    string DepartmentCode,
    string ComponentCode,
    Guid? InstrumentId,
    string? InstrumentCode,
    string Material,
    string Level,
    string LotNo,
    DateOnly ExpiryDate,
    decimal Low,
    decimal High,
    string Unit,
    bool IsActive,
    bool Expired,
    string? CreatedBy,
    uint Version);

/// <summary>Create a QC control.</summary>
public sealed record SaveQcControlRequest(
    Guid TestId,
    string ComponentCode,
    Guid? InstrumentId,
    string Material,
    string Level,
    string LotNo,
    DateOnly ExpiryDate,
    decimal Low,
    decimal High);

/// <summary>
/// Kind and Description are unconstrained strings; the record itself does no validation.
/// </summary>
public sealed record AddMaintenanceRequest(string Kind, string Description);

/// <summary>
/// Carries a Version alongside the flag, the same uint type as QcControlDto.Version.
/// </summary>
public sealed record SetQcControlActiveRequest(bool IsActive, uint Version);
