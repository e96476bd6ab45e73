namespace Lab.Domain;

/// <summary>One frozen render of an order's report run (Shell.md "A printed or exported
/// report becomes an immutable report version" — "what was printed stops changing with live
/// data"): the authored template values the render came from (snapshotted once, not resolved
/// per page at paint time), whether the order was amended at the time, who issued it and the
/// result + template state that snapshot was built from. Each row also stores its
/// ContentSha256 (the resolved authored values, NOT the PDF blob — the same authored content
/// with the same template version gives the same ContentSha256, which holds across
/// re-renders) alongside the PDF's own hash.</summary>
public sealed class ReportVersion : Entity
{
    public Guid OrderId { get; set; }
    /// <summary>The department the report was run for; null where none was recorded.</summary>
    public Guid? DepartmentId { get; set; }
    /// <summary>Per order+department, 1, 2, ... — what the canonical report file's name
    /// and the amendment's own version number (IReports.AmendResultAsync) are both cut
    /// against.</summary>
    public int VersionNo { get; set; }
    /// <summary>
    /// Stored on the version itself, so a later template change of paper does not alter a version
    /// already issued.
    /// </summary>
    public string Paper { get; set; } = ReportPaper.A4;
    /// <summary>The language the report was printed in.</summary>
    public string Language { get; set; } = "ku";
    public Guid? TemplateId { get; set; }
    /// <summary>
    /// Copied at render time, tying the version to the exact template state it was printed from.
    /// </summary>
    public int TemplateVersionNo { get; set; }
    public int PageCount { get; set; }
    /// <summary>Counted from the same snapshot the PDF rendered from, not re-queried at
    /// display/load time — per Shell.md's "what a later reader sees must match what was
    /// printed", not merely be close to it.</summary>
    public int ReleasedTests { get; set; }
    /// <summary>
    /// Counted from the same snapshot as ReleasedTests, so the two always describe one render.
    /// </summary>
    public int PendingTests { get; set; }
    /// <summary>Whether this generation's snapshot included any amended result — captured at
    /// render time, not recomputed later (an amendment row added after this report was issued
    /// must not change what this report says about itself).</summary>
    public bool HasAmendment { get; set; }
    /// <summary>
    /// The canonical JSON that ContentSha256 is computed from. Any change to it stops the stored
    /// hash from matching.
    /// </summary>
    public string Snapshot { get; set; } = "";
    /// <summary>Hex-encoded SHA-256 of the canonical JSON of Snapshot — see the class
    /// remark on why this isn't a hash of the PDF blob itself.</summary>
    public string ContentSha256 { get; set; } = "";
    /// <summary>Hex-encoded SHA-256 of the rendered PDF bytes — stored alongside, not instead
    /// of, ContentSha256.</summary>
    public string PdfSha256 { get; set; } = "";
    public Guid IssuedBy { get; set; }
    /// <summary>
    /// Set at issue time. Reprints are logged as ReportOutput rows and never change this.
    /// </summary>
    public DateTimeOffset IssuedAt { get; set; }
    /// <summary>The report this one amended/replaced, null for the first generation
    /// (IReports.AmendResultAsync's "versioned report supersedes the earlier report, keeping
    /// both").</summary>
    public Guid? SupersedesId { get; set; }
    /// <summary>How many times this version has left the library (see ReportOutput).</summary>
    public int PrintCount { get; set; }
}

/// <summary>A version's PDF bytes — its own table rather than a column on ReportVersion
/// itself.</summary>
public sealed class ReportFile
{
    /// <summary>
    /// The file is found through its version's id. Pdf defaults to an empty array, never null.
    /// </summary>
    public Guid ReportVersionId { get; set; }
    /// <summary>The rendered PDF bytes; PdfSha256 is computed over them.</summary>
    public byte[] Pdf { get; set; } = [];
}
