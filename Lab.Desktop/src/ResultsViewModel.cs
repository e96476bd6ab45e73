using System.Collections.ObjectModel;
using System.Text.Json;
using System.Windows.Input;
using Lab.Application;
using Lab.Application.Interpretations;
using Lab.Application.Results;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;
using Lab.Domain;

namespace Lab.Desktop;

/// <summary>
/// The results worklist and one result item — the reading point. List → item → back.
/// </summary>
public sealed class ResultsViewModel : PageModel
{
    private readonly LabApiClient api;
    private ResultItemDto? item;
    private string statusFilter = "open";
    private string mode = "list";
    private bool simpleMode;
    private bool loaded;
    private bool reloadWanted;
    private bool dirty;
    private List<ValueProblemDto> problems = [];
    private string departmentFilter = "";
    private string searchText = "";
    private string qcOverrideReason = "";
    private string returnReason = "";
    private string amendReason = "";
    private string callPerson = "";
    private string callMethod = "phone";
    private bool callReadBack;
    private string callNote = "";
    private InterpretationDto? interpretationPick;
    private Guid? interpretationId;
    private string interpretationKu = "";
    private string interpretationAr = "";
    private string interpretationEn = "";
    private bool showingItem;

    /// <summary>Builds the page over the api client.</summary>
    public ResultsViewModel(LabApiClient api)
    {
        this.api = api;
        Reload = new Command(async _ => await LoadAsync());
        Scan = new Command(async _ => await ScanAsync());
        Open = new Command(async p =>
        {
            // Only a worklist row opens anything. Any other parameter is ignored.
            if (p is WorklistRow row) await OpenAsync(row.Dto.OrderItemId);
        });
        // Back reloads instead of just switching mode, so the worklist reflects what was done to
        // the item.
        Back = new Command(async _ => await LoadAsync());
        Save = new Command(async _ => await SaveAsync());
        Release = new Command(async _ => await ReleaseAsync());
        SendBack = new Command(async _ => await ReturnAsync());
        RecordCall = new Command(async _ => await CallAsync());
        Amend = new Command(async _ => await AmendAsync());
        SaveAndRelease = new Command(async _ => await SaveAndReleaseAsync());
        PrintReport = new Command(_ =>
        {
            // Nothing happens without a loaded item or without a handler attached.
            if (item is { } shown) ReportRequested?.Invoke(shown.OrderId);
        });
        DeleteVisit = new Command(async _ => await DeleteVisitAsync());
        FillChoices();
    }

    /// <summary>What one needs to see, not the whole working set.</summary>
    public ObservableCollection<WorklistRow> Rows { get; } = [];

    /// <summary>The status filter choices.</summary>
    public ObservableCollection<NamedChoice> StatusFilters { get; } = [];

    /// <summary>The department filter choices.</summary>
    public ObservableCollection<DepartmentFilter> DepartmentFilters { get; } = [];

    /// <summary>The result's parts, one row each.</summary>
    public ObservableCollection<ResultPartRow> Parts { get; } = [];

    /// <summary>The versions: the trail panel, and its whole point.</summary>
    public ObservableCollection<ResultVersionRow> History { get; } = [];

    /// <summary>What is empty or out of range, said by name.</summary>
    public ObservableCollection<string> Problems { get; } = [];

    /// <summary>The ways a critical call can be made.</summary>
    public ObservableCollection<NamedChoice> CallMethods { get; } = [];

    /// <summary>The interpretations that fit — every one applies when its list is empty.</summary>
    public ObservableCollection<InterpretationDto> InterpretationChoices { get; } = [];

    /// <summary>Asks the user to confirm; by default nothing is confirmed.</summary>
    public Func<string, bool> Confirm { get; set; } = _ => false;

    /// <summary>The reload behind the worklist.</summary>
    public ICommand Reload { get; }

    /// <summary>The barcode gun on the search box.</summary>
    public ICommand Scan { get; }

    /// <summary>Open the chosen item.</summary>
    public ICommand Open { get; }

    /// <summary>Back to the worklist.</summary>
    public ICommand Back { get; }

    /// <summary>Save the entry.</summary>
    public ICommand Save { get; }

    /// <summary>Release the result to the doctor.</summary>
    public ICommand Release { get; }

    /// <summary>Send the entry back to the technologist.</summary>
    public ICommand SendBack { get; }

    /// <summary>Record that someone was told.</summary>
    public ICommand RecordCall { get; }

    /// <summary>Correct the released report.</summary>
    public ICommand Amend { get; }

