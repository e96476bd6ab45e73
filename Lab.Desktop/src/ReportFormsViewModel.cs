/*
 * Lists the stored report templates and edits one at a time, in the form of heading, footer,
 * paper, language and which marks to show. ReportFormRow wraps a template and asks a name delegate
 * for its label on every read, so Retitle only has to raise change events after a language switch.
 * The view model is in list mode while editing is null. Open copies a template's fields into the
 * editable properties, SaveAsync sends them back and swaps in the returned template, and
 * SampleAsync rasterizes the department's sample PDF into Pages. Back reloads the list, which also
 * closes the editor.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using Lab.Application;
using Lab.Application.Reports;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;

namespace Lab.Desktop;

/// <summary>Printing forms — the heading, footer and components of a report; a department's,
/// or the combined one.</summary>
public sealed class ReportFormRow : Observable
{
    /// <summary>
    /// Kept as a delegate rather than a string so Name is computed each time it is read; after
    /// Retitle the owner's lookup can give a different, localized text.
    /// </summary>
    private readonly Func<string> name;

    public ReportFormRow(ReportTemplateDto dto, Func<string> name)
    {
        this.name = name;
        Dto = dto;
    }

    public ReportTemplateDto Dto { get; }
    /// <summary>
    /// The combined template has no department id. For example, a department template with code HEM
    /// gives "HEM", and the combined one gives "ALL".
    /// </summary>
    public string Key => Dto.DepartmentId is null ? "ALL" : Dto.DepartmentCode;
    public string Name => name();

    /// <summary>
    /// Version 0 marks the built-in form. A saved version shows its number, paper, language, who
    /// saved it and when, with an empty time when SavedAt is null.
    /// </summary>
    public string Detail => Dto.VersionNo == 0
        ? Loc.Instance["ReportFormBuiltIn"]
        : string.Format(Loc.Instance["ReportFormVersion"], Dto.VersionNo, Dto.Paper, Dto.Language,
            Dto.SavedBy, Dto.SavedAt is { } t ? SpecimensViewModel.Time(t) : "");

    /// <summary>
    /// The row caches no text, so raising both change events is enough for bindings to read the new
    /// language.
    /// </summary>
    public void Retitle()
    {
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(Detail));
    }
}

/// <summary>Printing forms — edit the heading and footer of one report, then rasterize it so
/// what is saved is what will be printed.</summary>
public sealed class ReportFormsViewModel : PageModel
{
    private readonly LabApiClient api;
    private readonly IReportDevice device;
    /// <summary>
    /// The row being edited; null means list mode. IsEditing, IsList and EditingName derive from
    /// it, so each change must be followed by Changed().
    /// </summary>
    private ReportFormRow? editing;
    private IReadOnlyList<DepartmentDto> departments = [];

    public ReportFormsViewModel(LabApiClient api, IReportDevice device)
    {
        this.api = api;
        this.device = device;
        Edit = new Command(p => { if (p is ReportFormRow r) Open(r); });
        Save = new Command(async _ => await SaveAsync());
        Sample = new Command(async _ => await SampleAsync());
        Back = new Command(async _ => await LoadAsync());
        // Each choice pairs a stored code with a localization key; OnLanguageChanged retitles
        // them.
        Papers = [new("A4", "PaperA4Report"), new("A5", "PaperA5Report")];
        Languages = [new("ku", "LangKurdish"), new("ar", "LangArabic"), new("en", "LangEnglish")];
    }

    public ICommand Edit { get; }
    public ICommand Save { get; }
    public ICommand Sample { get; }
    public ICommand Back { get; }

    public IReadOnlyList<NamedChoice> Papers { get; }
    public IReadOnlyList<NamedChoice> Languages { get; }

    public ObservableCollection<ReportFormRow> Rows { get; } = [];
    public ObservableCollection<ImageSource> Pages { get; } = [];  // Sample preview.

    public bool IsEditing => editing is not null;
    public bool IsList => editing is null;
    public string EditingName => editing?.Name ?? "";

    private string paper = "A4";
    /// <summary>
    /// A null from a binding falls back to the default value instead of being stored.
    /// </summary>
    public string Paper { get => paper; set => Set(ref paper, value ?? "A4"); }
    private string language = "ku";
    public string Language { get => language; set => Set(ref language, value ?? "ku"); }
    private string title = "";
    public string Title { get => title; set => Set(ref title, value ?? ""); }
    private string footer = "";
    public string Footer { get => footer; set => Set(ref footer, value ?? ""); }
    private bool showLogo = true;
    public bool ShowLogo { get => showLogo; set => Set(ref showLogo, value); }
    private bool showStamp = true;
    public bool ShowStamp { get => showStamp; set => Set(ref showStamp, value); }
    private bool showSignature = true;
    public bool ShowSignature { get => showSignature; set => Set(ref showSignature, value); }

    /// <summary>
    /// This is only the lookup used by Name. Rows read it on demand, so until it is set, department
    /// templates fall back to their stored code.
    /// </summary>
    public void SetDepartments(IReadOnlyList<DepartmentDto> list) => departments = list;

    /// <summary>
    /// A department known in the list shows its code and localized name, an unknown one only its
    /// stored code, and a template without department id gets the combined label.
    /// </summary>
    private string Name(ReportTemplateDto t) => t.DepartmentId is { } id
        ? departments.FirstOrDefault(d => d.Id == id) is { } d
            ? d.Code + " — " + MainViewModel.LocalName(d, Loc.Instance.Language)
            : t.DepartmentCode
        : Loc.Instance["ReportCombined"];

    public async Task LoadAsync()
    {
        // Close comes first so the page is back in list mode even if the fetch fails.
        Close();
        await RunAsync(async () =>
        {
            var forms = await api.ReportTemplatesAsync();
            // Cleared only after the fetch has returned, so a failed request leaves the previous
            // rows in place.
            Rows.Clear();
            // foreach gives each iteration its own t, so each row's delegate names its own
            // template.
            foreach (var t in forms) Rows.Add(new ReportFormRow(t, () => Name(t)));
        }, doneKey: null);
    }

    private void Open(ReportFormRow row)
    {
        editing = row;
        var d = row.Dto;
        // Editing changes only these properties; the row's Dto stays as loaded until a save
        // replaces the row.
        Paper = d.Paper; Language = d.Language;
        Title = d.Title ?? ""; Footer = d.Footer ?? "";
        ShowLogo = d.ShowLogo; ShowStamp = d.ShowStamp; ShowSignature = d.ShowSignature;
        // Drops the preview of any form opened before.
        Pages.Clear();
        Say(null, error: false);
        Changed();
    }

    private void Close()
    {
        editing = null;
        Pages.Clear();
        Changed();
    }

    private void Changed()
    {
        OnPropertyChanged(nameof(IsEditing));
        OnPropertyChanged(nameof(IsList));
        OnPropertyChanged(nameof(EditingName));
    }

    private async Task SaveAsync()
    {
        if (editing is null) return;
        var t = editing.Dto;
        ReportTemplateDto? saved = null;
        // Sends the edited fields together with the version number the edit started from.
        if (!await RunAsync(async () => saved = await api.SaveReportTemplateAsync(
                new SaveReportTemplateRequest(t.DepartmentId, Paper, Language, Title, Footer,
                    ShowLogo, ShowStamp, ShowSignature, t.VersionNo)),
                "ReportFormSaved"))
            return;

        // Replaces the row and keeps editing the returned template, so a further save sends the
        // new version number. If the row is no longer in Rows, only editing is updated.
        var row = new ReportFormRow(saved!, () => Name(saved!));
        var i = Rows.IndexOf(editing);
        if (i >= 0) Rows[i] = row;
        editing = row;
        Changed();
    }

    private async Task SampleAsync()
    {
        if (editing is null) return;
        byte[]? bytes = null;
        // Only the department id is sent, so the request carries none of the unsaved edits in the
        // form.
        if (!await RunAsync(async () => bytes = await api.ReportSampleAsync(editing.Dto.DepartmentId),
                doneKey: null))
            return;
        // Pages is replaced only after both the download and the rasterizing have succeeded.
        var pages = await device.PagesAsync(bytes!);
        Pages.Clear();
        foreach (var page in pages) Pages.Add(page);
        Say("ReportSampleShown", error: false);
    }

    protected override void OnLanguageChanged()
    {
        // Rows and choices raise their own text changes; EditingName reads through the editing
        // row's delegate and is raised here.
        foreach (var r in Rows) r.Retitle();
        foreach (var c in Papers.Concat(Languages)) c.Retitle();
        OnPropertyChanged(nameof(EditingName));
    }

    public void Clear()
    {
        // Empties the list before Close returns the page to list mode, so nothing from the last
        // session stays visible.
        Rows.Clear();
        Close();
        Say(null, error: false);
    }
}
