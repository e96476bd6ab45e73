/*
 * Wraps catalog tests and panels as read-only picker rows that read their fields straight from the
 * wrapped record. The department name is the only value a test row stores apart from that record.
 */
using Lab.Application;
using Lab.Application.Orders;

namespace Lab.Desktop;

// A picker row.
public sealed class CatalogTestRow : Observable
{
    public CatalogTestRow(TestDto dto, string departmentName)
    {
        Dto = dto;
        Department = departmentName;
    }

    public TestDto Dto { get; }

    public string Code => Dto.Code;
    public string Name => Dto.Name;
    public string Department { get; }
    public string Specimen => Dto.SpecimenType ?? "";
    public string PriceText => Money.Text(Dto.Price);
    public bool IsActive => Dto.IsActive;
    /// <summary>
    /// True only when the record has no price at all; a zero price still counts as priced.
    /// </summary>
    public bool Unpriced => Dto.Price == null;
}

public sealed record CatalogPanelRow(PanelDto Dto, string TestsText)
{
    public string Code => Dto.Code;
    public string Name => Dto.Name;
    public bool IsActive => Dto.IsActive;
}
