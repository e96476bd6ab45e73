/*
 * Runs the specimen pages (a list of pending orders and recent specimens, one order's collection,
 * and one specimen's detail), switching between them through Mode. Each command calls an async
 * method that fetches through LabApiClient inside RunAsync and acts on the result only when that
 * returns true. Opening an order builds its CollectGroups; collecting, receiving, rejecting,
 * re-collecting and printing each replace Current with the specimen the server returns and redraw
 * the detail page. CanWrite, the collection and the current specimen drive the enabled states, and
 * a language change retitles every row already on screen.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using Lab.Application.Specimens;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;
using Lab.Domain;

namespace Lab.Desktop;

/// <summary>Specimen collection and tracking.</summary>
public sealed class SpecimensViewModel : PageModel
{
    private readonly LabApiClient api;
    private readonly ILabelPrinter printer;
    /// <summary>
    /// Called with the normalized paper each time Paper really changes, so the choice outlives this
    /// page.
    /// </summary>
    private readonly Action<string> savePaper;
    /// <summary>The same key for every retry of one re-collection.</summary>
    private Guid? recollectKey;
    /// <summary>
    /// Gates collecting, receiving, rejecting and re-collecting; its setter calls Refresh so the
    /// Can* flags update with it.
    /// </summary>
    private bool canWrite;
    /// <summary>
    /// False until a list has loaded, so the empty-list messages stay hidden while nothing has been
    /// fetched yet; Clear sets it back.
    /// </summary>
    private bool loaded;
    private CollectionDto? collection;
    /// <summary>
    /// The specimen on the detail page. The recollect key belongs to it and is dropped each time
    /// ShowSpecimen runs.
    /// </summary>
    private SpecimenDto? current;
    private System.Windows.Media.Imaging.BitmapSource? labelPreview;
    private string paper;

    public SpecimensViewModel(LabApiClient api, ILabelPrinter printer, string paper, Action<string> savePaper)
    {
        this.api = api;
        this.printer = printer;
        this.savePaper = savePaper;
        // The constructor's value goes through the same normalization as the Paper setter, so
        // IsSheet and SheetLayout.For see one form of the paper code either way.
        this.paper = LabelPaper.Normalize(paper);

        Scan = new Command(async _ => await ScanAsync());
        Reload = new Command(async _ => await LoadAsync());
        // A parameter of any other type does nothing, so a command bound in the wrong place cannot
        // open or collect the wrong thing.
        OpenPending = new Command(async p => { if (p is PendingOrderRow r) await OpenCollectionAsync(r.Dto.OrderId); });
        OpenSpecimen = new Command(async p => { if (p is SpecimenRow r) await OpenSpecimenAsync(r.Dto.Id); });
        Collect = new Command(async p => { if (p is CollectGroup g) await CollectAsync(g); });
        BackToList = new Command(async _ => await LoadAsync());
        // Reloads the order from the server rather than reusing the old collection, so its groups
        // no longer list what was just collected; with no specimen open it does nothing.
        BackToOrder = new Command(async _ =>
        {
            if (current is not null) await OpenCollectionAsync(current.OrderId);
        });
        Print = new Command(async _ => await PrintAsync());
        Receive = new Command(async _ => await ReceiveAsync());
        Reject = new Command(async _ => await RejectAsync());
        Recollect = new Command(async _ => await RecollectAsync());
        // The first call builds the condition and paper lists; later calls only retitle them.
        FillChoices();
    }

    /// <summary>Whether this user may collect, receive and reject.</summary>
    public bool CanWrite { get => canWrite; set { if (Set(ref canWrite, value)) Refresh(); } }

    public ICommand Scan { get; } public ICommand Reload { get; }
    public ICommand OpenPending { get; } public ICommand OpenSpecimen { get; } public ICommand Collect { get; }
    public ICommand BackToList { get; } public ICommand BackToOrder { get; }
    public ICommand Print { get; } public ICommand Receive { get; } public ICommand Reject { get; } public ICommand Recollect { get; }

    // Pages.

    private string mode = "list";
    /// <summary>list, collect or detail.</summary>
    public string Mode { get => mode; private set { if (Set(ref mode, value)) { OnPropertyChanged(nameof(IsList)); OnPropertyChanged(nameof(IsCollect)); OnPropertyChanged(nameof(IsDetail)); } } }
    public bool IsList => mode == "list";
    public bool IsCollect => mode == "collect";
    public bool IsDetail => mode == "detail";

    private string scanText = "";
    public string ScanText { get => scanText; set => Set(ref scanText, value); }
    public ObservableCollection<PendingOrderRow> Pending { get; } = [];
    public ObservableCollection<SpecimenRow> Recent { get; } = [];
    public bool NothingPending => loaded && Pending.Count == 0;
    public bool NothingRecent => loaded && Recent.Count == 0;

    public async Task LoadAsync()
    {
        // The page switches to the list before the fetch, so it changes even when the fetch fails.
        Mode = "list";
        await RunAsync(async () =>
        {
            var pending = await api.PendingCollectionsAsync(100);
            // A specimen number is never used as a search filter: "  " and a number that parses
            // both send an empty query, while any other text is searched as typed.
            var query = ScanText.Trim().Length > 0 && SpecimenNumber.Parse(ScanText) is null ? ScanText : "";
            var recent = await api.SearchSpecimensAsync(query, 30);
            // Both lists are cleared only after both calls have returned, so a failed call leaves
            // the previous rows in place.
            Pending.Clear();
            foreach (var p in pending) Pending.Add(new PendingOrderRow(p));
            Recent.Clear();
            foreach (var s in recent) Recent.Add(new SpecimenRow(s));
            loaded = true;
            OnPropertyChanged(nameof(NothingPending));
            OnPropertyChanged(nameof(NothingRecent));
        });
    }

    /// <summary>Enter in the box: a specimen number opens that specimen, an order
    /// number opens that order's collection, anything else is a search.</summary>
    public async Task ScanAsync()
    {
        var text = ScanText.Trim();
        // An empty box just reloads the list. Otherwise the checks run in order (specimen number,
        // then order number, then free search), so text that parses as both opens the specimen.
        if (text.Length == 0) { await LoadAsync(); return; }

        if (SpecimenNumber.Parse(text) is { } number)
        {
            SpecimenDto? found = null;
            if (await RunAsync(async () => found = await api.SpecimenByNumberAsync(number)))
            {
                // The box is cleared only on success, so a failed scan stays in place to be
                // corrected.
                ScanText = "";
                ShowSpecimen(found!);
            }
            return;
        }
        if (OrderNumber.Parse(text) is { } orderNo)
        {
            // The order's id is needed to open its collection.
            List<Lab.Application.Orders.OrderSummaryDto>? orders = null;
            // Only an exact match on the order number opens a collection; any other results are
            // ignored and the user sees order_not_found.
            if (!await RunAsync(async () => orders = await api.SearchOrdersAsync(orderNo, null, 5))) return;
            var match = orders!.FirstOrDefault(o => o.OrderNo == orderNo);
            if (match is null) { Say("order_not_found", true); return; }
            ScanText = "";
            await OpenCollectionAsync(match.Id);
            return;
        }
        // The text is no specimen number here, so LoadAsync searches with it, and an empty Recent
        // list means nothing matched.
        await LoadAsync();
        if (Recent.Count == 0) Say("specimen_not_found", true);
    }

    // Collection.

    public CollectionDto? Collection { get => collection; private set { Set(ref collection, value); foreach (var p in new[] { nameof(CollectionPatientText), nameof(CollectionOrderText), nameof(CollectionNotes), nameof(HasCollectionNotes), nameof(CollectionUrgent), nameof(NothingToCollect), nameof(CanCollect), nameof(CollectionCancelled) }) OnPropertyChanged(p); } }
    public string CollectionPatientText => collection is null ? "" : $"{collection.PatientNo} — {collection.PatientName} — {PatientsViewModel.SexText(collection.PatientSex)} {PatientsViewModel.AgeText(collection.AgeNow, collection.AgeNowUnit)}";
    public string CollectionOrderText => collection is null ? "" : collection.OrderNo + " — " + OrdersViewModel.PriorityText(collection.Priority);
    public string CollectionNotes => collection?.Notes ?? "";
    public bool HasCollectionNotes => !string.IsNullOrWhiteSpace(collection?.Notes);
    public bool CollectionUrgent => collection?.Priority == "urgent";
    public bool CollectionCancelled => collection?.OrderStatus == "cancelled";
    /// <summary>
    /// True only once a collection has loaded with no pending group, not while nothing is open.
    /// </summary>
    public bool NothingToCollect => collection is not null && Groups.Count == 0;
    /// <summary>A cancelled order takes no more specimens.</summary>
    public bool CanCollect => canWrite && collection is not null && !CollectionCancelled;

    public ObservableCollection<CollectGroup> Groups { get; } = [];
    public ObservableCollection<SpecimenRow> OrderSpecimens { get; } = [];

    public async Task OpenCollectionAsync(Guid orderId)
    {
        CollectionDto? dto = null;
        if (await RunAsync(async () => dto = await api.CollectionAsync(orderId))) ShowCollection(dto!);
    }

    /// <summary>
    /// Groups are refilled before Collection is set, so the NothingToCollect its setter raises
    /// counts the new groups. Each open builds new CollectGroups, so keys minted before a reopen
    /// are not reused.
    /// </summary>
    private void ShowCollection(CollectionDto dto)
    {
        Groups.Clear();
        var index = 0;
        foreach (var g in dto.Pending) Groups.Add(new CollectGroup(g, index++));
        OrderSpecimens.Clear();
        foreach (var s in dto.Specimens) OrderSpecimens.Add(new SpecimenRow(s));
        Collection = dto;
        Mode = "collect";
    }

    /// <summary>Collects every requested test of the group's specimen, and
    /// opens the result so the label can be printed straight away.</summary>
    private async Task CollectAsync(CollectGroup group)
    {
        // CanCollect folds in permission, a loaded collection and a non-cancelled order. The
        // collection check also lets the compiler see a non-null order id.
        if (!CanCollect || collection is null) return;
        // Retrying the same group with the same ticked tests and type reuses its key; the error,
        // when there is one, is a text key passed straight to Say.
        var (request, error) = group.BuildRequest(collection.OrderId);
        if (request is null) { Say(error!, true); return; }

        SpecimenDto? made = null;
        if (!await RunAsync(async () => made = await api.CollectAsync(request)))
            return;
        // Goes to the new specimen's detail page, where its label can be printed.
        ShowSpecimen(made!);
        Say("SpecimenCollected", false);
    }

    // One specimen.

    public SpecimenDto? Current { get => current; private set { Set(ref current, value); Refresh(); } }
    public string CurrentNo => current?.SpecimenNo ?? "";
    public string CurrentStatusText => current is null ? "" : StatusText(current.Status);
    public string CurrentPatientText => current is null ? "" : $"{current.PatientNo} — {current.PatientName} — {PatientsViewModel.SexText(current.PatientSex)} {PatientsViewModel.AgeText(current.AgeNow, current.AgeNowUnit)}";
    public string CurrentOrderText => current is null ? "" : current.OrderNo + " — " + OrdersViewModel.PriorityText(current.Priority);
    public string CurrentType => current?.SpecimenType ?? "";
    public string CurrentCollectedText => current is null ? "" : Time(current.CollectedAt) + (current.CollectedBy is null ? "" : " — " + current.CollectedBy);
    /// <summary>
    /// Shows "—" until the specimen is received, then reads time — receiver — condition, with ":
    /// note" appended when a note was kept.
    /// </summary>
    public string CurrentReceivedText => current?.ReceivedAt is not { } at ? "—"
        : Time(at) + (current.ReceivedBy is null ? "" : " — " + current.ReceivedBy) + " — "
        + ConditionText(current.Condition) + (current.ConditionNote is null ? "" : ": " + current.ConditionNote);
    public string CurrentRejectedText => current?.RejectedAt is not { } at ? ""
        : Time(at) + (current.RejectedBy is null ? "" : " — " + current.RejectedBy) + " — " + current.RejectReason;
    public bool IsCurrentRejected => current?.Status == "rejected";
    public bool IsCurrentReceived => current?.Status == "received";
    /// <summary>The specimen this one replaces, when it is a re-collection.</summary>
    public string RecollectOfText => current?.RecollectOfNo ?? "";
    public bool HasRecollectOf => current?.RecollectOfNo is not null;
    public string RecollectedAsText => current?.RecollectedAsNo ?? "";
    public bool HasRecollectedAs => current?.RecollectedAsNo is not null;

    public bool CanPrint => current is not null && !IsCurrentRejected;
    /// <summary>
    /// Only a specimen still in "collected" can be received, so a received or rejected one cannot
    /// be received twice.
    /// </summary>
    public bool CanReceive => canWrite && current?.Status == "collected";
    public bool CanReject => canWrite && current is not null && !IsCurrentRejected;
    /// <summary>Only a rejected specimen can be replaced, and only once.</summary>
    public bool CanRecollect => canWrite && IsCurrentRejected && current?.RecollectedAsNo is null;

    public ObservableCollection<SpecimenEventRow> History { get; } = [];

    public System.Windows.Media.Imaging.BitmapSource? LabelPreview { get => labelPreview; private set => Set(ref labelPreview, value); }

    // Receiving and rejecting.

    public ObservableCollection<NamedChoice> Conditions { get; } = [];
    /// <summary>
    /// Null falls back to "acceptable"; only "other" makes NoteNeeded true and requires a note.
    /// </summary>
    private string condition = "acceptable";
    public string Condition { get => condition; set { if (Set(ref condition, value ?? "acceptable")) OnPropertyChanged(nameof(NoteNeeded)); } }
    public bool NoteNeeded => condition == "other";
    private string conditionNote = "";
    public string ConditionNote { get => conditionNote; set => Set(ref conditionNote, value); }
    private string rejectReason = "";
    public string RejectReason { get => rejectReason; set => Set(ref rejectReason, value); }

    // Printing.

    public ObservableCollection<NamedChoice> Papers { get; } = [];
    /// <summary>Remembered: a lab's printer does not change every time.</summary>
    public string Paper { get => paper; set { if (!Set(ref paper, LabelPaper.Normalize(value))) return; savePaper(paper); OnPropertyChanged(nameof(IsSheet)); } }
    /// <summary>
    /// Every paper except label50x25 counts as a sheet, and only sheets ask how many labels to
    /// skip.
    /// </summary>
    public bool IsSheet => paper != "label50x25";
    private string copiesText = "1";
    public string CopiesText { get => copiesText; set => Set(ref copiesText, value); }
    private string skipText = "0";
    public string SkipText { get => skipText; set => Set(ref skipText, value); }

    public async Task OpenSpecimenAsync(Guid id)
    {
        SpecimenDto? found = null;
        if (await RunAsync(async () => found = await api.SpecimenAsync(id))) ShowSpecimen(found!);
    }

    /// <summary>
    /// Resets the receive, reject and copies fields and the recollect key for each specimen shown.
    /// SkipText is left as it was.
    /// </summary>
    private void ShowSpecimen(SpecimenDto dto)
    {
        Current = dto;
        CurrentTests.Clear();
        foreach (var t in dto.Tests) CurrentTests.Add(new CollectTest(t));
        FillHistory();
        Condition = "acceptable";
        ConditionNote = "";
        RejectReason = "";
        CopiesText = "1";
        recollectKey = null;
        // A rejected specimen gets no preview, matching CanPrint.
        LabelPreview = dto.Status == "rejected" ? null : Labels.Render(LabelFor(dto), 200d);
        Mode = "detail";
    }

    public ObservableCollection<CollectTest> CurrentTests { get; } = [];

    /// <summary>
    /// Only "received" events have their detail translated through ConditionDetail; every other
    /// detail is shown as stored.
    /// </summary>
    private void FillHistory()
    {
        History.Clear();
        if (current is null) return;
        foreach (var e in current.History)
            History.Add(new SpecimenEventRow(
                Loc.Instance["SpecimenEvent_" + e.Action],
                Time(e.At),
                e.By,
                e.Action == "received" ? ConditionDetail(e.Detail) : e.Detail));
    }

    /// <summary>The data a label is drawn from, so the printed code is the
    /// number on the row.</summary>
    public static LabelData LabelFor(SpecimenDto s)
    {
        // Test codes are joined by spaces, so codes CBC and FBS print as "CBC FBS".
        var tests = string.Join(" ", s.Tests.Select(t => t.TestCode));
        return new LabelData(
            s.SpecimenNo, s.PatientName, s.PatientNo,
            (PatientsViewModel.SexText(s.PatientSex) + " " + PatientsViewModel.AgeText(s.AgeNow, s.AgeNowUnit)).Trim(),
            s.SpecimenType, s.OrderNo,
            s.CollectedAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
            tests, s.Priority == "urgent");
    }

    private async Task PrintAsync()
    {
        if (current is null || !CanPrint) return;

        // InvariantCulture: a Persian keyboard types Persian digits, which the
        // lenient number styles accept and then overflow.
        var copies = int.TryParse(PatientsViewModel.Digits(CopiesText.Trim()), NumberStyles.None, CultureInfo.InvariantCulture, out var c) && c >= 1 && c <= 20 ? c : -1;
        if (copies < 0) { Say("CopiesInvalid", true); return; }

        var skip = 0;
        if (IsSheet)
        {
            var sheet = SheetLayout.For(paper);
            // On a sheet of N labels, the skip must be 0 through N−1, so a value of N or more
            // would leave no room on the page.
            if (!int.TryParse(PatientsViewModel.Digits(SkipText.Trim()), NumberStyles.None, CultureInfo.InvariantCulture, out skip) || skip < 0 || skip >= sheet.PerPage)
            { Say("SkipInvalid", true); return; }
        }

        // When the printer declines, nothing is reported and the server is not told.
        if (!printer.Print([LabelFor(current)], paper, copies, skip)) return;

        // A label that never printed must not show as printed, so the server
        // is told only once the printer said yes.
        SpecimenDto? after = null;
        if (await RunAsync(async () => after = await api.LabelPrintedAsync(current.Id)))
        {
            // The server's copy carries the new history event; FillHistory is called because the
            // Current setter only raises properties.
            Current = after!;
            FillHistory();
            Say("LabelPrinted", false);
        }
    }

    private async Task ReceiveAsync()
    {
        if (current is null || !CanReceive) return;
        // A note is demanded only for "other"; a note given for any other condition is still sent,
        // trimmed.
        if (NoteNeeded && ConditionNote.Trim().Length == 0) { Say("specimen_condition_note_required", true); return; }
        var request = new ReceiveRequest(Condition, string.IsNullOrWhiteSpace(ConditionNote) ? null : ConditionNote.Trim(), current.Version);
        SpecimenDto? done = null;
        if (await RunAsync(async () => done = await api.ReceiveSpecimenAsync(current.Id, request)))
        {
            ShowSpecimen(done!);
            Say("SpecimenReceived", false);
        }
    }

    private async Task RejectAsync()
    {
        if (current is null || !CanReject) return;
        // The reason must have at least three characters after trimming, so "ab" is refused before
        // any call.
        if (RejectReason.Trim().Length < 3) { Say("reason_required", true); return; }
        var request = new RejectRequest(RejectReason.Trim(), current.Version);
        SpecimenDto? done = null;
        if (await RunAsync(async () => done = await api.RejectSpecimenAsync(current.Id, request)))
        {
            ShowSpecimen(done!);
            Say("SpecimenRejected", false);
        }
    }

    private async Task RecollectAsync()
    {
        if (current is null || !CanRecollect) return;
        // The key is minted once and kept across failed attempts. After success ShowSpecimen drops
        // it, and the new specimen is not rejected, so CanRecollect turns false.
        var key = recollectKey ??= Guid.NewGuid();
        SpecimenDto? made = null;
        if (await RunAsync(async () => made = await api.RecollectSpecimenAsync(current.Id, new RecollectRequest(key, current.Version))))
        {
            ShowSpecimen(made!);
            Say("SpecimenCollected", false);
        }
    }

    /// <summary>
    /// CanCollect is included because it also depends on canWrite, whose setter ends here.
    /// </summary>
    private void Refresh()
    {
        foreach (var p in new[] { nameof(CurrentNo), nameof(CurrentStatusText), nameof(CurrentPatientText), nameof(CurrentOrderText), nameof(CurrentType), nameof(CurrentCollectedText), nameof(CurrentReceivedText), nameof(CurrentRejectedText), nameof(IsCurrentRejected), nameof(IsCurrentReceived), nameof(RecollectOfText), nameof(HasRecollectOf), nameof(RecollectedAsText), nameof(HasRecollectedAs), nameof(CanPrint), nameof(CanReceive), nameof(CanReject), nameof(CanRecollect), nameof(CanCollect) })
            OnPropertyChanged(p);
    }

    /// <summary>
    /// Both lists are built together, so the count of Conditions stands for both. Retitling keeps
    /// the existing objects, so the selected Condition and Paper stay bound.
    /// </summary>
    private void FillChoices()
    {
        if (Conditions.Count == 0)
        {
            foreach (var c in SpecimenCondition.All) Conditions.Add(new NamedChoice(c, "Condition_" + c));
            foreach (var p in LabelPaper.All) Papers.Add(new NamedChoice(p, "Paper_" + p));
        }
        else
        {
            foreach (var c in Conditions) c.Retitle();
            foreach (var p in Papers) p.Retitle();
        }
    }

    // Formatters.

    public static string Time(DateTimeOffset at) => at.ToLocalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
    public static string StatusText(string status) => Loc.Instance["SpecimenStatus_" + status];
    public static string ConditionText(string? condition) => condition is null ? "" : Loc.Instance["Condition_" + condition];

    /// <summary>Receipt details are stored as "condition" or "condition: note",
    /// the server's own wording — the note passes through unchanged.</summary>
    private static string? ConditionDetail(string? detail)
    {
        if (detail is null) return null;
        var colon = detail.IndexOf(": ", StringComparison.Ordinal);
        var condition = colon < 0 ? detail : detail[..colon];
        return SpecimenCondition.All.Contains(condition)
            ? ConditionText(condition) + (colon < 0 ? "" : detail[colon..])
            : detail;
    }

    // Lifecycle.

    /// <summary>Back to the sign-in screen: no patient data survives.</summary>
    public void Clear()
    {
        // Resets every list, field and key a signed-in user may have filled, and Say(null, false)
        // clears any message left on screen.
        Pending.Clear(); Recent.Clear(); loaded = false;
        OnPropertyChanged(nameof(NothingPending)); OnPropertyChanged(nameof(NothingRecent));
        ScanText = "";
        Groups.Clear(); OrderSpecimens.Clear(); Collection = null;
        Current = null; CurrentTests.Clear(); History.Clear(); LabelPreview = null;
        RejectReason = ""; ConditionNote = ""; recollectKey = null;
        Mode = "list"; Say(null, false);
    }

    /// <summary>Retitles every row of pages that live across languages — the
    /// open specimen, the open collection — so history and receipt
    /// details follow the chosen language.</summary>
    protected override void OnLanguageChanged()
    {
        // Bound collections may only change on the dispatcher thread.
        if (!ui.CheckAccess()) { ui.BeginInvoke(new Action(OnLanguageChanged)); return; }
        // Rebuilds everything derived from translated text: choice names, row status and priority
        // texts, history lines, and the current specimen's texts.
        FillChoices();
        foreach (var p in Pending) p.Retitle();
        foreach (var r in Recent) r.Retitle();
        foreach (var r in OrderSpecimens) r.Retitle();
        FillHistory();
        Refresh();
        // Assigning the same collection still runs the setter's loop, which raises every
        // collection text again in the new language.
        Collection = collection;
        // This runs on the dispatcher thread (see above), where the bitmap must be created.
        if (current is not null && !IsCurrentRejected)
            LabelPreview = Labels.Render(LabelFor(current), 200d);
    }

    /// <summary>
    /// CurrentDispatcher is the dispatcher of the thread that constructs this model, so the model
    /// must be created on the UI thread for CheckAccess and BeginInvoke to target it.
    /// </summary>
    private readonly System.Windows.Threading.Dispatcher ui = System.Windows.Threading.Dispatcher.CurrentDispatcher;
}

/// <summary>One line of a specimen's trail, already translated and formatted.</summary>
public sealed record SpecimenEventRow(string Text, string When, string? Who, string? Detail);
