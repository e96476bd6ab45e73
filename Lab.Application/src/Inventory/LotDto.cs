namespace Lab.Application.Inventory;

/// <summary>
/// Phiếu lô cho màn danh sách: đúng <see cref="Lab.Domain.InventoryLot"/> phía dữ liệu, cộng tên hàng.
/// </summary>
public sealed record LotDto(
    Guid Id,
    Guid ItemId,
    string ItemCode,
    string ItemName,
    string Unit,
    string LotNo,
    DateOnly? ExpiryDate,
    decimal ReceivedQuantity,
    decimal Cost,
    decimal Remaining,
    // Giá trị tồn (Remaining x Cost) tính trên server: client không phải nhân lại đơn giá.
    decimal RemainingValue,
    string Status,
    bool Expired,
    bool ExpiringSoon,
    string RejectReason,
    DateTimeOffset ReceivedAt,
    uint Version);
