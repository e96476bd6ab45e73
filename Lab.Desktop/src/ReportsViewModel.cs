/*
 * Drives the report page through three modes held in one string: a search list of orders, one
 * order's department scopes and issued versions, and a preview of one PDF. A search fills Rows,
 * and opening an order fills Scopes and Versions. Drafting, issuing or viewing downloads PDF
 * bytes, which ShowAsync rasterizes into Pages and keeps in pdf together with the shown version.
 * Printing and saving use those same bytes and then record the output on the server, replacing
 * shown and its history row with the returned counts. A draft has no version, so it cannot be
 * printed or saved. WorklistRow separately wraps one order test of a department's worklist for
 * display.
 */
using System.IO;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using Lab.Application;
using Lab.Application.Reports;
using Lab.Application.Results;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;

namespace Lab.Desktop;

/// <summary>Reports — finding the order by barcode or name, drafting, issuing and printing.
///
/// The preview is rasterized from the same PDF that is printed or saved, so what the clerk
/// sees is what goes out.</summary>
public sealed class ReportsViewModel : PageModel
{
    /// <summary>
    /// These are the values Mode takes; IsList, IsOrder and IsPreview compare against them.
    /// </summary>
    private const string ListMode = "list";
    private const string OrderMode = "order";
    private const string PreviewMode = "preview";

    private readonly LabApiClient api;
    private readonly IReportDevice device;
    private bool loaded;
    /// <summary>
    /// The opened order; it stays null until an order has been fetched, and BackAsync and
    /// IssueAsync check it.
    /// </summary>
    private ReportOrderDto? order;
    /// <summary>
    /// The bytes behind the preview, kept so that Print and SaveCopy send exactly what Pages was
    /// made from; null while nothing is shown.
    /// </summary>
    private byte[]? pdf;
    /// <summary>
    /// The stored version behind the preview, or null for a draft or an empty preview. Its
    /// PrintCount decides whether a print counts as a reprint.
    /// </summary>
    private ReportVersionDto? shown;
    private bool previewIsDraft;

    /// <summary>Asks the host to confirm. Replaceable from tests.</summary>
    public Func<string, bool> Confirm { get; set; } = _ => false;

    public ReportsViewModel(LabApiClient api, IReportDevice device)
    {
        this.api = api;
        this.device = device;
        Find = new Command(async _ => await FindAsync());
        OpenOrder = new Command(async p => { if (p is ReportOrderRow r) await OpenOrderAsync(r.Dto.OrderId); });
        Back = new Command(async _ => await BackAsync());
        Draft = new Command(async p => { if (p is ReportScopeRow s) await DraftAsync(s); });
        Issue = new Command(async p => { if (p is ReportScopeRow s) await IssueAsync(s); });
        View = new Command(async p => { if (p is ReportVersionRow v) await ViewAsync(v.Dto); });
        Print = new Command(async _ => await PrintAsync());
        SaveCopy = new Command(async _ => await SaveCopyAsync());
    }

    public ICommand Find { get; }
    public ICommand OpenOrder { get; }
    public ICommand Back { get; }
    public ICommand Draft { get; }
    public ICommand Issue { get; }
    public ICommand View { get; }
    public ICommand Print { get; }
    public ICommand SaveCopy { get; }

    private string mode = "list";
    public string Mode
    {
        get => mode;
        private set
        {
            // Set returns true only on a real change, so the three mode flags are raised only
            // then.
            if (Set(ref mode, value)) { OnPropertyChanged(nameof(IsList)); OnPropertyChanged(nameof(IsOrder)); OnPropertyChanged(nameof(IsPreview)); }
        }
    }
    public bool IsList => mode == ListMode;
    public bool IsOrder => mode == OrderMode;
    public bool IsPreview => mode == PreviewMode;

    private IReadOnlyList<DepartmentDto> departments = [];
    public void SetDepartments(IReadOnlyList<DepartmentDto> list) => departments = list;

