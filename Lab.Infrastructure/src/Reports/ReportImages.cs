/*
 * Optional logo, stamp and signature image bytes; None leaves all three null.
 */
namespace Lab.Infrastructure.Reports;

public sealed record ReportImages(byte[]? Logo, byte[]? Stamp, byte[]? Signature)
{
    public static readonly ReportImages None = new(null, null, null);
}
