namespace Lab.Domain;

/// <summary>A department's stored report layout — what its controls print, its paper size,
/// default language and whether its logo, signature and stamp print. ONE row per department
/// in Lab.Infrastructure.LabDbContext: the authored row decides, there is no other copy.</summary>
public sealed class ReportTemplate : Entity
{
    /// <summary>The owning department — null for a template not bound to one; every
    /// authoring path takes the department explicitly and saves one per department.</summary>
    public Guid? DepartmentId { get; set; }

    /// <summary>Which of ReportPaper.All this prints on.</summary>
    public string Paper { get; set; } = ReportPaper.A4;

    /// <summary>The language to print in.</summary>
    public string Language { get; set; } = "ku";

    /// <summary>
    /// A render records this number as ReportVersion.TemplateVersionNo.
    /// </summary>
    public int VersionNo { get; set; }
    public string? Title { get; set; }
    /// <summary>What prints at the foot of every page. Null falls back to the context's
    /// LabName.</summary>
    public string? Footer { get; set; }

    /// <summary>
    /// Logo, stamp and signature all default to true, so a new template prints all three unless one
    /// is switched off.
    /// </summary>
    public bool ShowLogo { get; set; } = true;
    public bool ShowStamp { get; set; } = true;
    public bool ShowSignature { get; set; } = true;

    /// <summary>Who saved this version of the template.</summary>
    public Guid SavedBy { get; set; }
}