    /// <summary>
    /// Same naming rule as the report form list: code and localized name if the department is
    /// known, the bare code if not, and the combined label when there is no id.
    /// </summary>
    private string DepartmentName(Guid? id, string code) =>
        id is { } uid
            ? departments.FirstOrDefault(d => d.Id == uid) is { } d
                ? d.Code + " — " + MainViewModel.LocalName(d, Loc.Instance.Language)
                : code
            : Loc.Instance["ReportCombined"];

    private string searchText = "";
    public ObservableCollection<ReportOrderRow> Rows { get; } = [];
    public ObservableCollection<ReportScopeRow> Scopes { get; } = [];
    public ObservableCollection<ReportVersionRow> Versions { get; } = [];
    public ObservableCollection<ImageSource> Pages { get; } = [];

    private string previewTitle = "";
    private string reprintReason = "";

    public string SearchText { get => searchText; set => Set(ref searchText, value ?? ""); }

    /// <summary>
    /// This is false before the first completed search, so an untouched page does not claim that
    /// nothing was found.
    /// </summary>
    public bool NothingFound => loaded && Rows.Count == 0;

    /// <summary>Runs the search; false when it failed and Rows still hold the earlier results.</summary>
    public async Task<bool> LoadAsync()
    {
        // Mode and preview are reset before the request, so even a failed search returns to the
        // list view.
        Mode = ListMode;
        ClearPreview();
        return await RunAsync(async () =>
        {
            var found = await api.ReportOrdersAsync(SearchText, 100);
            // Cleared only after the results have arrived; on failure the earlier rows stay, as
            // the return value reports.
            Rows.Clear();
            foreach (var o in found) Rows.Add(new ReportOrderRow(o));
            loaded = true;
            OnPropertyChanged(nameof(NothingFound));
        }, doneKey: null);
    }

    /// <summary>Find — a sample barcode or the patient's name. One match opens it straight
    /// away, otherwise the list is shown to choose from.</summary>
    public async Task FindAsync()
    {
        if (!await LoadAsync()) return;
        // One match opens directly, but only for a non-blank search; a blank search that returns a
        // single order still shows the list.
        if (Rows.Count == 1 && SearchText.Trim().Length > 0)
        {
            await OpenOrderAsync(Rows[0].Dto.OrderId);
            return;
        }

        // A blank search that finds nothing only sets NothingFound, with no error message.
        if (Rows.Count == 0 && SearchText.Trim().Length > 0) Say("ReportNothingFound", error: true);
    }

    public ReportOrderDto? Order => order;
    public string OrderTitle => order is { } o
        ? o.OrderNo + " — " + SpecimensViewModel.Time(o.OrderedAt)
        : "";

    public string PatientText => order is { } o
        ? o.PatientNo + " — " + o.PatientName + " — " + PatientsViewModel.SexText(o.PatientSex) +
          " " + PatientsViewModel.AgeText(o.Age, o.AgeUnit) + (o.Doctor is null ? "" : " — " + o.Doctor)
        : "";

    public bool NoVersions => Versions.Count == 0;

    public async Task OpenOrderAsync(Guid orderId)
    {
        ReportOrderDto? fetched = null;
        // Mode turns to order only after the fetch has succeeded; on failure the page stays where
        // it was.
        if (!await RunAsync(async () => fetched = await api.ReportOrderAsync(orderId), doneKey: null)) return;
        ShowOrder(fetched!);
        Mode = OrderMode;
    }

    private void ShowOrder(ReportOrderDto dto)
    {
        order = dto;
        Scopes.Clear();
        // Rows get a delegate so department names follow the current language; each loop iteration
        // captures its own s or v.
        foreach (var s in dto.Scopes) Scopes.Add(new ReportScopeRow(s, () => DepartmentName(s.DepartmentId, s.DepartmentCode)));
        Versions.Clear();
        foreach (var v in dto.Versions) Versions.Add(new ReportVersionRow(v, () => DepartmentName(v.DepartmentId, v.DepartmentCode)));
        OnPropertyChanged(nameof(Order));
        OnPropertyChanged(nameof(OrderTitle));
        OnPropertyChanged(nameof(PatientText));
        OnPropertyChanged(nameof(NoVersions));
    }

