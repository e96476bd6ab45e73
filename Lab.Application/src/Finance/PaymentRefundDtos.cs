
namespace Lab.Application.Finance;

/// <summary>
/// Read model of a <see cref="Lab.Domain.Payment"/>.
/// </summary>
public sealed record PaymentDto(
    Guid Id,
    string ReceiptNo,
    decimal Amount,
    decimal BalanceAfter,
    DateTimeOffset At,
    string ReceivedBy,
    int PrintCount);

/// <summary>
/// Read model of a <see cref="Lab.Domain.Refund"/>.
/// </summary>
public sealed record RefundDto(
    Guid Id,
    string InvoiceNo,
    string VoucherNo,
    decimal Amount,
    string Reason,
    string Status,
    string RequestedBy,
    DateTimeOffset RequestedAt,
    string? DecidedBy,
    DateTimeOffset? DecidedAt,
    string? DecisionNote,
    string? PaidBy,
    DateTimeOffset? PaidAt,
    uint Version);
