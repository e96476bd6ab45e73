using System.ComponentModel.DataAnnotations;

namespace Lab.Application.Specimens;

/// <summary>Records a physical tube against a set of order items.</summary>
public sealed record CollectRequest(
    [property: Required] Guid IdempotencyKey,
    [property: Required] Guid OrderId,
    [property: Required, MinLength(1)] Guid[] OrderItemIds,
    [property: Required, MaxLength(60)] string SpecimenType,
    [property: MaxLength(200)] string? Notes);

/// <summary>A receiver's verdict on a tube.</summary>
public sealed record ReceiveRequest(
    [property: Required, RegularExpression("^(acceptable|hemolyzed|lipemic|icteric|clotted|insufficient_volume|other)$")] string Condition,
    [property: MaxLength(200)] string? Note,
    uint Version);

/// <summary>A tube turned away, with the reason.</summary>
public sealed record RejectRequest(
    [property: Required, StringLength(200, MinimumLength = 3)] string Reason,
    uint Version);

/// <summary>Stands a rejected tube up for a fresh draw.</summary>
public sealed record RecollectRequest(
    [property: Required] Guid IdempotencyKey,
    uint Version);

/// <summary>One test's share of a tube.</summary>
public sealed record SpecimenTestDto(
    Guid OrderItemId,
    string TestCode,
    string TestName,
    string DepartmentCode);

/// <summary>A timeline line under the tube — &quot;who did what when&quot;.</summary>
public sealed record SpecimenEventDto(
    string Action,
    DateTimeOffset At,
    string By,
    string? Detail);