    private async Task BackAsync()
    {
        // From a preview, Back returns to the order and fetches it again, so changed versions and
        // counts appear. From the order or the list, it reruns the search with the current text.
        if (IsPreview && order is not null)
        {
            ClearPreview();
            Mode = OrderMode;
            await OpenOrderAsync(order.OrderId);
            return;
        }

        await LoadAsync();
    }

    public string PreviewTitle { get => previewTitle; private set => Set(ref previewTitle, value); }

    /// <summary>A draft is the unnumbered trial one; it cannot be printed or stored.</summary>
    public bool PreviewIsDraft
    {
        get => previewIsDraft;
        // CanPrint derives from this flag, so it is raised again on every change.
        private set { if (Set(ref previewIsDraft, value)) OnPropertyChanged(nameof(CanPrint)); }
    }

    public bool CanPrint => !previewIsDraft && shown is not null;

    /// <summary>A reprint mark needs a reason, so a print after the first one must carry one.</summary>
    public bool NeedsReprintReason => shown is { } s && s.PrintCount > 0 && !previewIsDraft;

    public string ReprintReason { get => reprintReason; set => Set(ref reprintReason, value ?? ""); }

    /// <summary>
    /// For a current version with 2 pages printed once, this gives the localized pages and prints
    /// texts, the fingerprint and the current label, joined by " · ".
    /// </summary>
    public string PreviewInfo => shown is { } s
        ? string.Join(" · ", string.Format(Loc.Instance["ReportPages"], s.PageCount),
                             string.Format(Loc.Instance["ReportPrints"], s.PrintCount),
                             Loc.Instance["ReportFingerprint"] + " " + s.Fingerprint,
                             Loc.Instance[s.Current ? "ReportCurrent" : "ReportSuperseded"])
        : "";

    private void ClearPreview()
    {
        // Resets every preview field together so that no later print or save can use bytes from an
        // earlier report.
        Pages.Clear();
        pdf = null;
        shown = null;
        PreviewIsDraft = false;
        ReprintReason = "";
        Refresh();
    }

    private void Refresh()
    {
        OnPropertyChanged(nameof(CanPrint));
        OnPropertyChanged(nameof(NeedsReprintReason));
        OnPropertyChanged(nameof(PreviewInfo));
    }

    // The preview is rasterized from the very bytes that are printed or saved — one document,
    // three readings of it.
    private async Task ShowAsync(byte[] bytes, string title, ReportVersionDto? version)
    {
        // Rasterizes before touching any state, so if PagesAsync throws, the previous preview and
        // mode stay as they were.
        var pages = await device.PagesAsync(bytes);
        pdf = bytes;
        shown = version;
        Pages.Clear();
        foreach (var page in pages) Pages.Add(page);
        PreviewTitle = title;
        // A missing version means a draft; CanPrint then stays false, and Print and SaveCopy
        // return early.
        PreviewIsDraft = version is null;
        ReprintReason = "";
        Refresh();
        // Mode switches last, once Pages, the title and the flags are ready.
        Mode = PreviewMode;
    }

    private async Task DraftAsync(ReportScopeRow scope)
    {
        if (order is null) return;
        byte[]? bytes = null;
        // The draft is requested for the scope's department id; a null id is the one
        // DepartmentName labels as combined.
        if (!await RunAsync(async () => bytes = await api.ReportDraftAsync(order.OrderId, scope.Dto.DepartmentId),
                doneKey: null))
            return;
        await ShowAsync(bytes!, Loc.Instance["ReportDraftTitle"] + " — " + scope.Name, null);
        Say("ReportDraftShown", error: false);
    }

