/*
 * Drives a lab-test set-up page with two modes: a filtered, searchable list of catalogue entries,
 * and a detail view of one test's draft, approved and older versions. Every server reply for a
 * test goes through Load, which replaces the cached test, rebuilds the version rows and shows the
 * draft if there is one, else the approved version. Show copies a version's method, note and
 * components into PartEditor objects, and BuildRequest turns those back into components and checks
 * them locally with TestSetupMapping and TestSetupCheck. Call Changed whenever test, shown or
 * CanWrite change, because the derived detail properties raise no notifications of their own.
 */
using Lab.Application.TestSetup;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;
using Lab.Domain;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Lab.Desktop;

/// <summary>Test configuration: draft / approved versions of the test set-up.</summary>
public sealed class TestSetupViewModel : PageModel
{
    private readonly LabApiClient api;
    /// <summary>
    /// test is the last TestSetupDto received; shown is the version loaded in the editor, which may
    /// be the draft, the approved version or an older one fetched by id.
    /// </summary>
    private TestSetupDto? test;
    private TestVersionDto? shown;
    private bool canWrite;
    /// <summary>
    /// Holds the unfiltered list from the server; Fill rebuilds Rows from it, so changing a filter
    /// or the search needs no new request.
    /// </summary>
    private TestSetupRowDto[] all = [];
    /// <summary>
    /// The raw problem DTOs are kept so their texts can be phrased again after a language change.
    /// </summary>
    private List<SetupProblemDto> problems = [];

    public TestSetupViewModel(LabApiClient api)
    {
        this.api = api;
        Reload = new Command(async _ => await LoadAsync());
        // The clicked row arrives as the command parameter; any other parameter type is ignored.
        Open = new Command(async p => { if (p is TestSetupRow r) await OpenAsync(r.Dto.TestId); });
        // The list is fetched again on the way back, so its counts reflect drafts started, saved
        // or approved in the detail view.
        Back = new Command(async _ => { Mode = "list"; await LoadAsync(); });
        NewDraft = new Command(async _ => await NewDraftAsync());
        SaveDraft = new Command(async _ => await SaveAsync(false));
        Approve = new Command(async _ => await SaveAsync(true));
        Discard = new Command(async _ => await DiscardAsync());
        ShowDraft = new Command(_ => Show(test?.Draft));
        ShowApproved = new Command(_ => Show(test?.Approved));
        ShowVersion = new Command(async p => { if (p is VersionRow v) await ShowVersionAsync(v.Dto.Id); });
        // Every rule's Renumber runs again whenever parts are added, removed or moved.
        AddPart = new Command(_ => { Parts.Add(new PartEditor(null)); Renumber(); });
        RemovePart = new Command(p => { if (p is PartEditor pe) { Parts.Remove(pe); Renumber(); } });
        AddRule = new Command(p => { if (p is PartEditor pe) pe.Rules.Add(new RuleEditor(pe, null)); });
        RemoveRule = new Command(p => { if (p is RuleEditor r) r.Part.Rules.Remove(r); });
        MoveUp = new Command(p =>
        {
            if (p is not PartEditor pe) return;
            var at = Parts.IndexOf(pe);
            // at <= 0 covers both the first part (0) and a part that is not in the collection
            // (-1).
            if (at <= 0) return;
            Parts.Move(at, at - 1);
            Renumber();
        });
    }

    /// <summary>Asks before a destructive action. The default refuses, so a handler
    /// that was never wired cannot silently discard a draft the user is editing.</summary>
    public Func<string, bool> Confirm { get; set; } = _ => false;

    public ICommand Reload { get; }
    public ICommand Open { get; }
    public ICommand Back { get; }
    public ICommand NewDraft { get; }
    public ICommand SaveDraft { get; }
    public ICommand Approve { get; }
    public ICommand Discard { get; }
    public ICommand ShowDraft { get; }
    public ICommand ShowApproved { get; }
    public ICommand ShowVersion { get; }
    public ICommand AddPart { get; }
    public ICommand RemovePart { get; }
    public ICommand AddRule { get; }
    public ICommand RemoveRule { get; }
    public ICommand MoveUp { get; }

    /// <summary>
    /// Changed is raised here because CanStartDraft, Editable and ReadOnly all read CanWrite.
    /// </summary>
    public bool CanWrite { get => canWrite; set { if (Set(ref canWrite, value)) Changed(); } }

