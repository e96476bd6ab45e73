namespace Lab.Application.Reports;

/// <summary>One test on a report.</summary>
public sealed record ReportTest(
    string Code,
    string Name,
    string State,
    int? ResultVersionNo,
    bool Amended,
    string? AmendReason,
    string? ReleasedBy,
    DateTimeOffset? ReleasedAt,
    string Method,
    ReportSpecimen Specimen,
    ReportRow[] Rows,
    string? Interpretation = null);