    /// <summary>Save what is entered and release it.</summary>
    public ICommand SaveAndRelease { get; }

    /// <summary>Print this item's order report — the item's own view does that too.</summary>
    public ICommand PrintReport { get; }

    /// <summary>Delete the item's order — the item's own view does that too.</summary>
    public ICommand DeleteVisit { get; }

    /// <summary>Deletes the item's order.</summary>
    public OwnerDeleter? Deleter { get; set; }

    private async Task DeleteVisitAsync()
    {
        if (Busy || Deleter is null || item is not { } order) return;
        var removed = await Deleter.DeleteAsync("order", order.OrderId, order.OrderNo + " — " + order.PatientName);
        // A null outcome shows nothing. The list reloads only when the order was actually deleted,
        // and the message is shown after that reload, whether or not it failed.
        if (removed is (var message, var failed, var done))
        {
            if (done) await LoadAsync();
            SayText(message, failed);
        }
    }

    /// <summary>Open this item's order report.</summary>
    public event Action<Guid>? ReportRequested;

    /// <summary>Simple mode ticked — one visit, save then release, the report printed on its own.</summary>
    public bool SimpleMode
    {
        get => simpleMode;
        set
        {
            // Set returns false when the value is unchanged, so the dependent buttons are only
            // re-raised on a real change.
            if (!Set(ref simpleMode, value)) return;
            OnPropertyChanged(nameof(ShowSaveAndRelease));
            OnPropertyChanged(nameof(ShowPrintReport));
        }
    }

    /// <summary>Simple mode's button cluster, when the item can be moved at all.</summary>
    public bool ShowSaveAndRelease => simpleMode && (CanEnter || CanRelease);

    /// <summary>The report button needs a loaded item to print.</summary>
    public bool ShowPrintReport => simpleMode && item is not null;

    /// <summary>The worklist or one item — one view.</summary>
    public string Mode
    {
        get => mode;
        private set { if (Set(ref mode, value)) { OnPropertyChanged(nameof(IsList)); OnPropertyChanged(nameof(IsItem)); } }
    }

    /// <summary>Whether the worklist is showing.</summary>
    public bool IsList => mode == "list";

    /// <summary>Whether one item is showing.</summary>
    public bool IsItem => mode == "item";

    /// <summary>The status filter.</summary>
    public string StatusFilter
    {
        get => statusFilter;
        // A null value falls back to "open". Before the first load, a change is only stored, so
        // setting filters during startup does not trigger a load.
        set { if (Set(ref statusFilter, value ?? "open") && loaded) _ = LoadAsync(); }
    }

    /// <summary>The department filter's code ('' for all).</summary>
    public string DepartmentFilter
    {
        get => departmentFilter;
        set { if (Set(ref departmentFilter, value ?? "") && loaded) _ = LoadAsync(); }
    }

    /// <summary>The search box — a barcode is a result lookup too.</summary>
    public string SearchText
    {
        get => searchText;
        // Typing does not reload. Only Reload or Scan use the text.
        set => Set(ref searchText, value ?? "");
    }

    /// <summary>Whether the worklist is empty.</summary>
    public bool NothingFound => loaded && Rows.Count == 0;

    /// <summary>
    /// The department filter fills from the machine's departments — active and mine.
    /// </summary>
    public void SetDepartments(IEnumerable<DepartmentDto> departments, IReadOnlyCollection<Guid> mine)
    {
        var keep = departmentFilter;
        DepartmentFilters.Clear();
        DepartmentFilters.Add(new DepartmentFilter(null, "", () => Loc.Instance["AllDepartments"]));
        foreach (var d in departments.Where(d => d.IsActive && mine.Contains(d.Id)).OrderBy(d => d.SortOrder))
            DepartmentFilters.Add(new DepartmentFilter(d.Id, d.Code, () => $"{d.Code} — {MainViewModel.LocalName(d, Loc.Instance.Language)}"));
        // The previous choice is kept only if it still exists among the new departments; otherwise
        // it falls back to all departments. Writing the field directly avoids the setter's reload.
        departmentFilter = DepartmentFilters.Any(f => f.Code == keep) ? keep : "";
        OnPropertyChanged(nameof(DepartmentFilter));
    }

