namespace Lab.Application.Reports;

/// <summary>
/// Specimen block on a report.
/// </summary>
public sealed record ReportSpecimen(
    string SpecimenNo,
    string? Type,
    DateTimeOffset CollectedAt,
    DateTimeOffset? ReceivedAt,
    string? Condition);
