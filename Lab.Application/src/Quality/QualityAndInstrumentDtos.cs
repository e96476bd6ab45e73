
/*
 * Immutable records carrying per-test quality-control state and received instrument messages; they
 * hold data only and compare by value, as records do.
 */
namespace Lab.Application.Quality;

public sealed record QcTestStateDto(
    Guid TestId,
    string TestCode,
    string TestName,
    Guid DepartmentId,
    string DepartmentCode,
    string State,
    QcControlStateDto[] Controls);

/// <summary>
/// Carries only the unparsed message text; it holds no logic of its own.
/// </summary>
public sealed record ReceiveInstrumentMessageRequest(string Raw);

public sealed record InstrumentMessageDto(
    long Id,
    Guid InstrumentId,
    string InstrumentCode,
    string MessageId,
    string Raw,
    DateTimeOffset ReceivedAt,
    string SpecimenNo,
    string TestCode,
    string ValueText,
    string Status,
    string Problem,
    string OrderNo,
    bool Duplicate);