    /// <summary>
    /// Loads the worklist. A request while one is running is remembered and loaded again
    /// once it is done.
    /// </summary>
    public async Task LoadAsync()
    {
        Mode = "list";
        // Mode switches to the list before the busy check, so Back always leaves the item view,
        // even while a load is running. A request that arrives during a load is not dropped: the
        // flag makes the running loop go round once more.
        if (Busy) { reloadWanted = true; return; }
        do
        {
            reloadWanted = false;
            // The filters and the query are read before the await, so each pass loads one
            // consistent set. A filter changed mid-load sets reloadWanted and is picked up on the
            // next pass.
            var department = DepartmentFilters.FirstOrDefault(f => f.Code == departmentFilter)?.Id;
            var status = statusFilter;
            var query = SearchText.Trim();
            await RunAsync(async () =>
            {
                var rows = await api.WorklistAsync(department, status, query.Length > 0 ? query : null);
                Rows.Clear();
                foreach (var row in rows) Rows.Add(new WorklistRow(row));
                loaded = true;
                OnPropertyChanged(nameof(NothingFound));
            });
        }
        while (reloadWanted && IsList);
    }

    /// <summary>
    /// A barcode on the specimen, and what it settles: the one open sample it names opens, so
    /// the result worklist is the kind of surface the gun works best on.
    /// </summary>
    public async Task ScanAsync()
    {
        var raw = SearchText.Trim();
        var number = SpecimenNumber.Parse(raw);
        if (number != null)
        {
            WorklistRowDto[]? rows = null;
            // The lookup ignores the page's filters and always asks for open items with this
            // specimen number. A failed request stops here, and RunAsync has already reported it.
            if (!await RunAsync(async () => rows = await api.WorklistAsync(null, "open", number))) return;
            var same = rows!.Where(r => r.SpecimenNo == number).ToList();
            // Only exactly one row with that specimen number opens straight away. Zero rows, or
            // several items on the same sample, fall through to an ordinary load with the scanned
            // text left in the search box.
            if (same.Count == 1)
            {
                // The search box is cleared before opening, so going back shows the worklist
                // unfiltered rather than narrowed to the scanned number.
                SearchText = "";
                await OpenAsync(same[0].OrderItemId);
                return;
            }
        }
        await LoadAsync();
        // The message only appears for something actually typed. An empty search that finds
        // nothing is left to NothingFound.
        if (Rows.Count == 0 && raw.Length > 0)
            Say("ResultNothingFound", error: true);
    }

    /// <summary>The item the entry is about.</summary>
    public ResultItemDto? Item => item;

    /// <summary>Whether what is entered does not fit its range.</summary>
    public bool HasProblems => Problems.Count > 0;

    /// <summary>Whether the entry has changes not yet saved.</summary>
    public bool Dirty
    {
        get => dirty;
        private set { if (Set(ref dirty, value)) Changed(); }
    }

    /// <summary>The test's code and name.</summary>
    public string TestTitle => item is null ? "" : $"{item.TestCode} — {item.TestName} · {item.DepartmentCode}";

    /// <summary>Who the result is for.</summary>
    public string PatientText => item is null ? "" : $"{item.PatientNo} — {item.PatientName} — {PatientsViewModel.SexText(item.PatientSex)} {PatientsViewModel.AgeText(item.AgeNow, item.AgeNowUnit)}";

    /// <summary>Which order — the number is what the person at the other end quotes.</summary>
    public string OrderText => item is null ? "" : $"{item.OrderNo} — {OrdersViewModel.PriorityText(item.Priority)}";

    /// <summary>A visit that must not wait in line.</summary>
    public bool IsUrgent => item?.Priority == "urgent";

    /// <summary>What was said when the visit was taken — the instruction that never reaches the sample.</summary>
    public string OrderNotes => item?.OrderNotes ?? "";

    /// <summary>Whether there is anything to say about the order.</summary>
    public bool HasOrderNotes => !string.IsNullOrWhiteSpace(item?.OrderNotes);

    /// <summary>The specimen, what arrived, and in what shape.</summary>
    public string SpecimenText => item?.SpecimenNo is null
        ? Loc.Instance["ResultNoSpecimen"]
        : $"{item.SpecimenNo} — {item.SpecimenType} — {SpecimensViewModel.StatusText(item.SpecimenStatus ?? "")}" +
          (item.Condition is null ? "" : $" — {SpecimensViewModel.ConditionText(item.Condition)}" + (item.ConditionNote is null ? "" : $": {item.ConditionNote}"));

    /// <summary>When the sample was short or spoiled — the caveat shows in red.</summary>
    public bool SpecimenWarning => item?.Condition is not null and not "acceptable";

