namespace Lab.Application.TestSetup;

/// <summary>Wire input for saving a test's draft version. <c>Version</c> is the concurrency token the
/// client read on the last load.</summary>
public sealed record SaveDraftRequest(
    string Method,
    string Note,
    ComponentDto[] Components,
    uint Version);

/// <summary>Wire input for approving a draft version; <c>Version</c> is the concurrency token the
/// client read on the last load.</summary>
public sealed record ApproveRequest(uint Version);

/// <summary>Wire representation of a pre-commit validation problem returned when an approval is rejected.</summary>
public sealed record SetupProblemDto(string Code, string? Component, int? Rule = null);

/// <summary>Wire input for creating a test department. Names are the trilingual
/// display labels stored with the department header.</summary>
public sealed record CreateDepartmentRequest(
    string Code,
    string NameEn,
    string NameKu,
    string NameAr);
