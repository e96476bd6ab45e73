/*
 * Runs the quality page in four sections: today's QC status and runs, the control definitions, the
 * instrument catalog with its maintenance log, and a simulator that sends analyzer messages. Each
 * section loads server data from LabApiClient into private arrays. A Show method then rebuilds the
 * bound collections from those arrays, so a language change can redraw without calling the server.
 * SetAccess sets the three permission flags that decide which section opens, which rows offer
 * actions, and whether the test list for controls is fetched. Choice lists keep the selected id
 * across a rebuild when it is still offered, and otherwise fall to the first entry.
 */
using Lab.Application;
using Lab.Application.Quality;
using Lab.Application.TestSetup;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;
using Lab.Domain;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lab.Desktop;

/// <summary>سطح الجودة و‎POCT: الضبط اليومي، الأجهزة، والمحاكى‎.</summary>
public sealed class QualityViewModel : PageModel
{
    private readonly LabApiClient api;
    /// <summary>
    /// Supplies the current time for the lab day; the constructor falls back to DateTimeOffset.Now.
    /// </summary>
    private readonly Func<DateTimeOffset> clock;

    /// <summary>
    /// Asked before saving or stopping a control. Its default refuses, so neither happens until the
    /// host assigns a real confirmation.
    /// </summary>
    public Func<string, bool> Confirm { get; set; } = _ => false;
    public ObservableCollection<IdChoice> DepartmentChoices { get; } = new();

    /// <summary>رفع المواد وحفظ الضوابط والمحاكاة‎.</summary>
    private bool canRun;
    public bool CanRun { get => canRun; private set => Set(ref canRun, value); }

    /// <summary>تعريف الضوابط وإيقافها‎.</summary>
    private bool canManage;
    public bool CanManage { get => canManage; private set => Set(ref canManage, value); }

    /// <summary>إدارة الأجهزة‎.</summary>
    private bool canInstruments;
    public bool CanInstruments { get => canInstruments; private set => Set(ref canInstruments, value); }

    /// <summary>تبويب الضوابط مرئياً (الضبط اليومي) أم لا‎.</summary>
    public bool CanBench => canRun || canManage;

    /// <summary>
    /// Reads three permission keys through the supplied check. CanBench is raised by hand because
    /// it is computed from two of them.
    /// </summary>
    public void SetAccess(Func<string, bool> can)
    {
        CanRun = can("qc.run");
        CanManage = can("qc.manage");
        CanInstruments = can("instruments.manage");
        OnPropertyChanged(nameof(CanBench));
    }

    private IReadOnlyList<DepartmentDto> departments = Array.Empty<DepartmentDto>();
    public void SetDepartments(IReadOnlyList<DepartmentDto> list)
    {
        departments = list;
        ShowDepartments();
    }

    /// <summary>
    /// Only active departments are offered, labelled by code and local name. The instrument
    /// editor's department is kept when still listed; otherwise it falls to the first choice, or
    /// null when there is none.
    /// </summary>
    private void ShowDepartments()
    {
        var keep = InstrumentDepartmentId;
        DepartmentChoices.Clear();
        foreach (var d in departments.Where(d => d.IsActive))
            DepartmentChoices.Add(new(d.Id, d.Code + " — " + MainViewModel.LocalName(d, Loc.Instance.Language)));

        InstrumentDepartmentId = keep is not null && DepartmentChoices.Any(d => d.Id == keep)
            ? keep : DepartmentChoices.FirstOrDefault()?.Id;
    }

