/*
 * Compact immutable record of a specimen that carries a test count rather than the test entries.
 */
using System;

namespace Lab.Application.Specimens;

public sealed record SpecimenSummaryDto(
    Guid Id,
    string SpecimenNo,
    string SpecimenType,
    string Status,
    string OrderNo,
    string PatientNo,
    string PatientName,
    string Priority,
    int TestCount,
    System.DateTimeOffset CollectedAt);
