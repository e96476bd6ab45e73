namespace Lab.Domain;

/// <summary>The paper sizes a report prints on.</summary>
public static class ReportPaper
{
    /// <summary>
    /// Also the size Size falls back to for any unrecognised paper value.
    /// </summary>
    public const string A4 = "A4";
    /// <summary>Half of A4 (148 x 210 mm).</summary>
    public const string A5 = "A5";

    /// <summary>The paper's size in PDF points — what a report's page frame and image widths
    /// are computed against. Anything other than A5 is A4.</summary>
    public static (float Width, float Height) Size(string paper) => paper switch
    {
        A5 => (419.53f, 595.28f),
        _  => (595.28f, 841.89f),
    };

    public static readonly IReadOnlyList<string> All = [A4, A5];
}
