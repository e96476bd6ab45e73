namespace Lab.Application.Reports;

/// <summary>One parameter on a report.</summary>
public sealed record ReportRow(
    string Name,
    string? Section,
    string? Value,
    string? Unit,
    string? Range,
    string? Flag);
