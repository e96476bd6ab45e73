/*
 * Immutable record of an interpretation, its three text variants and its linked tests by id and
 * code.
 */
namespace Lab.Application.Interpretations;

public sealed record InterpretationDto(
    Guid Id, string Name,
    string TextKu, string TextAr, string TextEn,
    Guid[] TestIds, string[] TestCodes,
    bool Active, DateTimeOffset UpdatedAt, uint Version);
