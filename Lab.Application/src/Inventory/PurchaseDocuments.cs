/*
 * Plain immutable records for purchase documents: creating a supplier order with item quantities,
 * cancelling one with a reason and version, and reporting each ordered line's quantity against
 * received.
 */
namespace Lab.Application.Inventory;

public sealed record PurchaseLineRequest(Guid ItemId, decimal Quantity);

public sealed record CreatePurchaseRequest(Guid SupplierId, string Note, PurchaseLineRequest[] Lines);

public sealed record CancelPurchaseRequest(string Reason, uint Version);

public sealed record PurchaseOrderLineDto(
    Guid Id,
    Guid ItemId,
    string ItemCode,
    string ItemName,
    string Unit,
    bool TracksExpiry,
    decimal Quantity,
    decimal Received);
