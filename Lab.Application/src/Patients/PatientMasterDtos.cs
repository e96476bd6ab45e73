/*
 * Immutable records that carry patient and doctor data in and out of the application layer; they
 * hold only data and do no validation or conversion.
 */
namespace Lab.Application.Patients;

public sealed record PatientDto(
    Guid Id,
    string PatientNo,
    string FullName,
    DateOnly? BirthDate,
    int? AgeValue,
    string AgeUnit,
    DateOnly? AgeRecordedOn,
    int? AgeNow,
    string AgeNowUnit,
    string Sex,
    string? Phone,
    string? Address,
    string? Notes,
    DateTimeOffset CreatedAt,
    uint Version);

/// <summary>
/// The last two parameters are optional: when a caller omits them, ConfirmedNotDuplicate is false
/// and Version is 0.
/// </summary>
public sealed record SavePatientRequest(
    string FullName,
    DateOnly? BirthDate,
    int? AgeValue,
    string? AgeUnit,
    string Sex,
    string? Phone,
    string? Address,
    string? Notes,
    bool ConfirmedNotDuplicate = false,
    uint Version = 0);

public sealed record PossibleDuplicateDto(
    string Code,
    PatientDto[] Candidates);

public sealed record DoctorDto(
    Guid Id,
    string Name,
    string? Specialty,
    string? Phone,
    string? Workplace,
    bool IsActive,
    uint Version);