    /// <summary>
    /// The kind lists are filled once with their localization keys; each command checks its
    /// parameter type and forwards to a method below.
    /// </summary>
    public QualityViewModel(LabApiClient api, Func<DateTimeOffset>? clock = null)
    {
        this.api = api;
        this.clock = clock ?? (() => DateTimeOffset.Now);
        foreach (var k in InstrumentKind.All) InstrumentKinds.Add(new(k, "InstrumentKind_" + k));
        foreach (var k in MaintenanceKind.All) MaintenanceKinds.Add(new(k, "MaintenanceKind_" + k));

        Show = new Command(async p => { if (p is string s) await ShowSectionAsync(s); });
        AddRun = new Command(async _ => await AddRunAsync());
        WriteAction = new Command(async p => { if (p is QcRunRow r) await ActionAsync(r); });
        SaveControl = new Command(async _ => await SaveControlAsync());
        StopControl = new Command(async p => { if (p is QcControlRow r) await SetActiveAsync(r, false); });
        StartControl = new Command(async p => { if (p is QcControlRow r) await SetActiveAsync(r, true); });
        SelectInstrument = new Command(async p => { if (p is InstrumentRow r) await SelectInstrumentAsync(r); });
        EditInstrument = new Command(p => { if (p is InstrumentRow r) FillInstrument(r.Dto); });
        NewInstrument = new Command(_ => FillInstrument(null));
        SaveInstrument = new Command(async _ => await SaveInstrumentAsync());
        AddLog = new Command(async _ => await AddLogAsync());
        SendMessage = new Command(async _ => await SendMessageAsync());
        Resend = new Command(async _ => await ResendAsync());
    }

    /// <summary>أوامر الجزء‎.</summary>
    public ICommand Show { get; }
    public ICommand AddRun { get; }
    public ICommand WriteAction { get; }
    public ICommand SaveControl { get; }
    public ICommand StopControl { get; }
    public ICommand StartControl { get; }
    public ICommand SelectInstrument { get; }
    public ICommand EditInstrument { get; }
    public ICommand NewInstrument { get; }
    public ICommand SaveInstrument { get; }
    public ICommand AddLog { get; }
    public ICommand SendMessage { get; }
    public ICommand Resend { get; }

    private string section = "";
    public string Section
    {
        get => section;
        // The four section flags are raised only when the section actually changes.
        private set { if (!Set(ref section, value)) return; foreach (var n in new[] { nameof(IsToday), nameof(IsControls), nameof(IsInstruments), nameof(IsSimulator) }) OnPropertyChanged(n); }
    }

    public bool IsToday => section == "today";
    public bool IsControls => section == "controls";
    public bool IsInstruments => section == "instruments";
    public bool IsSimulator => section == "simulator";

    /// <summary>فتح الجزء الظاهر‎. من لا يشغّل الجهاز يبقى على السجلات لأنها صيانة‎.</summary>
    public Task LoadAsync() => ShowSectionAsync(section.Length > 0 ? section : CanBench ? "today" : "instruments");

    /// <summary>إظهار جزء مباشرة — تنقّل الشريط الجانبي‎.</summary>
    public async Task ShowSectionAsync(string s)
    {
        // Unknown names are ignored and leave the current section as it is.
        if (s is not ("today" or "controls" or "instruments" or "simulator")) return;
        // وقت الجهاز على متن الرسائل: شاشة المحاكاة للتشغيل وحده، والسجل يمكن بدونه‎.
        if (s is not "instruments" && !CanBench) s = "instruments";
        // Say() with no text clears the previous section's message before loading.
        Section = s;
        Say();
        switch (s)
        {
            case "today": await LoadTodayAsync(); break;
            case "controls": await LoadControlsAsync(); break;
            case "instruments": await LoadInstrumentsAsync(); break;
            case "simulator": await LoadSimulatorAsync(); break;
        }
    }

    /// <summary>
    /// The lab day LabCalendar gives for the injected clock's current time.
    /// </summary>
    private DateOnly Today => LabCalendar.Day(clock());

    public ObservableCollection<QcStatusRow> Status { get; } = new();
    public bool NoStatus => Status.Count == 0;
    public ObservableCollection<QcRunRow> Runs { get; } = new();
    public ObservableCollection<IdChoice> RunControlChoices { get; } = new();

    private Guid? runControlId;
    public Guid? RunControlId
    {
        get => runControlId;
        // Choosing another control also raises its displayed range.
        set { if (Set(ref runControlId, value)) OnPropertyChanged(nameof(RunControlRange)); }
    }

    /// <summary>المدى الحالي للضابط المختار‎: يظهر قبل إدخال القيمة كي لا تُكتب ثم تُرفض‎.</summary>
    public string RunControlRange
    {
        get
        {
            // Read from the controls array, which both the today and controls sections fill, so it
            // reflects whichever of them loaded last.
            var c = controls.FirstOrDefault(c => c.Id == runControlId);
            return c is null ? "" : $"{Loc.Instance["QcRange"]} {RangeNumber.Text(c.Low)} – {RangeNumber.Text(c.High)}" + (c.Unit is null ? "" : " " + c.Unit);
        }
    }

