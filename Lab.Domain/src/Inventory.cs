using System.Globalization;
using System.Security.Cryptography;

namespace Lab.Domain;

/// Reagents, cartridges, tips - what the lab holds to run tests, not what it sells. Kept apart from the catalog on purpose (ADR 0015): a test is sold at a price, a reagent only leaves the shelf.
public sealed class InventoryItem : Entity
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public string Unit { get; set; } = "";
    /// <summary>
    /// The kind must be one of ItemKind.All, and a new item starts as a reagent.
    /// </summary>
    public string Kind { get; set; } = ItemKind.Reagent;
    /// The department the item belongs to, for the split - null is the whole lab's own shelf.
    public Guid? DepartmentId { get; set; }
    /// The reorder point: an alert has to fire before a shortage, not after one.
    public decimal MinQuantity { get; set; }
    /// Whether the item's lots carry an expiry to track.
    public bool TracksExpiry { get; set; } = true;
    public bool IsActive { get; set; } = true;
}

/// The kinds an item can be, in one list so the column that stores it and the code that checks it agree.
public static class ItemKind
{
    public const string Reagent = "reagent", Consumable = "consumable", Other = "other";
    public static readonly IReadOnlyList<string> All = [Reagent, Consumable, Other];
}

public sealed class Supplier : Entity
{
    public string Name { get; set; } = "";
    public bool IsActive { get; set; } = true;
    public string? Phone { get; set; }
    public string? Address { get; set; }
    public string? Note { get; set; }
}

/// Quantities are decimal(18,3) so litres, kilograms, box counts and PCR-plate wells share one shape.
public static class Quantity
{
    /// <summary>
    /// This is the largest single quantity accepted.
    /// </summary>
    public const decimal Max = 1_000_000m;
    /// A quantity with at most three decimal places: a plate is 96 wells, a box 50 test tips, a bulk reagent 0.25 litres - and 0.001 is as far as the column goes.
    public static bool IsValid(decimal value) => value > 0m && value <= Max && decimal.Round(value, 3) == value;
    // Up to three decimals, without trailing zeros.
    public static string Format(decimal value) => value.ToString("#,0.###", System.Globalization.CultureInfo.InvariantCulture);
}

/// <summary>A purchase order is open until fully received (completed) or cancelled.</summary>
public static class PurchaseStatus
{
    public const string Open = "open";
    public const string Completed = "completed";
    public const string Cancelled = "cancelled";
}

public sealed class PurchaseOrder : Entity
{
    public string OrderNo { get; set; } = "";
    public Guid SupplierId { get; set; }
    /// Open until its last line is fully received; an order can also be canceled.
    public string Status { get; set; } = "open";
    public string? Note { get; set; }
    public Guid CreatedBy { get; set; }
    /// Set when the order is canceled.
    public Guid? CancelledBy { get; set; }
    public DateTimeOffset? CancelledAt { get; set; }
    public string? CancelReason { get; set; }
    public List<PurchaseOrderLine> Lines { get; set; } = new();
}

public sealed class PurchaseOrderLine : Entity
{
    public Guid PurchaseOrderId { get; set; }
    public Guid ItemId { get; set; }
    public decimal Quantity { get; set; }
    /// <summary>
    /// This is the quantity delivered so far against this line's ordered Quantity.
    /// </summary>
    public decimal Received { get; set; }
}

public sealed class GoodsReceipt : Entity
{
    public string ReceiptNo { get; set; } = "";
    public Guid PurchaseOrderId { get; set; }
    public Guid SupplierId { get; set; }
    /// What the supplier wrote on their own paper (ADR 0015): ours is the number in ReceiptNo - theirs is how the payment is found again once the order is closed.
    public string? SupplierInvoiceNo { get; set; }
    public decimal Total { get; set; }
    public Guid ReceivedBy { get; set; }
    /// The lab's day of the delivery, assigned when it is recorded - the journal entry carries the same day so the payable's balance and the lot's value agree with the ledger instead of a day earlier (ADR 0015).
    public DateOnly Day { get; set; }
    public List<GoodsReceiptLine> Lines { get; set; } = new();
}

public sealed class GoodsReceiptLine : Entity
{
    public Guid GoodsReceiptId { get; set; }
    public Guid PurchaseOrderLineId { get; set; }
    public Guid ItemId { get; set; }
    public Guid LotId { get; set; }
    public decimal Quantity { get; set; }
    public decimal Cost { get; set; }
}
