/*
 * Backs two list-and-editor pages: patients and referring doctors. Each page keeps a fetched list
 * in Rows and one record at a time in editable string fields. Opening or starting a record goes
 * through Fill, which copies a DTO (or blanks for a new one) into the fields and remembers its id
 * and Version. Saving builds a request from those fields, sends the id and Version back, and on
 * success refreshes the list from the answer. A patient save may return no record but a set of
 * possible duplicates, which stay in Candidates until the user saves again with the duplicate
 * check waived. Server calls and messages go through PageModel's RunAsync and Say.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using Lab.Application.Patients;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;
using Lab.Domain;

namespace Lab.Desktop;

/// <summary>The clinic's patient list: search, and one record open for editing at a
/// time. Duplicate candidates are shown beside the editor, never as a modal.</summary>
public sealed class PatientsViewModel : PageModel
{
    private readonly LabApiClient api;
    /// <summary>
    /// Null while a new patient is being entered; Fill sets it from the loaded DTO and the save
    /// call receives it, so it decides between create and update.
    /// </summary>
    private Guid? editId;
    /// <summary>
    /// The Version of the record as loaded, or 0 for a new one; every save request carries it.
    /// </summary>
    private uint editVersion;
    /// <summary>
    /// The full DTO last loaded or saved; delete and new-order act on it rather than on the form
    /// fields.
    /// </summary>
    private PatientDto? openPatient;
    private bool canOrder;
    private bool canWrite;

    /// <summary>The selected patient's record opens straight into a new test order.</summary>
    public event Action<PatientDto>? OrderRequested;

    public ObservableCollection<PatientRow> Rows { get; } = [];
    public ObservableCollection<PatientRow> Candidates { get; } = [];

    /// <summary>
    /// Open takes the clicked row but only uses its id, and RegisterAnyway repeats Save with the
    /// duplicate check waived.
    /// </summary>
    public PatientsViewModel(LabApiClient api)
    {
        this.api = api;
        Search = new Command(async _ => await SearchAsync());
        New = new Command(_ => StartNew());
        Open = new Command(async p => { if (p is PatientRow r) await OpenAsync(r.Dto.Id); });
        Save = new Command(async _ => await SaveAsync(confirmedNotDuplicate: false));
        RegisterAnyway = new Command(async _ => await SaveAsync(confirmedNotDuplicate: true));
        CancelEdit = new Command(_ => CloseEditor());
        // openPatient stays null for an unsaved new patient, so no order can be raised from a
        // blank form.
        NewOrder = new Command(_ => { if (openPatient is { } p && CanOrder) OrderRequested?.Invoke(p); });
        DeletePatient = new Command(async _ => await DeletePatientAsync());
    }

    public bool CanOrder { get => canOrder; set => Set(ref canOrder, value); }
    public ICommand NewOrder { get; }
    public ICommand DeletePatient { get; }

    /// <summary>Deletion flow supplied from outside; this view model stays unaware of dialogs.</summary>
    public OwnerDeleter? Deleter { get; set; }

    private async Task DeletePatientAsync()
    {
        // Does nothing while a call is running, when no deletion flow has been supplied, or when
        // no saved patient is open.
        if (Busy || Deleter is null || openPatient is not { } p) return;
        var r = await Deleter.DeleteAsync("patient", p.Id, $"{p.PatientNo} — {p.FullName}");
        // A null result from the deleter ends here without any message.
        if (r is not { } result) return;
        var (message, isError, deleted) = result;
        // The message below is shown whether or not the patient was deleted. Only a deletion
        // closes the editor and drops the row, matched by id, and NothingFound is raised because
        // the row count changed.
        if (deleted)
        {
            CloseEditor();
            var i = Rows.ToList().FindIndex(x => x.Dto.Id == p.Id);
            if (i >= 0) Rows.RemoveAt(i);
            OnPropertyChanged(nameof(NothingFound));
        }
        SayText(message, isError);
    }

    /// <summary>Whether the user may add or edit patients; <see cref="ReadOnly"/> follows it.</summary>
    public bool CanWrite
    {
        get => canWrite;
        // Set returns true only when the value changed, so ReadOnly is raised only then.
        set { if (Set(ref canWrite, value)) OnPropertyChanged(nameof(ReadOnly)); }
    }

    /// <summary>Browsing without the key — the editor fields and both save actions close.</summary>
    public bool ReadOnly => !canWrite;

    /// <summary>
    /// False until the first search completes, so NothingFound stays false before any list has been
    /// fetched.
    /// </summary>
    private bool searched;
    public bool HasCandidates => Candidates.Count > 0;

    /// <summary>Distinguishes "0 patients" (welcome card) from "0 results" (a message).</summary>
    public bool NothingFound => searched && Rows.Count == 0;

    private string query = "";
    public string Query { get => query; set => Set(ref query, value); }

    public ICommand Search { get; }
    public ICommand New { get; }
    public ICommand Open { get; }
    public ICommand Save { get; }
    public ICommand RegisterAnyway { get; }
    public ICommand CancelEdit { get; }

    private bool editorOpen;
    /// <summary>The card with the patient form — hidden until Add / Edit clicked.</summary>
    public bool EditorOpen
    {
        get => editorOpen;
        private set => Set(ref editorOpen, value);
    }

    public bool IsNew => editId is null;

    private string patientNo = "", fullName = "", birthDate = "", age = "", ageUnit = "y", sex = "", phone = "", address = "", notes = "";
    /// <summary>The clinic's own patient number — issued by the server on save, read-only here.</summary>
    public string PatientNo { get => patientNo; private set => Set(ref patientNo, value); }
    public string FullName { get => fullName; set => Set(ref fullName, value); }
    /// <summary>yyyy-MM-dd, blank when only an age is known.</summary>
    public string BirthDate { get => birthDate; set => Set(ref birthDate, value); }
    /// <summary>Blank when a birth date is known.</summary>
    public string Age { get => age; set => Set(ref age, value); }
    public string AgeUnit { get => ageUnit; set => Set(ref ageUnit, value); }
    /// <summary>male · female · unknown — always sent.</summary>
    public string Sex { get => sex; set => Set(ref sex, value); }
    public string Phone { get => phone; set => Set(ref phone, value); }
    public string Address { get => address; set => Set(ref address, value); }
    public string Notes { get => notes; set => Set(ref notes, value); }

    public Task LoadAsync() => SearchAsync();

    private Task SearchAsync() => RunAsync(async () =>
    {
        // The list is replaced as a whole, and searched is set only after the new rows are in.
        var rows = await api.SearchPatientsAsync(Query, 50);
        Rows.Clear();
        foreach (var r in rows) Rows.Add(new PatientRow(r));
        searched = true;
        OnPropertyChanged(nameof(NothingFound));
    });

    private void StartNew()
    {
        if (!CanWrite) return;      // same law as the Save command
        // Fill(null) blanks the form, clears any duplicate candidates and leaves editId null, so
        // IsNew turns true.
        Fill(null);
        Say(null);
        EditorOpen = true;
    }

    private Task OpenAsync(Guid id) => RunAsync(async () =>
    {
        // The record is fetched by id instead of reusing the row's DTO, so the editor starts from
        // the server's current Version.
        Fill(await api.PatientAsync(id));
        EditorOpen = true;
    });

    /// <summary>
    /// Copies a patient into the form, or blanks it when p is null. The birth date is written as
    /// yyyy-MM-dd and the age with invariant digits, so BuildRequest can parse both back. The unit
    /// falls back to "y", and candidates from a previous save attempt are always dropped.
    /// </summary>
    private void Fill(PatientDto? p)
    {
        editId = p?.Id;
        openPatient = p;
        editVersion = p?.Version ?? 0;
        PatientNo = p?.PatientNo ?? "";
        FullName = p?.FullName ?? "";
        BirthDate = p?.BirthDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "";
        Age = p?.AgeValue?.ToString(CultureInfo.InvariantCulture) ?? "";
        AgeUnit = p?.AgeUnit ?? "y";
        Sex = p?.Sex ?? "";
        Phone = p?.Phone ?? "";
        Address = p?.Address ?? "";
        Notes = p?.Notes ?? "";
        ClearCandidates();
        OnPropertyChanged(nameof(IsNew));
    }

    private void CloseEditor()
    {
        Fill(null);
        EditorOpen = false;
        Say(null);
    }

    /// <summary>Western, Arabic-Eastern and Persian-Eastern digits are all accepted and must not
    /// fail validation. Neutral digits on the wire.</summary>
    public static string Digits(string s) => new(s.Select(c =>
        c is >= '\u0660' and <= '\u0669' ? (char)('0' + (c - '\u0660'))
        : c is >= '\u06F0' and <= '\u06F9' ? (char)('0' + (c - '\u06F0'))
        : c).ToArray());

    public (SavePatientRequest? Request, string? Error) BuildRequest(bool confirmedNotDuplicate)
    {
        if (FullName.Trim().Length < 2) return (null, "patient_name_required");
        var birthText = Digits(BirthDate.Trim());
        var ageText = Digits(Age.Trim());
        if (birthText.Length > 0 && ageText.Length > 0) return (null, "birth_and_age_both");
        if (birthText.Length == 0 && ageText.Length == 0) return (null, "birth_or_age_required");
        DateOnly? birth = null; int? age = null;
        if (birthText.Length > 0)
        {
            // Accepts dash or slash separators, with or without leading zeros, e.g. 2001/3/7; any
            // other shape is birth_date_invalid.
            if (!DateOnly.TryParseExact(birthText, ["yyyy-MM-dd", "yyyy-M-d", "yyyy/MM/dd", "yyyy/M/d"],
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)) return (null, "birth_date_invalid");
            birth = d;
        }
        else
        {
            // NumberStyles.None allows digits only, so a sign, group separators or a number too
            // large for int give age_invalid.
            if (!int.TryParse(ageText, NumberStyles.None, CultureInfo.InvariantCulture, out var n)) return (null, "age_invalid");
            age = n;
        }
        if (!Lab.Domain.Sex.All.Contains(Sex)) return (null, "sex_invalid");
        // The age unit is sent only together with an age; blank phone, address and notes go as
        // null, and editVersion goes as loaded.
        return (new SavePatientRequest(FullName.Trim(), birth, age, age is null ? null : AgeUnit, Sex, Blank(Phone),
            Blank(Address), Blank(Notes), confirmedNotDuplicate, editVersion), null);
    }

    private async Task SaveAsync(bool confirmedNotDuplicate)
    {
        if (!CanWrite) return;
        var (request, error) = BuildRequest(confirmedNotDuplicate);
        if (request is null) { Say(error, true); return; }
        PatientSaveOutcome? outcome = null;
        // A false result from RunAsync ends the save here; outcome is only assigned inside the
        // lambda, so it is set once RunAsync reports true.
        if (!await RunAsync(async () => outcome = await api.SavePatientAsync(editId, request))) return;
        // A saved record reloads the form from the server's copy, so editId and Version now point
        // at it and the next save updates rather than creates.
        if (outcome!.Saved is { } saved)
        {
            Fill(saved);
            Say("Saved");
            // The saved patient replaces its row when it is listed, or goes to the top otherwise,
            // even if the last search would not have matched it.
            var i = Rows.ToList().FindIndex(r => r.Dto.Id == saved.Id);
            if (i >= 0) Rows[i] = new PatientRow(saved);
            else Rows.Insert(0, new PatientRow(saved));
            // The list now has at least one row, so setting searched and raising NothingFound
            // hides the no-results message.
            searched = true;
            OnPropertyChanged(nameof(NothingFound));
        }
        else
        {
            // No record came back: the returned candidates are listed beside the form, and the
            // user can save again through RegisterAnyway, which sends confirmedNotDuplicate as
            // true.
            ClearCandidates();
            foreach (var c in outcome.Candidates) Candidates.Add(new PatientRow(c));
            OnPropertyChanged(nameof(HasCandidates));
            Say(null);
        }
    }

    private void ClearCandidates()
    {
        Candidates.Clear();
        OnPropertyChanged(nameof(HasCandidates));
    }

    /// <summary>
    /// Returns the page to its state before any search: list, query and searched flag reset, editor
    /// blanked and closed.
    /// </summary>
    public void Clear()
    {
        Rows.Clear(); Query = ""; searched = false; OnPropertyChanged(nameof(NothingFound));
        Fill(null);
        EditorOpen = false;
        Say(null);
    }

    /// <summary>
    /// Rows and candidates hold localized text, so each one is told to recompute it.
    /// </summary>
    protected override void OnLanguageChanged()
    {
        foreach (var r in Rows) r.Retitle();
        foreach (var r in Candidates) r.Retitle();
    }

    /// <summary>
    /// Whitespace-only input becomes null; anything else is sent trimmed.
    /// </summary>
    private static string? Blank(string s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>An age reads as a value with its unit, e.g. "12 years"; blank when there is none.</summary>
    public static string AgeText(int? value, string unit) => value is null ? "" :
        $"{value} {Loc.Instance[unit switch { "m" => "AgeMonths", "d" => "AgeDays", _ => "AgeYears" }]}";

    /// <summary>The localized label for a wire code: male · female · unknown.</summary>
    public static string SexText(string sex) => Loc.Instance[sex switch
        { "male" => "SexMale", "female" => "SexFemale", _ => "SexUnknown" }];
}

/// <summary>One doctor, flat for labels and bindings — kept beside the list that renders it.</summary>
public sealed record DoctorRow(DoctorDto Dto)
{
    /// <summary>
    /// Optional fields read as empty strings instead of null for the bindings.
    /// </summary>
    public string Name => Dto.Name;
    public string Specialty => Dto.Specialty ?? "";
    public string Phone => Dto.Phone ?? "";
    public string Workplace => Dto.Workplace ?? "";
    public bool IsActive => Dto.IsActive;
}

/// <summary>The doctors directory — where a clinic corrects, adds, or retires a referring doctor.
/// Writing is separate from looking.</summary>
public sealed class DoctorsViewModel : PageModel
{
    private readonly LabApiClient api;
    private Guid? editId;
    private uint editVersion;
    private bool canWrite;
    private bool loaded;

    public ObservableCollection<DoctorRow> Rows { get; } = [];

    /// <summary>
    /// New and Edit are ignored without write access. Edit fills the form from the row's own DTO
    /// without refetching, so the Version sent on save is the one from the last list load.
    /// </summary>
    public DoctorsViewModel(LabApiClient api)
    {
        this.api = api;
        Search = new Command(async _ => await LoadAsync());
        New = new Command(_ => { if (CanWrite) { Fill(null); Say(null); EditorOpen = true; } });
        Edit = new Command(p => { if (CanWrite && p is DoctorRow r) { Fill(r.Dto); Say(null); EditorOpen = true; } });
        Save = new Command(async _ => await SaveAsync());
        CancelEdit = new Command(_ => { Fill(null); EditorOpen = false; Say(null); });
    }

    public bool CanWrite { get => canWrite; set => Set(ref canWrite, value); }

    /// <summary>Distinguishes "nothing loaded yet" from "nothing matches".</summary>
    public bool NothingFound => loaded && Rows.Count == 0;

    private string query = "";
    public string Query { get => query; set => Set(ref query, value); }

    private bool showInactive;
    /// <summary>A clinician who left stays on the books — and is hidden.</summary>
    public bool ShowInactive
    {
        get => showInactive;
        // Changing the filter starts a reload at once; the returned task is not awaited.
        set { if (Set(ref showInactive, value)) LoadAsync(); }
    }

    public ICommand Search { get; }
    public ICommand New { get; }
    public ICommand Edit { get; }
    public ICommand Save { get; }
    public ICommand CancelEdit { get; }

    private bool editorOpen;
    public bool EditorOpen { get => editorOpen; private set => Set(ref editorOpen, value); }

    public bool IsNew => editId is null;

    private string name = "", specialty = "", phone = "", workplace = "";
    public string Name { get => name; set => Set(ref name, value); }
    public string Specialty { get => specialty; set => Set(ref specialty, value); }
    public string Phone { get => phone; set => Set(ref phone, value); }
    /// <summary>The hospital or clinic the doctor works at.</summary>
    public string Workplace { get => workplace; set => Set(ref workplace, value); }

    private bool isActive = true;
    public bool IsActive { get => isActive; set => Set(ref isActive, value); }

    /// <summary>
    /// Both the query and the inactive filter go to the server; loaded records that a list has come
    /// back, for NothingFound.
    /// </summary>
    public Task LoadAsync() => RunAsync(async () =>
    {
        var rows = await api.DoctorsAsync(Query, ShowInactive);
        Rows.Clear();
        foreach (var d in rows) Rows.Add(new DoctorRow(d));
        loaded = true;
        OnPropertyChanged(nameof(NothingFound));
    });

    /// <summary>
    /// A null doctor gives a blank, active new entry with Version 0 and no id.
    /// </summary>
    private void Fill(DoctorDto? d)
    {
        editId = d?.Id;
        editVersion = d?.Version ?? 0;
        Name = d?.Name ?? "";
        Specialty = d?.Specialty ?? "";
        Phone = d?.Phone ?? "";
        Workplace = d?.Workplace ?? "";
        IsActive = d?.IsActive ?? true;
        OnPropertyChanged(nameof(IsNew));
    }

    private async Task SaveAsync()
    {
        if (!CanWrite) return;
        // A name shorter than two characters after trimming is refused before any call.
        if (Name.Trim().Length < 2) { Say("doctor_name_required", true); return; }
        var request = new SaveDoctorRequest(Name.Trim(), Blank(Specialty), Blank(Phone), Blank(Workplace), IsActive, editVersion);
        // RunAsync also receives the "Saved" text. A false result leaves the editor open with the
        // typed values.
        if (!await RunAsync(() => api.SaveDoctorAsync(editId, request), "Saved")) return;
        Fill(null);
        EditorOpen = false;
        // The reload runs here, after the save has answered; a failure is shown rather than
        // escaping the command.
        try
        {
            var rows = await api.DoctorsAsync(Query, ShowInactive);
            Rows.Clear();
            foreach (var d in rows) Rows.Add(new DoctorRow(d));
            OnPropertyChanged(nameof(NothingFound));
        }
        catch (ApiException ex) { Say(ex.Code, true); }
    }

    /// <summary>Empties the list and closes the editor, back to the search card.</summary>
    public void Clear()
    {
        // Resetting loaded keeps NothingFound false until the next load.
        Rows.Clear(); Query = ""; loaded = false; OnPropertyChanged(nameof(NothingFound));
        Fill(null);
        EditorOpen = false;
        Say(null);
    }

    private static string? Blank(string s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
