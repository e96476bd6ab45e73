namespace Lab.Domain;

/// <summary>One rendering event of a ReportVersion — every print or PDF export the library
/// has performed is logged here, a reprint included (Shell.md "The Report library keeps
/// versions, issue records and reprints"), so the "Reprints" button's count and a disputed
/// reprint's own who/when both live in one append-only trail.</summary>
public sealed class ReportOutput
{
    /// <summary>Surrogate id — nothing references an individual output row.</summary>
    public long Id { get; set; }
    /// <summary>
    /// Every output row points at one version. Reprints of the same version share this id.
    /// </summary>
    public Guid ReportVersionId { get; set; }
    /// <summary>print | export — ReportOutputKind.</summary>
    public string Kind { get; set; } = ReportOutputKind.Print;
    public Guid By { get; set; }
    public DateTimeOffset At { get; set; }
    /// <summary>
    /// Optional, for any kind of output. Nothing here requires it for a reprint.
    /// </summary>
    public string? Reason { get; set; }
}

/// <summary>Which way a ReportVersion left the library.</summary>
public static class ReportOutputKind
{
    public const string Print = "print";
    public const string Export = "export";

    /// <summary>
    /// Kind is expected to be one of these two values.
    /// </summary>
    public static readonly IReadOnlyList<string> All = [Print, Export];
}
