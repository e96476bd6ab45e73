/*
 * Wraps invoice, receipt, discount and refund records in observable rows whose text properties
 * build display strings from the wrapped record and the current localized strings each time they
 * are read. Each row's Retitle raises change notifications only for the properties that contain
 * localized words, so bound views re-read those after the language changes.
 */
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Lab.Application;
using Lab.Application.Finance;
using Lab.Desktop.Localization;

namespace Lab.Desktop;

/// <summary>One invoice on the bill, with what it reads as on screen.</summary>
public sealed class InvoiceRow(InvoiceRowDto dto) : Observable
{
    public InvoiceRowDto Dto { get; } = dto;
    public string InvoiceNo => Dto.InvoiceNo;
    public string PatientText => Dto.PatientNo + " — " + Dto.PatientName;
    public string NetText => Loc.Instance["BillNet"] + ": " + AmountText.Of(Dto.Net);
    public string PaidText => Loc.Instance["BillPaid"] + ": " + AmountText.Of(Dto.Paid);
    /// <summary>
    /// A negative balance reads as a credit, shown as its absolute value: a balance of -250 shows
    /// the credit label followed by 250 formatted.
    /// </summary>
    public string BalanceText => (Dto.Balance < 0 ? Loc.Instance["BillCredit"] : Loc.Instance["BillBalance"]) + ": " + AmountText.Of(Math.Abs(Dto.Balance));
    /// <summary>
    /// True for credits as well as debts, since any non-zero balance counts.
    /// </summary>
    public bool Owing => Dto.Balance != 0;

    /// <summary>
    /// Absent flags are dropped before joining, so no empty separators appear, and the text is
    /// empty when no flag applies. Settled needs a positive net, so a zero-net invoice is never
    /// marked settled.
    /// </summary>
    public string FlagText => string.Join(" · ", new[]
    {
        Dto.HasUnpriced ? Loc.Instance["BillUnpriced"] : null,
        Dto.OrderCancelled ? Loc.Instance["BillOrderCancelled"] : null,
        Dto.Balance == 0 && Dto.Net > 0 ? Loc.Instance["BillSettled"] : null,
    }.Where(x => x is not null));

    public string WhenText => SpecimensViewModel.Time(Dto.CreatedAt);

    public void Retitle()
    {
        OnPropertyChanged(nameof(NetText));
        OnPropertyChanged(nameof(PaidText));
        OnPropertyChanged(nameof(BalanceText));
        OnPropertyChanged(nameof(FlagText));
    }
}

/// <summary>One receipt.</summary>
public sealed class PaymentRow(PaymentDto dto) : Observable
{
    public PaymentDto Dto { get; } = dto;
    public string ReceiptNo => Dto.ReceiptNo;
    public string Text => $"{AmountText.Of(Dto.Amount)} · {SpecimensViewModel.Time(Dto.At)} · {Dto.ReceivedBy}";
    public string PrintsText => string.Format(Loc.Instance["ReceiptPrints"], Dto.PrintCount);
    public void Retitle() => OnPropertyChanged(nameof(PrintsText));
}

/// <summary>One discount request.</summary>
public sealed class DiscountRow(DiscountDto dto) : Observable
{
    public DiscountDto Dto { get; } = dto;
    public string Key => Dto.InvoiceNo;
    public string Title => $"{Dto.InvoiceNo} — {AmountText.Of(Dto.Amount)} / {AmountText.Of(Dto.InvoiceGross)}";
    /// <summary>
    /// The decider and the note are appended only when present, and an empty note is skipped like a
    /// missing one.
    /// </summary>
    public string Detail => $"{Dto.Reason} · {Dto.RequestedBy} · {SpecimensViewModel.Time(Dto.RequestedAt)}"
        + (Dto.DecidedBy is null ? "" : " · " + Dto.DecidedBy)
        + (string.IsNullOrEmpty(Dto.DecisionNote) ? "" : " · " + Dto.DecisionNote);
    /// <summary>
    /// The label key is built from the status, so "pending" looks up "RequestStatus_pending".
    /// </summary>
    public string StatusText => Loc.Instance["RequestStatus_" + Dto.Status];
    public bool Pending => Dto.Status == "pending";

    public void Retitle() => OnPropertyChanged(nameof(StatusText));
}

/// <summary>One refund request.</summary>
public sealed class RefundRow(RefundDto dto) : Observable
{
    public RefundDto Dto { get; } = dto;
    public string Key => Dto.InvoiceNo;
    public string Title => Dto.InvoiceNo + " — " + AmountText.Of(Dto.Amount) + (Dto.VoucherNo is null ? "" : " · " + Dto.VoucherNo);

    public string Detail => $"{Dto.Reason} · {Dto.RequestedBy} · {SpecimensViewModel.Time(Dto.RequestedAt)}"
        + (Dto.DecidedBy is null ? "" : " · " + Dto.DecidedBy)
        + (string.IsNullOrEmpty(Dto.DecisionNote) ? "" : " · " + Dto.DecisionNote)
        + (Dto.PaidBy is null ? "" : " · " + Dto.PaidBy);

    public string StatusText => Loc.Instance["RequestStatus_" + Dto.Status];
    public bool Pending => Dto.Status == "pending";
    /// <summary>
    /// Only an approved refund can be paid out, while Pending covers requests still awaiting a
    /// decision.
    /// </summary>
    public bool CanPayOut => Dto.Status == "approved";

    public void Retitle() => OnPropertyChanged(nameof(StatusText));
}