    private string mode = "list";
    public string Mode { get => mode; private set => Set(ref mode, value); }

    // ---------------- list ----------------

    public ObservableCollection<TestSetupRow> Rows { get; } = [];
    public ObservableCollection<NamedChoice> StatusFilters { get; } =
    [
        new("", "SetupFilterAll"),
        new("none", "SetupFilterNone"),
        new("draft", "SetupFilterDraft"),
        new("inuse", "SetupFilterInUse"),
    ];

    private string statusFilter = "";
    public string StatusFilter
    {
        get => statusFilter;
        // A null value becomes "", the value of the "all" filter, and Fill runs only when Set
        // reports an actual change.
        set { if (Set(ref statusFilter, value ?? "")) Fill(); }
    }

    private string search = "";
    public string Search
    {
        get => search;
        set { if (Set(ref search, value ?? "")) Fill(); }
    }

    public bool NothingFound => Rows.Count == 0;

    /// <summary>What the "found N" line reports — how many catalogue entries,
    /// how many of them are in use, and how many have a draft running.</summary>
    public string Totals =>
        string.Format(Loc.Instance["SetupTotals"], all.Length,
            all.Count(r => r.ApprovedVersionNo is not null), all.Count(r => r.HasDraft));

    /// <summary>
    /// Fetches the whole catalogue again, then re-applies the current status filter and search term
    /// to it.
    /// </summary>
    public Task LoadAsync() => RunAsync(async () =>
    {
        all = await api.TestSetupListAsync();
        Fill();
    });

    private void Fill()
    {
        // For example, a search of "  hb " trims to "hb" and keeps a row whose code, name or
        // department code contains "HB" in any case. An empty term keeps every row that passes the
        // status filter.
        var term = search.Trim();
        Rows.Clear();
        foreach (var r in all)
        {
            // "none" keeps rows with no approved version, "draft" keeps rows with a draft, and
            // "inuse" keeps rows with an approved version. "" or any other value keeps all rows.
            if (statusFilter == "none" && r.ApprovedVersionNo is not null) continue;
            if (statusFilter == "draft" && !r.HasDraft) continue;
            if (statusFilter == "inuse" && r.ApprovedVersionNo is null) continue;
            if (term.Length > 0
                && !r.Code.Contains(term, StringComparison.OrdinalIgnoreCase)
                && !r.Name.Contains(term, StringComparison.OrdinalIgnoreCase)
                && !r.DepartmentCode.Contains(term, StringComparison.OrdinalIgnoreCase))
                continue;

            Rows.Add(new TestSetupRow(r));
        }
        // NothingFound and Totals are computed, so they are announced here once Rows has been
        // rebuilt.
        OnPropertyChanged(nameof(NothingFound));
        OnPropertyChanged(nameof(Totals));
    }

    // ---------------- detail ----------------

    public ObservableCollection<VersionRow> Versions { get; } = [];

    public TestSetupDto? Test => test;
    public string TestTitle => test is { } t ? $"{t.Code} — {t.Name}" : "";

    public bool HasDraft => test?.Draft is not null;
    public bool HasApproved => test?.Approved is not null;

    /// <summary>Only a supervisor may <i>start</i> a draft — from there anyone who edits may.</summary>
    public bool CanStartDraft => CanWrite && test is not null && test.Draft is null;

    public TestVersionDto? Shown => shown;
    public bool HasShown => shown is not null;
    public bool IsDraftShown => shown?.Status == "draft";

    /// <summary>A retired version never opens for editing — only the draft does.</summary>
    public bool Editable => CanWrite && IsDraftShown;
    public bool ReadOnly => !Editable;

    /// <summary>
    /// The status text comes from a key built from the status, e.g. "SetupStatus_draft".
    /// </summary>
    public string ShownTitle => shown is null
        ? Loc.Instance["SetupNothingYet"]
        : $"v{shown.VersionNo} — {Loc.Instance["SetupStatus_" + shown.Status]}";

    public string ShownDetail
    {
        get
        {
            if (shown is null) return "";
            // Any status other than "draft" or "approved" uses the retired text, which takes
            // ApprovedBy together with RetiredAt.
            return shown.Status switch
            {
                "draft" => Loc.Instance["SetupDraftHint"],
                "approved" => string.Format(
                    Loc.Instance["SetupApprovedBy"], shown.ApprovedBy, shown.ApprovedAt?.ToLocalTime().ToString("yyyy-MM-dd HH:mm")),
                _ => string.Format(
                    Loc.Instance["SetupRetiredOn"], shown.ApprovedBy, shown.RetiredAt?.ToLocalTime().ToString("yyyy-MM-dd HH:mm")),
            };
        }
    }

