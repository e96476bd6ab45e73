namespace Lab.Infrastructure.Reports;

/// <summary>The "Reports" settings section.</summary>
public sealed class ReportOptions
{
    /// <summary>The installed font family the reports are drawn with (ReportFonts.Open).</summary>
    public string Font { get; set; } = "";
}
