using System.IO;
using Lab.Application.Finance;
using Lab.Application.Laboratory;
using Lab.Application.Orders;
using Lab.Application.Patients;
using Lab.Application.Reports;
using Lab.Application.Specimens;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;
using Lab.Domain;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Printing;
using System.Windows.Input;

namespace Lab.Desktop;

// The desk. A visit first registers the patient if they are new. It then creates
// the order and takes its specimens. After that it opens the cash session when
// none is open, finds the order's invoice and pays its balance. The receipt is
// printed last.

/// <summary>The desk: register the patient, name their tests, take payment, print.</summary>
public sealed class VisitViewModel : PageModel
{
    private readonly LabApiClient api;
    private readonly IReceiptPrinter printer;
    private readonly Func<string> paper;

    public VisitViewModel(LabApiClient api, IReceiptPrinter printer, Func<string> paper)
    {
        this.api = api;
        this.printer = printer;
        this.paper = paper;

        FindPatient = new Command(async _ => await FindPatientAsync());
        PickPatient = new Command(p =>
        {
            if (p is PatientRow row)
                Choose(row.Dto);
        });
        // Once an order exists it belongs to this patient, so the patient can only be changed
        // before the order is created.
        ChangePatient = new Command(_ =>
        {
            if (order is null)
                Choose(null);
        });
        Save = new Command(async _ => await SaveAsync(false));
        RegisterAnyway = new Command(async _ => await SaveAsync(true));
        NewVisit = new Command(async _ => await StartAsync());
        PrintAgain = new Command(async _ => await PrintReceiptAsync(true));
        DeleteVisit = new Command(async _ => await DeleteVisitAsync());
    }

    public Func<string, bool> Confirm { get; set; } = _ => false;

    public TestPicker Picker { get; } = new();

    // -- the patient ---------------------------------------------------------
    private string patientQuery = "";

    public string PatientQuery
    {
        get => patientQuery;
        set => Set(ref patientQuery, value ?? "");
    }

    public ObservableCollection<PatientRow> PatientResults { get; } = [];
    public ObservableCollection<PatientRow> Candidates { get; } = [];

    public bool HasCandidates => Candidates.Count > 0;

    private string fullName = "";
    private string age = "";
    private string ageUnit = "y";
    private string sex = "";
    private string phone = "";

    private PatientDto? patient;

    /// <summary>The chosen patient, or null for a new one being filled in below.</summary>
    public PatientDto? ChosenPatient => patient;

    public bool HasPatient => patient is not null;
    public bool NoPatient => patient is null;

    /// <summary>The chosen patient as one line of text, for the panel that shows it.</summary>
    public string PatientText => patient is null ? "" : $"{patient.PatientNo} — {patient.FullName}";

    public string FullName { get => fullName; set => Set(ref fullName, value ?? ""); }
    public string Age { get => age; set => Set(ref age, value ?? ""); }

    /// <summary>y / m / d.</summary>
    public string AgeUnit { get => ageUnit; set => Set(ref ageUnit, value ?? "y"); }

    public string Sex { get => sex; set => Set(ref sex, value ?? ""); }
    public string Phone { get => phone; set => Set(ref phone, value ?? ""); }

    // -- the money -----------------------------------------------------------
    private bool paid = true;

    /// <summary>Whether the signed-in user may take payment at the desk.</summary>
    public bool CanPay { get; set; }

    // One key to register and one key to pay. Both are fresh for each new visit, so a
    // retry sends the same key again and never doubles.
    private Guid orderKey = Guid.NewGuid();
    private Guid payKey = Guid.NewGuid();

    public bool Paid { get => paid; set => Set(ref paid, value); }

    // -- what was done -------------------------------------------------------
    private string doneText = "";

    /// <summary>The last visit's words; empty while entering.</summary>
    public string DoneText
    {
        get => doneText;
        private set
        {
            // IsDone and NotDone come from doneText, so they are raised only when Set reports a
            // change.
            if (Set(ref doneText, value))
            {
                OnPropertyChanged(nameof(IsDone));
                OnPropertyChanged(nameof(NotDone));
            }
        }
    }

    public bool NotDone => doneText.Length == 0;
    public bool IsDone => doneText.Length > 0;

    public bool HasReceipt => receipt is not null;

    /// <summary>No order yet means "Register" reads Register and the basket is open.</summary>
    public bool Editing => order is null;

    // -- the last visit, for printing again ----------------------------------
    private OrderDto? order;
    private bool specimensTaken;
    private ReceiptDto? receipt;
    private LaboratoryDto? laboratory;

    // -- commands ------------------------------------------------------------
    public ICommand FindPatient { get; }
    public ICommand PickPatient { get; }
    public ICommand ChangePatient { get; }
    public ICommand Save { get; }
    public ICommand RegisterAnyway { get; }
    public ICommand NewVisit { get; }
    public ICommand PrintAgain { get; }

    // The visit is its order. Deleting the visit deletes that order, and the
    // confirm names the order and the patient.
    public ICommand DeleteVisit { get; }

