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
/// One normal or critical rule for one sex and age band (ReferenceRule); Low and High bound a
/// number, Text is a choice part's answer, and each may be null.
/// </summary>
public sealed record RuleDto(
    string Kind,
    string Sex,
    int AgeFrom,
    string AgeFromUnit,
    int? AgeTo,
    string? AgeToUnit,
    decimal? Low,
    decimal? High,
    string? Text);
