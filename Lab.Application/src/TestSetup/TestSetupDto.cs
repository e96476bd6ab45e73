namespace Lab.Application.TestSetup;

/// <summary>Composite wire-side representation of a test with its approved version, draft version and
/// version history.</summary>
public sealed record TestSetupDto(
    Guid TestId,
    string Code,
    string Name,
    string DepartmentCode,
    bool IsActive,
    TestVersionDto? Approved,
    TestVersionDto? Draft,
    VersionSummaryDto[] Versions);