    /// <summary>Where the item stands.</summary>
    public string StatusText => item is null ? "" : WorkStatusText(item.WorkStatus);

    /// <summary>The version the entry is about, and its method.</summary>
    public string SetupText => item?.TestVersionNo is { } v
        ? $"{Loc.Instance["ResultSetupVersion"]} v{v}" + (string.IsNullOrWhiteSpace(item.Method) ? "" : $" · {item.Method}")
        : "";

    /// <summary>Why the entry cannot begin — said plainly, with what to do about it.</summary>
    public string SetupProblemText => item?.SetupProblem is { } code ? Loc.Error(code) : "";

    /// <summary>Whether the entry cannot begin, and the page should say why.</summary>
    public bool HasSetupProblem => item?.SetupProblem is not null;

    /// <summary>Whether the machine does not know the birthday.</summary>
    public bool BirthUnknown => item is not null && !item.BirthKnown;

    /// <summary>Whether the sample is not in hand, so the technologist must leave an account.</summary>
    public bool NotReceived => item is not null && item.SpecimenStatus != "received" && item.WorkStatus != "released";

    /// <summary>Whether this version was entered by you.</summary>
    public bool WroteThis => item?.WroteThisVersion ?? false;

    /// <summary>Who sent the entry back, and why.</summary>
    public string ReturnedText => OpenVersion is { Status: "returned" } v
        ? $"{Loc.Instance["ResultReturnedBy"]}: {v.ReturnedBy} — {v.ReturnReason}" : "";

    /// <summary>Whether the open version was sent back.</summary>
    public bool IsReturned => OpenVersion?.Status == "returned";

    /// <summary>Whether this is the finished report to read: not entry, not approval — the printable page's own shape.</summary>
    public bool IsReleasedView => item is not null && OpenVersion is null && item.WorkStatus == "released";

    /// <summary>Whether the entry can be saved.</summary>
    public bool CanEnter => item?.CanEnter ?? false;
    /// <summary>Whether the result can be released.</summary>
    public bool CanRelease => item?.CanRelease ?? false;
    /// <summary>Whether the entry can be sent back.</summary>
    public bool CanReturn => item?.CanReturn ?? false;
    /// <summary>Whether a released result can be corrected.</summary>
    public bool CanAmend => item?.CanAmend ?? false;
    /// <summary>Whether a critical call can be recorded.</summary>
    public bool CanCall => item?.CanCall ?? false;

    /// <summary>Whether a part shows a critical value — the card that says so bluntly.</summary>
    public bool HasCriticalNow => Parts.Any(p => p.IsCritical);

    /// <summary>Whether a critical value has not been called yet — a release stops on it.</summary>
    public bool NeedsCall => CanCall && OpenVersion?.Calls.Any(c => c.CoversCurrent) != true;

    /// <summary>The test's own QC state — absent where it does not apply.</summary>
    public bool ShowsQc => CanRelease && item?.QcState is not (null or "not_required");

    /// <summary>The state as it is read.</summary>
    public string QcStateText => item is null ? "" : QcText(item.QcState);

    /// <summary>Whether the state stops a release — a run out of control shows as what it is.</summary>
    public bool QcBlocks => CanRelease && QcState.Blocks(item?.QcState ?? "not_required");

    /// <summary>Whether your role may overwrite a blocking state — only those hold the right.</summary>
    public bool CanOverrideQc => QcBlocks && (item?.CanOverrideQc ?? false);

    /// <summary>A state that stops the release and offers nothing but waiting for it to change.</summary>
    public bool QcBlocksNoOverride => QcBlocks && !CanOverrideQc;

    /// <summary>The test's state reads as a green — with a state, not without one.</summary>
    public bool QcOk => ShowsQc && !QcBlocks;

    /// <summary>Why the release is overridden, beyond the rule — asked for only when one is needed.</summary>
    public string QcOverrideReason
    {
        get => qcOverrideReason;
        set => Set(ref qcOverrideReason, value ?? "");
    }

    /// <summary>
    /// The first version whose status counts as open, or null once nothing is open. IsReleasedView
    /// and ReturnedText depend on that null.
    /// </summary>
    private ResultVersionDto? OpenVersion => item?.Versions.FirstOrDefault(v => ResultStatus.IsOpen(v.Status));

    /// <summary>Why the entry is sent back.</summary>
    public string ReturnReason
    {
        get => returnReason;
        set => Set(ref returnReason, value ?? "");
    }