    private string runValue = "";
    public string RunValue { get => runValue; set => Set(ref runValue, value ?? ""); }

    private string runNote = "";
    public string RunNote { get => runNote; set => Set(ref runNote, value ?? ""); }

    /// <summary>
    /// Last fetched server data; the Show methods and OnLanguageChanged build the visible
    /// collections from these arrays.
    /// </summary>
    private InstrumentDto[] instruments = [];
    private QcControlDto[] controls = [];
    private QcTestStateDto[] status = [];
    private QcRunDto[] runs = [];

    private async Task LoadTodayAsync()
    {
        // The day is taken once before the calls, so the runs query uses one date for both ends
        // even if the clock moves on meanwhile.
        var day = Today;
        await RunAsync(async () =>
        {
            status = await api.QcStatusAsync();
            controls = await api.QcControlsAsync(false);
            runs = await api.QcRunsAsync(day, day);
        });
        // ShowToday runs even when RunAsync reports false, redrawing whatever the arrays hold.
        ShowToday();
    }

    private void ShowToday()
    {
        Status.Clear();
        foreach (var s in status) Status.Add(new(s));
        OnPropertyChanged(nameof(NoStatus));

        var keep = RunControlId;
        RunControlChoices.Clear();
        // Only active, unexpired controls can take a new run.
        foreach (var c in controls.Where(c => c.IsActive && !c.Expired))
            RunControlChoices.Add(new(c.Id, $"{c.TestCode} · {c.ComponentCode} · {c.Level} · {c.LotNo}"));
        RunControlId = keep is not null && RunControlChoices.Any(c => c.Id == keep)
            ? keep : RunControlChoices.FirstOrDefault()?.Id;
        // Raised explicitly because the controls may have changed while the selected id stayed the
        // same.
        OnPropertyChanged(nameof(RunControlRange));

        Runs.Clear();
        // Each run row takes CanRun as its write access, which decides whether it asks for a
        // corrective action.
        foreach (var r in runs) Runs.Add(new(r, CanRun));
    }

    /// <summary>رفع قيمة مادة‎: تُنشئ القرار في الخادم وتظهر النتيجة بهويّتها‎.</summary>
    private async Task AddRunAsync()
    {
        if (RunControlId is not { } control) { Say("qc_control_not_found", true); return; }
        // The value must parse to a number below one billion in magnitude; e.g. 999999999 passes
        // and -1000000000 gives qc_value_invalid. A parse that succeeds without a value is refused
        // too.
        if (!RangeNumber.TryParse(RunValue, out var value) || !value.HasValue || Math.Abs(value.Value) >= 1_000_000_000)
        { Say("qc_value_invalid", true); return; }
        var note = RunNote.Trim();
        QcRunDto? run = null;
        if (!await RunAsync(async () => run = await api.AddQcRunAsync(new(control, value.Value, note.Length == 0 ? null : note)))) return;
        // The form is cleared only after a successful save. The pass or fail message follows the
        // reload and is marked as an error for a failed run.
        RunValue = RunNote = "";
        await LoadTodayAsync();
        Say(run!.Pass ? "QcRunPassed" : "QcRunFailed", !run.Pass);
    }

    /// <summary>الإجراء التصحيحي الإلزامي ومن كتبه‎.</summary>
    private async Task ActionAsync(QcRunRow row)
    {
        var action = row.Action.Trim();
        // A corrective action needs at least three characters after trimming.
        if (action.Length < 3) { Say("qc_action_required", true); return; }
        if (!await RunAsync(() => api.QcActionAsync(row.Dto.Id, new(action)))) return;
        await LoadTodayAsync();
        Say("QcActionSaved", false);
    }

    public ObservableCollection<QcControlRow> Controls { get; } = new();
    public ObservableCollection<IdChoice> TestChoices { get; } = new();
    public ObservableCollection<IdChoice> ControlInstrumentChoices { get; } = new();

    private Guid? controlTestId;
    private string? controlComponent;
    private Guid? controlInstrumentId;

    public Guid? ControlTestId
    {
        get => controlTestId;
        // Choosing another test starts loading its components; the task is not awaited.
        set { if (Set(ref controlTestId, value)) LoadComponentsAsync(); }
    }

