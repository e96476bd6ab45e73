/*
 * Immutable records for result queries: one flattens order item, order, patient and specimen data
 * into a worklist row, and the other pairs a result part's normal and critical ranges with its
 * entered value and flag.
 */
namespace Lab.Application.Results;

public sealed record WorklistRowDto(
    Guid OrderItemId,
    string TestCode,
    string TestName,
    string DepartmentCode,
    string Status,
    string OrderNo,
    string Priority,
    string PatientNo,
    string PatientName,
    string? SpecimenNo,
    DateTimeOffset? ReceivedAt,
    int? ReleasedVersionNo,
    bool HasCritical,
    DateTimeOffset OrderedAt);

/// <summary>
/// Record equality compares the Choices array by reference, not by its contents.
/// </summary>
public sealed record ResultPartDto(
    string Code,
    string Name,
    string Section,
    string ResultType,
    string? Unit,
    int? Decimals,
    string[]? Choices,
    decimal? NormalLow,
    decimal? NormalHigh,
    string? NormalText,
    decimal? CriticalLow,
    decimal? CriticalHigh,
    string? CriticalText,
    decimal? Number,
    string? Text,
    string? Flag);