    private async Task IssueAsync(ReportScopeRow scope)
    {
        // Confirm returns false unless the host replaces it, so until then issuing stops here. The
        // prompt names the scope and the order and gives the counts of released and pending tests.
        if (order is null || !scope.CanIssue) return;
        if (!Confirm(string.Format(Loc.Instance["ConfirmIssueReport"], scope.Name, order.OrderNo,
                scope.Dto.ReleasedTests, scope.Dto.PendingTests))) return;

        IssueReportDto? issued = null;
        if (!await RunAsync(async () => issued = await api.IssueReportAsync(order.OrderId, scope.Dto.DepartmentId),
                doneKey: null))
            return;

        // Reload first so the scope list reflects the new state, then show what was issued.
        var reloaded = await TryReloadAsync();
        // If the reload fails, TryReloadAsync has already reported it; the old order data stays
        // and the issued version is still shown. When Created is false, the ReportUnchanged
        // message is used instead of ReportIssued.
        if (reloaded is not null) ShowOrder(reloaded);
        await ViewAsync(issued!.Report, issued.Created ? "ReportIssued" : "ReportUnchanged");
    }

    private async Task<ReportOrderDto?> TryReloadAsync()
    {
        if (order is null) return null;
        // Only ApiException is caught; its code becomes the error message, and null tells
        // IssueAsync to keep the current order data.
        try { return await api.ReportOrderAsync(order.OrderId); }
        catch (ApiException error) { Say(error.Code, error: true); return null; }
    }

    private async Task ViewAsync(ReportVersionDto version, string? done = null)
    {
        byte[]? bytes = null;
        // Fetches the stored PDF of that version, so the preview is made from that copy's bytes.
        // The title reads, for example, "HEM — Hematology — v3".
        if (!await RunAsync(async () => bytes = await api.ReportPdfAsync(version.Id), doneKey: null)) return;
        await ShowAsync(bytes!,
            DepartmentName(version.DepartmentId, version.DepartmentCode) + " — v" + version.VersionNo,
            version);
        Say(done, error: false);
    }

    /// <summary>
    /// For example, order 1042 with combined version 2 gives "1042-ALL-v2.pdf"; a department report
    /// uses its code in place of ALL. Without a shown version or an order, the name is
    /// "report.pdf".
    /// </summary>
    private string FileName => shown is { } v && order is not null
        ? order.OrderNo + "-" + (v.DepartmentId is null ? "ALL" : v.DepartmentCode) + "-v" + v.VersionNo + ".pdf"
        : "report.pdf";

    private async Task PrintAsync()
    {
        // Returns early while Busy is set, for a draft, and when nothing is shown.
        if (shown is null || pdf is null || PreviewIsDraft || Busy) return;
        var reason = ReprintReason.Trim();
        // Any print after the first is a reprint and needs a trimmed reason of at least 3
        // characters, so for example "ok" is refused.
        if (shown.PrintCount > 0 && reason.Length < 3)
        {
            Say("report_reprint_reason_required", error: true);
            return;
        }

        bool printed;
        try
        {
            // Only invalid-operation, print-system and I/O failures become a message; other
            // exceptions propagate.
            printed = await device.PrintAsync(pdf, "ElraVan Lab — " + FileName);
        }
        catch (Exception error) when (error is InvalidOperationException
            or System.Printing.PrintSystemException or IOException)
        {
            Say("ReportPrintFailed", error: true);
            return;
        }

        // When the device returns false, no output is recorded.
        if (!printed) return;
        // A reason is sent only for reprints; a first print records null.
        await RecordAsync(kind: "print", reason: shown.PrintCount > 0 ? reason : null,
            done: shown.PrintCount > 0 ? "ReportReprinted" : "ReportPrinted");
    }