    public string? ControlComponent { get => controlComponent; set => Set(ref controlComponent, value); }
    public Guid? ControlInstrumentId { get => controlInstrumentId; set => Set(ref controlInstrumentId, value); }
    public string ControlMaterial { get => controlMaterial; set => Set(ref controlMaterial, value ?? ""); }
    public string ControlLevel { get => controlLevel; set => Set(ref controlLevel, value ?? ""); }
    public string ControlLot { get => controlLot; set => Set(ref controlLot, value ?? ""); }
    public string ControlExpiry { get => controlExpiry; set => Set(ref controlExpiry, value ?? ""); }
    public string ControlLow { get => controlLow; set => Set(ref controlLow, value ?? ""); }
    public string ControlHigh { get => controlHigh; set => Set(ref controlHigh, value ?? ""); }

    private TestSetupRowDto[] tests = [];
    private string controlMaterial = "", controlLevel = "", controlLot = "", controlExpiry = "", controlLow = "", controlHigh = "";
    private ComponentDto[] components = [];

    private async Task LoadControlsAsync()
    {
        await RunAsync(async () =>
        {
            controls = await api.QcControlsAsync(true);
            instruments = await api.InstrumentsAsync();
            // The test list is fetched only for managers; otherwise tests keeps what it held,
            // which is empty after Clear.
            if (CanManage) tests = await api.TestSetupListAsync();
        });
        ShowControls();
    }

    private void ShowControls()
    {
        Controls.Clear();
        // Rows get CanManage, which enables their stop and start actions.
        foreach (var c in controls) Controls.Add(new(c, CanManage));

        var keep = ControlTestId;
        TestChoices.Clear();
        foreach (var t in tests.Where(t => t.IsActive))
            TestChoices.Add(new(t.TestId, $"{t.Code} — {t.Name} · {t.DepartmentCode}"));
        // Assigning ControlTestId can start a component load when the chosen test changes.
        ControlTestId = keep is not null && TestChoices.Any(c => c.Id == keep)
            ? keep : TestChoices.FirstOrDefault()?.Id;
        ShowControlInstruments();
    }

    /// <summary>أجهزة القسم فقط‎: ضابط كيمياء لا يُرفع على جهاز العلامات والعكس‎.</summary>
    private void ShowControlInstruments()
    {
        var keep = ControlInstrumentId;
        // The department comes from the chosen test; the lookup gives null when no test is chosen.
        var department = tests.FirstOrDefault(t => t.TestId == ControlTestId)?.DepartmentCode;
        ControlInstrumentChoices.Clear();
        // Guid.Empty is always the first choice, labelled as no instrument, and is the fallback
        // selection; SaveControlAsync sends it as null.
        ControlInstrumentChoices.Add(new(Guid.Empty, Loc.Instance["QcNoInstrument"]));
        foreach (var i in instruments.Where(i => i.IsActive && i.DepartmentCode == department))
            ControlInstrumentChoices.Add(new(i.Id, i.Code + " — " + i.Name));
        ControlInstrumentId = keep is not null && ControlInstrumentChoices.Any(c => c.Id == keep)
            ? keep : Guid.Empty;
    }

    private async Task LoadComponentsAsync()
    {
        // Components and instrument choices are reset before the fetch, so no list from the
        // previous test stays on screen.
        components = [];
        OnPropertyChanged(nameof(ComponentNames));
        ShowControlInstruments();
        if (ControlTestId is not { } test) return;
        TestSetupDto? setup = null;
        if (!await RunAsync(async () => setup = await api.TestSetupAsync(test))) return;
        // If another test was chosen while this one loaded, this answer is dropped.
        if (ControlTestId != test) return;
        // Only numeric components of the approved setup are kept; a setup with no approved version
        // gives an empty list and a message.
        components = setup!.Approved?.Components.Where(c => c.ResultType == "numeric").ToArray() ?? [];
        ControlComponent = components.FirstOrDefault()?.Code;
        OnPropertyChanged(nameof(ComponentNames));
        if (components.Length == 0) Say("qc_component_not_numeric", true);
    }

    /// <summary>
    /// Built anew on each read as code — name, with the unit in brackets when there is one.
    /// </summary>
    public IReadOnlyList<IdName> ComponentNames => components.Select(c => new IdName(c.Code, c.Code + " — " + c.Name + (c.Unit is null ? "" : " (" + c.Unit + ")"))).ToList();

