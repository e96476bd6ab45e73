/*
 * Manages departments through the API client: listing, creating, renaming, activating,
 * deactivating and deleting. Every successful change triggers a full reload, which rebuilds the
 * rows and then raises Changed so other views can react. Confirmation prompts go through the
 * Confirm delegate, which declines until the view replaces it. Each row keeps its own rename
 * buffers and the approver typed for activation.
 */
namespace Lab.Desktop;

using System.Collections.ObjectModel;
using System.Windows.Input;

using System.Text.RegularExpressions;
using Lab.Application;
using Lab.Application.TestSetup;
using Lab.Desktop.Services;

/// <summary>A department row: the server's record plus how to show it in the current language.</summary>
public sealed class DepartmentRow(DepartmentDto dto, string name) : Observable
{
    /// <summary>
    /// Rows are rebuilt on every Show, so edit buffers and approver text are lost after a reload or
    /// a language change.
    /// </summary>
    private string approver = "", editKu = dto.NameKu, editAr = dto.NameAr, editEn = dto.NameEn;
    private bool editing;
    public DepartmentDto Dto { get; } = dto;

    public string Name { get; } = name;
    public string Code => Dto.Code;
    public string EnglishName => Dto.NameEn;
    public bool IsActive => Dto.IsActive;
    public bool NeedsApproval => Dto.RequiresSpecialistApproval;
    public bool HasApproval => Dto.ApprovedBy is not null;
    /// <summary>
    /// Empty when there is no approver; otherwise the approver followed by the local approval date
    /// in yyyy-MM-dd form.
    /// </summary>
    public string ApprovalText => Dto.ApprovedBy is null ? "" : $"{Dto.ApprovedBy} · {Dto.ApprovedAt?.ToLocalTime():yyyy-MM-dd}";
    public string Approver { get => approver; set => Set(ref approver, value); }

    public bool Editing { get => editing; set => Set(ref editing, value); }
    /// <summary>
    /// A null from a binding becomes an empty string, so the whitespace checks in SaveNamesAsync
    /// never see null.
    /// </summary>
    public string EditKu { get => editKu; set => Set(ref editKu, value ?? ""); }
    public string EditAr { get => editAr; set => Set(ref editAr, value ?? ""); }
    public string EditEn { get => editEn; set => Set(ref editEn, value ?? ""); }
}

public sealed class DepartmentsViewModel : PageModel
{
    private readonly LabApiClient api;
    private List<DepartmentDto> departments = [];
    private string newCode = "";
    private string newNameKu = "";
    private string newNameAr = "";
    private string newNameEn = "";
    /// <summary>
    /// Declines by default, so delete, activate and deactivate do nothing until the view supplies a
    /// real prompt.
    /// </summary>
    public Func<string, bool> Confirm { get; set; } = _ => false;
    public ObservableCollection<DepartmentRow> Rows { get; } = [];

    public DepartmentsViewModel(LabApiClient api)
    {
        this.api = api;
        Activate = new Command(async p => { if (p is DepartmentRow r) await ActivateAsync(r); });
        Deactivate = new Command(async p => { if (p is DepartmentRow r) await DeactivateAsync(r); });
        Create = new Command(async _ => await CreateAsync());
        Edit = new Command(p =>
        {
            if (p is DepartmentRow r)
            {
                // Reset to the row's current names rather than keeping whatever was
                // typed last time, which could otherwise be saved against a row the
                // server has since changed.
                r.EditKu = r.Dto.NameKu;
                r.EditAr = r.Dto.NameAr;
                r.EditEn = r.Dto.NameEn;
                // The same command opens and closes the editor, and it resets the buffers both
                // ways.
                r.Editing = !r.Editing;
            }
        });
        SaveNames = new Command(async p => { if (p is DepartmentRow r) await SaveNamesAsync(r); });
        Delete = new Command(async p => { if (p is DepartmentRow r) await DeleteAsync(r); });
    }

    public ICommand Edit { get; }
    public ICommand SaveNames { get; }
    public ICommand Delete { get; }

    private async Task SaveNamesAsync(DepartmentRow row)
    {
        // All three names are required, and each is trimmed before it is sent.
        if (string.IsNullOrWhiteSpace(row.EditKu) || string.IsNullOrWhiteSpace(row.EditAr) || string.IsNullOrWhiteSpace(row.EditEn))
        {
            Say("department_name_required", error: true);
            return;
        }
        if (await RunAsync(() => api.RenameDepartmentAsync(row.Dto.Id, new RenameDepartmentRequest(row.EditEn.Trim(), row.EditKu.Trim(), row.EditAr.Trim())), "Saved"))
        {
            await ReloadAsync();
            Say("Saved");
        }
    }

