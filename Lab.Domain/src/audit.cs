/*
 * Declares the audit event record, the license activation record, and the record of a request
 * stored under a per-user key.
 */
namespace Lab.Domain;

public sealed class AuditEvent
{
    public long Id { get; set; }
    public DateTimeOffset OccurredAt { get; set; }
    /// <summary>
    /// Nullable, so an event can be recorded with no acting user.
    /// </summary>
    public Guid? ActorUserId { get; set; }
    public string Action { get; set; } = "";
    public string Entity { get; set; } = "";
    public string? EntityId { get; set; }
    public string? Reason { get; set; }
    public string? Changes { get; set; }
}

public sealed class LicenseRecord : Entity
{
    public string Key { get; set; } = "";
    public string Machine { get; set; } = "";
    public Guid ActivatedBy { get; set; }
}

/// <summary>
/// Identified by UserId and Key, with Method, Path and BodyHash describing the request.
/// CompletedAt, Status, ContentType and Response are nullable and stay unset until a response is
/// stored.
/// </summary>
public sealed class IdempotentRequest
{
    public const int KeepDays = 7;
    public static readonly TimeSpan Abandoned = TimeSpan.FromMinutes(2);

    public Guid UserId { get; set; }
    public string Key { get; set; } = "";
    public string Method { get; set; } = "";
    public string Path { get; set; } = "";
    public string BodyHash { get; set; } = "";
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? CompletedAt { get; set; }
    public int? Status { get; set; }
    public string? ContentType { get; set; }
    public byte[]? Response { get; set; }
}
