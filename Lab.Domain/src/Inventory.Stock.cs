/*
 * Models stock held in lots per item, an append-only ledger of signed quantity movements against
 * lots, and issues of an item to a department. Each lot keeps its own Remaining quantity and
 * RemainingValue, and ValueOf prices a withdrawal from those two figures. For example, Remaining
 * 10 worth 25.00 gives 7.50 for 3 units. Asking for 10 or more returns the full 25.00 as it
 * stands, with no rounding. The zero check guards the division and is reached only for a negative
 * quantity, because any non-negative one takes the first branch.
 */
namespace Lab.Domain;

public sealed class InventoryLot : Entity
{
    public string LotNo { get; set; } = "";
    public Guid ItemId { get; set; }
    public DateOnly? ExpiryDate { get; set; }
    /// <summary>available | depleted | rejected | expired</summary>
    public string Status { get; set; } = "available";
    public decimal ReceivedQuantity { get; set; }
    public decimal Cost { get; set; }
    public decimal Remaining { get; set; }
    public decimal RemainingValue { get; set; }
    public string? RejectReason { get; set; }
    public Guid? RejectedBy { get; set; }
    public DateTimeOffset? RejectedAt { get; set; }
    /// <summary>
    /// A lot that expires on today's date is not yet expired, and a lot with no ExpiryDate never
    /// expires.
    /// </summary>
    public bool IsExpired(DateOnly today) => ExpiryDate is { } x && x < today;
    /// <summary>
    /// نرخی چەند یەکە لەم پارتییە.
    /// بە باقیماوی هەر پارتی خۆی دەژمێردرێت، نەک بە وەسڵەکەی.
    /// </summary>
    public decimal ValueOf(decimal quantity)
        => quantity >= Remaining ? RemainingValue
         : Remaining == 0 ? 0
         : decimal.Round(RemainingValue * quantity / Remaining, 2, MidpointRounding.AwayFromZero);
}

/// <summary>
/// جووڵەی قەبارە تایبەتییەکان. هیچ دێڕێک سڕینەوە یان گۆڕین ناکرێت؛
/// ڕاستکردنەوە بە دێڕێکی پێچەوانە.
/// </summary>
public static class StockMovementKind
{
    /// <summary>
    /// These kind codes go into StockMovement.Kind. Adjustments holds three of them and leaves out
    /// Receipt and Issue.
    /// </summary>
    public const string Receipt = "receipt";
    public const string Issue = "issue";
    public const string Waste = "waste";
    public const string Expired = "expired";
    public const string Count = "count";

    /// <summary>جوڵەی دەستی، نەک بەکارهێنانی ڕۆژانە.</summary>
    public static readonly IReadOnlySet<string> Adjustments = new HashSet<string> { Waste, Expired, Count };
}

/// <summary>
/// One ledger row per change to a lot, keyed by a long Id instead of through Entity. The sign of
/// Quantity gives the direction of the change, and Value the money that moves with it.
/// </summary>
public sealed class StockMovement
{
    public long Id { get; set; }
    public Guid LotId { get; set; }
    public Guid ItemId { get; set; }
    public string Kind { get; set; } = "";
    /// <summary>ئەرێنی زیاد دەکات، نەرێنی دەهێنێتەوە.</summary>
    public decimal Quantity { get; set; }
    /// <summary>بەهای ئەم جووڵەیە.</summary>
    public decimal Value { get; set; }
    public Guid? DepartmentId { get; set; }
    public string Reference { get; set; } = "";
    public string? Reason { get; set; }
    public Guid By { get; set; }
    public DateTimeOffset At { get; set; }
}

/// <summary>
/// Records a quantity of one item issued to one department on a given Day, together with its Value,
/// the issuing user and an idempotency key with a request hash.
/// </summary>
public sealed class StockIssue : Entity
{
    public string IssueNo { get; set; } = "";
    public Guid ItemId { get; set; }
    public Guid DepartmentId { get; set; }
    public decimal Quantity { get; set; }
    public decimal Value { get; set; }
    public string? Note { get; set; }
    public Guid IssuedBy { get; set; }
    public DateOnly Day { get; set; }
    public Guid IdempotencyKey { get; set; }
    public string RequestHash { get; set; } = "";
}
