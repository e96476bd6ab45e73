/*
 * Drives the desktop finance screens: approving or rejecting pending discounts and refunds,
 * recording expenses, a finance report, month locks and supplier payments, each shown as a
 * section. A permission predicate set through SetAccess controls which sections and actions are
 * available. Approvals, expenses, supplier payments and month locks must also pass the Confirm
 * callback. Each section loads through LabApiClient inside RunAsync, keeps the raw DTOs in fields
 * and rebuilds its bound ObservableCollections from them, so a language change can redraw the text
 * without another request. Clear drops all of that state and leaves no section selected.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Lab.Application.Finance;
using Lab.Application.Inventory;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;
using Lab.Domain;

namespace Lab.Desktop;

/// <summary>
/// Screen model for the finance sections, built on PageModel's RunAsync, Say, Set and
/// language-change hooks.
/// </summary>
public sealed class AccountsViewModel : PageModel
{
    private readonly LabApiClient api;
    /// <summary>
    /// Source of "now" for the default date range and the default lock month; it is injectable so
    /// tests can fix the current day.
    /// </summary>
    private readonly Func<DateTimeOffset> clock;
    /// <summary>
    /// The last report shown; kept so OnLanguageChanged can redraw it, and read by HasSummary,
    /// Balanced and BalancedText.
    /// </summary>
    private FinanceSummaryDto? summary;
    /// <summary>
    /// Client-generated key for a supplier payment, paired with paySignature, so a retry of the
    /// same payment sends the same key.
    /// </summary>
    private Guid? payKey;
    private string? paySignature;

    public AccountsViewModel(LabApiClient api, Func<DateTimeOffset>? clock = null)
    {
        this.api = api;
        // Without an injected clock the local system time is used.
        this.clock = clock ?? (() => DateTimeOffset.Now);
        // Sources is filled once in the order given by Order(), with a localization key built from
        // each source value.
        foreach (var s in ExpenseSource.All.Order())
            Sources.Add(new NamedChoice(s, "ExpenseSource_" + s));
        // Each command ignores a parameter of the wrong type; for example, Show does nothing
        // unless it is given a string.
        Show = new Command(async p => { if (p is string s) await ShowSectionAsync(s); });
        ApproveDiscount = new Command(async p => { if (p is DiscountRow r) await DecideDiscountAsync(r, true); });
        RejectDiscount = new Command(async p => { if (p is DiscountRow r) await DecideDiscountAsync(r, false); });
        ApproveRefund = new Command(async p => { if (p is RefundRow r) await DecideRefundAsync(r, true); });
        RejectRefund = new Command(async p => { if (p is RefundRow r) await DecideRefundAsync(r, false); });
        AddCategory = new Command(async _ => await AddCategoryAsync());
        RecordExpense = new Command(async _ => await RecordExpenseAsync());
        RunReport = new Command(async _ => await RunReportAsync());
        LockPeriod = new Command(async _ => await LockPeriodAsync());
        PaySupplier = new Command(async _ => await PaySupplierAsync());
        // Gives FromText and ToText their month-to-date defaults before any section loads.
        ResetDates();
    }

    /// <summary>
    /// Until SetAccess is called, every permission check fails, so no section is allowed and
    /// LoadAsync shows nothing.
    /// </summary>
    private Func<string, bool> can = _ => false;
    /// <summary>
    /// The default refuses, so every approval, expense, supplier payment and month lock is
    /// abandoned until the host supplies a real prompt.
    /// </summary>
    public Func<string, bool> Confirm { get; set; } = _ => false;

    /// <summary>
    /// Replaces the permission predicate and raises change notifications for the Can* flags. It
    /// does not reload data or leave a section that is no longer allowed.
    /// </summary>
    public void SetAccess(Func<string, bool> permission)
    {
        can = permission;
        foreach (var p in new[] { nameof(CanApprove), nameof(CanExpenses), nameof(CanReports), nameof(CanClosePeriods), nameof(CanPaySuppliers) })
            OnPropertyChanged(p);
    }
    /// <summary>
    /// One approval permission is enough to open the section; LoadApprovalsAsync still fetches each
    /// list only under its own permission.
    /// </summary>
    public bool CanApprove => can("discounts.approve") || can("refunds.approve");
    public bool CanExpenses => can("expenses.write");
    public bool CanReports => can("finance.reports");
    public bool CanClosePeriods => can("periods.close");
    public bool CanPaySuppliers => can("suppliers.pay");

    public ICommand Show { get; }
    public ICommand ApproveDiscount { get; }
    public ICommand RejectDiscount { get; }
    public ICommand ApproveRefund { get; }
    public ICommand RejectRefund { get; }
    public ICommand AddCategory { get; }
    public ICommand RecordExpense { get; }
    public ICommand RunReport { get; }
    public ICommand LockPeriod { get; }
    public ICommand PaySupplier { get; }

    private string section = "";
    /// <summary>
    /// Change notifications for the Is* flags and UsesDates are raised only when Set reports a real
    /// change of section.
    /// </summary>
    public string Section { get => section; private set { if (!Set(ref section, value)) return; foreach (var p in new[] { nameof(IsApprovals), nameof(IsExpenses), nameof(IsReports), nameof(IsPeriods), nameof(IsSuppliers), nameof(UsesDates) }) OnPropertyChanged(p); } }
    public bool IsApprovals => section == "approvals";
    public bool IsExpenses => section == "expenses";
    public bool IsReports => section == "reports";
    public bool IsPeriods => section == "periods";
    public bool IsSuppliers => section == "suppliers";
    public bool UsesDates => IsReports || IsExpenses || IsSuppliers;

    /// <summary>
    /// Keeps the current section if it is still allowed; otherwise it picks the first permitted one
    /// in the order approvals, reports, expenses, suppliers. For example, an identity holding only
    /// "suppliers.pay" lands on suppliers. The final "periods" fallback still goes through Allowed,
    /// so with no permissions nothing loads.
    /// </summary>
    public Task LoadAsync() => ShowSectionAsync(section.Length > 0 && Allowed(section) ? section
        : CanApprove ? "approvals"
        : CanReports ? "reports"
        : CanExpenses ? "expenses"
        : CanPaySuppliers ? "suppliers"
        : "periods");

    /// <summary>
    /// Periods can be viewed with either the close or the reports permission; locking itself is
    /// checked separately in LockPeriodAsync.
    /// </summary>
    private bool Allowed(string s) => s switch
    {
        "approvals" => CanApprove,
        "expenses" => CanExpenses,
        "reports" => CanReports,
        "periods" => CanClosePeriods || CanReports,
        "suppliers" => CanPaySuppliers,
        _ => false,
    };

    public async Task ShowSectionAsync(string s)
    {
        // A disallowed section is ignored and the current Section stays as it was.
        if (!Allowed(s)) return;
        Section = s;
        Say(null);
        switch (s)
        {
            case "approvals": await LoadApprovalsAsync(); break;
            case "expenses": await LoadExpensesAsync(); break;
            // The reports section loads by running the report for the current date range.
            case "reports": await RunReportAsync(); break;
            case "periods": await LoadPeriodsAsync(); break;
            case "suppliers": await LoadSupplierPaymentsAsync(); break;
        }
    }

    public ObservableCollection<DiscountRow> PendingDiscounts { get; } = [];
    public ObservableCollection<RefundRow> PendingRefunds { get; } = [];
    public bool NothingPending => PendingDiscounts.Count == 0 && PendingRefunds.Count == 0;

    private string decisionNote = "";
    public string DecisionNote { get => decisionNote; set => Set(ref decisionNote, value ?? ""); }

    /// <summary>
    /// Both lists are cleared even when a permission is missing, so rows from an earlier identity
    /// never remain.
    /// </summary>
    private async Task LoadApprovalsAsync()
    {
        // Only what this identity may decide.
        await RunAsync(async () =>
        {
            PendingDiscounts.Clear();
            if (can("discounts.approve"))
                foreach (var d in await api.DiscountsAsync("pending"))
                    PendingDiscounts.Add(new DiscountRow(d));
            PendingRefunds.Clear();
            if (can("refunds.approve"))
                foreach (var r in await api.RefundsAsync("pending"))
                    PendingRefunds.Add(new RefundRow(r));
        });
        // Raised after RunAsync whether or not the load succeeded, because both lists may have
        // changed.
        OnPropertyChanged(nameof(NothingPending));
    }

    private async Task DecideDiscountAsync(DiscountRow row, bool approve)
    {
        var note = DecisionNote.Trim();
        // A rejection needs a note of at least three characters after trimming; an approval can go
        // without one.
        if (!approve && note.Length < 3) { Say("note_required", true); return; }
        // Only approvals ask for confirmation, with the amount and invoice number in the prompt;
        // rejections are sent without a prompt.
        if (approve && !Confirm(string.Format(Loc.Instance["ConfirmApproveDiscount"], AmountText.Dinars(row.Dto.Amount), row.Dto.InvoiceNo))) return;
        // The row's Version goes with the decision, and a blank note is sent as null.
        if (!await RunAsync(async () => await api.DecideDiscountAsync(row.Dto.Id,
                new DecideRequest(approve, note.Length == 0 ? null : note, row.Dto.Version)),
            approve ? "DiscountApproved" : "DiscountRejected")) return;
        // On success the note is cleared and the pending list is reloaded before the result
        // message is shown; a failed call leaves both unchanged.
        DecisionNote = "";
        var said = approve ? "DiscountApproved" : "DiscountRejected";
        await LoadApprovalsAsync();
        Say(said);
    }

    private async Task DecideRefundAsync(RefundRow row, bool approve)
    {
        var note = DecisionNote.Trim();
        // Same rules as DecideDiscountAsync: a rejection needs a trimmed note of three or more
        // characters, and only an approval is confirmed.
        if (!approve && note.Length < 3) { Say("note_required", true); return; }
        if (approve && !Confirm(string.Format(Loc.Instance["ConfirmApproveRefund"], AmountText.Dinars(row.Dto.Amount), row.Dto.InvoiceNo))) return;
        if (!await RunAsync(async () => await api.DecideRefundAsync(row.Dto.Id,
                new DecideRequest(approve, note.Length == 0 ? null : note, row.Dto.Version)),
            approve ? "RefundApproved" : "RefundRejected")) return;
        DecisionNote = "";
        var said = approve ? "RefundApproved" : "RefundRejected";
        await LoadApprovalsAsync();
        Say(said);
    }

    public ObservableCollection<ExpenseCategoryDto> Categories { get; } = [];
    public ObservableCollection<NamedChoice> Sources { get; } = [];
    public ObservableCollection<FigureRow> Expenses { get; } = [];
    /// <summary>
    /// Raw expenses from the last load, kept so ShowExpenses can rebuild their labels after a
    /// language change.
    /// </summary>
    private ExpenseDto[] lastExpenses = [];

    private string newCategory = "";
    public string NewCategory { get => newCategory; set => Set(ref newCategory, value ?? ""); }
    private Guid? categoryId;
    public Guid? CategoryId { get => categoryId; set => Set(ref categoryId, value); }
    private string expenseAmount = "";
    public string ExpenseAmount { get => expenseAmount; set => Set(ref expenseAmount, value ?? ""); }
    private string source = "bank";
    /// <summary>
    /// Any value not in ExpenseSource.All, including null (tested as an empty string), falls back
    /// to "bank".
    /// </summary>
    public string Source { get => source; set => Set(ref source, ExpenseSource.All.Contains(value ?? "") ? value : "bank"); }
    private string expenseNote = "";
    public string ExpenseNote { get => expenseNote; set => Set(ref expenseNote, value ?? ""); }

    private async Task LoadExpensesAsync()
    {
        // An invalid date range stops the load before any request is made.
        if (!TryRange(out var from, out var to)) return;
        await RunAsync(async () =>
        {
            Categories.Clear();
            // Only active categories are offered.
            foreach (var c in (await api.ExpenseCategoriesAsync()).Where(c => c.IsActive)) Categories.Add(c);
            lastExpenses = await api.ExpensesAsync(from, to);
            ShowExpenses();
        });
        // Keeps the chosen category if it is still listed; otherwise it selects the first
        // category, or null when the list is empty.
        if (CategoryId is not { } category || Categories.All(c => c.Id != category)) CategoryId = Categories.FirstOrDefault()?.Id;
    }

    /// <summary>
    /// Each label joins the number, invariant-format date, category, localized source, the note
    /// when present, and who recorded it.
    /// </summary>
    private void ShowExpenses()
    {
        Expenses.Clear();
        foreach (var e in lastExpenses)
            Expenses.Add(new FigureRow(e.ExpenseNo, $"{e.ExpenseNo} · {e.Day.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)} · {e.Category} · {Loc.Instance["ExpenseSource_" + e.Source]}" + (string.IsNullOrEmpty(e.Note) ? "" : " · " + e.Note) + " · " + e.RecordedBy, AmountText.Of(e.Amount)));
    }

    private async Task AddCategoryAsync()
    {
        var name = NewCategory.Trim();
        if (name.Length == 0) { Say("category_name_required", true); return; }
        ExpenseCategoryDto? made = null;
        // The category is saved with a null id, and the created DTO is captured from inside the
        // RunAsync lambda.
        if (!await RunAsync(async () => made = await api.SaveExpenseCategoryAsync(null, new(name, true, 0)), "CategoryAdded")) return;
        NewCategory = "";
        await LoadExpensesAsync();
        // Set after the reload, because LoadExpensesAsync would otherwise keep the old choice or
        // fall back to the first category.
        CategoryId = made!.Id;
        Say("CategoryAdded");
    }

    private async Task RecordExpenseAsync()
    {
        if (CategoryId is not { } category) { Say("category_not_found", true); return; }
        // The amount must both parse and pass Money.IsAmount.
        if (!AmountText.TryParse(ExpenseAmount, out var amount) || !Money.IsAmount(amount))
        { Say("amount_invalid", true); return; }
        // The category name is used only in the confirmation text; it is empty if the id is no
        // longer listed.
        var name = Categories.FirstOrDefault(c => c.Id == category)?.Name ?? "";
        if (!Confirm(string.Format(Loc.Instance["ConfirmExpense"], AmountText.Dinars(amount), name, Loc.Instance["ExpenseSource_" + Source]))) return;
        // A note that is blank after trimming is sent as null.
        if (!await RunAsync(async () => await api.RecordExpenseAsync(new(category, amount, Source, ExpenseNote.Trim().Length == 0 ? null : ExpenseNote.Trim())), "ExpenseRecorded")) return;
        ExpenseAmount = "";
        ExpenseNote = "";
        await LoadExpensesAsync();
        Say("ExpenseRecorded");
    }

    public ObservableCollection<FigureRow> Figures { get; } = [];
    public ObservableCollection<FigureRow> DayRows { get; } = [];
    public ObservableCollection<FigureRow> DepartmentRows { get; } = [];
    public ObservableCollection<FigureRow> TestRows { get; } = [];
    public ObservableCollection<FigureRow> TrialRows { get; } = [];
    public ObservableCollection<FigureRow> OutstandingRows { get; } = [];
    public ObservableCollection<FigureRow> SessionRows { get; } = [];
    /// <summary>
    /// Raw outstanding and cash-session data from the last report, kept for redrawing on a language
    /// change.
    /// </summary>
    private OutstandingDto[] lastOwed = [];
    private CashSessionDto[] lastBoxes = [];

    private string fromText = "";
    public string FromText { get => fromText; set => Set(ref fromText, value ?? ""); }
    private string toText = "";
    public string ToText { get => toText; set => Set(ref toText, value ?? ""); }

    private void ResetDates()
    {
        var today = LabCalendar.Day(clock());
        // The default range runs from the first day of the current month to today, both as
        // yyyy-MM-dd text.
        FromText = new DateOnly(today.Year, today.Month, 1).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        ToText = today.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Both dates are normalized through PatientsViewModel.Digits and parsed as yyyy-MM-dd. The
    /// non-short-circuit | runs both parses; the range is then rejected if it runs backwards or
    /// spans more than 366 days. For example, a DayNumber difference of 366 passes and 367 fails.
    /// </summary>
    private bool TryRange(out DateOnly from, out DateOnly to)
    {
        to = default;
        if (!DateOnly.TryParseExact(PatientsViewModel.Digits(FromText.Trim()), "yyyy-MM-dd",
                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out from) |
            !DateOnly.TryParseExact(PatientsViewModel.Digits(ToText.Trim()), "yyyy-MM-dd",
                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out to) ||
            to < from || to.DayNumber - from.DayNumber > 366)
        { Say("date_range_invalid", true); return false; }
        return true;
    }

    private async Task RunReportAsync()
    {
        // Checks the reports permission again, because RunReportAsync is also reachable through
        // the RunReport command.
        if (!CanReports || !TryRange(out var from, out var to)) return;
        FinanceSummaryDto? s = null;
        OutstandingDto[] owed = [];
        CashSessionDto[] boxes = [];
        // The summary, the outstanding list and the cash sessions are fetched one after another
        // inside one RunAsync. If any call fails, the figures already shown stay as they were.
        if (!await RunAsync(async () =>
        {
            s = await api.FinanceSummaryAsync(from, to);
            owed = await api.OutstandingAsync();
            boxes = await api.CashSessionsAsync(from, to);
        })) return;
        ShowSummary(s!, owed, boxes);
    }

    /// <summary>
    /// Stores its inputs before rendering, so the same call can redraw everything after a language
    /// change.
    /// </summary>
    private void ShowSummary(FinanceSummaryDto s, OutstandingDto[] owed, CashSessionDto[] boxes)
    {
        summary = s;
        lastOwed = owed;
        lastBoxes = boxes;
        var loc = Loc.Instance;
        Figures.Clear();
        Figures.Add(new FigureRow("charged", loc["FinCharged"], AmountText.Of(s.Charged)));
        Figures.Add(new FigureRow("cancelled", loc["FinCancelled"], AmountText.Of(s.Cancelled)));
        Figures.Add(new FigureRow("discounts", loc["FinDiscounts"], AmountText.Of(s.Discounts)));
        Figures.Add(new FigureRow("revenue", loc["FinRevenue"], AmountText.Of(s.Revenue), true));
        Figures.Add(new FigureRow("expenses", loc["FinExpenses"], AmountText.Of(s.Expenses)));
        // Signed values show a leading "−" before the formatted absolute value. For example, an
        // over/short of -250 becomes "−" plus AmountText.Of(250).
        Figures.Add(new FigureRow("overshort", loc["FinOverShort"], (s.CashOverShort < 0 ? "−" : "") + AmountText.Of(Math.Abs(s.CashOverShort))));
        Figures.Add(new FigureRow("profit", loc["FinProfit"], (s.Profit < 0 ? "−" : "") + AmountText.Of(Math.Abs(s.Profit)), true));
        Figures.Add(new FigureRow("cashin", loc["FinCashIn"], AmountText.Of(s.CashIn)));
        Figures.Add(new FigureRow("refunds", loc["FinRefundsOut"], AmountText.Of(s.RefundsOut)));
        Figures.Add(new FigureRow("outstanding", loc["FinOutstanding"], AmountText.Of(s.Outstanding)));
        Figures.Add(new FigureRow("credits", loc["FinCredits"], AmountText.Of(s.Credits)));
        DayRows.Clear();
        foreach (var d in s.Days)
            DayRows.Add(new FigureRow(d.Day.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
                d.Day.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
                string.Format(loc["FinDayLine"], AmountText.Of(d.Revenue), AmountText.Of(d.CashIn), AmountText.Of(d.Refunds), AmountText.Of(d.Expenses))));
        DepartmentRows.Clear();
        foreach (var d in s.Departments)
            DepartmentRows.Add(new FigureRow(d.DepartmentCode, d.DepartmentCode, AmountText.Of(d.Revenue)));
        TestRows.Clear();
        foreach (var t in s.Tests)
            TestRows.Add(new FigureRow(t.TestCode, $"{t.TestCode} — {t.TestName} × {t.Count}", AmountText.Of(t.Amount)));
        TrialRows.Clear();
        foreach (var a in s.TrialBalance)
            TrialRows.Add(new FigureRow(a.Code, a.Code + " — " + (loc.Language switch { "ar" => a.NameAr, "en" => a.NameEn, _ => a.NameKu }),
                string.Format(loc["FinDebitCredit"], AmountText.Of(a.Debit), AmountText.Of(a.Credit))));
        OutstandingRows.Clear();
        foreach (var o in owed)
            OutstandingRows.Add(new FigureRow(o.InvoiceNo, $"{o.InvoiceNo} · {o.PatientNo} · {SpecimensViewModel.Time(o.CreatedAt)}",
                (o.Balance < 0 ? loc["BillCredit"] + " " : "") + AmountText.Of(Math.Abs(o.Balance))));
        SessionRows.Clear();
        foreach (var b in boxes)
            SessionRows.Add(new FigureRow(b.Id.ToString("N")[..8],
                b.Cashier + " · " + SpecimensViewModel.Time(b.OpenedAt) + (b.ClosedAt is { } c ? " → " + SpecimensViewModel.Time(c) : " · " + loc["CashStillOpen"]),
                b.Counted is { } counted
                    ? string.Format(loc["FinSessionClosed"], AmountText.Of(counted), AmountText.Of(b.ExpectedNow), (b.Difference.GetValueOrDefault() < 0 ? "−" : "") + AmountText.Of(Math.Abs(b.Difference.GetValueOrDefault())))
                    : string.Format(loc["FinSessionOpen"], AmountText.Of(b.ExpectedNow))));
        // The summary flags depend on the summary field, so they are raised after it is replaced.
        OnPropertyChanged(nameof(HasSummary));
        OnPropertyChanged(nameof(Balanced));
        OnPropertyChanged(nameof(BalancedText));
    }

    public bool HasSummary => summary is not null;
    public bool Balanced => summary?.Balanced ?? false;
    public string BalancedText => summary is null ? "" : Loc.Instance[summary.Balanced ? "BooksBalanced" : "BooksNotBalanced"];

    public ObservableCollection<FigureRow> SupplierBalances { get; } = [];
    public ObservableCollection<IdChoice> OwedSuppliers { get; } = [];
    public ObservableCollection<FigureRow> SupplierPayments { get; } = [];
    private SupplierBalanceDto[] lastBalances = [];
    private SupplierPaymentDto[] lastSupplierPayments = [];

    private Guid? paySupplierId;
    public Guid? PaySupplierId { get => paySupplierId; set => Set(ref paySupplierId, value); }
    private string payAmount = "";
    public string PayAmount { get => payAmount; set => Set(ref payAmount, value ?? ""); }
    private string payNote = "";
    public string PayNote { get => payNote; set => Set(ref payNote, value ?? ""); }
    private string paySource = "bank";
    public string PaySource { get => paySource; set => Set(ref paySource, ExpenseSource.All.Contains(value ?? "") ? value : "bank"); }

    private async Task LoadSupplierPaymentsAsync()
    {
        // An invalid range stops the load, and the lists keep what they last showed.
        if (!TryRange(out var from, out var to)) return;
        await RunAsync(async () =>
        {
            lastBalances = await api.SupplierBalancesAsync();
            lastSupplierPayments = await api.SupplierPaymentsAsync(from, to);
        });
        // Runs even if the request failed, redrawing from the cached arrays.
        ShowSupplierPayments();
        // Keeps the chosen supplier if it is still owed money; otherwise it selects the first owed
        // supplier, or null.
        if (PaySupplierId is not { } supplier || OwedSuppliers.All(s => s.Id != supplier)) PaySupplierId = OwedSuppliers.FirstOrDefault()?.Id;
    }

    private void ShowSupplierPayments()
    {
        SupplierBalances.Clear();
        foreach (var b in lastBalances) SupplierBalances.Add(InventoryViewModel.SupplierBalanceRow(b));
        // The selection is saved and restored around rebuilding OwedSuppliers, so a rebuild such
        // as a language redraw does not itself lose it.
        var previous = PaySupplierId;
        OwedSuppliers.Clear();
        // Only suppliers with a positive balance can be chosen for payment.
        foreach (var b in lastBalances.Where(b => b.Balance > 0))
            OwedSuppliers.Add(new IdChoice(b.SupplierId, b.Name + " — " + AmountText.Of(b.Balance)));
        PaySupplierId = previous;
        SupplierPayments.Clear();
        foreach (var p in lastSupplierPayments)
            SupplierPayments.Add(new FigureRow(p.PaymentNo, $"{p.PaymentNo} · {SpecimensViewModel.Time(p.At)} · {p.SupplierName} · {Loc.Instance["ExpenseSource_" + p.Source]}" + (string.IsNullOrEmpty(p.Note) ? "" : " · " + p.Note) + " · " + p.PaidBy, AmountText.Of(p.Amount)));
    }

    private async Task PaySupplierAsync()
    {
        if (PaySupplierId is not { } supplier) { Say("supplier_not_found", true); return; }
        if (!AmountText.TryParse(PayAmount, out var amount) || !Money.IsAmount(amount)) { Say("amount_invalid", true); return; }
        var name = lastBalances.FirstOrDefault(b => b.SupplierId == supplier)?.Name ?? "";
        if (!Confirm(string.Format(Loc.Instance["ConfirmPaySupplier"], AmountText.Dinars(amount), name, Loc.Instance["ExpenseSource_" + PaySource]))) return;
        // The signature covers supplier, invariant-format amount and source but not the note.
        // While these stay the same, a retry after a failure reuses payKey; changing any of them
        // creates a new key.
        var signature = $"{supplier}|{amount.ToString(System.Globalization.CultureInfo.InvariantCulture)}|{PaySource}";
        if (payKey is null || paySignature != signature) { payKey = Guid.NewGuid(); paySignature = signature; }
        var key = payKey.Value;
        var note = PayNote.Trim();
        if (!await RunAsync(async () => await api.PaySupplierAsync(new(key, supplier, amount, PaySource,
                note.Length == 0 ? null : note)))) return;
        // The key is dropped only after a successful payment, so the next payment gets a fresh
        // one.
        payKey = null;
        paySignature = null;
        PayAmount = PayNote = "";
        await LoadSupplierPaymentsAsync();
        Say("SupplierPaid");
    }

    public ObservableCollection<FigureRow> Locks { get; } = [];

    private string lockMonth = "";
    public string LockMonth { get => lockMonth; set => Set(ref lockMonth, value ?? ""); }

    private async Task LoadPeriodsAsync()
    {
        await RunAsync(async () =>
        {
            Locks.Clear();
            foreach (var p in await api.PeriodsAsync())
                Locks.Add(new FigureRow(p.Month.ToString("yyyy-MM", System.Globalization.CultureInfo.InvariantCulture),
                    p.Month.ToString("yyyy-MM", System.Globalization.CultureInfo.InvariantCulture), p.By + " · " + SpecimensViewModel.Time(p.At)));
        });
        // An empty month defaults to the month before today; from January this is December of the
        // previous year.
        if (LockMonth.Length == 0)
            LockMonth = LabCalendar.Day(clock()).AddMonths(-1).ToString("yyyy-MM", System.Globalization.CultureInfo.InvariantCulture);
    }

    private async Task LockPeriodAsync()
    {
        // Viewing periods also works with the reports permission, so locking needs its own check.
        if (!CanClosePeriods) return;
        // Appending "-01" lets the yyyy-MM text be parsed as the first day of that month.
        if (!DateOnly.TryParseExact(PatientsViewModel.Digits(LockMonth.Trim()) + "-01", "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var month)) { Say("period_invalid", true); return; }
        if (!Confirm(string.Format(Loc.Instance["ConfirmLockPeriod"], month.ToString("yyyy-MM", System.Globalization.CultureInfo.InvariantCulture)))) return;
        if (!await RunAsync(async () => await api.LockPeriodAsync(new(month.Year, month.Month)), "PeriodLockedDone")) return;
        await LoadPeriodsAsync();
        Say("PeriodLockedDone");
    }

    /// <summary>
    /// Row titles are refreshed and every section is rebuilt from cached data, with no request. The
    /// report is skipped when none has been loaded.
    /// </summary>
    protected override void OnLanguageChanged()
    {
        foreach (var d in PendingDiscounts) d.Retitle();
        foreach (var r in PendingRefunds) r.Retitle();
        foreach (var s in Sources) s.Retitle();
        ShowExpenses();
        if (summary is not null) ShowSummary(summary, lastOwed, lastBoxes);
        ShowSupplierPayments();
    }

    /// <summary>
    /// Resets data, inputs, the supplier selection, the payment key and the date range, and leaves
    /// no section selected, so the next LoadAsync picks a section afresh. The permission predicate,
    /// Confirm, Source and PaySource are left as they are.
    /// </summary>
    public void Clear()
    {
        PendingDiscounts.Clear();
        PendingRefunds.Clear();
        Categories.Clear();
        Expenses.Clear();
        lastExpenses = [];
        Figures.Clear();
        DayRows.Clear();
        DepartmentRows.Clear();
        TestRows.Clear();
        TrialRows.Clear();
        OutstandingRows.Clear();
        SessionRows.Clear();
        Locks.Clear();
        summary = null;
        lastOwed = [];
        lastBoxes = [];
        DecisionNote = NewCategory = ExpenseAmount = ExpenseNote = LockMonth = PayAmount = PayNote = "";
        CategoryId = null;
        lastBalances = [];
        lastSupplierPayments = [];
        SupplierBalances.Clear();
        OwedSuppliers.Clear();
        SupplierPayments.Clear();
        PaySupplierId = null;
        payKey = null;
        paySignature = null;
        ResetDates();
        Section = "";
        Say(null);
        // These flags depend on the cleared summary and lists, so they are raised explicitly.
        OnPropertyChanged(nameof(HasSummary));
        OnPropertyChanged(nameof(NothingPending));
    }
}