    private async Task SaveControlAsync()
    {
        // Checks stop at the first failure; a blank or unparsable expiry reports the same message
        // as missing fields.
        if (ControlTestId is not { } test) { Say("qc_test_not_found", true); return; }
        if (string.IsNullOrEmpty(ControlComponent)) { Say("qc_component_not_numeric", true); return; }
        if (ControlMaterial.Trim().Length == 0 || ControlLevel.Trim().Length == 0 || ControlLot.Trim().Length == 0)
        { Say("qc_control_fields_required", true); return; }
        if (!DayText.TryParse(ControlExpiry, out var expiry)) { Say("qc_control_fields_required", true); return; }
        // An expiry of today is accepted; only earlier days are refused.
        if (expiry < Today) { Say("qc_control_expired", true); return; }
        // Both limits must parse to numbers and form a range that QcLimits.IsRange accepts.
        if (!RangeNumber.TryParse(ControlLow, out var low) || !RangeNumber.TryParse(ControlHigh, out var high)
            || low is null || high is null || !QcLimits.IsRange(low.Value, high.Value))
        { Say("qc_range_invalid", true); return; }
        var instrument = ControlInstrumentId is { } i && i != Guid.Empty ? i : (Guid?)null;

        var name = TestChoices.FirstOrDefault(c => c.Id == test)?.Name ?? "";
        // The user sees the test name, component, level and both limits, and must confirm before
        // the request goes out.
        if (!Confirm(string.Format(Loc.Instance["ConfirmQcControl"], name, ControlComponent, ControlLevel.Trim(),
            RangeNumber.Text(low.Value), RangeNumber.Text(high.Value)))) return;
        var request = new SaveQcControlRequest(test, ControlComponent!, instrument,
            ControlMaterial.Trim(), ControlLevel.Trim(), ControlLot.Trim(), expiry, low.Value, high.Value);
        if (!await RunAsync(() => api.SaveQcControlAsync(request))) return;
        // Text fields are cleared after a successful save; the chosen test, component and
        // instrument stay.
        ControlMaterial = ControlLevel = ControlLot = ControlExpiry = ControlLow = ControlHigh = "";
        await LoadControlsAsync();
        Say("QcControlSaved", false);
    }

    /// <summary>إيقاف ينهي القرار مع النسخ الجديدة لا بالحذف‎: يبقى ما رُفع به‎.</summary>
    private async Task SetActiveAsync(QcControlRow row, bool active)
    {
        // Only stopping asks for confirmation; the control's Version as loaded goes with either
        // change.
        if (!active && !Confirm(string.Format(Loc.Instance["ConfirmQcControlStop"], row.Title))) return;
        if (!await RunAsync(() => api.SetQcControlActiveAsync(row.Dto.Id, new(active, row.Dto.Version)))) return;
        await LoadControlsAsync();
        Say("QcControlChanged", false);
    }

    public ObservableCollection<InstrumentRow> Instruments { get; } = new();
    public InstrumentRow? SelectedInstrument
    {
        get => selectedInstrument;
        // Also raises HasSelectedInstrument and CanLog, which depend on the selection.
        private set { if (Set(ref selectedInstrument, value)) { OnPropertyChanged(nameof(HasSelectedInstrument)); OnPropertyChanged(nameof(CanLog)); } }
    }
    public bool HasSelectedInstrument => selectedInstrument is not null;
    public bool CanLog => selectedInstrument is not null && CanRun;

    public ObservableCollection<FigureRow> Log { get; } = new();
    /// <summary>
    /// Any kind not in MaintenanceKind.All, null included, is stored as maintenance.
    /// </summary>
    public string LogKind { get => logKind; set => Set(ref logKind, MaintenanceKind.All.Contains(value ?? "") ? value! : "maintenance"); }
    public string LogDescription { get => logDescription; set => Set(ref logDescription, value ?? ""); }

    private MaintenanceEventDto[] log = [];
    private InstrumentRow? selectedInstrument;
    private string logKind = "maintenance", logDescription = "";

    private async Task LoadInstrumentsAsync()
    {
        // After a reload, the previously selected instrument is selected again from the fresh
        // data, which refetches its log. If it is no longer listed, the selection is left
        // untouched.
        await RunAsync(async () => instruments = await api.InstrumentsAsync());
        ShowInstruments();
        if (selectedInstrument is { } s && instruments.FirstOrDefault(i => i.Id == s.Dto.Id) is { } i)
            await SelectInstrumentAsync(new(i));
    }