    /// <summary>Why the released result is corrected.</summary>
    public string AmendReason
    {
        get => amendReason;
        set => Set(ref amendReason, value ?? "");
    }

    /// <summary>Who was told.</summary>
    public string CallPerson
    {
        get => callPerson;
        set => Set(ref callPerson, value ?? "");
    }

    /// <summary>How the call was made.</summary>
    public string CallMethod
    {
        get => callMethod;
        set => Set(ref callMethod, value ?? "phone");
    }

    /// <summary>Whether the receiver read the value back.</summary>
    public bool CallReadBack
    {
        get => callReadBack;
        set => Set(ref callReadBack, value);
    }

    /// <summary>What was said.</summary>
    public string CallNote
    {
        get => callNote;
        set => Set(ref callNote, value ?? "");
    }

    /// <summary>Whether there are interpretations to offer.</summary>
    public bool HasInterpretationChoices => InterpretationChoices.Count > 0;

    /// <summary>
    /// One interpretation picked on the entry, filling its texts for editing — they are a
    /// starting point and stay adjustable. Picking none changes nothing.
    /// </summary>
    public InterpretationDto? InterpretationPick
    {
        get => interpretationPick;
        set
        {
            // Set returns false when the same entry is picked again, so nothing is refilled.
            // Clearing the pick, or picking on an item that cannot be entered, leaves the texts
            // and interpretationId as they were.
            if (!Set(ref interpretationPick, value) || value is null || !CanEnter) return;
            interpretationId = value.Id;
            interpretationKu = value.TextKu;
            interpretationAr = value.TextAr;
            interpretationEn = value.TextEn;
            OnPropertyChanged(nameof(InterpretationKu));
            OnPropertyChanged(nameof(InterpretationAr));
            OnPropertyChanged(nameof(InterpretationEn));
            InterpretationChanged();
        }
    }

    /// <summary>The interpretation, kurdish.</summary>
    public string InterpretationKu
    {
        get => interpretationKu;
        set { if (Set(ref interpretationKu, value ?? "")) InterpretationChanged(); }
    }

    /// <summary>The interpretation, arabic.</summary>
    public string InterpretationAr
    {
        get => interpretationAr;
        set { if (Set(ref interpretationAr, value ?? "")) InterpretationChanged(); }
    }

    /// <summary>The interpretation, english.</summary>
    public string InterpretationEn
    {
        get => interpretationEn;
        set { if (Set(ref interpretationEn, value ?? "")) InterpretationChanged(); }
    }

    /// <summary>Whether a text was entered.</summary>
    public bool HasInterpretation => (interpretationKu + interpretationAr + interpretationEn).Trim().Length > 0;

    /// <summary>Whether the block is showing — while it can be written, or already has a text.</summary>
    public bool ShowsInterpretation => CanEnter || HasInterpretation;

    private void InterpretationChanged()
    {
        OnPropertyChanged(nameof(HasInterpretation));
        OnPropertyChanged(nameof(ShowsInterpretation));
        if (!showingItem) Dirty = true;
    }

    /// <summary>
    /// Opens one item — every history line with its author, what was entered, the verdict of
    /// making it and when, and any corrections with their reasons: the trail is the panel.
    /// </summary>
    public async Task OpenAsync(Guid orderItemId)
    {
        ResultItemDto? found = null;
        List<InterpretationDto>? library = null;
        if (await RunAsync(async () =>
        {
            // A failure loading the item itself fails RunAsync, so the view stays where it was.
            // Only the interpretation library's ApiException is absorbed.
            found = await api.ResultItemAsync(orderItemId);
            // The library while there is something to write on — a failure here leaves plain
            // typing, rather than costing the entry.
            if (found.CanEnter)
                try
                {
                    var all = await api.InterpretationsAsync(false);
                    // An interpretation with no test codes fits every test. Otherwise the item's
                    // test code must be listed.
                    library = all.Where(i => i.TestCodes.Length == 0 || i.TestCodes.Contains(found.TestCode)).ToList();
                }
                catch (ApiException) { library = []; }
        }))
        {
            InterpretationChoices.Clear();
            foreach (var i in library ?? []) InterpretationChoices.Add(i);
            OnPropertyChanged(nameof(HasInterpretationChoices));
            Show(found!);
        }
    }