    public OwnerDeleter? Deleter { get; set; }

    private async Task DeleteVisitAsync()
    {
        // Does nothing while busy, when no deleter is set, or before an order exists.
        if (Busy || Deleter is not { } d || order is not { } o)
            return;
        var result = await d.DeleteAsync("order", o.Id, $"{o.OrderNo} — {o.PatientName}");
        if (result is not { } r)
            return;
        // The visit is reset before the message is shown, because StartAsync clears the message.
        if (r.Changed)
            await StartAsync();
        SayText(r.Message, r.IsError);
    }

    // ------------------------------------------------------------------ life

    /// <summary>
    /// The page came on while it had a finished visit or none: a new patient, and the
    /// previous result is no longer on the screen. Open once mid-entry and keep it.
    /// </summary>
    public Task OpenAsync() => order is null || IsDone ? StartAsync() : Task.CompletedTask;

    /// <summary>A new patient, a new register pair, the catalogue loaded.</summary>
    public async Task StartAsync()
    {
        // Every step marker is cleared here: patient, order, specimensTaken and receipt. Fresh
        // keys mean the next visit cannot reuse this one's register or payment.
        Say(null, false);
        Choose(null);
        FullName = Age = Sex = Phone = "";
        AgeUnit = "y";
        PatientQuery = "";
        PatientResults.Clear();
        ClearCandidates();
        Paid = true;
        order = null;
        orderKey = Guid.NewGuid();
        payKey = Guid.NewGuid();
        specimensTaken = false;
        receipt = null;
        DoneText = "";
        Picker.Clear();
        // Raised after order and receipt are cleared, so Editing and HasReceipt read the new
        // state.
        Refresh();
        await RunAsync(async () =>
        {
            var catalog = await api.CatalogAsync();
            var departments = await api.DepartmentsAsync();
            Picker.Load(catalog, departments, null);
        });
    }

    private void Choose(PatientDto? p)
    {
        patient = p;
        OnPropertyChanged(nameof(ChosenPatient));
        OnPropertyChanged(nameof(HasPatient));
        OnPropertyChanged(nameof(NoPatient));
        OnPropertyChanged(nameof(PatientText));
        ClearCandidates();
    }

    private void ClearCandidates()
    {
        Candidates.Clear();
        OnPropertyChanged(nameof(HasCandidates));
    }

    private void Refresh()
    {
        OnPropertyChanged(nameof(HasReceipt));
        OnPropertyChanged(nameof(Editing));
    }

    // -------------------------------------------------------------- patient

    private async Task FindPatientAsync()
    {
        // An empty query after normalising makes no search and leaves the earlier results on
        // screen.
        var q = PatientsViewModel.Digits(PatientQuery.Trim());
        if (q.Length == 0)
            return;

        List<PatientDto>? found = null;
        // On failure the earlier results stay. After success, found is set.
        if (!await RunAsync(async () => found = await api.SearchPatientsAsync(q, 30)))
            return;

        PatientResults.Clear();
        foreach (var p in found!)
            PatientResults.Add(new(p));
        if (found!.Count == 0)
            Say("NoPatientsFound", true);
    }

    /// <summary>
    /// The request for a new patient, or the reason there cannot be one. An empty sex
    /// is allowed.
    /// </summary>
    public (SavePatientRequest? Request, string? ErrorKey) NewPatientRequest(bool confirmedNotDuplicate)
    {
        // The name is trimmed first, so " A " counts as one character and is refused.
        if (FullName.Trim().Length < 2)
            return (null, "patient_name_required");
        var ageText = PatientsViewModel.Digits(Age.Trim());
        if (ageText.Length == 0)
            return (null, "birth_or_age_required");
        // NumberStyles.None allows no sign or spaces. An age too large for an int, such as
        // 99999999999, fails here as age_invalid.
        if (!int.TryParse(ageText, NumberStyles.None, CultureInfo.InvariantCulture, out var age))
            return (null, "age_invalid");
        if (!Lab.Domain.Sex.All.Contains(Sex))
            return (null, "sex_invalid");

        // A blank phone is sent as null. Only age is sent, never a date of birth.
        var phoneValue = Phone.Trim();
        return (new(
            FullName: FullName.Trim(),
            BirthDate: null,
            AgeValue: age,
            AgeUnit: AgeUnit,
            Sex: Sex,
            Phone: phoneValue.Length == 0 ? null : phoneValue,
            Address: null,
            Notes: null,
            ConfirmedNotDuplicate: confirmedNotDuplicate), null);
    }

    // ---------------------------------------------------------------- visit

