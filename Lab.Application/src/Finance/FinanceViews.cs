
namespace Lab.Application.Finance;

/// <summary>
/// Pay an invoice. IdempotencyKey makes double-clicks and retries safe: submitting the
/// same key again returns the same payment instead of taking a second one.
/// </summary>
public sealed record PayRequest(Guid IdempotencyKey, decimal Amount, uint Version);

public sealed record ReceiptDto(
    Guid PaymentId, string ReceiptNo, DateTimeOffset At, string InvoiceNo,
    string PatientNo, string PatientName, InvoiceLineDto[] Lines,
    decimal Gross, decimal Discount, decimal Net,
    decimal Amount, decimal BalanceAfter,
    string Cashier, int PrintCount);

/// <summary>
/// Counted, Difference and ClosedAt are nullable, so a session can be described before any cash
/// count or close is recorded.
/// </summary>
public sealed record CashSessionDto(
    Guid Id, string Cashier, string Status, decimal OpeningBalance,
    DateTimeOffset OpenedAt, DateTimeOffset? ClosedAt,
    decimal Received, decimal RefundedOut, decimal ExpensesOut,
    decimal ExpectedNow, decimal? Counted, decimal? Difference,
    string CloseNote, int PaymentCount, uint Version);

/// <summary>
/// Session is nullable, so consumers must handle the state with no session.
/// </summary>
public sealed record CashStateDto(CashSessionDto? Session);
