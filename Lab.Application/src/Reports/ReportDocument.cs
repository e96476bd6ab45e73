/*
 * Immutable records describing one issued report: lab, patient, order, sections, release and
 * version details.
 */
namespace Lab.Application.Reports;

/// <summary>
/// Record equality compares arrays by reference, so documents whose Sections or ReleasedBy arrays
/// hold equal contents in different instances are unequal.
/// </summary>
public sealed record ReportDocument(
    int Schema,
    string Kind,
    string Language,
    string Paper,
    string Title,
    string Footer,
    bool ShowLogo,
    bool ShowStamp,
    bool ShowSignature,
    ReportLab Lab,
    ReportPatient Patient,
    ReportOrder Order,
    ReportSection[] Sections,
    string[] ReleasedBy,
    int VersionNo,
    int? Replaces,
    DateTimeOffset IssuedAt,
    string IssuedBy,
    string Code)
{
    /// <summary>
    /// A const is copied into calling assemblies at compile time, so changing it means rebuilding
    /// them.
    /// </summary>
    public const int CurrentSchema = 1;
}

public sealed record ReportLab(string Name, string Address, string Phone, string Email, bool IsDemo);

public sealed record ReportPatient(string PatientNo, string Name, string Sex, int? Age, string AgeUnit, DateOnly? BirthDate);

public sealed record ReportOrder(string OrderNo, DateTimeOffset OrderedAt, string Doctor, string Priority);