    private string method = "";
    public string Method { get => method; set => Set(ref method, value ?? ""); }

    private string note = "";
    public string Note { get => note; set => Set(ref note, value ?? ""); }

    public ObservableCollection<PartEditor> Parts { get; } = [];
    public ObservableCollection<string> Problems { get; } = [];
    public bool HasProblems => Problems.Count > 0;

    public async Task OpenAsync(Guid testId)
    {
        // Mode becomes "detail" only when RunAsync reports success, so a failed fetch leaves the
        // list on screen.
        if (await RunAsync(async () =>
        {
            Load(await api.TestSetupAsync(testId));
        }))
            Mode = "detail";
    }

    private void Load(TestSetupDto dto)
    {
        test = dto;
        Versions.Clear();
        foreach (var v in dto.Versions)
            Versions.Add(new VersionRow(v));

        // If the test has neither a draft nor an approved version, shown becomes null and the
        // editor is empty.
        Show(dto.Draft ?? dto.Approved);
    }

    private void Show(TestVersionDto? v)
    {
        shown = v;
        Method = v?.Method ?? "";
        Note = v?.Note ?? "";
        Parts.Clear();
        // A null version or null components yields an empty part list.
        foreach (var c in v?.Components ?? [])
            Parts.Add(new PartEditor(c));
        // Problems from the previous contents no longer apply to the version now shown.
        SetProblems([]);
        Changed();
    }

    /// <summary>Opens an approved (or retired) version for reading.</summary>
    private async Task ShowVersionAsync(Guid id)
    {
        // The draft and approved versions are already held in test, so only other versions cost a
        // request.
        if (test?.Draft?.Id == id) { Show(test.Draft); return; }
        if (test?.Approved?.Id == id) { Show(test.Approved); return; }

        await RunAsync(async () => Show(await api.TestVersionAsync(id)));
    }

    private void Changed()
    {
        // These are the properties derived from test, shown and CanWrite.
        foreach (var p in new[] { nameof(Test), nameof(TestTitle), nameof(HasDraft), nameof(HasApproved),
            nameof(CanStartDraft), nameof(Shown), nameof(HasShown), nameof(IsDraftShown),
            nameof(Editable), nameof(ReadOnly), nameof(ShownTitle), nameof(ShownDetail) })
            OnPropertyChanged(p);
    }

    private void Renumber()
    {
        foreach (var p in Parts)
            foreach (var r in p.Rules)
                r.Renumber();
    }

    // ---------------- actions ----------------

    private async Task NewDraftAsync()
    {
        if (test is null) return;
        // The server returns the whole test, and Load then shows the new draft because it prefers
        // the draft.
        await RunAsync(async () => Load(await api.CreateTestDraftAsync(test.TestId)), "SetupDraftStarted");
    }

    /// <summary>
    /// Builds the save request, or the problems standing in the way of it. The checks are
    /// <see cref="TestSetupCheck"/>'s own, so what is reported here is what the server would
    /// refuse — an approve shows its problems without having to be sent first.
    /// </summary>
    public (SaveDraftRequest? request, List<SetupProblemDto> problems) BuildRequest(bool forApproval = false)
    {
        var components = new List<ComponentDto>();
        foreach (var part in Parts)
        {
            // The first part that cannot build stops the whole build with its single problem, and
            // the parts after it are not checked.
            var (c, problem) = part.Build();
            if (c is null) return (null, [problem]);
            components.Add(c);
        }

        // The same read the server makes of a save (TestSetupMapping.Build + TestSetupCheck).
        var drafted = TestSetupMapping.Build(Guid.Empty, components);
        var found = TestSetupCheck.Check(drafted, forApproval)
            .Select(x => new SetupProblemDto(x.Code, x.Component, x.Rule))
            .ToList();

        if (found.Count > 0)
            return (null, found);

        // The version of the loaded draft goes with the request, or 0 when nothing is shown.
        return (new SaveDraftRequest(Method, Note, components.ToArray(), shown?.Version ?? 0), []);
    }

