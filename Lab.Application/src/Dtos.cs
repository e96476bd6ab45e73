namespace Lab.Application;

public sealed record HealthDto(string Status, bool Database, string Version, DateTimeOffset Time);

public sealed record DepartmentDto(Guid Id, string Code, string NameEn, string NameKu, string NameAr,
    int SortOrder, bool IsActive, bool RequiresSpecialistApproval, string? ApprovedBy, DateTimeOffset? ApprovedAt);

/// <summary>The specialist who approves a department that needs one before it is activated.</summary>
public sealed record ActivateDepartmentRequest(string? ApprovedBy);
