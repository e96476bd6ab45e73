/*
 * Holds the laboratory's settings record: names in three languages, language, currency and time
 * zone defaults, contact details, and demo and go-live markers.
 */
namespace Lab.Domain;

/// <summary>تاکە مەعمەلی هەر بانک.</summary>
public sealed class LaboratorySettings : Entity
{
    public static readonly Guid SingletonId = new("5d1ab000-0000-4000-8000-000000000001");

    /// <summary>
    /// Every instance takes the fixed SingletonId, so any two settings objects share one key.
    /// </summary>
    public LaboratorySettings() => Id = SingletonId;

    public string Name { get; set; } = "";
    public string? NameEn { get; set; }
    public string? NameAr { get; set; }
    public string DefaultLanguage { get; set; } = "ku";
    public string Currency { get; set; } = "IQD";
    public string TimeZone { get; set; } = "Asia/Baghdad";
    public string? Address { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    /// <summary>
    /// Each newly constructed instance starts with a fresh random TenantId.
    /// </summary>
    public Guid TenantId { get; set; } = Guid.NewGuid();
    public bool IsDemo { get; set; }
    public DateTimeOffset? LiveSince { get; set; }
    public Guid? LiveBy { get; set; }
    public bool SimpleMode { get; set; }
}