    private async Task SaveAsync(bool approve)
    {
        // Read-only views, such as an approved or retired version, send nothing.
        if (!Editable || shown is null || test is null) return;

        var (request, found) = BuildRequest(approve);
        // The problem list is replaced before any request, and is cleared when the checks pass.
        SetProblems(found);

        if (request is null)
        {
            Say("SetupFixProblems", true);
            return;
        }

        // Confirmation is asked only for an approval, and only after the local checks pass.
        if (approve && !Confirm(string.Format(Loc.Instance["ConfirmApproveSetup"], test.Code, shown.VersionNo)))
            return;

        // The id is copied first because Load inside the lambda replaces shown.
        var id = shown.Id;

        if (await RunAsync(async () =>
        {
            try
            {
                var dto = await api.SaveTestDraftAsync(id, request);
                Load(dto);

                // Approval is a second call, made on the draft returned by the save and with that
                // draft's Version. If it fails, the saved draft stays loaded.
                if (approve && dto.Draft is { } d)
                {
                    Load(await api.ApproveTestVersionAsync(d.Id, d.Version));
                }
            }
            catch (ApiException e) when (e.Code == "setup_invalid")
            {
                // The server reported the problems again — show them where the editor is.
                SetProblems(ReadProblems(e));
                // Rethrown so that RunAsync still counts the save as failed.
                throw;
            }
        }, approve ? "SetupApproved" : "Saved")
            && HasProblems)
            Say("SetupFixProblems", true);
    }

    private async Task DiscardAsync()
    {
        if (!Editable || shown is null || test is null) return;
        if (!Confirm(string.Format(Loc.Instance["ConfirmDiscardSetup"], test.Code, shown.VersionNo))) return;

        var id = shown.Id;
        // The draft's Version is sent along with the discard.
        var version = shown.Version;

        await RunAsync(async () =>
        {
            Load(await api.DiscardTestDraftAsync(id, version));
        }, "SetupDiscarded");
    }

    /// <summary>
    /// Reads the problem list out of a <c>setup_invalid</c> reply. Tolerant: a body
    /// that is not the expected shape is simply not there — the user still sees the code.
    /// </summary>
    public static List<SetupProblemDto> ReadProblems(ApiException e)
    {
        // A null body gives an empty list.
        if (e.Body is null) return [];
        try
        {
            using var doc = System.Text.Json.JsonDocument.Parse(e.Body);
            // Only a top-level "problems" property is read. It is deserialized with the web
            // defaults, which use camel-case names matched without regard to case. Malformed JSON
            // also gives an empty list.
            if (!doc.RootElement.TryGetProperty("problems", out var list)) return [];
            return System.Text.Json.JsonSerializer
                .Deserialize<List<SetupProblemDto>>(list, System.Text.Json.JsonSerializerOptions.Web) ?? [];
        }
        catch (System.Text.Json.JsonException) { return []; }
    }

    private void SetProblems(List<SetupProblemDto> list)
    {
        problems = list;
        Problems.Clear();
        foreach (var p in list)
            Problems.Add(Describe(p));
        OnPropertyChanged(nameof(HasProblems));
    }

    public static string Describe(SetupProblemDto p)
    {
        // For example, component "A" with rule 2 gives "A · " plus SetupRuleN formatted with 2,
        // then ": " and the localized error for the code. Without a component, only the error text
        // remains.
        var prefix = p.Component is null
            ? ""
            : p.Rule is { } rule
                ? $"{p.Component} · {string.Format(Loc.Instance["SetupRuleN"], rule)}: "
                : $"{p.Component}: ";

        return prefix + Loc.Error(p.Code);
    }

    // ---------------- session ----------------

    public void Clear()
    {
        // Drops every cached reply and the editor contents, clears the message and returns to list
        // mode.
        all = [];
        test = null;
        shown = null;
        Rows.Clear();
        Versions.Clear();
        Parts.Clear();
        SetProblems([]);
        Mode = "list";
        Changed();
        Say(null);
    }

    /// <summary>Re-reads the filters, the rows and the problem texts under the new language.</summary>
    protected override void OnLanguageChanged()
    {
        // Retitling lets the filters, rows and version rows pick up texts in the new language.
        SetupChoices.Retitle();
        foreach (var f in StatusFilters)
            f.Retitle();
        foreach (var r in Rows)
            r.Retitle();
        foreach (var v in Versions)
            v.Retitle();

        // The problem texts are phrased when they are asked for, not stored.
        SetProblems(problems);
        // Totals uses a localized format, so it is announced again.
        OnPropertyChanged(nameof(Totals));
        Changed();
    }
}