    private void ShowInstruments()
    {
        Instruments.Clear();
        foreach (var i in instruments) Instruments.Add(new(i));
    }

    private async Task SelectInstrumentAsync(InstrumentRow row)
    {
        // The selection changes only after its log has been fetched.
        if (!await RunAsync(async () => log = await api.InstrumentLogAsync(row.Dto.Id))) return;
        SelectedInstrument = row;
        ShowLog();
    }

    private void ShowLog()
    {
        Log.Clear();
        foreach (var e in log)
            Log.Add(new(e.Id.ToString(), $"{SpecimensViewModel.Time(e.At)} · {Loc.Instance["MaintenanceKind_" + e.Kind]} · {e.By}", e.Description));
    }

    private async Task AddLogAsync()
    {
        // Nothing happens without a selected instrument; its id is taken before the call.
        if (selectedInstrument is null) return;
        var description = LogDescription.Trim();
        if (description.Length < 3) { Say("maintenance_description_required", true); return; }
        var id = selectedInstrument.Dto.Id;
        if (!await RunAsync(() => api.AddInstrumentLogAsync(id, new(LogKind, description)))) return;
        LogDescription = "";
        // Selecting the same row again refetches the log, so the new entry appears.
        await SelectInstrumentAsync(selectedInstrument);
        Say("MaintenanceSaved", false);
    }

    public ObservableCollection<NamedChoice> InstrumentKinds { get; } = new();
    public ObservableCollection<NamedChoice> MaintenanceKinds { get; } = new();

    private Guid? instrumentId;
    /// <summary>An existing instrument is open in the editor (not a new one).</summary>
    public bool EditingInstrument => instrumentId is not null;
    private uint instrumentVersion;
    private string instrumentCode = "", instrumentName = "", instrumentModel = "", instrumentSerial = "", instrumentKind = "simulator";
    private Guid? instrumentDepartmentId;
    private bool instrumentActive = true;

    public string InstrumentCode { get => instrumentCode; set => Set(ref instrumentCode, value ?? ""); }
    public string InstrumentName { get => instrumentName; set => Set(ref instrumentName, value ?? ""); }
    public string InstrumentModel { get => instrumentModel; set => Set(ref instrumentModel, value ?? ""); }
    public string InstrumentSerial { get => instrumentSerial; set => Set(ref instrumentSerial, value ?? ""); }
    /// <summary>
    /// Kinds not in InstrumentKind.All fall back to simulator.
    /// </summary>
    public string InstrumentKindCode { get => instrumentKind; set => Set(ref instrumentKind, InstrumentKind.All.Contains(value ?? "") ? value! : "simulator"); }
    public Guid? InstrumentDepartmentId { get => instrumentDepartmentId; set => Set(ref instrumentDepartmentId, value); }
    public bool InstrumentActive { get => instrumentActive; set => Set(ref instrumentActive, value); }

    /// <summary>
    /// A null instrument opens a new one: Version 0, kind simulator, active, and the first offered
    /// department.
    /// </summary>
    private void FillInstrument(InstrumentDto? i)
    {
        instrumentId = i?.Id;
        instrumentVersion = i?.Version ?? 0;
        InstrumentCode = i?.Code ?? "";
        InstrumentName = i?.Name ?? "";
        InstrumentModel = i?.Model ?? "";
        InstrumentSerial = i?.SerialNo ?? "";
        InstrumentKindCode = i?.Kind ?? "simulator";
        InstrumentDepartmentId = i is not null ? i.DepartmentId : DepartmentChoices.FirstOrDefault()?.Id;
        InstrumentActive = i?.IsActive ?? true;
        // EditingInstrument depends on instrumentId, which is assigned without a notifying setter.
        OnPropertyChanged("EditingInstrument");
        Say();
    }

