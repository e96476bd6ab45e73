/*
 * Holds finished PDF bytes together with the number of pages.
 */
namespace Lab.Infrastructure.Reports;

public sealed record RenderedReport(byte[] Pdf, int Pages);