    private async Task DeleteAsync(DepartmentRow row)
    {
        // Declining the prompt, which is the default answer, cancels before any server call is
        // made.
        if (!Confirm(string.Format(Localization.Loc.Instance["ConfirmDeleteDepartment"], row.Name, row.Code)))
        {
            return;
        }
        if (await RunAsync(() => api.DeleteDepartmentAsync(row.Dto.Id), "DepartmentDeleted"))
        {
            await ReloadAsync();
            Say("DepartmentDeleted");
        }
    }

    public ICommand Create { get; }

    public string NewCode { get => newCode; set => Set(ref newCode, value ?? ""); }
    public string NewNameKu { get => newNameKu; set => Set(ref newNameKu, value ?? ""); }
    public string NewNameAr { get => newNameAr; set => Set(ref newNameAr, value ?? ""); }
    public string NewNameEn { get => newNameEn; set => Set(ref newNameEn, value ?? ""); }

    public (CreateDepartmentRequest? Request, string? Error) BuildCreate()
    {
        // The code is normalized before the check, so " lab1 " becomes "LAB1" and passes. It must
        // start with a letter and have 2 to 16 letters or digits in all, so "1AB" and "A" fail.
        var code = NewCode.Trim().ToUpperInvariant();
        if (!Regex.IsMatch(code, @"^[A-Z][A-Z0-9]{1,15}$"))
        {
            return (null, "department_code_invalid");
        }
        if (string.IsNullOrWhiteSpace(NewNameKu) || string.IsNullOrWhiteSpace(NewNameAr) || string.IsNullOrWhiteSpace(NewNameEn))
        {
            return (null, "department_name_required");
        }
        return (new CreateDepartmentRequest(code, NewNameEn.Trim(), NewNameKu.Trim(), NewNameAr.Trim()), null);
    }

    private async Task CreateAsync()
    {
        var (request, error) = BuildCreate();
        if (request is null)
        {
            Say(error!, error: true);
            return;
        }
        if (!await RunAsync(() => api.CreateDepartmentAsync(request), "DepartmentCreated"))
        {
            return;
        }
        // The inputs are cleared only after the server accepts the request, so a failed create
        // keeps what was typed.
        NewCode = NewNameKu = NewNameAr = NewNameEn = "";
        await ReloadAsync();
        Say("DepartmentCreated");
    }

    public event Action? Changed;
    public ICommand Activate { get; }
    public ICommand Deactivate { get; }

    public Task LoadAsync() => RunAsync(async () =>
    {
        departments = await api.DepartmentsAsync();
        Show();
    });

    private void Show()
    {
        Rows.Clear();
        // Active departments first, then by the server's own order.
        foreach (var d in departments.OrderByDescending(d => d.IsActive).ThenBy(d => d.SortOrder))
        {
            // The display name is chosen from the language current at this moment, which is why
            // OnLanguageChanged rebuilds every row.
            Rows.Add(new DepartmentRow(d, MainViewModel.LocalName(d, Localization.Loc.Instance.Language)));
        }
    }

    private async Task ActivateAsync(DepartmentRow row)
    {
        // An approver is required only for departments that need specialist approval. Otherwise it
        // may be blank and is sent trimmed.
        if (row.NeedsApproval && string.IsNullOrWhiteSpace(row.Approver))
        {
            Say("ApproverRequired", error: true);
            return;
        }
        var approver = row.Approver.Trim();
        if (!Confirm(string.Format(Localization.Loc.Instance["ConfirmActivateDepartment"], row.Name, approver)))
        {
            return;
        }
        if (await RunAsync(() => api.ActivateDepartmentAsync(row.Dto.Id, approver), "UserSaved"))
        {
            await ReloadAsync();
        }
    }

    private async Task DeactivateAsync(DepartmentRow row)
    {
        if (!Confirm(string.Format(Localization.Loc.Instance["ConfirmDeactivateDepartment"], row.Name)))
        {
            return;
        }
        if (await RunAsync(() => api.DeactivateDepartmentAsync(row.Dto.Id), "UserSaved"))
        {
            await ReloadAsync();
        }
    }

    /// <summary>
    /// API errors are caught here and shown by their code. Changed is raised whether or not the
    /// reload succeeded.
    /// </summary>
    private async Task ReloadAsync()
    {
        try
        {
            departments = await api.DepartmentsAsync();
            Show();
        }
        catch (ApiException e) { Say(e.Code, error: true); }
        Changed?.Invoke();
    }

    /// <summary>Called on logout.</summary>
    public void Clear()
    {
        departments = [];
        Rows.Clear();
        Say();
    }

    protected override void OnLanguageChanged() => Show();
}
