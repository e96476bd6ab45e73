/*
 * Immutable records carrying ledger data: outstanding invoice amounts, journal entries with their
 * account lines, and monthly period locks with the request that asks for one.
 */
namespace Lab.Application.Finance;

public sealed record OutstandingDto(
    Guid Id,
    string InvoiceNo,
    string PatientNo,
    DateTimeOffset CreatedAt,
    decimal Net,
    decimal Paid,
    decimal Refunded,
    decimal Balance);

public sealed record JournalLineDto(
    string AccountCode,
    decimal Debit,
    decimal Credit,
    string? DepartmentCode);

public sealed record JournalEntryDto(
    long Id,
    DateOnly Day,
    DateTimeOffset At,
    string Kind,
    string? Reference,
    string? By,
    JournalLineDto[] Lines);

public sealed record PeriodLockDto(
    DateOnly Month,
    string By,
    DateTimeOffset At);

/// <summary>
/// Year and month arrive as separate integers, and this record itself places no range check on
/// them.
/// </summary>
public sealed record LockPeriodRequest(int Year, int Month);
