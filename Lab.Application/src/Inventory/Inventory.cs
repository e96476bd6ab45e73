/*
 * Data records for receiving goods and issuing stock to departments; a receipt is split into
 * lines, each carrying its own lot number, optional expiry date and cost.
 */
namespace Lab.Application.Inventory;

public sealed record ReceiveLineRequest(Guid LineId, decimal Quantity, string LotNo, DateOnly? ExpiryDate, decimal Cost);

public sealed record ReceiveGoodsRequest(string SupplierInvoiceNo, ReceiveLineRequest[] Lines, uint Version);

public sealed record IssueStockRequest(
    Guid IdempotencyKey, Guid ItemId, Guid DepartmentId, decimal Quantity, Guid? LotId, string? Note);

public sealed record IssueLotDto(Guid LotId, string LotNo, DateOnly? ExpiryDate, decimal Quantity);

/// <summary>
/// Lots holds one entry per lot with its own quantity, so a single issue can span several lots.
/// </summary>
public sealed record StockIssueDto(
    Guid Id, string IssueNo, string ItemCode, string ItemName, string Unit,
    string DepartmentCode, decimal Quantity, decimal Value, string? Note,
    string IssuedBy, DateTimeOffset At, IssueLotDto[] Lots);
