namespace Lab.Application.Reports;

/// <summary>
/// These values are plain lowercase words, not prefixed codes like the error strings. Being const,
/// each value is copied into every assembly that uses it, so changing one needs all callers
/// rebuilt.
/// </summary>
public static class ReportKind
{
    /// <summary>Patient-facing; controlled, draft watermark when some results wait.</summary>
    public const string Final = "final";
    /// <summary>Internal; last result of a department, never to the patient.</summary>
    public const string Draft = "draft";
    /// <summary>Controls, QC, sterility — never joined with patient results.</summary>
    public const string Sample = "sample";
}

/// <summary>
/// The state a test shows in a report. Cancelled and rejected tests
/// are not here — they are omitted from the table and counted in the
/// notice, never painted beside a normal test (РД 34.06.902).
/// </summary>
public static class ReportTestState
{
    /// <summary>
    /// This uses the same word as an error code but is a different string: ResultErrors.Released is
    /// result_released.
    /// </summary>
    public const string Released = "released";
    /// <summary>Analyzed, result still in the department — manager's copy only.</summary>
    public const string Pending = "pending";
    /// <summary>Still on the instrument — manager's copy only, status shown visibly.</summary>
    public const string Unreleased = "unreleased";
}

/// <summary>
/// Every value here starts with report_, so DepartmentNotFound stays distinct from the test-setup
/// code department_not_found.
/// </summary>
public static class ReportErrors
{
    public const string OrderNotFound = "report_order_not_found";
    public const string OrderCancelled = "report_order_cancelled";
    public const string NotInOrder = "report_department_not_in_order";
    public const string NothingReleased = "report_nothing_released";
    public const string NotFound = "report_not_found";
    public const string ReprintReason = "report_reprint_reason_required";
    public const string OutputKind = "report_output_kind_invalid";
    public const string PaperInvalid = "report_paper_invalid";
    public const string LanguageInvalid = "report_language_invalid";
    /// <summary>The locked source row's report template id no longer matches what the order asks.</summary>
    public const string TemplateChanged = "report_template_changed";
    public const string DepartmentNotFound = "report_department_not_found";
    /// <summary>A font the fixed palette requires is not on the device — nothing misleading is printed (ux §9.5).</summary>
    public const string FontMissing = "report_font_missing";
}
