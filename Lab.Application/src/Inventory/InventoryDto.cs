/*
 * Immutable record shapes for goods receipts and purchase orders; an order nests its lines and the
 * receipts made against it.
 */
namespace Lab.Application.Inventory;

public sealed record GoodsReceiptLineDto(
    string ItemCode, string ItemName, string LotNo, DateOnly? ExpiryDate, decimal Quantity, decimal Cost);

/// <summary>
/// OrderNo and the supplier fields are nullable, so a receipt can carry no order number.
/// </summary>
public sealed record GoodsReceiptDto(
    Guid Id, string ReceiptNo, string? OrderNo, string? SupplierName, string? SupplierInvoiceNo, decimal Total,
    string ReceivedBy, DateTimeOffset At, GoodsReceiptLineDto[] Lines);

/// <summary>
/// The cancellation fields are all nullable.
/// </summary>
public sealed record PurchaseOrderDto(
    Guid Id, string OrderNo, Guid SupplierId, string? SupplierName, string Status, string? Note, string CreatedBy,
    DateTimeOffset CreatedAt, string? CancelledBy, DateTimeOffset? CancelledAt, string? CancelReason,
    PurchaseOrderLineDto[] Lines, GoodsReceiptDto[] Receipts, uint Version);
