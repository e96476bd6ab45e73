using System.Windows;

using Lab.Application.Orders;
using Lab.Domain;

using WpfMessageBox = System.Windows.MessageBox;

namespace Lab.Desktop;

// ---------- entries shown on screens ----------

/// <summary>
/// Flat row for the order-items grid — pre-formatted text so the DataGrid can bind
/// plain columns (no converters), and to carry the row's cancelled styling.
/// </summary>
public sealed record OrderItemRow(OrderItemDto Dto, bool OrderActive)
{
    public string Code => Dto.TestCode;
    public string Name => Dto.TestName;
    public string Department => Dto.DepartmentCode;
    /// <summary>
    /// A null PanelName becomes an empty string, so this column is never null.
    /// </summary>
    public string PanelName => Dto.PanelName ?? "";
    public string PriceText => Money.Text(Dto.Price);
    /// <summary>
    /// Exact, case-sensitive match on "cancelled"; any other status, even differently cased, counts
    /// as live and keeps CanCancel true while the order is open.
    /// </summary>
    public bool IsCancelled => Dto.Status == "cancelled";
    /// <summary>
    /// Live rows get an empty status; the reason is appended only when present.
    /// </summary>
    public string StatusText => IsCancelled
        ? Lab.Desktop.Localization.Loc.Instance["StatusCancelled"] + (Dto.CancelReason is null ? "" : " — " + Dto.CancelReason)
        : "";
    // Can still be cancelled only while the order is open and the row is alive.
    public bool CanCancel => OrderActive && !IsCancelled;
}

/// <summary>Doctor combo-box entry — <c>Id = null</c> is the "no doctor" option.</summary>
public sealed record DoctorChoice(Guid? Id, string Name);
