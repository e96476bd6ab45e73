/*
 * Manages sign-in accounts on top of LabApiClient: LoadAsync fills the users, roles and
 * departments lists, and Show rebuilds Rows from them after every load or change. The editor,
 * password reset, activation toggle and delete each call the server, then reload users and call
 * Show again. The Busy flag keeps these actions from overlapping. Status text goes through Say,
 * and Temporary holds a one-time password returned by create or reset until the view closes it.
 * LoadAsync must run first, because the editor's role and department choices are built from the
 * loaded lists.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Lab.Application;
using Lab.Application.Security;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;

namespace Lab.Desktop;

/// <summary>
/// Management of accounts: who can sign in, their roles and departments.
/// </summary>
public sealed class UsersViewModel : Observable
{
    private readonly LabApiClient api;

    /// <summary>
    /// Save, reset, toggle and delete return early while this is set. LoadAsync sets it but does
    /// not check it. DeleteUserAsync checks it but never sets it.
    /// </summary>
    private bool busy;

    // A message is either already composed (`messageText`) or a localization key
    // resolved when it is read.
    private string? messageKey;
    private bool messageIsError;
    private string? messageText;
    private List<UserDto> users = [];
    private List<RoleDto> roles = [];

    // Known departments; fetched from the server when none were passed in.
    // Names always render through MainViewModel.LocalName.
    private IReadOnlyList<DepartmentDto> departments = [];

    /// <summary>
    /// Filled by a create or a reset, and cleared by opening the editor, by CloseTemporary and by
    /// Clear.
    /// </summary>
    private TemporaryPasswordDto? temporary;
    private bool editorOpen;
    /// <summary>
    /// Null means the editor is creating a new account; SaveAsync uses it to choose between create
    /// and update.
    /// </summary>
    private Guid? editingId;
    private string editUsername = "";
    private string editDisplayName = "";

    /// <summary>Confirmation hook supplied by the view.</summary>
    public Func<string, bool> Confirm { get; set; } = _ => false;

    /// <summary>Copies the one-time password to the clipboard (wired to Clipboard by the view).</summary>
    public Action<string> CopyText { get; set; } = _ => { };

    /// <summary>
    /// Rebuilt in full by Show each time, never patched row by row.
    /// </summary>
    public ObservableCollection<UserRow> Rows { get; } = [];

    public ObservableCollection<Choice> RoleChoices { get; } = [];
    public ObservableCollection<Choice> DepartmentChoices { get; } = [];

    public UsersViewModel(LabApiClient api)
    {
        this.api = api;

        New = new Command(_ => OpenEditor(null));
        Edit = new Command(p => { if (p is UserRow row) OpenEditor(row.User); });
        Save = new Command(async _ => await SaveAsync());
        CancelEdit = new Command(_ => EditorOpen = false);
        Reset = new Command(async p => { if (p is UserRow row) await ResetAsync(row.User); });
        ToggleActive = new Command(async p => { if (p is UserRow row) await ToggleActiveAsync(row.User); });
        DeleteUser = new Command(async p => { if (p is UserRow row) await DeleteUserAsync(row.User); });
        CopyTemporary = new Command(_ => { if (Temporary is not null) CopyText(Temporary.TemporaryPassword); });
        CloseTemporary = new Command(_ => Temporary = null);

        // A language change rebuilds the rows, so role names and the "Never" login text switch
        // language, and the message key is resolved again.
        Loc.Instance.PropertyChanged += (_, _) => { Show(); OnPropertyChanged(nameof(Message)); };
    }

    public ICommand New { get; }
    public ICommand Edit { get; }
    public ICommand Save { get; }
    public ICommand CancelEdit { get; }
    public ICommand Reset { get; }
    public ICommand ToggleActive { get; }
    /// <summary>Deletes the user through <see cref="Deleter"/>.</summary>
    public ICommand DeleteUser { get; }
    public OwnerDeleter? Deleter { get; set; }

    private async Task DeleteUserAsync(UserDto user)
    {
        if (Busy || Deleter is null)
            return;

        // A null result means there is nothing to report. Otherwise the tuple supplies the text to
        // show, whether it is an error, and whether the list must be reloaded.
        var result = await Deleter.DeleteAsync("user", user.Id, user.Username + " — " + user.DisplayName);
        if (result is not var (text, isError, changed))
            return;

        if (changed)
        {
            EditorOpen = false;
            try
            {
                // A failed reload is ignored, so the delete result text below is still shown.
                users = await api.UsersAsync();
                Show();
            }
            catch (ApiException)
            {
            }
        }

        // Say clears messageText, so it must run before the composed text is assigned; the other
        // order would erase the text.
        Say(null, isError);
        messageText = text;
        OnPropertyChanged(nameof(Message));
    }
    public ICommand CopyTemporary { get; }
    public ICommand CloseTemporary { get; }

    public bool Busy
    {
        get => busy;
        private set => Set(ref busy, value);
    }

    /// <summary>
    /// Composed text wins. A key found in Loc.Strings is translated directly; any other key, such
    /// as an ApiException code, goes to Loc.Error.
    /// </summary>
    public string Message => messageText ?? (messageKey is not null
        ? Loc.Strings.ContainsKey(messageKey) ? Loc.Instance[messageKey] : Loc.Error(messageKey)
        : "");

    public bool MessageIsError => messageIsError;

    private void Say(string? key, bool error)
    {
        messageText = null;
        messageKey = key;
        messageIsError = error;
        OnPropertyChanged(nameof(Message));
        OnPropertyChanged(nameof(MessageIsError));
    }

    public TemporaryPasswordDto? Temporary
    {
        get => temporary;
        private set
        {
            Set(ref temporary, value);
            OnPropertyChanged(nameof(HasTemporary));
        }
    }

    public bool HasTemporary => temporary is not null;
    public bool EditorOpen { get => editorOpen; private set => Set(ref editorOpen, value); }
    public bool IsNew => editingId is null;

    public string EditUsername { get => editUsername; set => Set(ref editUsername, value); }
    public string EditDisplayName { get => editDisplayName; set => Set(ref editDisplayName, value); }

    public async Task LoadAsync(IReadOnlyList<DepartmentDto> knownDepartments)
    {
        departments = knownDepartments;
        Busy = true;
        try
        {
            // Both requests start before either is awaited, so they run at the same time.
            var usersTask = api.UsersAsync();
            var rolesTask = api.RolesAsync();
            users = await usersTask;
            roles = await rolesTask;

            // Departments are fetched only when the caller passed none in.
            if (departments.Count == 0)
                departments = await api.DepartmentsAsync();

            Say(null, false);
        }
        catch (ApiException error)
        {
            Say(error.Code, true);
        }
        finally
        {
            Busy = false;
        }

        // Runs after a failure too, rendering whatever the lists hold at that point.
        Show();
    }

    /// <summary>Drops what was loaded (sign-out), so the next administrator reloads their own.</summary>
    public void Clear()
    {
        users = [];
        roles = [];
        Temporary = null;
        EditorOpen = false;
        Say(null, false);
        Show();
    }

    private void Show()
    {
        var language = Loc.Instance.Language;

        Rows.Clear();
        foreach (var user in users)
        {
            // A role code that is not among the loaded roles is shown as the raw code.
            var roleNames = user.Roles.Select(code => RoleName(code, language));
            // Department ids that are not in the known list are dropped by OfType. The rest are
            // ordered by SortOrder and shown by code.
            var codes = user.Departments.Select(id => departments.FirstOrDefault(d => d.Id == id))
                .OfType<DepartmentDto>().OrderBy(d => d.SortOrder).Select(d => d.Code);

            // The first match wins: inactive beats locked, and locked beats must-change. For
            // example, an inactive account that is also locked shows StatusInactive.
            var status = !user.IsActive ? "StatusInactive"
                : user.IsLocked ? "StatusLocked"
                : user.MustChangePassword ? "StatusMustChange"
                : "StatusActive";

            // The time is converted to local time. A user who has never signed in shows the
            // localized "Never".
            var lastLogin = user.LastLoginAt is { } last ? last.ToLocalTime().ToString("yyyy-MM-dd HH:mm") : Loc.Instance["Never"];

            Rows.Add(new UserRow(user, string.Join("، ", roleNames), string.Join(" · ", codes), status, lastLogin));
        }
    }

    private string RoleName(string code, string language)
    {
        var role = roles.FirstOrDefault(r => r.Code == code);
        if (role is null)
            return code;

        // "ar" and "en" pick their names; any other language falls back to the Kurdish name.
        return language switch
        {
            "ar" => role.NameAr,
            "en" => role.NameEn,
            _ => role.NameKu,
        };
    }

    private void OpenEditor(UserDto? user)
    {
        var language = Loc.Instance.Language;

        editingId = user?.Id;
        OnPropertyChanged(nameof(IsNew));
        EditUsername = user?.Username ?? "";
        EditDisplayName = user?.DisplayName ?? "";

        RoleChoices.Clear();
        foreach (var role in roles)
            RoleChoices.Add(new Choice(role.Code, role.Id, RoleName(role.Code, language), user?.Roles.Contains(role.Code) == true));

        DepartmentChoices.Clear();
        // Inactive departments are listed only when the user already belongs to them. SaveAsync
        // sends only checked choices, so leaving them out would drop those memberships on save.
        foreach (var department in departments.Where(d => d.IsActive || user?.Departments.Contains(d.Id) == true).OrderBy(d => d.SortOrder))
            DepartmentChoices.Add(new Choice(department.Code, department.Id, department.Code + " · " + MainViewModel.LocalName(department, language), user?.Departments.Contains(department.Id) == true));

        Temporary = null;
        Say(null, false);
        EditorOpen = true;
    }

    private async Task SaveAsync()
    {
        if (Busy)
            return;

        // && binds tighter than ||, so a username is required only for a new account, while a
        // display name is always required. Editing with an empty username passes; an empty display
        // name fails.
        if (IsNew && string.IsNullOrWhiteSpace(EditUsername) || string.IsNullOrWhiteSpace(EditDisplayName))
        {
            Say("FillAll", true);
            return;
        }

        // Roles are sent by code, departments by id.
        var roleCodes = RoleChoices.Where(c => c.IsChecked).Select(c => c.Key).ToArray();
        var departmentIds = DepartmentChoices.Where(c => c.IsChecked).Select(c => c.Id).ToArray();

        Busy = true;
        try
        {
            if (editingId is { } id)
            {
                await api.UpdateAccessAsync(id, new UpdateUserAccessRequest(EditDisplayName.Trim(), roleCodes, departmentIds));
                Say("UserSaved", false);
            }
            else
            {
                // The server returns the one-time password. The message is cleared because the
                // Temporary panel reports the result.
                Temporary = await api.CreateUserAsync(new CreateUserRequest(EditUsername.Trim(), EditDisplayName.Trim(), roleCodes, departmentIds));
                Say(null, false);
            }

            EditorOpen = false;
            users = await api.UsersAsync();
            Show();
        }
        catch (ApiException error)
        {
            Say(error.Code, true);
        }
        finally
        {
            Busy = false;
        }
    }

    private async Task ResetAsync(UserDto user)
    {
        // The prompt appends the username, and a refusal returns before Busy is set.
        if (Busy || !Confirm(Loc.Instance["ConfirmReset"] + "\n\n" + user.Username))
            return;

        Busy = true;
        try
        {
            Temporary = await api.ResetPasswordAsync(user.Id);
            EditorOpen = false;
            Say(null, false);
            users = await api.UsersAsync();
            Show();
        }
        catch (ApiException error)
        {
            Say(error.Code, true);
        }
        finally
        {
            Busy = false;
        }
    }

    private async Task ToggleActiveAsync(UserDto user)
    {
        if (Busy)
            return;

        // Only deactivation asks for confirmation; reactivation goes straight through.
        if (user.IsActive && !Confirm(Loc.Instance["ConfirmDeactivate"] + "\n\n" + user.Username))
            return;

        Busy = true;
        try
        {
            // Sends the opposite of the flag held in the row's copy of the user, which is the
            // state as of the last reload.
            await api.SetActiveAsync(user.Id, !user.IsActive);
            Say("UserSaved", false);
            users = await api.UsersAsync();
            Show();
        }
        catch (ApiException error)
        {
            Say(error.Code, true);
        }
        finally
        {
            Busy = false;
        }
    }
}
