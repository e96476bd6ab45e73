using System.Collections.ObjectModel;
using Lab.Application;
using Lab.Application.Orders;
using Lab.Application.Reports;
using Lab.Desktop.Localization;

namespace Lab.Desktop;

/// <summary>One order in the orders list.</summary>
public sealed class OrderSummaryRow(OrderSummaryDto dto) : Observable
{
    public OrderSummaryDto Dto { get; } = dto;
    public string PatientText => Dto.PatientNo + " — " + Dto.PatientName;
    public bool IsUrgent => Dto.Priority == "urgent";
    public string PriorityText => OrdersViewModel.PriorityText(Dto.Priority);
    public string StatusText => OrdersViewModel.StatusText(Dto.Status);
    public string TotalText => Money.Text(Dto.Total);
    public string CreatedText => SpecimensViewModel.Time(Dto.CreatedAt);

    public void Retitle()
    {
        OnPropertyChanged(nameof(PriorityText));
        OnPropertyChanged(nameof(StatusText));
    }
}

/// <summary>One order in the reports list.</summary>
public sealed class ReportOrderRow(ReportOrderRowDto dto) : Observable
{
    public ReportOrderRowDto Dto { get; } = dto;
    public string PatientText => Dto.PatientNo + " — " + Dto.PatientName;
    public string TestsText => Dto.ReleasedTests + " / " + Dto.TotalTests;
    public string WhenText => SpecimensViewModel.Time(Dto.OrderedAt);
    public void Retitle() => OnPropertyChanged(nameof(WhenText));
}

/// <summary>One report an order can have: a department's, or the combined one.</summary>
public sealed class ReportScopeRow(ReportScopeDto dto, Func<string> name) : Observable
{
    public ReportScopeDto Dto { get; } = dto;
    public string Name => name();
    public bool CanIssue => Dto.CanIssue;
    public void Retitle() => OnPropertyChanged(nameof(Name));
}

/// <summary>One issued report version.</summary>
public sealed class ReportVersionRow(ReportVersionDto dto, Func<string> name) : Observable
{
    public ReportVersionDto Dto { get; } = dto;
    public string Name => name();
    public string WhenText => SpecimensViewModel.Time(Dto.IssuedAt);
    public void Retitle() => OnPropertyChanged(nameof(Name));
}

/// <summary>A department in a filter list; the empty code is "all".</summary>
public sealed record DepartmentChoice(string Code, string Name);

/// <summary>A department to choose for a test.</summary>
public sealed record DepartmentOption(Guid Id, string Name);

/// <summary>A test that can be ticked (into a panel, an order or a visit).</summary>
public sealed class TestPick(TestDto dto) : Observable
{
    private bool isSelected;
    public TestDto Dto { get; } = dto;
    public bool IsSelected { get => isSelected; set => Set(ref isSelected, value); }
    /// <summary>Already on the order: shown, not offered again.</summary>
    public bool Existing { get; init; }
    public string Display => Dto.Code + " — " + Dto.Name + (Dto.Price is { } p ? "  ·  " + Money.Text(p) : "");
    public void Retitle() => OnPropertyChanged(nameof(Display));
}

/// <summary>A panel that can be ticked into an order or a visit.</summary>
public sealed class PanelPick(PanelDto dto) : Observable
{
    private bool isSelected;
    public PanelDto Dto { get; } = dto;
    public bool IsSelected { get => isSelected; set => Set(ref isSelected, value); }
    public string Display => Dto.Code + " — " + Dto.Name;
}

/// <summary>A department's tests in the picker.</summary>
public sealed class TestPickGroup(DepartmentDto department, IEnumerable<TestPick> tests) : Observable
{
    public DepartmentDto Department { get; } = department;
    public string Name => Department.Code + " — " + MainViewModel.LocalName(Department, Loc.Instance.Language);
    public ObservableCollection<TestPick> Tests { get; } = new(tests);
    public void Retitle() => OnPropertyChanged(nameof(Name));
}

/// <summary>
/// Choosing tests and panels for an order or a visit: the active catalogue of active departments,
/// by department, with a search. Tests already on the order are shown but cannot be chosen.
/// </summary>
public sealed class TestPicker : Observable
{
    private string search = "";
    private List<TestPickGroup> all = [];

    public ObservableCollection<TestPickGroup> Groups { get; } = [];
    public ObservableCollection<PanelPick> Panels { get; } = [];

    public string Search
    {
        get => search;
        set { if (Set(ref search, value ?? "")) Filter(); }
    }

    /// <summary>The ticked tests and panels.</summary>
    public Guid[] TestIds => all.SelectMany(g => g.Tests).Where(t => t.IsSelected && !t.Existing).Select(t => t.Dto.Id).ToArray();
    public Guid[] PanelIds => Panels.Where(p => p.IsSelected).Select(p => p.Dto.Id).ToArray();

    public void Load(CatalogDto catalog, IReadOnlyList<DepartmentDto> departments, IReadOnlyCollection<Guid>? existing)
    {
        all = departments.Where(d => d.IsActive).OrderBy(d => d.SortOrder)
            .Select(d => new TestPickGroup(d, catalog.Tests
                .Where(t => t.DepartmentId == d.Id && t.IsActive && t.DepartmentActive)
                .OrderBy(t => t.SortOrder)
                .Select(t => new TestPick(t) { Existing = existing?.Contains(t.Id) == true })))
            .Where(g => g.Tests.Count > 0)
            .ToList();
        Panels.Clear();
        foreach (var p in catalog.Panels.Where(p => p.IsActive)) Panels.Add(new PanelPick(p));
        search = "";
        OnPropertyChanged(nameof(Search));
        Filter();
    }

    public void Clear()
    {
        all = [];
        Groups.Clear();
        Panels.Clear();
        search = "";
        OnPropertyChanged(nameof(Search));
    }

    public void Retitle()
    {
        foreach (var g in all) g.Retitle();
    }

    private void Filter()
    {
        var q = search.Trim();
        Groups.Clear();
        foreach (var g in all)
            if (q.Length == 0 || g.Tests.Any(t => Matches(t, q))) Groups.Add(g);
    }

    private static bool Matches(TestPick t, string q) =>
        t.Dto.Code.Contains(q, StringComparison.OrdinalIgnoreCase) || t.Dto.Name.Contains(q, StringComparison.OrdinalIgnoreCase);
}
