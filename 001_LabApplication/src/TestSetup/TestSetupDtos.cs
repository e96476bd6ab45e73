namespace Lab.Application.TestSetup;

// ===== Summary (op liste) =====
public sealed record VersionSummaryDto(
    Guid Id,
    int VersionNo,
    string Status,
    string ApprovedBy,
    DateTimeOffset? ApprovedAt,
    DateTimeOffset? RetiredAt);

// ===== Full version (op detalje, incl. components og rules) =====
public sealed record TestVersionDto(
    Guid Id,
    Guid TestId,
    int VersionNo,
    string Status,
    string? Method,
    string? Note,
    string CreatedBy,
    DateTimeOffset CreatedAt,
    string? ApprovedBy,
    DateTimeOffset? ApprovedAt,
    DateTimeOffset? RetiredAt,
    ComponentDto[] Components,
    uint Version);

/// <summary>
/// Rules is declared non-nullable while Choices is nullable, so a component with no rules should
/// carry an empty array.
/// </summary>
public sealed record ComponentDto(
    string Code,
    string Name,
    string Section,
    string ResultType,
    string? Unit,
    int? Decimals,
    string[]? Choices,
    RuleDto[] Rules);

/// <summary>
/// One rule holds the limits for one sex, material and age band; ages are whole days, and each
/// limit may be null.
/// </summary>
public sealed record RuleDto(
    string Sex,              // "M" | "F" | "A"
    string? Material,
    int? AgeMinDays,
    int? AgeMaxDays,
    decimal? Low,
    decimal? High,
    decimal? CriticalLow,
    decimal? CriticalHigh,
    string? TextLow,
    string? TextHigh,
    bool IsDefault);
