namespace Lab.Application.Reports;

/// <summary>
/// Tests on a patient's report, grouped by department.
/// </summary>
public sealed record ReportSection(
    string DepartmentCode,
    string DepartmentName,
    ReportTest[] Tests);
