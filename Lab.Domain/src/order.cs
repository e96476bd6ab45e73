/*
 * Defines order priority and status codes, the order with its test items, and a per-day counter
 * record. An order and each of its items carry their own status and cancellation fields, so a
 * single test item can be cancelled while the order's own status stays unchanged.
 */
namespace Lab.Domain;

public static class OrderPriority
{
    public const string Routine = "routine";
    public const string Urgent = "urgent";
    public static readonly IReadOnlySet<string> All = new HashSet<string> { Routine, Urgent };
}

/// <summary>Order states a tube is refused for; a live order is "active".</summary>
public static class OrderStatus
{
    public const string Cancelled = "cancelled";
    public const string Completed = "completed";
    /// <summary>
    /// The live state "active" has no constant here; Order.Status uses it as a literal default.
    /// </summary>
    public const string NeedsAttention = "needs_attention";
}

public sealed class Order : Entity, IArchivable
{
    /// <summary>ژمارەی دیار: yyMMdd-0001.</summary>
    public string OrderNo { get; set; } = "";
    public Guid PatientId { get; set; }
    public Guid? DoctorId { get; set; }
    /// <summary>
    /// Defaults to routine; OrderPriority.All holds the two accepted values.
    /// </summary>
    public string Priority { get; set; } = OrderPriority.Routine;
    /// <summary>active | cancelled</summary>
    public string Status { get; set; } = "active";
    public string? Notes { get; set; }
    public string? CancelReason { get; set; }
    public Guid? CancelledBy { get; set; }
    public DateTimeOffset? CancelledAt { get; set; }
    public Guid? CreatedBy { get; set; }
    public Guid IdempotencyKey { get; set; }
    public string RequestHash { get; set; } = "";
    public DateTimeOffset? ArchivedAt { get; set; }
    public Guid? ArchivedBy { get; set; }
    public List<OrderItem> Items { get; set; } = new();
}

public sealed class OrderItem : Entity
{
    public Guid OrderId { get; set; }
    public Guid TestId { get; set; }
    /// <summary>
    /// Test code and name sit beside TestId on the item itself. Panel fields are nullable for items
    /// ordered outside a panel.
    /// </summary>
    public string TestCode { get; set; } = "";
    public string TestName { get; set; } = "";
    public Guid DepartmentId { get; set; }
    public Guid? PanelId { get; set; }
    public string? PanelName { get; set; }
    /// <summary>
    /// Nullable, so an item can exist without a price.
    /// </summary>
    public decimal? Price { get; set; }
    /// <summary>ordered | cancelled</summary>
    public string Status { get; set; } = "ordered";
    public string? CancelReason { get; set; }
    public Guid? CancelledBy { get; set; }
    public DateTimeOffset? CancelledAt { get; set; }
}

/// <summary>
/// Day and Last have the shapes of the two arguments of OrderNumber.Format. Day 2024-05-01 with 7
/// formats as 240501-0007.
/// </summary>
public sealed class OrderDayCounter
{
    public DateOnly Day { get; set; }
    public int Last { get; set; }
}