    private void Show(ResultItemDto dto)
    {
        item = dto;
        Parts.Clear();
        var index = 0;
        foreach (var part in dto.Parts)
            Parts.Add(new ResultPartRow(part, index++, dto.CanEnter, () => { Dirty = true; OnPropertyChanged(nameof(HasCriticalNow)); }));
        History.Clear();
        foreach (var version in dto.Versions) History.Add(new ResultVersionRow(version));
        SetProblems([]);
        ReturnReason = "";
        AmendReason = "";
        QcOverrideReason = "";
        CallPerson = "";
        CallMethod = "phone";
        CallReadBack = false;
        CallNote = "";
        // Filling the texts must not read as an edit of the entry.
        showingItem = true;
        // The pick is reset through the field, not the property, so its setter does not refill the
        // texts. Otherwise the library texts would overwrite the saved interpretation.
        interpretationPick = null;
        OnPropertyChanged(nameof(InterpretationPick));
        interpretationId = dto.Interpretation?.Id;
        InterpretationKu = dto.Interpretation?.Ku ?? "";
        InterpretationAr = dto.Interpretation?.Ar ?? "";
        InterpretationEn = dto.Interpretation?.En ?? "";
        showingItem = false;
        // Dirty is cleared through the field because the setter's notification would be redundant.
        // Changed() below raises Dirty along with everything else.
        dirty = false;
        Mode = "item";
        Changed();
    }

    private async Task SaveAsync()
    {
        if (item is null || !CanEnter) return;
        // Checked against the ranges here too — the machine answers in full.
        var locallyFound = Parts
            .Where(p => p.Problem is not null)
            .Select(p => new ValueProblemDto(p.Problem!, p.Code))
            .ToList();
        SetProblems(locallyFound);
        if (locallyFound.Count > 0)
        {
            Say("ResultFixProblems", error: true);
            return;
        }
        if (!Parts.Any(p => p.HasValue))
        {
            Say("result_empty", error: true);
            return;
        }
        var request = new SaveResultRequest(
            Parts.Select(p => p.ToValue()).ToArray(),
            item.Version,
            new ResultInterpretationDto(interpretationId, InterpretationKu, InterpretationAr, InterpretationEn));
        var id = item.OrderItemId;
        await SendAsync(() => api.SaveResultAsync(id, request), "ResultSaved");
    }

    private async Task ReleaseAsync()
    {
        if (item is null || !CanRelease) return;
        // A released report must be the entry as it was read — the page refuses what it has
        // not been shown, the machine what it never listed.
        if (Dirty) { Say("ResultSaveFirst", error: true); return; }
        // A part with nothing in it is missing by its absence — the machine counts it the
        // same way, but releasing would have said missing_values after a round trip. Texts
        // belong to the interpretation, prose is the one allowed nothing.
        var empty = Parts
            .Where(p => !p.IsText && !p.HasValue)
            .Select(p => new ValueProblemDto("result_missing_values", p.Code))
            .ToList();
        SetProblems(empty);
        if (empty.Count > 0)
        {
            Say("result_missing_values", error: true);
            return;
        }
        if (NeedsCall) { Say("result_critical_not_called", error: true); return; }
        // A run out of control goes nowhere — and where the role allows it anyway, the reason
        // is part of the request, not a confirmation after the release has already happened.
        string? qcReason = null;
        if (QcBlocks)
        {
            if (!CanOverrideQc) { Say("qc_not_valid", error: true); return; }
            qcReason = QcOverrideReason.Trim();
            // Fewer than three characters after trimming counts as no reason. The same
            // three-character rule applies to returning and amending.
            if (qcReason.Length < 3) { Say("reason_required", error: true); return; }
        }
        // Any earlier released version makes this release an amendment, and the confirmation
        // wording changes accordingly.
        var amendment = item.Versions.Any(v => v.Status == "released");
        var sure = string.Format(Loc.Instance[amendment ? "ConfirmReleaseAmendment" : "ConfirmReleaseResult"], item.TestCode, item.PatientName);
        if (WroteThis) sure += Environment.NewLine + Loc.Instance["ConfirmSelfApprove"];
        if (qcReason is not null) sure += Environment.NewLine + string.Format(Loc.Instance["ConfirmQcOverride"], QcText(item.QcState));
        if (!Confirm(sure)) return;
        var id = item.OrderItemId;
        var version = item.Version;
        await SendAsync(() => api.ReleaseResultAsync(id, version, qcReason), "ResultReleased");
    }