    private async Task SaveInstrumentAsync()
    {
        // Code and name are required; model and serial go as null when blank.
        if (InstrumentCode.Trim().Length == 0 || InstrumentName.Trim().Length == 0)
        { Say("instrument_fields_required", true); return; }
        if (InstrumentDepartmentId is not { } department) { Say("qc_department_not_found", true); return; }
        var request = new SaveInstrumentRequest(InstrumentCode.Trim(), InstrumentName.Trim(), department,
            InstrumentKindCode, TrimmedOrNull(InstrumentModel),
            TrimmedOrNull(InstrumentSerial), InstrumentActive, instrumentVersion);
        if (!await RunAsync(() => api.SaveInstrumentAsync(instrumentId, request))) return;
        // After saving, the editor is reset to a new instrument and the list is reloaded.
        FillInstrument(null);
        await LoadInstrumentsAsync();
        Say("InstrumentSaved", false);
    }

    public ObservableCollection<IdChoice> SimulatorChoices { get; } = new();
    public ObservableCollection<FigureRow> Messages { get; } = new();

    private Guid? simulatorId;
    public Guid? SimulatorId { get => simulatorId; set => Set(ref simulatorId, value); }

    /// <summary>نقرة تكفي‎: يركّب الجهاز الرسالة من نتيجة معروفة ومعرّف جديد‎.</summary>
    public string SimSpecimen { get => simSpecimen; set => Set(ref simSpecimen, value ?? ""); }
    public string SimTest { get => simTest; set => Set(ref simTest, value ?? ""); }
    public string SimValue { get => simValue; set => Set(ref simValue, value ?? ""); }

    /// <summary>فتل على ما كتبه الفني بكل ما فيه‎.</summary>
    public string SimRaw { get => simRaw; set => Set(ref simRaw, value ?? ""); }

    private InstrumentMessageDto? lastMessage;
    private string? lastSent;

    public string LastMessageText => lastMessage is null ? "" : MessageLine(lastMessage) + " · " + MessageState(lastMessage) + (lastMessage.Duplicate ? " · " + Loc.Instance["SimDuplicate"] : "");

    public bool CanResend => lastSent is not null;

    private InstrumentMessageDto[] messages = [];
    private string simSpecimen = "", simTest = "", simValue = "", simRaw = "";

    private async Task LoadSimulatorAsync()
    {
        await RunAsync(async () =>
        {
            instruments = await api.InstrumentsAsync();
            messages = await api.InstrumentMessagesAsync();
        });
        ShowSimulator();
    }

    private void ShowSimulator()
    {
        var keep = SimulatorId;
        SimulatorChoices.Clear();
        // Only active instruments of kind simulator can be picked as the sender.
        foreach (var i in instruments.Where(i => i.Kind == "simulator" && i.IsActive))
            SimulatorChoices.Add(new(i.Id, $"{i.Code} — {i.Name} · {i.DepartmentCode}"));
        SimulatorId = keep is not null && SimulatorChoices.Any(c => c.Id == keep)
            ? keep : SimulatorChoices.FirstOrDefault()?.Id;

        Messages.Clear();
        foreach (var m in messages)
            Messages.Add(new(m.Id.ToString(System.Globalization.CultureInfo.InvariantCulture), MessageLine(m), MessageState(m), m.Status == "quarantined"));
        OnPropertyChanged(nameof(LastMessageText));
        OnPropertyChanged(nameof(CanResend));
    }

    /// <summary>
    /// A missing specimen, test or value shows as a dash.
    /// </summary>
    private static string MessageLine(InstrumentMessageDto m) =>
        $"{SpecimensViewModel.Time(m.ReceivedAt)} · {m.InstrumentCode} · {m.MessageId} · {m.SpecimenNo ?? "—"} · {m.TestCode ?? "—"} = {m.ValueText ?? "—"}";

    /// <summary>
    /// A problem label takes precedence over the order number; with neither, only the status is
    /// shown.
    /// </summary>
    private static string MessageState(InstrumentMessageDto m) =>
        Loc.Instance["MessageStatus_" + m.Status] + (m.Problem is not null ? " — " + Loc.Instance["InstrumentProblem_" + m.Problem] : m.OrderNo is not null ? " — " + m.OrderNo : "");

