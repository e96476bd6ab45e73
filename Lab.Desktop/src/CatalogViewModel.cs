/*
 * Backs the catalogue screen. It loads the catalogue and the department list from LabApiClient,
 * filters tests into Tests by department code and search text, and lists every panel with the
 * codes of its tests. It also drives two editors, for a test and for a panel, and only one is open
 * at a time. Each editor is filled from a DTO or from defaults, then sent back as a save request
 * that carries the stored version. A save, or a delete that reports the item removed, closes the
 * editors and reloads everything. OpenPanel builds its picks from the loaded catalogue, so
 * LoadAsync must run before it.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using Lab.Application;
using Lab.Application.Orders;
using Lab.Domain;
using Lab.Desktop.Services;

namespace Lab.Desktop;

public sealed class CatalogViewModel : PageModel
{
    private readonly LabApiClient api;
    /// <summary>
    /// Null while an editor holds a new item; otherwise the id of the edited DTO, passed to the
    /// save and delete calls.
    /// </summary>
    Guid? _testId, _panelId;
    /// <summary>
    /// Version of the edited item, 0 for a new one, sent back unchanged in the save request.
    /// </summary>
    uint _testVersion, _panelVersion;
    CatalogDto _catalog = new CatalogDto([], []);
    List<DepartmentDto> _deptList = [];
    ObservableCollection<CatalogTestRow> _tests;
    ObservableCollection<CatalogPanelRow> _panels;
    ObservableCollection<DepartmentChoice> _depts;

    public ICommand Reload { get; }
    public ICommand NewTest { get; }
    public ICommand EditTest { get; }
    public ICommand SaveTest { get; }
    public ICommand NewPanel { get; }
    public ICommand EditPanel { get; }
    public ICommand SavePanel { get; }
    public ICommand CloseEditor { get; }

    public OwnerDeleter? Deleter { get; set; }

    public ICommand DeleteTest { get; }
    public ICommand DeletePanel { get; }

    /// <summary>
    /// Returns early while busy, without a deleter, with no item open, or when the deleter returns
    /// null. When the result reports the item removed, both editors close and the catalogue reloads
    /// before the message is shown.
    /// </summary>
    async Task Delete(string kind, Guid? id, string label)
        {
            if (Busy || Deleter is null || id is not { } i) return;
            if (await Deleter.DeleteAsync(kind, i, label) is not { } r) return;
            var (text, isError, removed) = r;
            if (removed) { TestEditorOpen = PanelEditorOpen = false; await LoadAsync(); }
            SayText(text, isError);
        }

    public CatalogViewModel(LabApiClient api)
    {
        this.api = api;
        _tests = new ObservableCollection<CatalogTestRow>();
        _panels = new ObservableCollection<CatalogPanelRow>();
        _depts = new ObservableCollection<DepartmentChoice>();
        // The label is the editor's current code and name joined by " — ".
        DeleteTest = new Command(async _ => await Delete("test", _testId, Code + " — " + Name));
        DeletePanel = new Command(async _ => await Delete("panel", _panelId, PanelCode + " — " + PanelName));

        Reload = new Command(async _ => await LoadAsync());
        NewTest = new Command(_ => OpenTest(null));
        EditTest = new Command(p => { if (p is CatalogTestRow r) OpenTest(r.Dto); });
        SaveTest = new Command(async _ => await SaveTestAsync());
        NewPanel = new Command(_ => OpenPanel(null));
        EditPanel = new Command(p => { if (p is CatalogPanelRow r) OpenPanel(r.Dto); });
        SavePanel = new Command(async _ => await SavePanelAsync());
        CloseEditor = new Command(_ => { TestEditorOpen = PanelEditorOpen = false; Say(null); });
    }

    public ObservableCollection<CatalogTestRow> Tests => _tests;
    public ObservableCollection<CatalogPanelRow> Panels => _panels;
    public ObservableCollection<DepartmentChoice> DepartmentFilter => _depts;
    public ObservableCollection<DepartmentOption> AllDepartments { get; } = [];

    string _department = "", _search = "";
    /// <summary>
    /// Null is stored as an empty string, which means no department filter; any real change refills
    /// the lists at once.
    /// </summary>
    public string Department { get => _department; set { if (Set(ref _department, value ?? "")) Fill(); } }
    public string Search { get => _search; set { if (Set(ref _search, value ?? "")) Fill(); } }
    /// <summary>
    /// Counts filtered tests only; panels are never filtered. Raised at the end of Fill.
    /// </summary>
    public bool NothingFound => Tests.Count == 0;

    bool _testEditorOpen;
    string _code = "", _name = "", _specimen = "", _priceText = "";
    Guid _departmentId;
    bool _isActive = true;
    public bool TestEditorOpen { get => _testEditorOpen; private set => Set(ref _testEditorOpen, value); }
    public bool IsNewTest => _testId is null;
    public string Code { get => _code; set => Set(ref _code, value); }
    public string Name { get => _name; set => Set(ref _name, value); }
    public Guid DepartmentId { get => _departmentId; set => Set(ref _departmentId, value); }
    public string Specimen { get => _specimen; set => Set(ref _specimen, value); }
    public string PriceText { get => _priceText; set => Set(ref _priceText, value); }
    public bool IsActive { get => _isActive; set => Set(ref _isActive, value); }

    bool _panelEditorOpen;
    string _panelCode = "", _panelName = "";
    bool _panelActive = true;
    public bool PanelEditorOpen { get => _panelEditorOpen; private set => Set(ref _panelEditorOpen, value); }
    public bool IsNewPanel => _panelId is null;
    public string PanelCode { get => _panelCode; set => Set(ref _panelCode, value); }
    public string PanelName { get => _panelName; set => Set(ref _panelName, value); }
    public bool PanelActive { get => _panelActive; set => Set(ref _panelActive, value); }
    public ObservableCollection<TestPick> PanelTests { get; } = [];

    /// <summary>
    /// Fetches the catalogue, then the departments sorted by SortOrder, and rebuilds the filter and
    /// the lists, all inside RunAsync.
    /// </summary>
    public Task LoadAsync() => RunAsync(async () =>
    {
        _catalog = await api.CatalogAsync();
        _deptList = (await api.DepartmentsAsync()).OrderBy(d => d.SortOrder).ToList();
        FillFilter();
        Fill();
    });

    void FillFilter()
    {
        // The selected filter code and editor department are restored through their fields after
        // the collections are rebuilt, so the setters' Fill does not run, and are then announced.
        var keep = _department;
        _depts.Clear();
        // The first choice has an empty code, which Fill treats as no filter.
        _depts.Add(new DepartmentChoice("", Lab.Desktop.Localization.Loc.Instance["AllDepartments"]));
        var language = Lab.Desktop.Localization.Loc.Instance.Language;
        var keepDepartmentId = DepartmentId;
        AllDepartments.Clear();
        // Every department is offered to the editor, e.g. code, " — ", local name, and the
        // localized Inactive suffix in parentheses for inactive ones.
        foreach (var d in _deptList) AllDepartments.Add(new DepartmentOption(d.Id, d.Code + " — " + MainViewModel.LocalName(d, language) + (d.IsActive ? "" : " (" + Lab.Desktop.Localization.Loc.Instance["Inactive"] + ")")));
        _departmentId = keepDepartmentId;
        OnPropertyChanged(nameof(DepartmentId));
        // The filter lists, in SortOrder order, only departments that at least one loaded test
        // belongs to.
        foreach (var d in _deptList.Where(d => _catalog.Tests.Any(t => t.DepartmentId == d.Id)))
            _depts.Add(new DepartmentChoice(d.Code, MainViewModel.LocalName(d, language)));
        _department = keep;
        OnPropertyChanged(nameof(Department));
    }

    void Fill()
    {
        var language = Lab.Desktop.Localization.Loc.Instance.Language;
        // ToDictionary throws if two departments share an Id; the same holds for test ids below.
        var names = _deptList.ToDictionary(d => d.Id, d => MainViewModel.LocalName(d, language));
        // The search is trimmed. A test passes when its code or name contains the text ignoring
        // case, e.g. "glu" matches code "GLU"; empty text passes every test.
        var q = _search.Trim();
        Tests.Clear();
        foreach (var t in _catalog.Tests)
        {
            if (_department.Length > 0 && t.DepartmentCode != _department) continue;
            if (q.Length > 0
                && !t.Code.Contains(q, StringComparison.OrdinalIgnoreCase)
                && !t.Name.Contains(q, StringComparison.OrdinalIgnoreCase)) continue;
            // When the test's department id is not in the list, the row shows its department code
            // instead.
            Tests.Add(new CatalogTestRow(t, names.GetValueOrDefault(t.DepartmentId, t.DepartmentCode)));
        }

        var codes = _catalog.Tests.ToDictionary(t => t.Id, t => t.Code);
        Panels.Clear();
        foreach (var p in _catalog.Panels)
            Panels.Add(new CatalogPanelRow(p, string.Join("، ", p.TestIds.Select(id => codes.GetValueOrDefault(id, "?")))));
        OnPropertyChanged(nameof(NothingFound));
    }

    void OpenTest(TestDto? t)
    {
        // Opening one editor closes the other.
        PanelEditorOpen = false;
        _testId = t?.Id;
        _testVersion = t?.Version ?? 0;
        Code = t?.Code ?? "";
        Name = t?.Name ?? "";
        // A new test defaults to the first active department in SortOrder order, or Guid.Empty
        // when none is active.
        DepartmentId = t?.DepartmentId ?? (_deptList.FirstOrDefault(d => d.IsActive)?.Id ?? Guid.Empty);
        Specimen = t?.SpecimenType ?? "";
        // Shown in invariant culture with at most two decimals, e.g. 12.50 becomes "12.5" and 3
        // becomes "3".
        PriceText = t?.Price?.ToString("0.##", CultureInfo.InvariantCulture) ?? "";
        IsActive = t?.IsActive ?? true;
        OnPropertyChanged(nameof(IsNewTest));
        Say(null);
        TestEditorOpen = true;
    }

    /// <summary>
    /// Reads the fields but does not save.
    /// </summary>
    public (SaveTestRequest? request, string? error) BuildTestRequest()
    {
        // Errors are message keys, not text. The price is checked first, so a bad price is
        // reported even when the name is also too short.
        if (!Money.TryParse(PriceText, out var price))
            return (null, "PriceTextInvalid");
        // The name must keep at least two characters after trimming; the code is not checked here.
        if (Name.Trim().Length < 2)
            return (null, "test_name_required");

        return (new SaveTestRequest(
            Code.Trim(), Name.Trim(), DepartmentId,
            string.IsNullOrWhiteSpace(Specimen) ? null : Specimen.Trim(),
            price, IsActive, _testVersion), null);
    }

    async Task SaveTestAsync()
    {
        var (request, error) = BuildTestRequest();
        if (request is null) { Say(error, true); return; }

        // When RunAsync returns false, the editor stays open with its fields and nothing reloads.
        if (!await RunAsync(() => api.SaveTestAsync(_testId, request))) return;
        TestEditorOpen = false;
        await LoadAsync();
        Say("Saved");
    }

    void OpenPanel(PanelDto? p)
    {
        TestEditorOpen = false;
        _panelId = p?.Id;
        _panelVersion = p?.Version ?? 0;
        // A new panel starts with the code prefix "PNL-".
        PanelCode = p?.Code ?? "PNL-";
        PanelName = p?.Name ?? "";
        PanelActive = p?.IsActive ?? true;
        PanelTests.Clear();
        // Picks list the active tests plus any inactive tests already in the panel, so those stay
        // listed when it is edited; tests in the panel start selected.
        foreach (var t in _catalog.Tests.Where(t => t.IsActive || (p?.TestIds.Contains(t.Id) ?? false)))
            PanelTests.Add(new TestPick(t) { IsSelected = p?.TestIds.Contains(t.Id) ?? false });

        OnPropertyChanged(nameof(IsNewPanel));
        Say(null);
        PanelEditorOpen = true;
    }

    async Task SavePanelAsync()
    {
        // At least one test must be selected; the code and name are only trimmed, with no further
        // checks.
        var ids = PanelTests.Where(t => t.IsSelected).Select(t => t.Dto.Id).ToArray();
        if (ids.Length == 0)
        {
            Say("panel_empty", true);
            return;
        }

        var request = new SavePanelRequest(
            PanelCode.Trim(), PanelName.Trim(), ids, PanelActive, _panelVersion);

        if (!await RunAsync(() => api.SavePanelAsync(_panelId, request))) return;
        PanelEditorOpen = false;
        await LoadAsync();
        Say("Saved");
    }

    /// <summary>
    /// Drops all loaded data and closes both editors; search text, filter code, editor fields and
    /// ids are kept.
    /// </summary>
    public void Clear()
    {
        _catalog = new CatalogDto([], []);
        _deptList = [];
        Tests.Clear();
        Panels.Clear();
        DepartmentFilter.Clear();
        AllDepartments.Clear();
        PanelTests.Clear();
        TestEditorOpen = PanelEditorOpen = false;
        Say(null);
    }

    /// <summary>Tabs and names translated.</summary>
    protected override void OnLanguageChanged()
    {
        FillFilter();
        Fill();
        foreach (var t in PanelTests) t.Retitle();
    }
}
