/*
 * Input record for saving an interpretation; the Id is nullable and linked tests are given only as
 * ids.
 */
namespace Lab.Application.Interpretations;

public sealed record SaveInterpretationRequest(
    Guid? Id, string Name, string TextKu, string TextAr, string TextEn,
    Guid[] TestIds, bool Active, uint Version);
