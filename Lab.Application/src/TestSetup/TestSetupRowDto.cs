namespace Lab.Application.TestSetup;

/// <summary>Wire representation of one row in the test-setup grid.</summary>
public sealed record TestSetupRowDto(
    Guid TestId,
    string Code,
    string Name,
    string DepartmentCode,
    bool IsActive,
    int? ApprovedVersionNo,
    bool HasDraft,
    int Components,
    int NormalRules,
    int CriticalRules);
