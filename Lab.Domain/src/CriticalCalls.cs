namespace Lab.Domain;

/// <summary>How a critical-value call was made.</summary>
public static class CallMethod
{
    public const string Phone = "phone";
    public const string InPerson = "in_person";
    public const string Other = "other";

    public static readonly IReadOnlyList<string> All = [Phone, InPerson, Other];
}

/// <summary>One call made to report a critical value of a result version: who was told,
/// how, whether they read it back, and who recorded it when.</summary>
public sealed class CriticalCall : Entity
{
    public Guid ResultVersionId { get; set; }
    public int Revision { get; set; }
    public string Person { get; set; } = "";
    /// <summary>
    /// Defaults to Phone. CallMethod.All lists the accepted values.
    /// </summary>
    public string Method { get; set; } = CallMethod.Phone;
    /// <summary>
    /// False by default: a read-back counts only when it is explicitly recorded.
    /// </summary>
    public bool ReadBack { get; set; }
    public string? Note { get; set; }
    public Guid RecordedBy { get; set; }
    public DateTimeOffset RecordedAt { get; set; }
}