    private async Task SendMessageAsync()
    {
        if (SimulatorId is not { } instrument) { Say("instrument_not_found", true); return; }
        string raw;
        // Raw text, when not blank, is sent exactly as typed and overrides the three fields.
        if (SimRaw.Trim().Length > 0) raw = SimRaw;
        else
        {
            if (SimSpecimen.Trim().Length == 0 || SimTest.Trim().Length == 0 || SimValue.Trim().Length == 0)
            { Say("instrument_message_unreadable", true); return; }
            // The composed message gets a fresh id made of SIM- and the first ten hex characters
            // of a new GUID, upper-cased. Specimen and value are converted to Western digits, and
            // specimen and test are upper-cased.
            raw = SimulatorAdapter.Compose(
                "SIM-" + Guid.NewGuid().ToString("N")[..10].ToUpperInvariant(),
                PatientsViewModel.Digits(SimSpecimen.Trim()).ToUpperInvariant(),
                SimTest.Trim().ToUpperInvariant(),
                PatientsViewModel.Digits(SimValue.Trim()));
        }
        // The length limit applies to typed and composed text alike.
        if (raw.Length > SimulatorAdapter.MaxRaw) { Say("instrument_message_too_long", true); return; }
        await SendRawAsync(instrument, raw);
    }

    public async Task ResendAsync()
    {
        // Sends the last successfully sent text again, to whichever simulator is selected now.
        if (SimulatorId is not { } instrument || lastSent is null) return;
        await SendRawAsync(instrument, lastSent);
    }

    private async Task SendRawAsync(Guid instrument, string raw)
    {
        InstrumentMessageDto? got = null;
        if (!await RunAsync(async () => got = await api.SendInstrumentMessageAsync(instrument, new(raw)))) return;
        // lastSent and lastMessage change only after a successful send.
        lastSent = raw;
        lastMessage = got!;
        SimRaw = "";
        await LoadSimulatorAsync();
        // A duplicate is reported first, then a match; anything else is quarantined and shown as
        // an error.
        Say(got!.Duplicate ? "SimDuplicate" : got.Status == "matched" ? "SimMatched" : "SimQuarantined", got.Status != "matched" && !got.Duplicate);
    }

    protected override void OnLanguageChanged()
    {
        foreach (var c in InstrumentKinds) c.Retitle();
        foreach (var c in MaintenanceKinds) c.Retitle();
        // Departments, control instruments, the log and simulator lists carry localized text, so
        // they are rebuilt from the stored arrays. Control instruments are rebuilt only if they
        // were ever filled.
        ShowDepartments();
        foreach (var s in Status) s.Retitle();
        foreach (var r in Runs) r.Retitle();
        OnPropertyChanged(nameof(RunControlRange));
        foreach (var c in Controls) c.Retitle();
        if (ControlInstrumentChoices.Count > 0) ShowControlInstruments();
        foreach (var i in Instruments) i.Retitle();
        ShowLog();
        ShowSimulator();
    }

    public void Clear()
    {
        instruments = [];
        controls = [];
        status = [];
        runs = [];
        tests = [];
        components = [];
        log = [];
        messages = [];
        lastSent = null;
        lastMessage = null;
        Status.Clear();
        Runs.Clear();
        RunControlChoices.Clear();
        Controls.Clear();
        TestChoices.Clear();
        ControlInstrumentChoices.Clear();
        Instruments.Clear();
        Log.Clear();
        SelectedInstrument = null;
        SimulatorChoices.Clear();
        Messages.Clear();
        // FillInstrument picks the first department, so InstrumentDepartmentId is set back to null
        // below.
        FillInstrument(null);
        ControlMaterial = ControlLevel = ControlLot = ControlExpiry = ControlLow = ControlHigh = LogDescription = "";
        RunValue = RunNote = "";
        SimSpecimen = SimTest = SimValue = SimRaw = "";
        RunControlId = SimulatorId = InstrumentDepartmentId = null;
        // Assigned through the field so no component load starts; ControlTestId is raised at the
        // end instead.
        controlTestId = null;
        ControlComponent = null;
        // Permissions are dropped too, so SetAccess must run again before the page is used.
        CanRun = CanManage = CanInstruments = false;
        Section = "";
        Say();
        foreach (var n in new[] { nameof(NoStatus), nameof(CanBench), nameof(ComponentNames), nameof(LastMessageText), nameof(CanResend), nameof(ControlTestId) }) OnPropertyChanged(n);
    }

    /// <summary>
    /// Returns null for blank input, otherwise the trimmed text.
    /// </summary>
    internal static string? TrimmedOrNull(string v) => v.Trim().Length == 0 ? null : v.Trim();
}
