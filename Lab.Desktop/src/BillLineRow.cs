using Lab.Desktop.Localization;
using Lab.Application.Finance;

namespace Lab.Desktop;

/// <summary>One line of a bill, with what it reads as on screen.</summary>
public sealed class BillLineRow(InvoiceLineDto dto) : Observable
{
    public InvoiceLineDto Dto { get; } = dto;
    public string Code => Dto.TestCode;
    public string Name => $"{Dto.TestCode} — {Dto.TestName} ({Dto.DepartmentCode})";
    public string PriceText => Dto.Price is { } price ? AmountText.Of(price) : Loc.Instance["BillNoPrice"];
    public bool Cancelled => Dto.Status == "cancelled";
    /// <summary>
    /// Can be priced only while it has no price and is not cancelled.
    /// </summary>
    public bool CanPrice => Dto.Price is null && !Cancelled;

    /// <summary>A cancelled line stays on the bill and is marked as such.</summary>
    public string StateText => Cancelled ? Loc.Instance["BillLineCancelled"] : "";

    /// <summary>
    /// Raises the two members that can read Loc text; the others come only from Dto.
    /// </summary>
    public void Retitle() { OnPropertyChanged(nameof(PriceText)); OnPropertyChanged(nameof(StateText)); }
}
