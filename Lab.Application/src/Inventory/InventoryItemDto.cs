/*
 * Immutable records: one reports an inventory item with its stock figures, the other carries the
 * fields for saving an item.
 */
namespace Lab.Application.Inventory;

public sealed record InventoryItemDto(Guid Id, string Code, string Name, string Unit, string Kind,
    Guid? DepartmentId, string? DepartmentCode, decimal MinQuantity, bool TracksExpiry,
    bool IsActive, decimal OnHand, decimal Usable, decimal Value, DateOnly? NextExpiry,
    bool Low, uint Version);

/// <summary>
/// Callers that omit the flags get true for both, and Version defaults to 0.
/// </summary>
public sealed record SaveInventoryItemRequest(string Code, string Name, string Unit, string Kind,
    Guid? DepartmentId, decimal MinQuantity, bool TracksExpiry = true, bool IsActive = true,
    uint Version = 0);