    private async Task SaveAsync(bool confirmedNotDuplicate)
    {
        // Save can be pressed again after a failure. Each step records its result (patient, order,
        // specimensTaken, receipt), so a retry resumes at the step that failed. A finished visit
        // is never saved twice.
        if (Busy || IsDone)
            return;
        // Tests are required only before the order exists. A retry after the order was made skips
        // this check.
        if (order is null && Picker.TestIds.Length == 0 && Picker.PanelIds.Length == 0)
        {
            Say("order_no_tests", true);
            return;
        }

        if (patient is null)
        {
            var (request, error) = NewPatientRequest(confirmedNotDuplicate);
            if (request is null)
            {
                Say(error, true);
                return;
            }

            PatientSaveOutcome? outcome = null;
            if (!await RunAsync(async () => outcome = await api.SavePatientAsync(null, request)))
                return;

            // No saved patient means possible duplicates were returned. The user either picks one,
            // or registers anyway, which resends with confirmedNotDuplicate set.
            if (outcome!.Saved is null)
            {
                ClearCandidates();
                foreach (var p in outcome.Candidates)
                    Candidates.Add(new(p));
                OnPropertyChanged(nameof(HasCandidates));
                Say("VisitPossibleDuplicate", true);
                return;
            }
            Choose(outcome.Saved);
        }

        if (order is null)
        {
            // patient is set here, either chosen or just saved. orderKey is reused on every retry
            // of this visit.
            var request = new CreateOrderRequest(orderKey, patient!.Id, null, "routine", null, Picker.TestIds, Picker.PanelIds);
            OrderDto? made = null;
            if (!await RunAsync(async () => made = await api.CreateOrderAsync(request)))
                return;
            // order is set only after success. Refresh then turns Editing off, which locks the
            // basket and ChangePatient.
            order = made;
            Refresh();
        }

        if (!specimensTaken)
        {
            var id = order!.Id;
            if (!await RunAsync(async () => await api.TakeAllSpecimensAsync(id)))
                return;
            specimensTaken = true;
        }

        string? moneyNote = null;
        // A visit that already has a receipt is not paid again. A missing permission or unpriced
        // tests leave a note but still finish the visit. A zero total pays nothing.
        if (Paid && receipt is null)
        {
            if (!CanPay)
                moneyNote = "VisitNoPayPermission";
            else if (order!.HasUnpriced)
                moneyNote = "VisitUnpriced";
            else if (order.Total > 0m && !await PayAsync())
                return;
        }

        // DoneText is set only after every step succeeded. From then on IsDone blocks Save.
        DoneText = string.Format(Loc.Instance["VisitDone"], order!.OrderNo, patient!.FullName);
        Say(moneyNote, moneyNote is not null);
        // Only a payment made in this visit prints automatically.
        if (receipt is not null)
            await PrintReceiptAsync(false);
    }

    // Opens an empty cash session when none is open, finds the order's invoice and
    // pays what is still owed on it.
    private async Task<bool> PayAsync()
    {
        // The order and key are read before the await, so the whole payment uses one order and
        // this visit's payKey.
        var current = order!;
        var key = payKey;
        return await RunAsync(async () =>
        {
            var cash = await api.CashAsync();
            // A cash session is opened with a zero amount when none is open.
            if (cash.Session is null)
                await api.OpenCashAsync(new OpenCashRequest(0m));

            var rows = await api.InvoicesAsync(current.OrderNo, false, 5);
            // Only an invoice whose number equals the order number is accepted, out of up to 5
            // search rows.
            var row = rows.FirstOrDefault(i => i.InvoiceNo == current.OrderNo)
                ?? throw new ApiException("invoice_not_found", 404, null);
            var invoice = await api.InvoiceAsync(row.Id);
            // Nothing owed means no payment and no receipt, yet PayAsync still reports success.
            if (invoice.Balance <= 0m)
                return;

            // Pays the whole balance, sending the Version read just above.
            receipt = await api.PayAsync(invoice.Id, new PayRequest(key, invoice.Balance, invoice.Version));
            // Laboratory details are fetched once and reused for later receipts.
            laboratory ??= await api.LaboratoryAsync();
            Refresh();
        });
    }

    private async Task PrintReceiptAsync(bool again)
    {
        if (receipt is null)
            return;

        bool printed;
        try
        {
            printed = printer.Print(
                Receipts.From(receipt, laboratory, k => Loc.Instance[k], Loc.Instance.Language, receipt.PrintCount > 0),
                paper(),
                "ElraVan Lab — " + receipt.ReceiptNo);
        }
        catch (Exception e) when (e is InvalidOperationException or PrintSystemException or IOException)
        {
            Say("ReceiptPrintFailed", true);
            return;
        }
        if (!printed)
            return;

        // The printed receipt is kept aside. The local count changes only after the server records
        // the print.
        var shown = receipt;
        var count = 0;
        if (await RunAsync(async () => count = await api.ReceiptPrintedAsync(shown.PaymentId), again ? "ReceiptReprinted" : "ReceiptPrinted"))
            receipt = shown with { PrintCount = count };
    }

    protected override void OnLanguageChanged()
    {
        Picker.Retitle();
        foreach (var row in PatientResults)
            row.Retitle();
        // Rebuilt in the new language only for a finished visit.
        if (order is not null && patient is not null && IsDone)
            DoneText = string.Format(Loc.Instance["VisitDone"], order.OrderNo, patient.FullName);
    }
}
