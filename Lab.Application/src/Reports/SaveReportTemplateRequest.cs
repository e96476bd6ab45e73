/*
 * Immutable request record holding report template layout settings, where DepartmentId may be
 * null.
 */
namespace Lab.Application.Reports;

public sealed record SaveReportTemplateRequest(
    Guid? DepartmentId,
    string Paper,
    string Language,
    string Title,
    string Footer,
    bool ShowLogo,
    bool ShowStamp,
    bool ShowSignature,
    int BaseVersionNo);
