/*
 * Drives the orders page through three modes, list, new and detail, held in one string that the
 * IsList, IsNew and IsDetail flags compare against. The list comes from an order search. A new
 * order gathers a patient, a doctor, a priority, notes and the picker's tests and panels, and
 * BuildRequest turns them into a create request. Saving, opening, cancelling and adding all end in
 * ShowOrder, which fills the detail view and patches the matching list row. Cancels and additions
 * send the current order's Version and redisplay the order the server returns, and server calls
 * run through RunAsync.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Lab.Application;
using Lab.Application.Orders;
using Lab.Application.Patients;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;

namespace Lab.Desktop;

// Taking an order. An operator finds the patient, ticks tests and
// panels off the catalog, and saves the order.
//
// CANCELLING. A wrong entry is taken off the order. A whole order,
// or one test from it, may be cancelled while it is still active;
// the reason is required. An open order can be changed too, by adding
// tests; a cancelled one is read-only.
//
// SAVING. Every save sends a key made here: while the request stays
// the same the same key is sent again, so pressing Save twice does
// not file the order twice. The key is made fresh when the request
// changes and dropped once the order is saved.
public sealed class OrdersViewModel : PageModel
{
    private readonly LabApiClient api;

    /// <summary>
    /// Holds the ticked tests and panels, both for a new order and for additions to an open one; it
    /// is cleared after a successful save or add.
    /// </summary>
    public TestPicker Picker { get; } = new();

    public const int PatientListSize = 100;

    // The CREATE's key, and the request fingerprint it was made for.
    private Guid? pendingKey;
    private string? pendingRequest;

    /// <summary>
    /// Source for the latest debounce wait; the next keystroke or Clear cancels it.
    /// </summary>
    private CancellationTokenSource? typing;
    private PatientDto? chosenPatient;
    private DoctorChoice? doctor;
    private bool urgent;
    private OrderDto? current;
    private bool adding;
    private List<DepartmentDto> departments = new();
    /// <summary>
    /// Always one of "list", "new" or "detail"; the view flags compare against these exact strings.
    /// </summary>
    private string mode = "list";
    private string query = "";
    private string patientQuery = "";
    private string notes = "";
    private string cancelReason = "";

    public ObservableCollection<OrderSummaryRow> Rows { get; } = new();
    public ObservableCollection<PatientRow> PatientResults { get; } = new();
    public ObservableCollection<DoctorChoice> Doctors { get; } = new();
    public ObservableCollection<OrderItemRow> Items { get; } = new();

    /// <summary>
    /// How long SearchSoonAsync waits after the last change to PatientQuery before it searches.
    /// </summary>
    public TimeSpan TypingPause { get; set; } = TimeSpan.FromMilliseconds(350);

    public OrdersViewModel(LabApiClient api)
    {
        this.api = api;

        Search       = new Command(async _ => await SearchAsync());
        New          = new Command(async _ => await StartNewAsync(null));
        Open         = new Command(
            async p => { if (p is OrderSummaryRow r) await OpenAsync(r.Dto.Id); });

        FindPatient  = new Command(async _ => await FindPatientAsync());
        // Once a patient is picked, typed text stops refreshing the results, because
        // SearchSoonAsync searches only while no patient is chosen.
        PickPatient  = new Command(p => { if (p is PatientRow r) ChosenPatient = r.Dto; });
        // In new mode, setting null makes the ChosenPatient setter rerun a quiet patient search at
        // once.
        ChangePatient = new Command(_ => ChosenPatient = null);
        ShowAllPatients = new Command(_ =>
        {
            // Writes the backing field directly so the PatientQuery setter does not also start a
            // debounced search. The search that follows is not quiet, so it reports when no
            // patients come back for the empty query.
            patientQuery = "";
            OnPropertyChanged(nameof(PatientQuery));
            _ = SearchPatientsAsync(quiet: false);
        });
        SaveOrder    = new Command(async _ => await SaveOrderAsync());

        BackToList   = new Command(async _ =>
        {
            Mode = "list";
            Say(null);
            await SearchAsync();
        });
        CancelOrder  = new Command(async _ => await CancelOrderAsync());
        DeleteOrder  = new Command(async _ => await DeleteOrderAsync());
        CancelItem   = new Command(async p => { if (p is OrderItemRow r) await CancelItemAsync(r); });
        StartAdd     = new Command(async _ => await StartAddAsync());
        AddChosen    = new Command(async _ => await AddChosenAsync());
        // Leaves add mode without any server call and drops whatever was ticked.
        StopAdd      = new Command(_ => { Adding = false; Picker.Clear(); Say(null); });

        CollectSpecimens = new Command(_ =>
        {
            // Only raises CollectRequested; a listener does the collecting. The flag is checked
            // again at the moment of the press.
            if (current != null && CanCollectCurrent)
                CollectRequested?.Invoke(current.Id);
        });
    }

    // Whether collecting specimens may be pressed.
    private bool canCollect;
    public bool CanCollect
    {
        get => canCollect;
        // Set from outside. CanCollectCurrent also needs an open order that is not cancelled, so
        // it is re-announced too.
        set { if (Set(ref canCollect, value)) OnPropertyChanged(nameof(CanCollectCurrent)); }
    }

    public bool CanCollectCurrent => canCollect && current != null && !IsCurrentCancelled;

    public ICommand CollectSpecimens { get; }

    // Raised with the order's id when its specimens are to be collected.
    public event Action<Guid>? CollectRequested;

    private bool canWrite;
    public bool CanWrite
    {
        get => canWrite;
        // Set from outside; ReadOnly and CanChange are derived from it. Item rows take CanWrite as
        // it stands when ShowOrder builds them.
        set { if (Set(ref canWrite, value)) { OnPropertyChanged(nameof(ReadOnly)); OnPropertyChanged(nameof(CanChange)); } }
    }

    public bool ReadOnly => !canWrite;

    public ICommand Search { get; }
    public ICommand New { get; }
    public ICommand Open { get; }
    public ICommand FindPatient { get; }
    public ICommand PickPatient { get; }
    public ICommand ChangePatient { get; }
    public ICommand SaveOrder { get; }
    public ICommand BackToList { get; }
    public ICommand DeleteOrder { get; }

    /// <summary>
    /// Optional; while it is null the delete command does nothing.
    /// </summary>
    public OwnerDeleter? Deleter { get; set; }

    private async Task DeleteOrderAsync()
    {
        if (Busy || Deleter == null || current is not { } order)
            return;

        // The caption is the order number and patient name. A null result returns with no message,
        // and the screen stays as it is.
        var result = await Deleter.DeleteAsync("order", order.Id, order.OrderNo + " — " + order.PatientName);
        if (result is not { } outcome)
            return;

        // When the outcome's Changed field is set, the screen returns to a refreshed list. The
        // message is shown in either case.
        if (outcome.Changed)
        {
            Mode = "list";
            await SearchAsync();
        }

        SayText(outcome.Message, outcome.IsError);
    }

    public ICommand CancelOrder { get; }
    public ICommand CancelItem { get; }
    public ICommand StartAdd { get; }
    public ICommand AddChosen { get; }
    public ICommand StopAdd { get; }

    public string Mode
    {
        get => mode;
        private set
        {
            if (Set(ref mode, value))
            {
                OnPropertyChanged(nameof(IsList));
                OnPropertyChanged(nameof(IsNew));
                OnPropertyChanged(nameof(IsDetail));
            }
        }
    }

    public bool IsList => mode == "list";
    public bool IsNew => mode == "new";
    public bool IsDetail => mode == "detail";

    // True once a search has run and returned nothing, so the list says
    // so instead of sitting blank.
    private bool searched;
    public bool NothingFound => searched && Rows.Count == 0;

    public string Query
    {
        get => query;
        set => Set(ref query, value);
    }

    public Task LoadAsync()
    {
        Mode = "list";
        return SearchAsync();
    }

    /// <summary>
    /// Replaces Rows with what the API returns for Query, passing null and 50 as the other
    /// arguments. NothingFound is announced by hand because a change to Rows does not raise it.
    /// </summary>
    private Task SearchAsync() =>
        RunAsync(async () =>
        {
            var found = await api.SearchOrdersAsync(Query, null, 50);
            Rows.Clear();
            foreach (var d in found)
                Rows.Add(new OrderSummaryRow(d));
            searched = true;
            OnPropertyChanged(nameof(NothingFound));
        });

    public string PatientQuery
    {
        get => patientQuery;
        set
        {
            // Null becomes empty. Only a real change starts the debounced search, so assigning the
            // same text again does nothing.
            if (Set(ref patientQuery, value ?? ""))
                _ = SearchSoonAsync();
        }
    }

    // Searches once the operator pauses typing; a newer keystroke
    // cancels the wait.
    private async Task SearchSoonAsync()
    {
        // Cancelling the previous source ends its pending delay with TaskCanceledException, so
        // only the wait from the latest keystroke runs to the end.
        typing?.Cancel();
        // mine keeps this call's own source, because typing may be replaced by a later keystroke
        // while this call waits.
        var mine = typing = new CancellationTokenSource();
        try
        {
            await Task.Delay(TypingPause, mine.Token);
        }
        catch (TaskCanceledException)
        {
            return;
        }

        // If a patient was chosen during the pause, the search is skipped.
        if (ChosenPatient == null)
            await SearchPatientsAsync(quiet: true);
    }

    public ICommand ShowAllPatients { get; }

    public PatientDto? ChosenPatient
    {
        get => chosenPatient;
        set
        {
            if (!Set(ref chosenPatient, value))
                return;

            OnPropertyChanged(nameof(HasPatient));
            OnPropertyChanged(nameof(NoPatient));
            OnPropertyChanged(nameof(ChosenPatientText));

            if (value == null && Mode == "new")
                _ = SearchPatientsAsync(quiet: true);
        }
    }

    public bool HasPatient => chosenPatient != null;
    public bool NoPatient => chosenPatient == null;

    /// <summary>
    /// Reads as number — name — sex and age, with the last two formatted by PatientsViewModel.
    /// </summary>
    public string ChosenPatientText =>
        chosenPatient != null
            ? $"{chosenPatient.PatientNo} — {chosenPatient.FullName} — {PatientsViewModel.SexText(chosenPatient.Sex)} {PatientsViewModel.AgeText(chosenPatient.AgeNow, chosenPatient.AgeNowUnit)}"
            : "";

    public DoctorChoice? Doctor
    {
        get => doctor;
        set => Set(ref doctor, value);
    }

    public bool Urgent
    {
        get => urgent;
        set { if (Set(ref urgent, value)) OnPropertyChanged(nameof(Routine)); }
    }

    public bool Routine
    {
        // The inverse of Urgent; writing either one announces both.
        get => !urgent;
        set => Urgent = !value;
    }

    public string Notes
    {
        get => notes;
        set => Set(ref notes, value);
    }

    // Makes a new order, optionally for a patient already chosen.
    public async Task StartNewAsync(PatientDto? patient)
    {
        if (!CanWrite)
            return;

        Say(null);
        ChosenPatient = patient;
        // Written directly so no debounced search starts; the search at the end of this method
        // handles the list.
        patientQuery = "";
        OnPropertyChanged(nameof(PatientQuery));
        PatientResults.Clear();
        Doctor = null;
        Urgent = false;
        Notes = "";
        // Drops any key left from an earlier unsaved order, so the first save of this one gets a
        // fresh key.
        pendingKey = null;
        pendingRequest = null;
        Picker.Clear();
        Mode = "new";

        // Loads the catalog, departments and doctors one after another. The departments are kept
        // in the field for later Picker.Load calls.
        await RunAsync(async () =>
        {
            var catalog = await api.CatalogAsync();
            departments = await api.DepartmentsAsync();
            var doctors = await api.DoctorsAsync("", false);

            Doctors.Clear();
            // The first choice has a null id and means no doctor. It is preselected, so a new
            // order starts with no doctor.
            Doctors.Add(new DoctorChoice(null, Loc.Instance["NoDoctor"]));
            // Only active doctors are listed, each shown as the name plus the specialty when there
            // is one.
            foreach (var d in doctors.Where(d => d.IsActive))
                Doctors.Add(new DoctorChoice(d.Id, d.Name + (d.Specialty != null ? " — " + d.Specialty : "")));
            Doctor = Doctors[0];

            Picker.Load(catalog, departments, null);
        });

        // When a patient is passed in, the initial search is skipped.
        if (ChosenPatient == null)
            await SearchPatientsAsync(quiet: true);
    }

    private Task FindPatientAsync() => SearchPatientsAsync(quiet: false);

    private async Task SearchPatientsAsync(bool quiet)
    {
        // The text is trimmed and then run through PatientsViewModel.Digits. The same transform is
        // recomputed after the await to notice a newer query.
        var query = PatientsViewModel.Digits(PatientQuery.Trim());
        List<PatientDto>? found = null;

        // If the call does not complete, found stays null, and the check below leaves the list
        // untouched.
        await RunAsync(async () => found = await api.SearchPatientsAsync(query, PatientListSize));

        // A newer query has been typed meanwhile; its own search will fill the list.
        if (found == null || query != PatientsViewModel.Digits(PatientQuery.Trim()))
            return;

        PatientResults.Clear();
        foreach (var p in found)
            PatientResults.Add(new PatientRow(p));

        // With no results, a quiet search with an empty query says nothing, while an explicit
        // search or any typed text reports NoPatientsFound. For example, opening a new order with
        // no patients on file shows no message, but pressing Show all does.
        if (found.Count == 0)
        {
            if (!quiet || query.Length > 0)
                Say("NoPatientsFound", error: true);
        }
        else
        {
            // Clears any earlier message, such as a previous NoPatientsFound.
            Say(null);
        }
    }

    // The request to send, or the reason it cannot be sent. The key is
    // tied to the request's fingerprint: the same request goes out under
    // the same key, a different one gets a new key.
    public (CreateOrderRequest? Request, string? Problem) BuildRequest()
    {
        // Problems come back as message keys, checked in order: no patient first, then no tests or
        // panels.
        if (ChosenPatient == null)
            return (null, "ChoosePatient");

        var tests = Picker.TestIds;
        var panels = Picker.PanelIds;
        if (tests.Length == 0 && panels.Length == 0)
            return (null, "order_no_tests");

        var priority = Urgent ? "urgent" : "routine";
        // Blank notes become null and the rest are trimmed, so notes that differ only in
        // surrounding spaces give the same fingerprint.
        var note = string.IsNullOrWhiteSpace(Notes) ? null : Notes.Trim();

        // Ids are sorted, so ticking A then B gives the same fingerprint as B then A, and the key
        // is reused. A null doctor or note joins as an empty field.
        var fingerprint = string.Join("|",
            ChosenPatient.Id,
            Doctor?.Id,
            priority,
            note,
            string.Join(",", tests.Order()),
            string.Join(",", panels.Order()));

        if (pendingKey == null || pendingRequest != fingerprint)
        {
            pendingKey = Guid.NewGuid();
            pendingRequest = fingerprint;
        }

        // The request carries tests and panels in picker order; only the fingerprint uses sorted
        // copies.
        return (new CreateOrderRequest(pendingKey.Value, ChosenPatient.Id, Doctor?.Id, priority, note, tests, panels), null);
    }

    private async Task SaveOrderAsync()
    {
        if (!CanWrite)
            return;

        var (request, problem) = BuildRequest();
        if (request == null)
        {
            Say(problem, error: true);
            return;
        }

        OrderDto? saved = null;
        // On failure the key and fingerprint are kept, so pressing Save again with the same
        // request resends the same key.
        if (!await RunAsync(async () => saved = await api.CreateOrderAsync(request)))
            return;

        pendingKey = null;
        pendingRequest = null;
        Picker.Clear();
        // ShowOrder switches to the detail view and puts the new order at the top of the list.
        ShowOrder(saved!);
        Say("OrderSaved");
    }

    public OrderDto? Current
    {
        get => current;
        private set
        {
            // Announces every derived text even when the same order is assigned again;
            // ShowOrderKeepingMode relies on this to refresh texts after a language change.
            Set(ref current, value);
            foreach (var name in new[]
                     {
                         nameof(CurrentPatientText), nameof(CurrentPriorityText), nameof(CurrentStatusText),
                         nameof(CurrentTotalText), nameof(CurrentCreatedText), nameof(IsCurrentCancelled),
                         nameof(CanChange), nameof(CurrentHasUnpriced), nameof(CurrentDoctorText),
                         nameof(CanCollectCurrent)
                     })
                OnPropertyChanged(name);
        }
    }

    public string CurrentPatientText =>
        current != null ? current.PatientNo + " — " + current.PatientName : "";

    /// <summary>
    /// Shows a dash when the order has no doctor.
    /// </summary>
    public string CurrentDoctorText => current?.DoctorName ?? "—";

    public string CurrentPriorityText =>
        current != null ? PriorityText(current.Priority) : "";

    /// <summary>
    /// The status text is followed by the cancel reason when the order has one.
    /// </summary>
    public string CurrentStatusText =>
        current != null
            ? StatusText(current.Status) + (current.CancelReason is { } reason ? " — " + reason : "")
            : "";

    public string CurrentTotalText =>
        current != null ? Money.Text(current.Total) : "";

    public bool CurrentHasUnpriced => current?.HasUnpriced ?? false;

    public string CurrentCreatedText =>
        current != null
            ? current.CreatedAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)
              + (current.CreatedBy is { } by ? " — " + by : "")
            : "";

    /// <summary>
    /// Only the exact status "cancelled" counts; any other value is treated as not cancelled.
    /// </summary>
    public bool IsCurrentCancelled => current?.Status == "cancelled";

    public bool CanChange => canWrite && current != null && !IsCurrentCancelled;

    public string CancelReason
    {
        get => cancelReason;
        set => Set(ref cancelReason, value);
    }

    public bool Adding
    {
        get => adding;
        private set => Set(ref adding, value);
    }

    private Task OpenAsync(Guid id) =>
        RunAsync(async () =>
        {
            ShowOrder(await api.OrderAsync(id));
        });

    private void ShowOrder(OrderDto order)
    {
        Current = order;
        Items.Clear();

        // Rows are built with true only when the order is "active" and writing is allowed.
        // CancelItemAsync also checks each row's own CanCancel.
        var open = order.Status == "active";
        foreach (var i in order.Items)
            Items.Add(new OrderItemRow(i, open && CanWrite));

        // Reset so that a reason typed for one cancel is not carried over to the next order shown.
        CancelReason = "";
        Adding = false;
        Mode = "detail";

        // Keep the list's row for this order in step with what is now on
        // screen, rather than waiting until the list is next filled.
        var at = Rows.ToList().FindIndex(r => r.Dto.Id == order.Id);
        // The count includes only items with status "ordered". For example, an order with three
        // items, one of them cancelled, counts 2.
        var changed = new OrderSummaryRow(new OrderSummaryDto(
            order.Id,
            order.OrderNo,
            order.PatientNo,
            order.PatientName,
            order.Priority,
            order.Status,
            order.Items.Count(i => i.Status == "ordered"),
            order.Total,
            order.HasUnpriced,
            order.CreatedAt));

        // An order that is not in the current list, such as one just saved, goes to the top.
        if (at >= 0) Rows[at] = changed;
        else Rows.Insert(0, changed);

        // The list now holds at least this row, so NothingFound turns false.
        searched = true;
        OnPropertyChanged(nameof(NothingFound));
    }

    // Cancels the whole order.
    private async Task CancelOrderAsync()
    {
        if (!CanChange || current is null)
            return;

        // The trimmed reason must be at least three characters long: "ab" is refused and "abc"
        // passes.
        if (CancelReason.Trim().Length < 3)
        {
            Say("reason_required", error: true);
            return;
        }

        // Sends the Version last received with the order on screen.
        var request = new CancelRequest(CancelReason.Trim(), current.Version);

        OrderDto? done = null;
        if (await RunAsync(async () => done = await api.CancelOrderAsync(current.Id, request)))
        {
            // Redisplaying the returned order also clears the reason box.
            ShowOrder(done!);
            Say("Saved");
        }
    }

    // Cancels one test from the open order. The controls are off for
    // anything that can no longer be cancelled; the server owns that decision.
    private async Task CancelItemAsync(OrderItemRow row)
    {
        if (!CanChange || current is null || !row.CanCancel)
            return;

        if (CancelReason.Trim().Length < 3)
        {
            Say("reason_required", error: true);
            return;
        }

        var request = new CancelRequest(CancelReason.Trim(), current.Version);

        OrderDto? done = null;
        // The whole order comes back and is redisplayed, not only the cancelled item.
        if (await RunAsync(async () => done = await api.CancelOrderItemAsync(current.Id, row.Dto.Id, request)))
        {
            ShowOrder(done!);
            Say("Saved");
        }
    }

    // Adds tests to the open order: opens the catalog greyed out where
    // the test is already in it.
    private async Task StartAddAsync()
    {
        if (!CanChange || current is null)
            return;

        // Greys out only the tests this order still carries as
        // ORDERED: one that was cancelled must be offered again.
        var existing = current.Items
            .Where(i => i.Status == "ordered")
            .Select(i => i.TestId)
            .ToList();

        // Adding turns on only after the catalog and departments have loaded; on failure the
        // detail view stays as it was.
        if (await RunAsync(async () =>
            {
                var catalog = await api.CatalogAsync();
                departments = await api.DepartmentsAsync();
                // The existing list marks tests as already present, where StartNewAsync passes
                // null.
                Picker.Load(catalog, departments, existing);
            }))
        {
            Adding = true;
        }
    }

    private async Task AddChosenAsync()
    {
        if (!CanChange || current is null)
            return;

        // Uses the same empty check and message key as BuildRequest.
        if (Picker.TestIds.Length == 0 && Picker.PanelIds.Length == 0)
        {
            Say("order_no_tests", error: true);
            return;
        }

        var request = new AddOrderItemsRequest(Picker.TestIds, Picker.PanelIds, current.Version);

        OrderDto? done = null;
        if (await RunAsync(async () => done = await api.AddOrderItemsAsync(current.Id, request)))
        {
            // The picker is cleared only on success, so a failed add keeps the ticks for another
            // try.
            Picker.Clear();
            ShowOrder(done!);
            Say("Saved");
        }
    }

    // Forgets everything on screen, e.g. when the operator signs out.
    public void Clear()
    {
        Rows.Clear();
        Query = "";
        searched = false;
        OnPropertyChanged(nameof(NothingFound));

        PatientResults.Clear();
        // Stops a pending debounced search so it cannot refill the results after they are cleared.
        typing?.Cancel();
        // Fields are written directly and announced by hand, so the ChosenPatient setter does not
        // start its own patient search.
        chosenPatient = null;
        patientQuery = "";
        OnPropertyChanged(nameof(ChosenPatient));
        OnPropertyChanged(nameof(HasPatient));
        OnPropertyChanged(nameof(NoPatient));
        OnPropertyChanged(nameof(ChosenPatientText));
        OnPropertyChanged(nameof(PatientQuery));

        Doctors.Clear();
        Notes = "";
        Picker.Clear();
        Current = null;
        Items.Clear();
        CancelReason = "";
        Adding = false;
        pendingKey = null;
        pendingRequest = null;
        Mode = "list";
        Say(null);
    }

    protected override void OnLanguageChanged()
    {
        // Rows keep their data and rebuild only their translated text.
        foreach (var row in Rows)
            row.Retitle();
        foreach (var row in PatientResults)
            row.Retitle();
        Picker.Retitle();

        // The open order is redrawn without ShowOrder, so the mode, add state, reason box and list
        // rows are left alone.
        if (current != null)
            ShowOrderKeepingMode();

        OnPropertyChanged(nameof(ChosenPatientText));
    }

    private void ShowOrderKeepingMode()
    {
        var keptMode = Mode;
        var keptAdding = Adding;

        // Assigning the same order again re-announces its display texts through the Current
        // setter, and the item rows are rebuilt from the same data.
        Current = current;
        Items.Clear();
        foreach (var i in current!.Items)
            Items.Add(new OrderItemRow(i, current.Status == "active" && CanWrite));

        Mode = keptMode;
        Adding = keptAdding;
    }

    public static string PriorityText(string priority) =>
        Loc.Instance[priority == "urgent" ? "PriorityUrgent" : "PriorityRoutine"];

    public static string StatusText(string status) =>
        Loc.Instance[status == "cancelled" ? "StatusCancelled" : "StatusActive"];
}
