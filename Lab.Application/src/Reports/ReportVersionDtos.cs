/*
 * Immutable positional records with value-based equality, carrying order rows, per-department
 * scope figures and report version details.
 */
using System;

namespace Lab.Application.Reports;

public sealed record ReportOrderRowDto(
    Guid OrderId, string OrderNo, string PatientNo, string PatientName,
    DateTimeOffset OrderedAt, int ReleasedTests, int TotalTests,
    int IssuedReports, DateTimeOffset? LastIssuedAt);

/// <summary>
/// Both department members are nullable, so a scope can be built with no department set.
/// </summary>
public sealed record ReportScopeDto(
    Guid? DepartmentId, string? DepartmentCode, int ReleasedTests,
    int PendingTests, int UnreleasedTests, bool CanIssue, bool UpToDate,
    int? CurrentVersionNo);

/// <summary>
/// Version (uint) and VersionNo (int) are separate members.
/// </summary>
public sealed record ReportVersionDto(
    Guid Id, Guid? DepartmentId, string? DepartmentCode, int VersionNo,
    string Paper, string Language, int PageCount, int ReleasedTests,
    int PendingTests, bool HasAmendment, string IssuedBy,
    DateTimeOffset IssuedAt, int PrintCount, bool Current, string Fingerprint,
    uint Version);
