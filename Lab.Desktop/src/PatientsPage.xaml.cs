/*
 * Parses and formats quantities and days, and wraps inventory data in rows for binding, alongside
 * the patients page code-behind. Both parsers first pass the text through
 * PatientsViewModel.Digits. Each row exposes a Key and texts built from Loc.Instance. Retitle
 * raises change notices so bound views read those texts again. DraftLine and ReceiveLine hold
 * order lines while they are drafted or received. ReceiveLine keeps its inputs as raw text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;
using Lab.Application.Patients;

namespace Lab.Desktop;

/// Quantity input and display, as the domain allows them.
public static class QuantityText
{
    public static bool TryParse(string? text, out decimal quantity, bool zero = false)
    {
        quantity = 0;
        // "٫" becomes a decimal point, while commas, "٬" and spaces are dropped, so "1,250.5"
        // becomes "1250.5".
        var normalized = PatientsViewModel.Digits((text ?? "").Trim())
            .Replace("٫", ".").Replace(",", "").Replace("٬", "").Replace(" ", "");
        // Grouping separators come off before the length is judged.
        if (normalized.Length > 12 || normalized.Length == 0 || !normalized.All(c => char.IsAsciiDigit(c) || c == '.')) return false;
        // AllowDecimalPoint with no sign style means any minus sign is rejected; none could reach
        // this point anyway.
        if (!decimal.TryParse(normalized, System.Globalization.NumberStyles.AllowDecimalPoint,
                System.Globalization.CultureInfo.InvariantCulture, out quantity)) return false;
        // This reads as (zero && quantity == 0) || IsValid. With zero set, exactly 0 is accepted
        // even if the domain rule would refuse it; otherwise Domain.Quantity.IsValid decides.
        return zero && quantity == 0 || Domain.Quantity.IsValid(quantity);
    }
    public static string Of(decimal quantity) => Domain.Quantity.Format(quantity);
}

/// Days, written as yyyy-MM-dd.
public static class DayText
{
    /// <summary>
    /// Requires the exact yyyy-MM-dd form after trimming and mapping digits. A one-digit month or
    /// day fails.
    /// </summary>
    public static bool TryParse(string? text, out DateOnly day) =>
        DateOnly.TryParseExact(PatientsViewModel.Digits((text ?? "").Trim()), "yyyy-MM-dd",
            System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out day);
    public static string Of(DateOnly day) => day.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
}

/// A choice that is a guid and the words that name it.
public sealed record IdChoice(Guid Id, string Name);

/// One ledger row. Keyed by the code.
public sealed class ItemRow(Lab.Application.Inventory.InventoryItemDto dto) : Observable
{
    public Lab.Application.Inventory.InventoryItemDto Dto { get; } = dto;
    public string Key => Dto.Code;
    /// <summary>
    /// Inactive items get the localized Inactive marker appended.
    /// </summary>
    public string Title => $"{Dto.Code} — {Dto.Name}" + (Dto.IsActive ? "" : $" · {Loc.Instance["Inactive"]}");
    /// <summary>
    /// StockLine takes usable, on-hand, unit and value in that order. The next-expiry part is added
    /// only when that date is present.
    /// </summary>
    public string Detail => string.Format(Loc.Instance["StockLine"], QuantityText.Of(Dto.Usable), QuantityText.Of(Dto.OnHand), Dto.Unit, AmountText.Of(Dto.Value))
        + (Dto.NextExpiry is { } d ? $" · {string.Format(Loc.Instance["NextExpiry"], DayText.Of(d))}" : "");
    public bool Low => Dto.Low;
    public string LowText => Dto.Low ? string.Format(Loc.Instance["StockLow"], QuantityText.Of(Dto.MinQuantity)) : "";
    public void Retitle() { OnPropertyChanged(nameof(Title)); OnPropertyChanged(nameof(Detail)); OnPropertyChanged(nameof(LowText)); }
}

/// One lot, keyed by its lot number.
public sealed class LotRow(Lab.Application.Inventory.LotDto dto) : Observable
{
    public Lab.Application.Inventory.LotDto Dto { get; } = dto;
    public string Key => Dto.LotNo;
    public string Title => Dto.LotNo + " · " + (Dto.ExpiryDate is { } d ? string.Format(Loc.Instance["ExpiresOn"], DayText.Of(d)) : Loc.Instance["NoExpiry"]);
    public string Detail => string.Format(Loc.Instance["LotLine"], QuantityText.Of(Dto.Remaining), QuantityText.Of(Dto.ReceivedQuantity), Dto.Unit, AmountText.Of(Dto.RemainingValue))
        + (Dto.RejectReason is { } r ? " · " + r : "");
    /// <summary>
    /// The order of checks sets precedence: rejected beats expired, and expired beats expiring
    /// soon. Otherwise the text is empty.
    /// </summary>
    public string StateText => Dto.Status == "rejected" ? Loc.Instance["LotRejectedState"]
        : Dto.Expired ? Loc.Instance["LotExpiredState"]
        : Dto.ExpiringSoon ? Loc.Instance["LotExpiringSoon"] : "";
    public bool Bad => Dto.Status == "rejected" || Dto.Expired;
    public bool CanReject => Dto.Status == "available";
    /// <summary>
    /// Only an expired lot with stock still remaining can be expired.
    /// </summary>
    public bool CanExpire => Dto.Expired && Dto.Remaining > 0;
    public void Retitle() { OnPropertyChanged(nameof(Title)); OnPropertyChanged(nameof(Detail)); OnPropertyChanged(nameof(StateText)); }
}

public sealed class PurchaseRow(Lab.Application.Inventory.PurchaseOrderDto dto) : Observable
{
    public Lab.Application.Inventory.PurchaseOrderDto Dto { get; } = dto;
    public string Key => Dto.OrderNo;
    public string Title => Dto.OrderNo + " — " + Dto.SupplierName;
    /// <summary>
    /// The status label is looked up under "PurchaseStatus_" plus the raw status. Each line then
    /// shows as its item code followed by received/ordered.
    /// </summary>
    public string Detail => $"{Loc.Instance["PurchaseStatus_" + Dto.Status]} · {SpecimensViewModel.Time(Dto.CreatedAt)} · {Dto.CreatedBy} · " +
        string.Join(", ", Dto.Lines.Select(l => $"{l.ItemCode} {QuantityText.Of(l.Received)}/{QuantityText.Of(l.Quantity)}"));
    public void Retitle() => OnPropertyChanged(nameof(Detail));
}

/// A line of the order being drafted.
public sealed record DraftLine(Guid ItemId, string Title, decimal Quantity)
{
    /// <summary>
    /// Key is the text before the first space of Title. A Title of "A12 — Gloves" gives "A12".
    /// </summary>
    public string Key => Title.Split(' ')[0];
    public string Text => Title + " × " + QuantityText.Of(Quantity);
}

/// A purchase order line being received.
public sealed class ReceiveLine(Lab.Application.Inventory.PurchaseOrderLineDto line) : Observable
{
    public Lab.Application.Inventory.PurchaseOrderLineDto Line { get; } = line;
    public string Key => Line.ItemCode;
    /// <summary>
    /// Gives the quantity still due. For 10 ordered and 4 received, this gives 6.
    /// </summary>
    public decimal Left => Line.Quantity - Line.Received;
    public string Title => $"{Line.ItemCode} — {Line.ItemName} · " + string.Format(Loc.Instance["ReceiveLeft"], QuantityText.Of(Left), QuantityText.Of(Line.Quantity), Line.Unit);

    public bool NeedsExpiry => Line.TracksExpiry;
    private string quantity = "", lotNo = "", expiry = "", cost = "";
    /// <summary>
    /// A null from the view is stored as "", so these fields are never null.
    /// </summary>
    public string Quantity { get => quantity; set => Set(ref quantity, value ?? ""); }
    public string LotNo { get => lotNo; set => Set(ref lotNo, value ?? ""); }
    public string Expiry { get => expiry; set => Set(ref expiry, value ?? ""); }
    public string Cost { get => cost; set => Set(ref cost, value ?? ""); }
    public void Retitle() => OnPropertyChanged(nameof(Title));
}

public sealed class SupplierRow(Lab.Application.Inventory.SupplierDto dto) : Observable
{
    public Lab.Application.Inventory.SupplierDto Dto { get; } = dto;
    public string Key => Dto.Name;
    public string Title => Dto.Name + (Dto.IsActive ? "" : " · " + Loc.Instance["Inactive"]);
    /// <summary>
    /// Joins phone, address and note with separators, skipping any that are null or empty.
    /// </summary>
    public string Detail => string.Join(" · ", new[] { Dto.Phone, Dto.Address, Dto.Note }.Where(x => !string.IsNullOrEmpty(x)));
    public void Retitle() => OnPropertyChanged(nameof(Title));
}

/// <summary>The patients page; its DataContext is the PatientsViewModel.</summary>
public partial class PatientsPage : System.Windows.Controls.UserControl
{
    public PatientsPage() => InitializeComponent();
}