    /// <summary>The entry's own button cluster: save what is entered, then release it.</summary>
    private async Task SaveAndReleaseAsync()
    {
        if (item is null) return;
        // The save runs when there are unsaved changes, or when a release is not yet allowed. In
        // the second case a save is what moves the item forward. After the save, Show replaces the
        // item, so CanRelease below reflects the returned state.
        if (CanEnter && (Dirty || !CanRelease))
        {
            await SaveAsync();
            // The release is skipped if the save left changes unsaved or left an error message
            // showing, whether from a local check or a failed request.
            if (Dirty || MessageIsError) return;
        }
        if (CanRelease) await ReleaseAsync();
    }

    private async Task ReturnAsync()
    {
        if (item is null || !CanReturn) return;
        // Sending back asks for no confirmation, unlike release and amend.
        if (ReturnReason.Trim().Length < 3) { Say("reason_required", error: true); return; }
        var request = new ReturnResultRequest(ReturnReason.Trim(), item.Version);
        var id = item.OrderItemId;
        await SendAsync(() => api.ReturnResultAsync(id, request), "ResultReturned");
    }

    private async Task CallAsync()
    {
        if (item is null || !CanCall) return;
        // Recorded against what is shown — a call over unsaved changes would name a value
        // the worklist does not show, and say somebody was told what nobody saw.
        if (Dirty) { Say("ResultSaveFirst", error: true); return; }
        if (CallPerson.Trim().Length == 0) { Say("result_call_person_required", error: true); return; }
        // The machine enforces read-back for critical values — failing fast answers
        // directly, without a round trip.
        if (!CallReadBack) { Say("result_read_back_required", error: true); return; }
        // Read-back is sent as true because the check above has already refused any call without
        // it.
        var request = new CriticalCallRequest(CallPerson.Trim(), CallMethod, true, string.IsNullOrWhiteSpace(CallNote) ? null : CallNote.Trim(), item.Version);
        var id = item.OrderItemId;
        await SendAsync(() => api.CriticalCallAsync(id, request), "ResultCallRecorded");
    }

    private async Task AmendAsync()
    {
        if (item is null || !CanAmend) return;
        if (AmendReason.Trim().Length < 3) { Say("reason_required", error: true); return; }
        // Nothing is sent unless Confirm returns true. The default Confirm refuses everything.
        if (!Confirm(string.Format(Loc.Instance["ConfirmAmendResult"], item.TestCode, item.PatientName))) return;
        var request = new AmendRequest(AmendReason.Trim(), item.Version);
        var id = item.OrderItemId;
        await SendAsync(() => api.AmendResultAsync(id, request), "ResultAmendStarted");
    }

    private async Task SendAsync(Func<Task<ResultItemDto>> call, string done)
    {
        ResultItemDto? after = null;
        var found = new List<ValueProblemDto>();
        if (await RunAsync(async () =>
        {
            // The problems are read and the exception is rethrown so that RunAsync still treats
            // the call as failed and shows its error. The problem list is applied only after
            // RunAsync returns false.
            try { after = await call(); }
            catch (ApiException e) { found = ReadProblems(e); throw; }
        }, done))
        {
            // On success the item is replaced by the one returned from the request. Show then
            // resets every reason, call field and the dirty flag, so nothing typed for this step
            // survives it.
            Show(after!);
            return;
        }
        // A failure with no structured problems leaves the current list in place, including any
        // found locally.
        if (found.Count > 0) SetProblems(found);
    }

    /// <summary>The structured problems a failed request carried — the wording is made per language here.</summary>
    public static List<ValueProblemDto> ReadProblems(ApiException e)
    {
        // A failure with no body, a body that is not JSON, or JSON with no "problems" property all
        // give an empty list. The Web options match property names case-insensitively.
        if (e.Body is null) return [];
        try
        {
            using var doc = JsonDocument.Parse(e.Body);
            return doc.RootElement.TryGetProperty("problems", out var list)
                ? list.Deserialize<List<ValueProblemDto>>(JsonSerializerOptions.Web) ?? []
                : [];
        }
        catch (JsonException) { return []; }
    }

    private void SetProblems(List<ValueProblemDto> list)
    {
        // The raw problems are kept so that a language change can word them again in the new
        // language.
        problems = list;
        Problems.Clear();
        foreach (var p in list)
        {
            // Said by the part's own name — the component's code is what the system sorts by.
            var component = Parts.FirstOrDefault(x => string.Equals(x.Code, p.Component, StringComparison.OrdinalIgnoreCase))?.Name
                            ?? p.Component;
            Problems.Add($"{component}: {Loc.Error(p.Code)}");
        }
        OnPropertyChanged(nameof(HasProblems));
    }

