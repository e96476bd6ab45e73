/*
 * Request and result records for a supplier payment; the result adds a payment number, the payer
 * and a timestamp.
 */
namespace Lab.Application.Inventory;

public sealed record PaySupplierRequest(
    Guid IdempotencyKey, Guid SupplierId, decimal Amount, string Source, string Note);

public sealed record SupplierPaymentDto(
    Guid Id, string PaymentNo, string SupplierName,
    decimal Amount, string Source, string Note, string PaidBy, DateTimeOffset At);