    private async Task SaveCopyAsync()
    {
        if (shown is null || pdf is null || PreviewIsDraft || Busy) return;
        string? target;
        try
        {
            // SaveAs returns the chosen path or null, and null is treated as a cancel.
            target = device.SaveAs(pdf, FileName);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            Say("ReportSaveFailed", error: true);
            return;
        }

        if (target is null) return;   // The clerk cancelled — nothing happened.
        await RecordAsync(kind: "export", reason: null, done: "ReportSaved");
    }

    private async Task RecordAsync(string kind, string? reason, string done)
    {
        ReportVersionDto? updated = null;
        // Records the output against the shown version, passing its Version along with kind and
        // reason.
        if (!await RunAsync(async () => updated = await api.ReportOutputAsync(
                    shown!.Id, new ReportOutputRequest(kind, reason, shown.Version)),
                done))
            return;

        // The returned version carries the new counts, so after a first print NeedsReprintReason
        // turns true and the next print asks for a reason.
        shown = updated;
        ReprintReason = "";
        // Keep the history list in step with the stored counts.
        for (var i = 0; i < Versions.Count; i++)
            if (Versions[i].Dto.Id == updated!.Id)
                Versions[i] = new ReportVersionRow(updated!, () => DepartmentName(updated!.DepartmentId, updated.DepartmentCode));
        // Raises CanPrint, NeedsReprintReason and PreviewInfo for the updated version.
        Refresh();
    }

    protected override void OnLanguageChanged()
    {
        // Rows retitle themselves. PatientText uses the sex and age helpers, and PreviewInfo uses
        // localized labels, so both are raised again.
        foreach (var r in Rows) r.Retitle();
        foreach (var s in Scopes) s.Retitle();
        foreach (var v in Versions) v.Retitle();
        OnPropertyChanged(nameof(PatientText));
        Refresh();
    }

    public void Clear()
    {
        // Returns to a fresh list page; with loaded false, NothingFound stays hidden until a new
        // search completes.
        Rows.Clear(); Scopes.Clear(); Versions.Clear();
        order = null; SearchText = ""; loaded = false;
        ClearPreview();
        Mode = ListMode;
        Say(null, error: false);
        OnPropertyChanged(nameof(NothingFound));
    }
}

/// <summary>One row of the guided result grid: one order test of the department.</summary>
public sealed class WorklistRow : Observable
{
    public WorklistRow(WorklistRowDto dto) => Dto = dto;

    public WorklistRowDto Dto { get; }

    /// <summary>
    /// Order number and test code joined by an underscore, for example "1042_GLU".
    /// </summary>
    public string Key => Dto.OrderNo + "_" + Dto.TestCode;

    public string TestText => Dto.TestCode + " — " + Dto.TestName;
    public string Department => Dto.DepartmentCode;
    public string PatientText => Dto.PatientNo + " — " + Dto.PatientName;
    public string OrderNo => Dto.OrderNo;
    /// <summary>
    /// A test without a specimen number shows a dash.
    /// </summary>
    public string SpecimenNo => Dto.SpecimenNo ?? "—";
    /// <summary>
    /// Compared exactly with "urgent"; any other priority value counts as not urgent.
    /// </summary>
    public bool IsUrgent => Dto.Priority == "urgent";
    public string PriorityText => OrdersViewModel.PriorityText(Dto.Priority);
    public bool HasCritical => Dto.HasCritical;
    public string StatusText => ResultsViewModel.WorkStatusText(Dto.Status);

    /// <summary>
    /// Uses the received time when present, otherwise the order time.
    /// </summary>
    public string WhenText => SpecimensViewModel.Time(Dto.ReceivedAt ?? Dto.OrderedAt);

    /// <summary>
    /// Raises only the two texts built by the priority and status helpers; the other texts come
    /// straight from the row data.
    /// </summary>
    public void Retitle()
    {
        OnPropertyChanged(nameof(PriorityText));
        OnPropertyChanged(nameof(StatusText));
    }
}