    private void Changed()
    {
        // One sweep over the lot — every label added since would otherwise need its own line.
        string[] names =
        [
            nameof(Item), nameof(TestTitle), nameof(PatientText), nameof(OrderText), nameof(IsUrgent),
            nameof(OrderNotes), nameof(HasOrderNotes),
            nameof(SpecimenText), nameof(SpecimenWarning), nameof(StatusText), nameof(SetupText),
            nameof(SetupProblemText), nameof(HasSetupProblem),
            nameof(BirthUnknown), nameof(NotReceived), nameof(WroteThis), nameof(ReturnedText), nameof(IsReturned), nameof(IsReleasedView),
            nameof(CanEnter), nameof(CanRelease), nameof(CanReturn), nameof(CanAmend), nameof(CanCall), nameof(NeedsCall),
            nameof(HasCriticalNow), nameof(Dirty),
            nameof(ShowsQc), nameof(QcStateText), nameof(QcBlocks), nameof(CanOverrideQc), nameof(QcBlocksNoOverride), nameof(QcOk),
            nameof(ShowsInterpretation), nameof(HasInterpretation),
            nameof(ShowSaveAndRelease), nameof(ShowPrintReport),
        ];
        // Every dependent property is raised each time, even though only some of them change.
        foreach (var name in names) OnPropertyChanged(name);
    }

    /// <summary>Where a result stands — the worklist status and the item's.</summary>
    public static string WorkStatusText(string status) => Loc.Instance["WorkStatus_" + status];

    /// <summary>A quality state, said plainly.</summary>
    public static string QcText(string state) => Loc.Instance["QcState_" + state];

    /// <summary>The flag on the worklist.</summary>
    public static string FlagText(string? flag) => flag switch
    {
        null => "",
        "unconfigured" => Loc.Instance["ResultFlag_unconfigured"],
        _ => Loc.Instance["ResultFlag_" + flag],
    };

    /// <summary>One critical-call entry, said as the chain kept it.</summary>
    public static string CallText(CriticalCallDto c) =>
        $"{Loc.Instance["ResultCalled"]}: {c.Person} · {Loc.Instance["CallMethod_" + c.Method]} · {SpecimensViewModel.Time(c.RecordedAt)}" +
        (c.RecordedBy is null ? "" : $" · {c.RecordedBy}") +
        (c.ReadBack ? $" · {Loc.Instance["ResultReadBackDone"]}" : "") +
        (c.Note is null ? "" : $" — {c.Note}") +
        (c.CoversCurrent ? "" : $" ({Loc.Instance["ResultCallOld"]})");

    private void FillChoices()
    {
        // The first call builds the lists. Later calls only retitle the existing choices, so a
        // language change keeps the current selections. "open" is an extra choice placed ahead of
        // the statuses listed in WorkStatus.All.
        if (StatusFilters.Count == 0)
        {
            StatusFilters.Add(new NamedChoice("open", "WorkStatus_open"));
            foreach (var s in WorkStatus.All) StatusFilters.Add(new NamedChoice(s, "WorkStatus_" + s));
            foreach (var m in Lab.Domain.CallMethod.All) CallMethods.Add(new NamedChoice(m, "CallMethod_" + m));
            // A lone all-departments entry stands in until SetDepartments fills the real list.
            DepartmentFilters.Add(new DepartmentFilter(null, "", () => Loc.Instance["AllDepartments"]));
            return;
        }
        foreach (var choice in StatusFilters.Concat(CallMethods)) choice.Retitle();
        foreach (var choice in DepartmentFilters) choice.Retitle();
    }

    /// <summary>Clears the read view.</summary>
    public void Clear()
    {
        Rows.Clear();
        loaded = false;
        OnPropertyChanged(nameof(NothingFound));
        SearchText = "";
        item = null;
        Parts.Clear();
        History.Clear();
        SetProblems([]);
        CallPerson = CallNote = AmendReason = ReturnReason = "";
        CallReadBack = false;
        // Dirty is cleared through the field. Changed() raises it with the rest.
        dirty = false;
        Mode = "list";
        Changed();
        Say(null);
    }

    /// <summary>Words here are plain strings — every row is made again in words of the moment.</summary>
    protected override void OnLanguageChanged()
    {
        FillChoices();
        foreach (var row in Rows) row.Retitle();
        foreach (var part in Parts) part.Retitle();
        foreach (var version in History) version.Retitle();
        // The same problems are worded again in the new language.
        SetProblems(problems);
        Changed();
    }
}
