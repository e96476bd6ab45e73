/*
 * Drives the cashier screen: an invoice list, one opened bill with its lines, totals, payments,
 * discounts and refunds, the current cash session, and a rendered receipt. The commands built in
 * the constructor route user actions to async methods. These check the typed text, ask Confirm
 * before money moves, call LabApiClient through RunAsync, and rebuild the bound collections from
 * the DTOs that come back. The computed Can*, Has* and text properties read the session, bill and
 * receipt fields, so each change to those fields is followed by ShowSession, ShowBill, Refresh or
 * RedrawReceipt to raise notifications. Until SetAccess supplies a permission check, the default
 * denies everything.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Lab.Application.Finance;
using Lab.Application.Laboratory;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;
using Lab.Domain;

namespace Lab.Desktop;

/// <summary>The cashier screen's own state.</summary>
public sealed class CashierViewModel : PageModel
{
    private readonly Services.LabApiClient api;

    /// <summary>
    /// The default answers no, so until the host sets it, every confirmation-guarded action (taking
    /// payment, closing cash, paying out a refund) returns without calling the API.
    /// </summary>
    public Func<string, bool> Confirm { get; set; } = _ => false;
    private readonly IReceiptPrinter printer;
    /// <summary>
    /// Receives the normalized paper name each time Paper actually changes, so the host can keep
    /// the choice.
    /// </summary>
    private readonly Action<string> savePaper;

    private LaboratoryDto? laboratory;
    /// <summary>
    /// Always holds a value passed through ReceiptPaper.Normalize; the same value is used for
    /// rendering on screen and for printing.
    /// </summary>
    private string paper;
    private CashSessionDto? session;
    private InvoiceDto? bill;
    private ReceiptDto? receipt;
    /// <summary>
    /// Sent as the key of each PayRequest. It is renewed when the typed amount changes, when a bill
    /// is shown and after a payment succeeds, and it is kept when a payment fails.
    /// </summary>
    private Guid payKey = Guid.NewGuid();
    /// <summary>
    /// Captured on the thread that constructs the view model; RedrawReceipt and OnLanguageChanged
    /// re-queue themselves onto it when called from another thread.
    /// </summary>
    private readonly Dispatcher ui = Dispatcher.CurrentDispatcher;

    /// <summary>
    /// Denies every permission, so CanBill, CanPay, CanRefund and CanManageCash all read false
    /// before SetAccess.
    /// </summary>
    private Func<string, bool> can = _ => false;

    public CashierViewModel(LabApiClient api, IReceiptPrinter printer, string paper,
        Action<string> savePaper)
    {
        this.api = api;
        this.printer = printer;
        this.savePaper = savePaper;
        // The constructor value goes through the same Normalize as the Paper setter, so both paths
        // store the same form.
        this.paper = ReceiptPaper.Normalize(paper);
        foreach (var choice in ReceiptPaper.All)
            Papers.Add(new NamedChoice(choice, "ReceiptPaper_" + choice));
        Find = new Command(async _ => await FindAsync());
        OpenBill = new Command(async p =>
        {
            // The parameter comes from the view; anything that is not an InvoiceRow is ignored.
            if (p is InvoiceRow row) await OpenBillAsync(row.Dto.Id);
        });
        // Back reloads through LoadAsync rather than only switching Mode, so the bill is cleared
        // and the cash session and list are fetched again.
        Back = new Command(async _ => await LoadAsync());
        OpenCash = new Command(async _ => await OpenCashAsync());
        CloseCash = new Command(async _ => await CloseCashAsync());
        Pay = new Command(async _ => await PayAsync());
        StartPrice = new Command(p =>
        {
            // Only rows reporting CanPrice open the price editor, and both inputs are emptied so
            // an earlier entry is not carried over.
            if (p is not BillLineRow row || !row.CanPrice) return;
            PricingLine = row;
            PriceText = ""; PriceReason = "";
        });
        // Cancelling only drops PricingLine; the typed price and reason stay until the next
        // StartPrice empties them.
        CancelPrice = new Command(_ => PricingLine = null);
        SavePrice = new Command(async _ => await SavePriceAsync());
        AskDiscount = new Command(async _ => await AskDiscountAsync());
        AskRefund = new Command(async _ => await AskRefundAsync());
        PayOut = new Command(async p => { if (p is RefundRow row) await PayOutAsync(row); });
        ShowReceipt = new Command(async p => { if (p is PaymentRow row) await ShowReceiptAsync(row.Dto.Id); });
        PrintReceipt = new Command(async _ => await PrintReceiptAsync());
    }

    /// <summary>What this signed-in user may do here.</summary>
    public void SetAccess(Func<string, bool> permission)
    {
        // The four permission flags are computed from can, so they are raised here by name;
        // Refresh then re-raises the bill flags that also read permissions, such as CanTakePayment
        // and NoSession.
        can = permission;
        foreach (var p in new[] { nameof(CanBill), nameof(CanPay), nameof(CanRefund), nameof(CanManageCash) })
            OnPropertyChanged(p);
        Refresh();
    }

    public bool CanBill => can("invoices.write");
    public bool CanPay => can("payments.write");
    public bool CanRefund => can("refunds.write");
    public bool CanManageCash => can("cash.manage");

    // ---- navigation ------------------------------------------------------

    public ICommand Find { get; }
    public ICommand OpenBill { get; }
    public ICommand Back { get; }

    public ICommand OpenCash { get; }
    public ICommand CloseCash { get; }
    public ICommand Pay { get; }
    public ICommand StartPrice { get; }
    public ICommand CancelPrice { get; }
    public ICommand SavePrice { get; }
    public ICommand AskDiscount { get; }
    public ICommand AskRefund { get; }
    public ICommand PayOut { get; }
    public ICommand ShowReceipt { get; }
    public ICommand PrintReceipt { get; }

    public ObservableCollection<NamedChoice> Papers { get; } = [];

    public string Paper
    {
        get => paper;
        set
        {
            // Set reports true only for a real change, so the host is told and the receipt redrawn
            // only when the normalized name differs.
            if (Set(ref paper, ReceiptPaper.Normalize(value)))
            {
                savePaper(paper);
                RedrawReceipt();
            }
        }
    }

    // ---- the cash session ------------------------------------------------

    public CashSessionDto? Session => session;
    public bool HasSession => session is not null;
    /// <summary>
    /// False for users without cash.manage even when no session is open, so only they are offered
    /// the open-cash form.
    /// </summary>
    public bool NoSession => session is null && CanManageCash;

    public ObservableCollection<FigureRow> CashFigures { get; } = [];

    private string openingText = "";
    public string OpeningText { get => openingText; set => Set(ref openingText, value ?? ""); }

    private string countedText = "";
    public string CountedText { get => countedText; set => Set(ref countedText, value ?? ""); }

    private string closeNote = "";
    public string CloseNote { get => closeNote; set => Set(ref closeNote, value ?? ""); }

    /// <summary>
    /// Rebuilds the figure rows from the DTO, or empties them for null. OnLanguageChanged calls it
    /// with the current session just to rebuild the localized labels.
    /// </summary>
    private void ShowSession(CashSessionDto? s)
    {
        session = s;
        CashFigures.Clear();
        if (s is not null)
        {
            CashFigures.Add(new FigureRow("opened", Loc.Instance["CashOpenedAt"],
                SpecimensViewModel.Time(s.OpenedAt), false));
            CashFigures.Add(new FigureRow("opening", Loc.Instance["CashOpening"],
                AmountText.Of(s.OpeningBalance), false));
            CashFigures.Add(new FigureRow("received", Loc.Instance["CashReceived"],
                $"{AmountText.Of(s.Received)} ({s.PaymentCount})", false));
            CashFigures.Add(new FigureRow("refunded", Loc.Instance["CashRefunded"],
                AmountText.Of(s.RefundedOut), false));
            CashFigures.Add(new FigureRow("expenses", Loc.Instance["CashExpenses"],
                AmountText.Of(s.ExpensesOut), false));
            CashFigures.Add(new FigureRow("expected", Loc.Instance["CashExpected"],
                AmountText.Of(s.ExpectedNow), true));
        }
        OnPropertyChanged(nameof(Session));
        OnPropertyChanged(nameof(HasSession));
        OnPropertyChanged(nameof(NoSession));
    }

    private async Task ReloadCashAsync()
    {
        // Without cash.manage the session is blanked with no API call, so for such users
        // CanTakePayment stays false and PayOutAsync stops at its session check.
        if (!CanManageCash) { ShowSession(null); return; }
        // On an ApiException the error code is shown and the previously shown session stays as it
        // was.
        try { ShowSession((await api.CashAsync()).Session); }
        catch (ApiException ex) { Say(ex.Code, error: true); }
    }

    private async Task OpenCashAsync()
    {
        // The opening balance must parse and pass Money.IsCount; otherwise nothing is sent and the
        // typed text stays.
        if (!AmountText.TryParse(OpeningText, out var opening) || !Money.IsCount(opening))
        {
            Say("amount_invalid", error: true);
            return;
        }
        CashSessionDto? opened = null;
        // RunAsync runs the call and takes the message key; opened is filled through the lambda,
        // and a false result leaves the form untouched.
        if (!await RunAsync(async () => opened = await api.OpenCashAsync(new OpenCashRequest(opening)),
            "CashOpenedDone"))
            return;
        OpeningText = "";
        ShowSession(opened);
    }

    private async Task CloseCashAsync()
    {
        if (session is null) return;
        if (!AmountText.TryParse(CountedText, out var counted) || !Money.IsCount(counted))
        {
            Say("amount_invalid", error: true);
            return;
        }
        // The expected figure is re-fetched before comparing, so the difference uses the server's
        // current total; if the session was closed meanwhile, the reload gives null and closing
        // stops.
        await ReloadCashAsync();
        if (session is null) return;
        // Example: counted 100 and expected 95 give diff 5, so a note of at least three non-blank
        // characters is required.
        var diff = counted - session.ExpectedNow;
        if (diff != 0m && CloseNote.Trim().Length < 3)
        {
            // A mismatch is owned by whoever counted — never silently accepted
            Say("note_required", error: true);
            return;
        }
        // Builds the sign by hand: a diff of −5 shows as "−" followed by AmountText.Of(5); zero
        // shows the localized balanced text instead.
        var differenceText = diff == 0m ? Loc.Instance["CashBalanced"] : (diff > 0m ? "+" : "−") + AmountText.Of(Math.Abs(diff));
        if (!Confirm(string.Format(Loc.Instance["ConfirmCloseCash"],
            AmountText.Of(counted), AmountText.Of(session.ExpectedNow), differenceText)))
            return;
        CashSessionDto? closed = null;
        // A blank note is sent as null, and the session's Version goes with the request.
        if (!await RunAsync(async () => closed = await api.CloseCashAsync(
            new CloseCashRequest(counted, CloseNote.Trim().Length == 0 ? null : CloseNote.Trim(), session.Version)),
            CashClosedKey(counted - session.ExpectedNow)))
            return;
        CountedText = "";
        CloseNote = "";
        // Keeps the closed session so its summary can still be shown after the session itself is
        // cleared.
        LastClosed = closed;
        ShowSession(null);
    }

    private CashSessionDto? lastClosed;

    public CashSessionDto? LastClosed
    {
        get => lastClosed;
        private set
        {
            if (Set(ref lastClosed, value)) { OnPropertyChanged(nameof(LastClosedText)); OnPropertyChanged(nameof(HasLastClosed)); }
        }
    }

    public bool HasLastClosed => lastClosed is not null;

    /// <summary>
    /// Counted and Difference are nullable and read as 0 when missing. A Difference of −3 renders
    /// as "−" plus AmountText.Of(3), and exactly zero renders as "0".
    /// </summary>
    public string LastClosedText => lastClosed is null ? ""
        : string.Format(Loc.Instance["CashLastClosed"], AmountText.Of(lastClosed.Counted ?? 0m),
            AmountText.Of(lastClosed.ExpectedNow),
            (lastClosed.Difference ?? 0m) == 0m ? "0"
            : (lastClosed.Difference ?? 0m) > 0m ? "+" + AmountText.Of(lastClosed.Difference ?? 0m)
            : "−" + AmountText.Of(-(lastClosed.Difference ?? 0m)));

    // ---- the list --------------------------------------------------------

    internal static string CashClosedKey(decimal difference)
        => difference == 0m ? "CashClosedDone" : "CashClosedWithDifference";

    public ObservableCollection<InvoiceRow> Rows { get; } = [];

    /// <summary>
    /// Only "list" and "bill" are used; IsList and IsBill are raised with it so the view swaps
    /// panels.
    /// </summary>
    private string mode = "list";
    public string Mode
    {
        get => mode;
        private set { if (Set(ref mode, value)) { OnPropertyChanged(nameof(IsList)); OnPropertyChanged(nameof(IsBill)); } }
    }
    public bool IsList => mode == "list";
    public bool IsBill => mode == "bill";

    private string searchText = "";
    public string SearchText { get => searchText; set => Set(ref searchText, value ?? ""); }

    /// <summary>
    /// Starts true, so the first load shows only owing bills.
    /// </summary>
    private bool owingOnly = true;

    /// <summary>Only bills still owing money; ignored while a search is typed.</summary>
    public bool OwingOnly { get => owingOnly; set => Set(ref owingOnly, value); }

    /// <summary>
    /// Stays false until a list load succeeds, so NothingFound does not show an empty-result
    /// message before any search.
    /// </summary>
    private bool loaded;

    public bool NothingFound => loaded && Rows.Count == 0;

    /// <summary>
    /// Returns false when the user lacks invoices.write or the load fails, and FindAsync relies on
    /// that. The laboratory is fetched once and a failure is swallowed, so receipts may be built
    /// with a null laboratory.
    /// </summary>
    public async Task<bool> LoadAsync()
    {
        Mode = "list";
        ClearBill();
        await ReloadCashAsync();
        if (laboratory is null)
            try { laboratory = await api.LaboratoryAsync(); } catch (ApiException) { }
        if (!CanBill) return false;
        return await RunAsync(async () =>
        {
            // The owing filter is sent as true only while OwingOnly is set and the trimmed search
            // is empty.
            var invoices = await api.InvoicesAsync(SearchText, OwingOnly && SearchText.Trim().Length == 0, 100);
            // Rows are replaced only inside the successful call, so a failed load keeps the
            // previous list.
            Rows.Clear();
            foreach (var dto in invoices) Rows.Add(new InvoiceRow(dto));
            loaded = true;
            OnPropertyChanged(nameof(NothingFound));
        }, doneKey: null);
    }

    /// <summary>A search with a single match opens that bill at once.</summary>
    public async Task FindAsync()
    {
        if (!await LoadAsync()) return;
        // Auto-opening needs both a non-blank search and exactly one row; a single owing bill from
        // a blank search does not open.
        if (Rows.Count == 1 && SearchText.Trim().Length > 0)
            await OpenBillAsync(Rows[0].Dto.Id);
    }

    // ---- the bill --------------------------------------------------------

    public ObservableCollection<BillLineRow> Lines { get; } = [];
    public ObservableCollection<FigureRow> Totals { get; } = [];
    public ObservableCollection<PaymentRow> Payments { get; } = [];
    public ObservableCollection<DiscountRow> Discounts { get; } = [];
    public ObservableCollection<RefundRow> Refunds { get; } = [];

    public InvoiceDto? Bill => bill;
    public string BillTitle => bill is null ? "" : $"{Loc.Instance["InvoiceNo"]} {bill.InvoiceNo} — {SpecimensViewModel.Time(bill.CreatedAt)}";
    public string PatientText => bill is null ? "" : bill.PatientNo + " — " + bill.PatientName;
    public bool HasPayments => Payments.Count > 0;
    public bool HasDiscounts => Discounts.Count > 0;
    public bool HasRefunds => Refunds.Count > 0;
    public bool Unpriced => bill?.HasUnpriced ?? false;
    public bool OrderCancelled => bill?.OrderStatus == "cancelled";

    /// <summary>
    /// A positive balance is owed by the patient, zero is settled, and a negative one is owed back
    /// and shown as positive, e.g. −20 is shown through AmountText.Dinars(20).
    /// </summary>
    public string BalanceText => bill is null ? "" : bill.Balance switch
    {
        > 0m => string.Format(Loc.Instance["BillOwes"], AmountText.Dinars(bill.Balance)),
        0m => Loc.Instance["BillSettled"],
        _ => string.Format(Loc.Instance["BillOwedBack"], AmountText.Dinars(-bill.Balance)),
    };

    /// <summary>Taking payment needs an open cash session.</summary>
    public bool CanTakePayment => bill is { Balance: > 0m } && !bill.HasUnpriced && CanPay && session is not null;
    /// <summary>
    /// Requires a fully priced bill, a positive Gross minus Discount, invoices.write, and no
    /// discount still pending, so at most one discount request is open at a time.
    /// </summary>
    public bool CanAskDiscount => bill is { HasUnpriced: false } && bill.Gross - bill.Discount > 0m && CanBill
        && !bill.Discounts.Any(d => d.Status == "pending");
    /// <summary>
    /// Refundable means Paid minus Refunded is above zero; with 50 paid and 50 refunded the option
    /// is off.
    /// </summary>
    public bool CanAskRefund => bill is { } && bill.Paid - bill.Refunded > 0m && CanRefund;
    /// <summary>Money is owed but no cash session is open to take it.</summary>
    public bool PaymentBlockedByCash => bill is { Balance: > 0m } && CanPay && session is null;

    private string amountText = "";
    public string PayAmountText
    {
        get => amountText;
        // A changed amount gets a fresh key, so a different sum is never sent under the key of an
        // earlier attempt.
        set { if (Set(ref amountText, value ?? "")) payKey = Guid.NewGuid(); }
    }

    private BillLineRow? pricingLine;
    public BillLineRow? PricingLine
    {
        get => pricingLine;
        private set { if (Set(ref pricingLine, value)) OnPropertyChanged(nameof(IsPricing)); }
    }
    public bool IsPricing => pricingLine is not null;

    private string priceText = "";
    public string PriceText { get => priceText; set => Set(ref priceText, value ?? ""); }
    private string priceReason = "";
    public string PriceReason { get => priceReason; set => Set(ref priceReason, value ?? ""); }

    private string discountText = "";
    public string DiscountText { get => discountText; set => Set(ref discountText, value ?? ""); }
    private string discountReason = "";
    public string DiscountReason { get => discountReason; set => Set(ref discountReason, value ?? ""); }

    private string refundText = "";
    public string RefundText { get => refundText; set => Set(ref refundText, value ?? ""); }
    private string refundReason = "";
    public string RefundReason { get => refundReason; set => Set(ref refundReason, value ?? ""); }

    /// <summary>
    /// A failed load leaves the screen unchanged. The cash session is reloaded before ShowBill
    /// raises the payment flags, and any receipt from the previous bill is cleared.
    /// </summary>
    public async Task OpenBillAsync(Guid id)
    {
        InvoiceDto? loadedBill = null;
        if (!await RunAsync(async () => loadedBill = await api.InvoiceAsync(id), doneKey: null)) return;
        await ReloadCashAsync();
        ShowBill(loadedBill!);
        ClearReceipt();
        Mode = "bill";
    }

    private void ShowBill(InvoiceDto dto)
    {
        bill = dto;
        Lines.Clear();
        foreach (var l in dto.Lines) Lines.Add(new BillLineRow(l));
        Payments.Clear();
        foreach (var p in dto.Payments) Payments.Add(new PaymentRow(p));
        Discounts.Clear();
        foreach (var d in dto.Discounts) Discounts.Add(new DiscountRow(d));
        Refunds.Clear();
        foreach (var r in dto.Refunds) Refunds.Add(new RefundRow(r));
        // The line rows are replaced below, so an open price editor is closed.
        PricingLine = null;
        // Writes the field rather than the property so the setter's key renewal does not fire; the
        // balance is prefilled, the key renewed once and the notification raised by hand.
        amountText = dto.Balance > 0m ? AmountText.Of(dto.Balance) : "";
        payKey = Guid.NewGuid();
        OnPropertyChanged(nameof(PayAmountText));
        Refresh();
    }

    private void Refresh()
    {
        Totals.Clear();
        if (bill is not null)
        {
            Totals.Add(new FigureRow("gross", Loc.Instance["BillGross"], AmountText.Of(bill.Gross), false));
            Totals.Add(new FigureRow("discount", Loc.Instance["BillDiscount"], AmountText.Of(bill.Discount), false));
            Totals.Add(new FigureRow("net", Loc.Instance["BillNet"], AmountText.Of(bill.Net), true));
            Totals.Add(new FigureRow("paid", Loc.Instance["BillPaid"], AmountText.Of(bill.Paid), false));
            Totals.Add(new FigureRow("refunded", Loc.Instance["BillRefunded"], AmountText.Of(bill.Refunded), false));
        }
        // Every property derived from bill, session or the collections is raised here; a new
        // computed property of that kind has to be added to this list.
        foreach (var p in new[] { nameof(Bill), nameof(BillTitle), nameof(PatientText), nameof(BalanceText),
            nameof(Unpriced), nameof(OrderCancelled), nameof(CanTakePayment), nameof(CanAskDiscount),
            nameof(CanAskRefund), nameof(PaymentBlockedByCash), nameof(HasPayments), nameof(HasDiscounts),
            nameof(HasRefunds), nameof(NoSession) })
            OnPropertyChanged(p);
    }

    private async Task PayAsync()
    {
        // CanTakePayment already covers balance, pricing, permission and open session, so the
        // command does nothing unless all of them hold.
        if (bill is null || !CanTakePayment) return;
        if (!AmountText.TryParse(PayAmountText, out var amount) || !Money.IsAmount(amount))
        {
            Say("amount_invalid", error: true);
            return;
        }
        // Overpaying is refused before the call: with 30 owed, typing 40 gives
        // amount_more_than_owed.
        if (amount > bill.Balance)
        {
            Say("amount_more_than_owed", error: true);
            return;
        }
        if (!Confirm(string.Format(Loc.Instance["ConfirmPayment"], AmountText.Dinars(amount), bill.InvoiceNo, bill.PatientName)))
            return;
        // This local shadows the receipt field; ShowReceiptData sets the field after success.
        ReceiptDto? receipt = null;
        // Key and typed text are captured first, because reloading the bill runs ShowBill, which
        // overwrites both.
        var key = payKey;
        var typed = PayAmountText;
        if (!await RunAsync(async () => receipt = await api.PayAsync(bill.Id, new PayRequest(key, amount, bill.Version)),
            "PaymentTaken"))
        {
            // The bill is reloaded to show its current state, and then the captured text and key
            // are restored over what ShowBill put there.
            await TryReloadBillAsync();
            amountText = typed;        // never vanishes without a result
            payKey = key;              // retried, it cannot pay twice
            OnPropertyChanged(nameof(PayAmountText));
            return;
        }
        payKey = Guid.NewGuid();       // safe again now that this one landed
        await TryReloadBillAsync();
        await ReloadCashAsync();
        // ShowSession raises only the session properties, so Refresh is needed for CanTakePayment
        // and PaymentBlockedByCash after the cash reload.
        Refresh();
        ShowReceiptData(receipt!);
        Say("PaymentTaken", error: false);
    }

    /// <summary>
    /// A failed reload is ignored and the last shown bill stays.
    /// </summary>
    private async Task TryReloadBillAsync()
    {
        if (bill is null) return;
        try { ShowBill(await api.InvoiceAsync(bill.Id)); }
        catch (ApiException) { }
    }

    /// <summary>
    /// The price must pass Price.IsValid and the reason needs at least three non-blank characters.
    /// The returned invoice is shown directly, and ShowBill closes the editor.
    /// </summary>
    private async Task SavePriceAsync()
    {
        if (bill is null || pricingLine is null) return;
        if (!AmountText.TryParse(PriceText, out var price) || !Price.IsValid(price))
        {
            Say("price_invalid", error: true);
            return;
        }
        if (PriceReason.Trim().Length < 3)
        {
            Say("reason_required", error: true);
            return;
        }
        InvoiceDto? updated = null;
        if (!await RunAsync(async () => updated = await api.SetLinePriceAsync(bill.Id, pricingLine.Dto.Id,
            new SetLinePriceRequest(price, PriceReason.Trim(), bill.Version)), "BillPriced"))
            return;
        ShowBill(updated!);
        Say("BillPriced", error: false);
    }

    /// <summary>
    /// The amount only has to pass Money.IsAmount; nothing here compares it with the net. The
    /// inputs are emptied only after the request succeeds.
    /// </summary>
    private async Task AskDiscountAsync()
    {
        if (bill is null) return;
        if (!AmountText.TryParse(DiscountText, out var amount) || !Money.IsAmount(amount))
        {
            Say("amount_invalid", error: true);
            return;
        }
        if (DiscountReason.Trim().Length < 3)
        {
            Say("reason_required", error: true);
            return;
        }
        InvoiceDto? updated = null;
        if (!await RunAsync(async () => updated = await api.AskDiscountAsync(bill.Id,
            new AskDiscountRequest(amount, DiscountReason.Trim(), bill.Version)), "DiscountAsked"))
            return;
        DiscountText = "";
        DiscountReason = "";
        ShowBill(updated!);
        Say("DiscountAsked", error: false);
    }

    /// <summary>
    /// The amount only has to pass Money.IsAmount; nothing here compares it with the refundable
    /// sum. The inputs are emptied only after success.
    /// </summary>
    private async Task AskRefundAsync()
    {
        if (bill is null) return;
        if (!AmountText.TryParse(RefundText, out var amount) || !Money.IsAmount(amount))
        {
            Say("amount_invalid", error: true);
            return;
        }
        if (RefundReason.Trim().Length < 3)
        {
            Say("reason_required", error: true);
            return;
        }
        InvoiceDto? updated = null;
        if (!await RunAsync(async () => updated = await api.AskRefundAsync(bill.Id,
            new AskRefundRequest(amount, RefundReason.Trim(), bill.Version)), "RefundAsked"))
            return;
        RefundText = "";
        RefundReason = "";
        ShowBill(updated!);
        Say("RefundAsked", error: false);
    }

    private async Task PayOutAsync(RefundRow row)
    {
        // The row must report CanPayOut, and money may only leave while a cash session is open.
        if (!row.CanPayOut || bill is null) return;
        if (session is null)
        {
            Say("cash_not_open", error: true);
            return;
        }
        if (!Confirm(string.Format(Loc.Instance["ConfirmPayOut"], AmountText.Dinars(row.Dto.Amount), bill.InvoiceNo, bill.PatientName)))
            return;
        if (!await RunAsync(async () => await api.PayRefundAsync(row.Dto.Id, row.Dto.Version), "RefundPaidOut"))
            return;
        // A payout changes both the bill and the cash figures, so both are reloaded before
        // Refresh.
        await TryReloadBillAsync();
        await ReloadCashAsync();
        Refresh();
        Say("RefundPaidOut", error: false);
    }

    // ---- the receipt -----------------------------------------------------

    /// <summary>The receipt in the language of the screen, the same for the
    /// screen and for the printer.</summary>
    private ReceiptData Data(ReceiptDto r)
        => Receipts.From(r, laboratory,
            k => Loc.Instance[k], Loc.Instance.Language, r.PrintCount > 0);

    public bool HasReceipt => receipt is not null;
    /// <summary>
    /// Shows the receipt number followed by the localized print count.
    /// </summary>
    public string ReceiptTitleText => receipt is null ? ""
        : receipt.ReceiptNo + " · " + string.Format(Loc.Instance["ReceiptPrints"], receipt.PrintCount);

    private ImageSource? receiptImage;
    public ImageSource? ReceiptImage
    {
        get => receiptImage;
        private set => Set(ref receiptImage, value);
    }

    private async Task ShowReceiptAsync(Guid paymentId)
    {
        ReceiptDto? loadedReceipt = null;
        if (!await RunAsync(async () => loadedReceipt = await api.ReceiptAsync(paymentId), doneKey: null)) return;
        ShowReceiptData(loadedReceipt!);
    }

    private void ShowReceiptData(ReceiptDto dto)
    {
        receipt = dto;
        RedrawReceipt();
    }

    private void RedrawReceipt()
    {
        // When called off the captured dispatcher's thread, the method queues itself there and
        // returns at once.
        if (!ui.CheckAccess())
        {
            ui.InvokeAsync(RedrawReceipt);
            return;
        }
        // The image is rendered at 144 with the current paper, or cleared when there is no
        // receipt.
        ReceiptImage = receipt is null ? null : Receipts.Render(Data(receipt), paper, 144d);
        OnPropertyChanged(nameof(HasReceipt));
        OnPropertyChanged(nameof(ReceiptTitleText));
    }

    private void ClearReceipt()
    {
        receipt = null;
        ReceiptImage = null;
        OnPropertyChanged(nameof(HasReceipt));
        OnPropertyChanged(nameof(ReceiptTitleText));
    }

    private async Task PrintReceiptAsync()
    {
        // Nothing prints while the base page reports Busy or no receipt is shown.
        if (receipt is null || Busy) return;
        bool done;
        // Only these three exception types are turned into a print-failed message; any other
        // exception propagates.
        try { done = printer.Print(Data(receipt), paper, "ElraVan Lab — " + receipt.ReceiptNo); }
        catch (Exception ex) when (ex is InvalidOperationException or System.Printing.PrintSystemException or IOException)
        {
            Say("ReceiptPrintFailed", error: true);
            return;
        }
        // A false result from the printer records nothing and shows no message.
        if (!done) return;

        // The print is recorded only once the printer has taken it.
        var count = 0;
        // The shown receipt is captured before the await, so the count is recorded against it even
        // if the field changes meanwhile.
        var shown = receipt;
        if (!await RunAsync(async () => count = await api.ReceiptPrintedAsync(shown.PaymentId), doneKey: null))
            return;

        // A with expression makes a copy with the new count, and the matching payment row is
        // replaced so the list shows the count too.
        receipt = shown with { PrintCount = count };
        RedrawReceipt();
        for (var i = 0; i < Payments.Count; i++)
            if (Payments[i].Dto.Id == shown.PaymentId)
                Payments[i] = new PaymentRow(Payments[i].Dto with { PrintCount = count });
        // A count above one means this was not the first print.
        Say(count > 1 ? "ReceiptReprinted" : "ReceiptPrinted", error: false);
    }

    /// <summary>
    /// Clears the bill, its collections, the price editor and the receipt, then raises every
    /// bill-derived property through Refresh.
    /// </summary>
    private void ClearBill()
    {
        bill = null;
        Lines.Clear();
        Totals.Clear();
        Payments.Clear();
        Discounts.Clear();
        Refunds.Clear();
        PricingLine = null;
        ClearReceipt();
        Refresh();
    }

    protected override void OnLanguageChanged()
    {
        // Bound collections may only change on the dispatcher thread.
        if (!ui.CheckAccess()) { ui.InvokeAsync(OnLanguageChanged); return; }
        // Each row rebuilds its own localized text; ShowSession, LastClosedText, Refresh and
        // RedrawReceipt then cover the text built here.
        foreach (var r in Rows) r.Retitle();
        foreach (var l in Lines) l.Retitle();
        foreach (var p in Payments) p.Retitle();
        foreach (var d in Discounts) d.Retitle();
        foreach (var r in Refunds) r.Retitle();
        foreach (var paper in Papers) paper.Retitle();
        ShowSession(session);
        OnPropertyChanged(nameof(LastClosedText));
        Refresh();
        RedrawReceipt();
    }

    /// <summary>
    /// Resets the screen to its initial state. Dropping the laboratory makes the next LoadAsync
    /// fetch it again, and Say(null) clears any shown message.
    /// </summary>
    public void Clear()
    {
        Rows.Clear();
        SearchText = "";
        OwingOnly = true;
        loaded = false;
        ClearBill();
        ShowSession(null);
        LastClosed = null;
        laboratory = null;
        CountedText = CloseNote = OpeningText = "";
        Mode = "list";
        Say(null, error: false);
        OnPropertyChanged(nameof(NothingFound));
    }
}
