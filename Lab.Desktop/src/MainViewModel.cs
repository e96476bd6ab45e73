/*
 * Acts as the desktop client's main view-model: it carries the app from a server health check
 * through sign-in or first-administrator setup into the signed-in app, and back to the sign-in
 * screen when the session ends. StartAsync decides the Stage from the server's health, certificate
 * state and setup status. RunAuthAsync and EnterAsync install the token and load the first data.
 * EndSessionAsync wipes the per-user state and calls StartAsync again. The Me setter turns the
 * signed-in user's permissions into navigation flags and child-screen access, and a 15-second
 * timer drives the network check, the saved-work outbox and the idle lock.
 */
using System.IO;
using Lab.Application;
using Lab.Application.Network;
using Lab.Application.Backup;
using Lab.Application.Dashboard;
using Lab.Application.Security;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lab.Desktop;

public sealed partial class  MainViewModel : Observable
{
    private readonly ClientSettings settings;
    /// <summary>
    /// Shared by every child view-model built in the constructor, so the token, owner and server
    /// set here are what their requests use.
    /// </summary>
    private readonly LabApiClient api;
    /// <summary>
    /// Every time read in this class goes through this delegate, so idle and ping decisions can be
    /// tested with a fake clock.
    /// </summary>
    private readonly Func<DateTimeOffset> now;
    private Stage stage;
    private bool busy = false;
    /// <summary>
    /// Holds a localization key rather than text, so AuthError can be re-rendered when the language
    /// changes; keys starting with "Err_" are server error codes.
    /// </summary>
    private string? authErrorKey = null;
    private bool showServerBox = false;
    private MeDto? me;
    /// <summary>
    /// Updated by RegisterActivity and at sign-in; CheckIdleAsync compares it with now() to decide
    /// the idle lock.
    /// </summary>
    private DateTimeOffset lastActivity;
    /// <summary>
    /// Time of the last session check sent to the server while the user is active, so
    /// CheckIdleAsync asks at most once every two minutes.
    /// </summary>
    private DateTimeOffset lastPing;
    /// <summary>
    /// Created on the first EnterAsync and kept across later sessions; its tick work checks the
    /// Stage, so it does nothing while signed out.
    /// </summary>
    private DispatcherTimer? idleTimer;
    private Connection connection;
    private string page = "home";
    private string serverVersion = "";
    private string serverUrlText;
    private string saveMessage = "";
    private bool saveFailed = false;
    private bool certificateUnknown = false;
    private bool certificateChanged = false;
    /// <summary>
    /// Counts for the current user's outbox items in the "waiting" and "refused" states, and
    /// waiting items owned by other users; ShowOutbox sets all three.
    /// </summary>
    private int keptWaiting;
    private int keptRefused;
    private int othersKept;
    private string sentMessage = "";
    /// <summary>
    /// Guard flag so a timer tick and a Send Now click never run two CheckNetworkAsync calls at the
    /// same time.
    /// </summary>
    private bool checkingNetwork = false;
    private DashboardDto? dashboard = null;
    private bool hasTiles = false;
    private BackupStatusDto? backupState;
    private NetworkDto? networkInfo = null;
    private bool showNetworkCard = false;
    /// <summary>
    /// The last department list fetched from the server; it is kept when a later fetch fails and
    /// reset to empty on sign-out.
    /// </summary>
    private IReadOnlyList<DepartmentDto> departments = Array.Empty<DepartmentDto>();
    private string loginUsername = "";
    private bool rememberMe = true;
    private string setupUsername = "admin";
    private string setupDisplayName = "";
    /// <summary>
    /// Plain strings bound to the password boxes; ClearPasswords empties them after every sign-in,
    /// password change and sign-out.
    /// </summary>
    public string Password    { get; set; } = "";
    public string NewPassword    { get; set; } = "";
    public string RepeatPassword    { get; set; } = "";

    /// <summary>
    /// Five minutes until a successful sign-in replaces it with the server's IdleMinutes, which
    /// RunAuthAsync raises to at least one minute.
    /// </summary>
    private TimeSpan idleLimit = TimeSpan.FromMinutes(5);
/// <summary>
/// The optional clock is passed to the child view-models exactly as given, possibly null, while
/// this class falls back to UtcNow; reports and receipts default to Windows devices when not
/// supplied.
/// </summary>
public MainViewModel(ClientSettings settings, LabApiClient api, Func<DateTimeOffset>? clock = null,
        IReportDevice? reports = null, IReceiptPrinter? receipts = null)
    {
        this.settings = settings;
        this.api = api;
        now = clock ?? (() => DateTimeOffset.UtcNow);
        serverUrlText = settings.ServerUrl;
        loginUsername = settings.RememberedUsername ?? "";
        Users = new UsersViewModel(api);
        License = new LicenseViewModel(api);
        Backup = new BackupViewModel(api, clock);
        Laboratory = new LaboratoryViewModel(api);
        Departments = new DepartmentsViewModel(api);
        Audit = new AuditViewModel(api);
        Patients = new PatientsViewModel(api);
        Doctors = new DoctorsViewModel(api);
        Orders = new OrdersViewModel(api);
        Catalog = new CatalogViewModel(api);
        TestSetup = new TestSetupViewModel(api);
        Results = new ResultsViewModel(api);
        // One report device is shared by Reports and ReportForms.
        reports ??= new WindowsReportDevice();
        Reports = new ReportsViewModel(api, reports);
        ReportForms = new ReportFormsViewModel(api, reports);
        IReceiptPrinter printer = receipts ?? new WindowsReceiptPrinter();
        // The Cashier gets the saved receipt paper and a callback that stores the user's new
        // choice in the settings file at once.
        Cashier = new CashierViewModel(
            api,
            printer,
            settings.ReceiptPaper,
            paper => { settings.ReceiptPaper = paper; settings.Save(); });
        Accounts = new AccountsViewModel(api, clock);
        Inventory = new InventoryViewModel(api, clock);
        Quality = new QualityViewModel(api, clock);
        Interpretations = new InterpretationsViewModel(api);
        Update      = new UpdateViewModel(api);

        Specimens = new SpecimensViewModel(api, new WindowsLabelPrinter(), settings.LabelPaper,
            paper => { settings.LabelPaper = paper; settings.Save(); });
        // These cross-screen hand-offs switch the page first, then start the target screen's async
        // load without awaiting it, so the event handler returns immediately.
        Orders.CollectRequested    += id => { Page = "specimens"; _ = Specimens.OpenCollectionAsync(id); };
        Patients.OrderRequested    += p  => { Page = "orders";    _ = Orders.StartNewAsync(p); };
        // Visit shares the Cashier's printer and reads the paper size through a lambda, so it
        // picks up a paper change made on the Cashier screen later.
        Visit = new VisitViewModel(api, printer, () => settings.ReceiptPaper);
        Results.ReportRequested += id => { Page = "reports"; Reports.SetDepartments(departments); _ = Reports.OpenOrderAsync(id); };
        Laboratory.SimpleModeChanged += SimpleModeChanged;
Deleter = new OwnerDeleter(api);
Archive = new ArchiveViewModel(api);
        // One OwnerDeleter instance serves six screens, so the Me setter only has to set its
        // IsOwner flag once.
        Patients.Deleter = Orders.Deleter = Catalog.Deleter = Users.Deleter = Results.Deleter = Visit.Deleter = Deleter;
        // A department change reloads the department list, because the active and inactive
        // department lists shown here come from RefreshAsync.
        Departments.Changed += () => { _ = RefreshAsync(); };
        Navigate = new Command(p => OpenPage(p as string ?? "home"));
        Refresh  = new Command(async _ => await RefreshAsync());
        SaveSettings = new Command(async _ => await SaveAsync());
        SetLanguage = new Command(p => Language = p as string ?? "ku");
        ToggleTheme = new Command(_ => IsDark = !IsDark);
        Retry    = new Command(async _ => await StartAsync());
        SignIn   = new Command(async _ => await SignInAsync());
        CreateAdministrator = new Command(async _ => await CreateAdministratorAsync());
        ChangePassword = new Command(async _ => await ChangePasswordAsync());
        SignOut  = new Command(async _ => await EndSessionAsync(null, true));
        ToggleServerBox = new Command(_ => ShowServerBox = !ShowServerBox);
        TrustCertificate = new Command(async _ => await TrustCertificateAsync());
        ForgetCertificate = new Command(async _ => await ForgetCertificateAsync());
        SendNow = new Command(async _ => await CheckNetworkAsync(force: true));
        RetryKept = new Command(async p =>
        {
            // Only a Guid parameter is acted on; the item is re-queued in the outbox, then a
            // forced network check tries to send it right away.
            if (p is Guid id && api.Outbox is { } w) { w.Retry(id); await CheckNetworkAsync(force: true); }
        });
        DiscardKept = new Command(p => DiscardKeptWork(p));

        // Loads the certificate fingerprint stored for the configured server; SaveAsync repeats
        // this whenever the server address changes.
        api.Pins.Pinned = settings.PinFor(settings.ServerUrl);
        // The server has already ended this session, so no logout call is made; the token is
        // dropped locally and the sign-in screen shows the "SessionEnded" message.
        api.SessionEnded += () => EndSessionAsync("SessionEnded", false);
        // Only the signed-in app shows a connection state from this event; on the sign-in screens
        // StartAsync owns the Connection value.
        api.WentOffline  += () => { if (Stage == Stage.App) Connection = Connection.Disconnected; };
        api.SavedWorkSent += n =>
        {
            SentMessage = string.Format(Loc.Instance["OutboxSent"], n);
            // The work changed the server; the page the user is looking
            // at should not keep showing the old numbers until they
            // happen to open the page again.
            _ = LoadDashboardAsync();
        };
        // When no outbox is configured, the counts stay at zero and this subscription is skipped.
        if (api.Outbox is { } outbox) outbox.Changed += ShowOutbox;

        // Refresh the error text when the user switches language.
        Loc.Instance.PropertyChanged += (_, _) =>
		{
            // Every text built from localized strings is rebuilt here, because lists, tiles and
            // banners hold already-formatted strings that would not change on their own.
            ShowDepartments();
            OnPropertyChanged(nameof(AuthError));
            OnPropertyChanged(nameof(PageTitle));
            ShowDashboard();
            ShowOutbox();
            ShowNetwork();
        };
    }

    /// Asks the user a yes/no question and returns their answer.
    /// Injected by the window, which is where dialogs belong — the
    /// view-model does not know about windows.
    public Func<string, bool>? Confirm { get; set; }
    public Stage Stage
    {
        get => stage;
        // IsOffline depends on Stage, so it is re-announced whenever the stage changes.
        private set { if (Set(ref stage, value)) OnPropertyChanged(nameof(IsOffline)); }
    }
    public bool Busy
    {
        get => busy;
        private set { if (Set(ref busy, value)) OnPropertyChanged(nameof(NotBusy)); }
    }
    public bool NotBusy => !busy;

    /// <summary>
    /// For example, the key "Err_offline" is shown through Loc.Error("offline"), while "FillAll" is
    /// looked up directly in the current language; null gives an empty string.
    /// </summary>
    public string AuthError => authErrorKey is null
        ? ""
        : authErrorKey.StartsWith("Err_") ? Loc.Error(authErrorKey[4..]) : Loc.Instance[authErrorKey];
    private void ShowAuthError(string? key) { authErrorKey = key; OnPropertyChanged(nameof(AuthError)); }
    public bool ShowServerBox {
        get => showServerBox;
        set => Set(ref showServerBox, value);
    }
    public ICommand Retry    { get; }
    public ICommand SignIn   { get; }
    public ICommand CreateAdministrator {get; }
    public ICommand ChangePassword { get; }
    public ICommand SignOut  { get; }
    public ICommand ToggleServerBox { get; }
    /// <summary>
    /// Health is checked first. A missing answer caused by a certificate problem leads to the
    /// Untrusted state, a missing answer without one leads to Disconnected, and a database failure
    /// leads to DatabaseDown; each of these ends at Stage.Offline. Only a healthy server moves on
    /// to the setup check, which picks Setup or Login.
    /// </summary>
    public async Task StartAsync()
    {
        Busy = true;
        try
        {

            Connection = Connection.Checking;
            var health = await api.HealthAsync();
            // Must run after HealthAsync, because the certificate problem and the fingerprint seen
            // are only known once a connection was attempted.
            ShowCertificate();
            if (health is null && api.CertificateProblem != CertificateProblem.None)
            {
                Connection = Connection.Untrusted;
                ShowAuthError("Err_" + (api.CertificateProblem == CertificateProblem.Changed
                    ? "certificate_changed" : "certificate_unknown"));
                // The server-address box is hidden here: with a certificate problem the address
                // was reachable, and the choice on screen is to trust or forget the certificate.
                ShowServerBox = false;
                Stage = Stage.Offline;
                return;
            }
            if (health is null || !health.Database)
            {
                Connection = health is null ? Connection.Disconnected : Connection.DatabaseDown;
                ShowAuthError(health is null ? "DisconnectedHint" : "DatabaseDown");
                // The address box opens only when the server could not be reached at all, where a
                // wrong address is a likely cause; a database failure means the address worked.
                ShowServerBox = health is null;
                Stage = Stage.Offline;
                return;
            }

            ServerVersion = health.Version;
            Update.Check(health.Version, ServerIsThisComputer);
            Connection = Connection.Connected;
            var setup = await api.SetupStatusAsync();
            // Only connection-related messages are cleared, so a reason set by EndSessionAsync,
            // such as "IdleLocked" or "SessionEnded", stays visible on the login screen.
            if (authErrorKey is "DisconnectedHint" or "DatabaseDown" or "Err_certificate_unknown" or "Err_certificate_changed") ShowAuthError(null);
            Stage = setup.NeedsAdministrator ? Stage.Setup : Stage.Login;
        }
        catch (ApiException ex)
        {
            ShowAuthError("Err_" + ex.Code);
            Stage = Stage.Offline;
        }
        finally { Busy = false; }
    }

    private async Task SignInAsync()
    {
        // Ignores clicks while another request is running; Busy is set inside RunAuthAsync.
        if (Busy) return;
        if (string.IsNullOrWhiteSpace(LoginUsername) || Password.Length == 0)
        {
            ShowAuthError("FillAll");
            return;
        }
        var username = LoginUsername.Trim();
        // The computer's name goes with the login request. The username is saved only when
        // RunAuthAsync reports that a session was established.
        if (await RunAuthAsync(() => api.LoginAsync(new LoginRequest(username, Password, Environment.MachineName))))
            RememberUsername(username);
    }

    private async Task CreateAdministratorAsync()
    {
        if (Busy) return;
        if (string.IsNullOrWhiteSpace(SetupUsername)
            || string.IsNullOrWhiteSpace(SetupDisplayName)
            || NewPassword.Length == 0)
        {
            ShowAuthError("FillAll");
            return;
        }
        if (NewPassword != RepeatPassword)
        {
            ShowAuthError("PasswordsDiffer");
            return;
        }
        // Unlike SignInAsync, setup does not pass through RememberUsername, so the remembered
        // username is left unchanged.
        await RunAuthAsync(() => api.SetupAdministratorAsync(new SetupAdminRequest(
            SetupUsername.Trim(), SetupDisplayName.Trim(), NewPassword)));
    }

    /// Signs in (or creates the administrator) and enters the app.
    /// Reports whether a session is now in place — the caller uses
    /// that to remember the username, which it must not do when the
    /// attempt failed.
    private async Task<bool> RunAuthAsync(Func<Task<LoginResponse>> call)
    {
        // The result is decided before the `finally`, because the
        // branch that signs in clears the password fields and they
        // cannot be read afterwards to decide the outcome.
        var signedIn = false;
        Busy = true;
        try
        {
            var result = await call();
            ClearPasswords();
            ShowAuthError(null);
            // The token is installed before anything else runs, because EnterAsync and the
            // password-change screen both make authenticated requests.
            api.UseToken(result.Token);
            // For example, a server value of 0 or a negative number becomes a one-minute limit, so
            // the session is never locked on the first timer tick.
            idleLimit = TimeSpan.FromMinutes(Math.Max(1, result.IdleMinutes));
            Me = result.User;
            // Both times start at sign-in, so the first idle check sees no idle time and no
            // session check is due for two minutes.
            lastActivity = lastPing = now();
            signedIn = true;
            // A user who must change the password gets a session but stays on the change-password
            // screen; EnterAsync runs only after ChangePasswordAsync succeeds.
            if (Me.MustChangePassword) { Stage = Stage.ChangePassword; return signedIn; }
            await EnterAsync();
        }
        catch (ApiException ex)
        {
            ShowAuthError("Err_" + ex.Code);
            // The server could not be reached; check it again so the
            // screen shows why.
            if (ex.Code == "offline") await StartAsync();
        }
        finally { Busy = false; }
        // Stays true when EnterAsync fails after the token was installed, because a session exists
        // even if the first data load did not complete.
        return signedIn;
    }

    private async Task ChangePasswordAsync()
    {
        if (Busy) return;
        // Password holds the current password here, and NewPassword and RepeatPassword hold the
        // replacement.
        if (Password.Length == 0 || NewPassword.Length == 0) { ShowAuthError("FillAll"); return; }
        if (NewPassword != RepeatPassword) { ShowAuthError("PasswordsDiffer"); return; }
        Busy = true;
        try
        {
            // The server returns the updated user, which replaces Me so the must-change flag and
            // permissions are refreshed before entering the app.
            Me = await api.ChangePasswordAsync(new ChangePasswordRequest(Password, NewPassword));
            ClearPasswords();
            ShowAuthError(null);
            await EnterAsync();
        }
        catch (ApiException ex) { ShowAuthError("Err_" + ex.Code); }
        finally { Busy = false; }
    }

    /// <summary>
    /// Order matters: the department list, license and laboratory summary load in parallel; saved
    /// offline work is sent next; the dashboard loads after that so its numbers include the work
    /// just sent; the update offer comes last.
    /// </summary>
    private async Task EnterAsync()
    {
        Page = "home";
        Stage = Stage.App;
        // Only the first session creates the timer; later sessions reuse it.
        idleTimer ??= StartIdleTimer();
        // Show what this user left waiting on this computer.
        ShowOutbox();
        await Task.WhenAll(RefreshAsync(), License.LoadAsync(), Laboratory.LoadSummaryAsync());
        await api.SendSavedAsync();
        await LoadDashboardAsync();
        await Update.OfferAsync();

    }

    private async Task EndSessionAsync(string? reasonKey, bool callServer)
    {
        // A user-initiated sign-out or idle lock tells the server; a session the server already
        // ended, or a server change after logout, only drops the token locally.
        if (callServer) await api.LogoutAsync();
        else api.UseToken(null);
        ClearPasswords();
        // Clearing Me also clears api.Owner and turns every permission flag off before the screens
        // are emptied.
        Me = null;
        departments = Array.Empty<DepartmentDto>();
        ShowDepartments();
        Users.Clear();
        License.Clear();
        Backup.Clear();
        backupState = null;
        Laboratory.Clear();
        Archive.Clear();
        Departments.Clear();
        Audit.Clear();
        Patients.Clear();
        Doctors.Clear();
        Orders.Clear();
        Catalog.Clear();
        TestSetup.Clear();
        Specimens.Clear();
        Results.Clear();
        Reports.Clear();
        ReportForms.Clear();
        Cashier.Clear();
        Accounts.Clear();
        Inventory.Clear();
        Quality.Clear();
        Dashboard = null;
        ShowDashboard();
        NetworkInfo = null;
        ShowNetwork();
        ShowOutbox();
        SentMessage = "";
        // Puts the remembered username back in the login box, so the next person starts from the
        // saved name rather than from what the last user typed.
        LoginUsername = settings.RememberedUsername ?? "";
        Page = "home";
        // The reason is set before StartAsync, which keeps it unless it is one of the connection
        // messages it replaces.
        ShowAuthError(reasonKey);
        // Returns to the health check, which lands on Login, Setup or Offline.
        await StartAsync();
    }
    public MeDto? Me
    {
        get => me;
        // Every permission-derived property and child-screen flag is recomputed here in one place,
        // so signing in, changing the password and signing out all update the menu the same way.
        private set
        {
            Set(ref me, value);
            // The API client gets the user's id, or null on sign-out; ShowOutbox and
            // DiscardKeptWork compare outbox owners against this same id.
            api.Owner = value?.Id;
            OnPropertyChanged(nameof(CanManageUsers));
            OnPropertyChanged(nameof(CanManageSettings));
            OnPropertyChanged(nameof(CanManageBackup));
            OnPropertyChanged(nameof(CanManageDepartments));
            OnPropertyChanged(nameof(CanReadAudit));
            OnPropertyChanged(nameof(CanReadPatients));
            OnPropertyChanged(nameof(CanManageCatalog));
            OnPropertyChanged(nameof(CanSeeTestSetup));
            OnPropertyChanged(nameof(CanSeeResults));
            OnPropertyChanged(nameof(CanSeeReports));
            OnPropertyChanged(nameof(CanSeeCashier));
            OnPropertyChanged(nameof(CanSeeAccounts));
            OnPropertyChanged(nameof(CanSeeInventory));
            OnPropertyChanged(nameof(CanSeeQuality));
            OnPropertyChanged(nameof(CanManageInterpretations));
            OnPropertyChanged(nameof(DisplayName));
            Cashier.SetAccess(Can);
            Accounts.SetAccess(Can);
            Quality.SetAccess(Can);
            TestSetup.CanWrite = Can("tests.setup");
            Patients.CanWrite = Doctors.CanWrite = Can("patients.write");
            Patients.CanOrder = Orders.CanWrite  = Can("orders.write");
            Specimens.CanWrite = Orders.CanCollect = Can("specimens.write");
            Laboratory.IsOwner = value?.Roles.Contains("owner") == true;
            Deleter.IsOwner    = value?.Roles.Contains("owner") == true;
            OnPropertyChanged(nameof(IsOwner));
            // Taking payment during a visit needs all three permissions; without any one of them
            // the visit screen cannot pay.
            Visit.CanPay = Can("invoices.write") && Can("payments.write") && Can("cash.manage");
            // The simple-mode navigation flags also read permissions, so they are re-announced
            // even though SimpleMode itself did not change.
            foreach (var n in SimpleNames) OnPropertyChanged(n);
        }
    }
	    public bool CanManageCatalog => Can("catalog.manage");
    /// <summary>
    /// Any one of the four result permissions is enough to show the Results screen.
    /// </summary>
    public bool CanSeeResults => Can("results.enter") || Can("results.review")
        || Can("results.release") || Can("results.amend");
    public bool CanSeeTestSetup => Can("tests.setup") || Can("results.enter")
        || Can("catalog.manage");
    public bool CanSeeReports => Can("reports.print");
    public bool CanSeeCashier => Can("invoices.write") || Can("payments.write")
        || Can("cash.manage");
    public bool CanSeeAccounts => Can("finance.reports") || Can("discounts.approve")
        || Can("refunds.approve") || Can("expenses.write")
        || Can("periods.close") || Can("suppliers.pay");
    public bool CanSeeInventory => Can("inventory.manage");
    public bool CanSeeQuality => Can("qc.run") || Can("qc.manage")
        || Can("instruments.manage");
    public bool CanManageInterpretations => Can("tests.setup");
    public string DisplayName => me?.DisplayName ?? "";
    public bool CanManageUsers       => Can("users.manage");
    public bool CanManageSettings    => Can("settings.manage");
    public bool CanManageBackup      => Can("backup.manage");
    public bool CanManageDepartments => Can("departments.manage");
    public bool CanReadAudit         => Can("audit.read");
    public bool CanReadPatients      => Can("patients.read");

    /// <summary>
    /// With nobody signed in, every permission check returns false.
    /// </summary>
    private bool Can(string permission) => me?.Permissions.Contains(permission) == true;

    /// Anything the user does counts, not only buttons: the timer measures
    /// desk time, not clicks.
    public void RegisterActivity() => lastActivity = now();

    private DispatcherTimer StartIdleTimer()
    {
        // Each tick first checks the network and then the idle time, so a session check never runs
        // alongside a network check started by the same tick.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(15) };
        timer.Tick += async (_, _) => { await CheckNetworkAsync(); await CheckIdleAsync(); };
        timer.Start();
        return timer;
    }

    /// The tick converts time gone by into a decision, and exists nowhere
    /// else, so the decision can be checked with a fake clock.
    public async Task CheckIdleAsync()
    {
        // Runs only while a signed-in session is on the app or change-password screen; the shared
        // timer keeps ticking after sign-out and does nothing then.
        if ((Stage != Stage.App && Stage != Stage.ChangePassword) || !api.SignedIn) return;
        var at = now();
        var elapsed = at - lastActivity;
        // For example, with a five-minute limit, activity at 10:00 and a tick at 10:05:00 or
        // later, the session is locked and the server is told.
        if (elapsed >= idleLimit)
        {
            await EndSessionAsync("IdleLocked", true);
            return;
        }
        // While the user is active, ask the server now and then whether
        // the session still holds.
        if (elapsed < TimeSpan.FromMinutes(1) && at - lastPing >= TimeSpan.FromMinutes(2))
        {
            lastPing = at;
            // A failed check ends the session through the API client's SessionEnded event, so the
            // exception is only absorbed here.
            try { await api.MeAsync(); }
            catch (ApiException) { /* EndSessionAsync already ran */ }
        }
    }

    public UsersViewModel    Users    { get; }
	    public LicenseViewModel  License  { get; }
    public BackupViewModel          Backup          { get; }
    public LaboratoryViewModel Laboratory { get; }
    public DepartmentsViewModel  Departments  { get; }
    public AuditViewModel Audit { get; }
    public PatientsViewModel Patients { get; }
    public DoctorsViewModel Doctors { get; }
    public OrdersViewModel Orders { get; }
    public CatalogViewModel Catalog { get; }
    public TestSetupViewModel TestSetup { get; }
    public SpecimensViewModel Specimens { get; }
    public ResultsViewModel Results { get; }
    public ReportsViewModel Reports { get; }
    public ReportFormsViewModel ReportForms { get; }
    public CashierViewModel Cashier { get; }
    public AccountsViewModel Accounts { get; }
    public InventoryViewModel Inventory { get; }
    public QualityViewModel Quality { get; }
    public InterpretationsViewModel Interpretations { get; }
    public VisitViewModel Visit { get; }
    public OwnerDeleter Deleter { get; }
    public bool IsOwner => me?.Roles.Contains("owner") == true;
    public ArchiveViewModel Archive { get; }
    // Simple Mode is a stored preference loaded into the Laboratory
    // screen on entry; the navigation reads the loaded value, which
    // the client mirrors through SimpleModeChanged.
    public bool SimpleMode => Laboratory.SimpleMode;
    /// <summary>
    /// The Visit screen appears only in simple mode and only for a user who can register patients,
    /// place orders and collect specimens.
    /// </summary>
    public bool ShowVisit => SimpleMode && Can("patients.write")
        && Can("orders.write") && Can("specimens.write");
    /// <summary>
    /// These pages are hidden in simple mode; SimpleModeChanged sends the user home if one of them
    /// is open when the mode switches on.
    /// </summary>
    public bool ShowOrdersNav => CanReadPatients && !SimpleMode;
    public bool ShowDoctorsNav => CanReadPatients && !SimpleMode;
    public bool ShowSpecimensNav => CanReadPatients && !SimpleMode;
    public bool ShowCashierNav => CanSeeCashier && !SimpleMode;
    public bool ShowAccountsNav => CanSeeAccounts && !SimpleMode;
    public bool ShowInventoryNav => CanSeeInventory && !SimpleMode;
    public bool ShowQualityNav => CanSeeQuality && !SimpleMode;
    public bool ShowDepartmentsNav => CanManageDepartments && !SimpleMode;
    /// <summary>
    /// Every property that depends on SimpleMode; both the Me setter and SimpleModeChanged announce
    /// all of them.
    /// </summary>
    private static readonly string[] SimpleNames =
    [
        nameof(SimpleMode), nameof(ShowVisit), nameof(ShowOrdersNav),
        nameof(ShowSpecimensNav), nameof(ShowDoctorsNav), nameof(ShowCashierNav),
        nameof(ShowAccountsNav), nameof(ShowInventoryNav),
        nameof(ShowQualityNav), nameof(ShowDepartmentsNav)
    ];

    private void SimpleModeChanged()
    {
        foreach (var n in SimpleNames) OnPropertyChanged(n);
        // The Results screen and the dashboard also behave differently in simple mode, so they are
        // told too.
        Results.SimpleMode = SimpleMode;
        ShowDashboard();
        // The `or` pattern binds tighter than `&&`, so this reads as "simple mode and the page is
        // one of these". The list matches the pages whose navigation is hidden in simple mode.
        if (SimpleMode && Page is "orders" or "specimens" or "inventory"
            or "doctors" or "cashier" or "quality"
            or "accounts" or "departments") Page = "home";
    }
    public UpdateViewModel Update { get; }

    private bool ServerIsThisComputer
        => Uri.TryCreate(api.ServerAddress, UriKind.Absolute, out var u)
           && (u.IsLoopback
               || string.Equals(u.Host, Environment.MachineName,
                   StringComparison.OrdinalIgnoreCase));
    public string Page
    {
        get => page;
        // PageTitle is derived from the page key, so it is re-announced with it.
        set { if (Set(ref page, value)) OnPropertyChanged(nameof(PageTitle)); }
    }
    /// <summary>
    /// Any key not listed, including "home", gets the Home title.
    /// </summary>
    public string PageTitle => page switch
    {
        "users"    => Loc.Instance["Users"],
        "settings" => Loc.Instance["Settings"],
        "license"  => Loc.Instance["License"],
        "backup"   => Loc.Instance["Backup"],
        "laboratory" => Loc.Instance["Laboratory"],
        "departments" => Loc.Instance["Departments"],
        "audit"    => Loc.Instance["AuditLog"],
        "patients" => Loc.Instance["Patients"],
        "doctors" => Loc.Instance["Doctors"],
        "orders"  => Loc.Instance["Orders"],
		"catalog" => Loc.Instance["Catalog"],
        "specimens" => Loc.Instance["Specimens"],
        "testsetup" => Loc.Instance["TestSetup"],
        "results"   => Loc.Instance["Results"],
        "reports"   => Loc.Instance["Reports"],
        "reportforms" => Loc.Instance["ReportForms"],
        "cashier"   => Loc.Instance["Cashier"],
        "accounts"  => Loc.Instance["Accounts"],
        "inventory" => Loc.Instance["Inventory"],
        "quality"   => Loc.Instance["Quality"],
        "interpretations" => Loc.Instance["Interpretations"],
        "archive"    => Loc.Instance["Archive"],
        "visit"     => Loc.Instance["Visit"],
        "outbox"   => Loc.Instance["Outbox"],
        "about" => Loc.Instance["About"],
        _          => Loc.Instance["Home"],
    };

    public ICommand Navigate { get; }
    private void OpenPage(string target)
    {
        // Each page is checked against the same permission that shows its menu entry. Pages with
        // no check, such as "home", "outbox" and "about", are always allowed; a page the user may
        // not open falls back to home.
        var allowed = target switch
        {
            "users"    => CanManageUsers,
            "license" or "laboratory" or "reportforms" => CanManageSettings,
            "backup"   => CanManageBackup,
            "departments" => CanManageDepartments,
            "audit"    => CanReadAudit,
            "patients" or "doctors" or "orders" or "specimens" => CanReadPatients,
            "catalog" => CanManageCatalog,
            "testsetup" => CanSeeTestSetup,
            "results"   => CanSeeResults,
            "reports"   => CanSeeReports,
            "cashier"   => CanSeeCashier,
            "accounts"  => CanSeeAccounts,
            "inventory" => CanSeeInventory,
            "quality"   => CanSeeQuality,
            "interpretations" => CanManageInterpretations,
            "visit"     => ShowVisit,
            "archive"   => IsOwner,
            _ => true,
        };
        Page = allowed ? target : "home";
        // The switch reads Page, not target, so a refused page loads the dashboard. The loads are
        // started without awaiting, so the page changes at once and fills in when the data
        // arrives.
        switch (Page)
        {
            case "home":
               LoadDashboardAsync();
                break;
            case "outbox":
                ShowOutbox();
                break;
            case "users":
                Users.LoadAsync(departments);
                break;
            case "license":
				License.LoadAsync();
                break;
            case "backup":
                Backup.LoadAsync();
                break;
            case "laboratory":
                Laboratory.LoadAsync();
                break;
            case "departments":
                Departments.LoadAsync();
                break;
            case "audit":
                Audit.LoadAsync();
                break;
            case "patients":
                Patients.LoadAsync();
                break;
            case "doctors":
                Doctors.LoadAsync();
                break;
            case "orders":
                Orders.LoadAsync();
                break;
            case "catalog":
                Catalog.LoadAsync();
                break;
            case "testsetup":
                TestSetup.LoadAsync();
                break;
            case "specimens":
                Specimens.LoadAsync();
                break;
            case "results":
                // Results gets the full department list and the user's own departments; a user
                // with no departments passes an empty list.
                Results.SetDepartments(departments, me?.Departments ?? []);
                Results.LoadAsync();
                break;
            case "reports":
                Reports.SetDepartments(departments);
                Reports.LoadAsync();
                break;
            case "reportforms":
                ReportForms.SetDepartments(departments);
                ReportForms.LoadAsync();
                break;
            case "cashier":
                Cashier.LoadAsync();
                break;
            case "accounts":
                Accounts.LoadAsync();
                break;
            case "inventory":
                Inventory.SetDepartments(departments);
                Inventory.LoadAsync();
                break;
            case "quality":
                Quality.SetDepartments(departments);
                Quality.LoadAsync();
                break;
            case "interpretations":
                Interpretations.LoadAsync();
                break;
            case "about":
                Update.LoadAboutAsync();
                break;
            case "visit":
                Visit.OpenAsync();
                break;
            case "archive":
                Archive.LoadAsync();
                break;
        }
    }

    public Connection Connection
    {
        get => connection;
        // IsOffline depends on the connection as well as the stage.
        private set { if (Set(ref connection, value)) OnPropertyChanged(nameof(IsOffline)); }
    }
    public string ServerVersion
    {
        get => serverVersion;
        private set => Set(ref serverVersion, value);
    }
    public string ServerUrl => settings.ServerUrl;

    public ICommand Refresh  { get; }
    /// <summary>
    /// Unlike StartAsync, this never changes the Stage: it only updates the connection state,
    /// version and department list while the user stays where they are.
    /// </summary>
    public async Task RefreshAsync()
    {
        Connection = Connection.Checking;
        var health = await api.HealthAsync();
        if (health is null)
        {
            Connection = Connection.Disconnected;
            return;
        }
        ServerVersion = health.Version;
        Update.Check(health.Version, ServerIsThisComputer);
        if (!health.Database)
        {
            Connection = Connection.DatabaseDown;
            return;
        }
        try
        {
            // Replaced only on success; on failure the previous list stays in place and is shown
            // again below.
            departments = await api.DepartmentsAsync();
            Connection = Connection.Connected;
        }
        catch (ApiException ex)
        {
            // Offline means the connection failed, not that the list is
            // empty. Showing an empty list would also make users believe
            // the database lost its departments.
            if (ex.Code == "offline") Connection = Connection.Disconnected;
            // A session that ended has already cleared the departments in EndSessionAsync, so they
            // are not redrawn from here.
            if (ex.Code == "session_ended") return;
        }
        ShowDepartments();
    }

    public ObservableCollection<DepartmentItem> ActiveDepartments { get; } = new();
    public ObservableCollection<DepartmentItem> InactiveDepartments { get; } = new();
    /// <summary>
    /// Rebuilds both lists from the stored departments, ordered by SortOrder, and splits them by
    /// IsActive; names use the current language.
    /// </summary>
    private void ShowDepartments()
    {
        var language = Loc.Instance.Language;
        ActiveDepartments.Clear();
        InactiveDepartments.Clear();
        foreach (DepartmentDto d in departments.OrderBy(d => d.SortOrder))
        {
            // Marks an inactive department that waits for specialist approval.
            var item = new DepartmentItem(d.Code, LocalName(d, language), d.NameEn, d.IsActive, d.RequiresSpecialistApproval && !d.IsActive);
            (d.IsActive ? ActiveDepartments : InactiveDepartments).Add(item);
        }
    }
    /// <summary>
    /// Any language other than "ar" or "en" uses NameKu.
    /// </summary>
    public static string LocalName(DepartmentDto d, string language) => language switch
    {
        "ar" => d.NameAr,
        "en" => d.NameEn,
        _ => d.NameKu,
    };
    public string ServerUrlText
    {
        get => serverUrlText;
        set => Set(ref serverUrlText, value);
    }
	    public string LoginUsername
    {
        get => loginUsername;
        set => Set(ref loginUsername, value);
    }
    public bool RememberMe
    {
        get => rememberMe;
        set => Set(ref rememberMe, value);
    }
    private void RememberUsername(string username)
    {
        // With Remember Me off, the stored name is cleared rather than kept.
        var wanted = RememberMe ? username : null;
        if (settings.RememberedUsername == wanted) return;
        settings.RememberedUsername = wanted;
        // Failing to write the settings file does not undo a sign-in that already succeeded, so
        // only file-access errors are swallowed.
        try { settings.Save(); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
    public string SetupUsername
    {
        get => setupUsername;
        set => Set(ref setupUsername, value);
    }
    public string SetupDisplayName
    {
        get => setupDisplayName;
        set => Set(ref setupDisplayName, value);
    }
    /// Empties the password fields and tells an open sign-in window to
    /// do the same, so neither ViewModel nor window walks the other's
    /// controls.
    public event Action? PasswordsCleared;
    private void ClearPasswords()
    {
        // The event lets the window empty its password boxes, since these strings alone do not
        // clear them.
        Password = NewPassword = RepeatPassword = "";
        PasswordsCleared?.Invoke();
    }
    public string Language
    {
        get => Loc.Instance.Language;
        set
        {
            Loc.Instance.Language = value;
            // Stores the language Loc actually ended up with, read back after setting, so the
            // saved value matches what is displayed.
            settings.Language = Loc.Instance.Language;
            settings.Save();
            OnPropertyChanged(nameof(Language));
        }
    }
    public ICommand SetLanguage { get; }

    public ICommand ToggleTheme { get; }
    public bool IsDark
    {
        // Any stored theme other than "dark" counts as light.
        get => settings.Theme == "dark";
        set
        {
            settings.Theme = value ? "dark" : "light";
            Theme.Apply(settings.Theme);
            settings.Save();
            OnPropertyChanged(nameof(IsDark));
        }
    }

    public string SaveMessage
    {
        get => saveMessage;
        private set => Set(ref saveMessage, value);
    }
    public bool SaveFailed
    {
        get => saveFailed;
        private set => Set(ref saveFailed, value);
    }
    public ICommand SaveSettings { get; }
    /// <summary>
    /// An invalid address is reported and nothing is saved. A new address logs out of the old
    /// server first, then switches server and loads that server's pinned certificate, before either
    /// ending the session locally or re-checking health. The same address only refreshes or
    /// re-checks.
    /// </summary>
    private async Task SaveAsync()
    {
        if (!ClientSettings.TryNormalizeServerUrl(ServerUrlText, out var url))
        {
            SaveFailed = true;
            SaveMessage = Loc.Instance["InvalidUrl"];
            return;
        }
        var changed = url != settings.ServerUrl;
        settings.ServerUrl = url;
        settings.Save();
        ServerUrlText = url;
        SaveFailed = false;
        SaveMessage = Loc.Instance["Saved"];
        OnPropertyChanged(nameof(ServerUrl));
        if (changed)
        {
            // Logout goes to the old server before ChangeServer, because after the switch the
            // token would be sent to a different server.
            if (api.SignedIn) await api.LogoutAsync();
            api.ChangeServer(url);
            api.Pins.Pinned = settings.PinFor(url);
            // The server was already told about the logout above, so EndSessionAsync only drops
            // the token locally.
            if (Stage == Stage.App) await EndSessionAsync(null, false);
            else await StartAsync();
        }
        else if (Stage == Stage.App) await RefreshAsync();
        else await StartAsync();
    }
    /// Shown on the untrusted-certificate screen so the two people
    /// reading it aloud can compare them.
    public string CertificateCode { get => certificateCode; private set => Set(ref certificateCode, value); }
    private string certificateCode = "";
    // Which of the two untrusted-certificate situations this is.
    // Saying "the certificate changed" for a server that has never
    // been trusted would be wrong, and the only safe action differs.
    public bool CertificateUnknown { get => certificateUnknown; private set => Set(ref certificateUnknown, value); }
    public bool CertificateChanged { get => certificateChanged; private set => Set(ref certificateChanged, value); }
    public ICommand TrustCertificate { get; }
    public ICommand ForgetCertificate { get; }

    private void ShowCertificate()
    {
        var problem = api.CertificateProblem;
        // "Unknown" is shown only when a fingerprint was actually seen, so there is something to
        // compare and trust.
        CertificateUnknown = problem == CertificateProblem.Unknown && api.Pins.Seen is not null;
        CertificateChanged = problem == CertificateProblem.Changed;
        // For example, no problem, or no fingerprint seen, gives an empty code; otherwise the
        // short form of the fingerprint seen is shown.
        CertificateCode = problem == CertificateProblem.None || api.Pins.Seen is not { } fp
            ? ""
            : CertificateFingerprint.Short(fp);
    }

    private async Task TrustCertificateAsync()
    {
        // Trust is only offered for a never-trusted server and a fingerprint that was actually
        // seen; a changed certificate goes through ForgetCertificateAsync instead.
        if (Busy || api.CertificateProblem != CertificateProblem.Unknown
            || api.Pins.Seen is not { } fp) return;
        // The whole trust decision rests on this answer, so it is asked
        // for. A mis-click here pins a certificate the user never agreed to.
        if (Confirm?.Invoke(string.Format(Loc.Instance["ConfirmTrustCertificate"], CertificateFingerprint.Short(fp))) != true) return;
        // The pin is tied to the current server address, and the client starts trusting the
        // fingerprint at once; the health check then runs again with it.
        settings.PinnedServer = settings.ServerUrl;
        settings.PinnedCertificate = fp;
        settings.Save();
        api.Trust(fp);
        await StartAsync();
    }

    private async Task ForgetCertificateAsync()
    {
        // Only a changed certificate can be forgotten; after that the server is treated as never
        // trusted and StartAsync shows the Unknown case with its new fingerprint.
        if (Busy || api.CertificateProblem != CertificateProblem.Changed) return;
        if (Confirm?.Invoke(Loc.Instance["ConfirmForgetCertificate"]) != true) return;
        settings.PinnedServer = null;
        settings.PinnedCertificate = null;
        settings.Save();
        api.Trust(null);
        await StartAsync();
    }

    /// What is waiting on this computer and could not be sent.
    /// Each one is counted; the user sees a number, not a list, until
    /// there is something it is worth opening the list for.
    public int KeptWaiting
    {
        get => keptWaiting;
        // HasKept and KeptText both depend on both counts, so either change announces both.
        private set { if (Set(ref keptWaiting, value)) { OnPropertyChanged(nameof(HasKept)); OnPropertyChanged(nameof(KeptText)); } }
    }
    public int KeptRefused
    {
        get => keptRefused;
        private set { if (Set(ref keptRefused, value)) { OnPropertyChanged(nameof(HasKept)); OnPropertyChanged(nameof(KeptText)); } }
    }
    public int OthersKept
    {
        get => othersKept;
        private set { if (Set(ref othersKept, value)) OnPropertyChanged(nameof(OthersKeptText)); }
    }
    public bool HasKept => keptWaiting + keptRefused > 0;
    /// <summary>
    /// For example, 2 refused and 3 waiting shows the refused banner, a separator, then the waiting
    /// banner; 0 refused shows only the waiting banner, even when the waiting count is 0.
    /// </summary>
    public string KeptText => keptRefused > 0
        ? string.Format(Loc.Instance["OutboxRefusedBanner"], keptRefused)
          + (keptWaiting > 0 ? "  ·  " + string.Format(Loc.Instance["OutboxWaitingBanner"], keptWaiting) : "")
        : string.Format(Loc.Instance["OutboxWaitingBanner"], keptWaiting);
    public string OthersKeptText => othersKept == 0 ? ""
        : string.Format(Loc.Instance["OutboxOthers"], othersKept);
    public string SentMessage
    {
        get => sentMessage;
        private set => Set(ref sentMessage, value);
    }

    /// The power button. True when this computer cannot reach the server;
    /// false when it is at the sign-in screen and will need the network
    /// when somebody signs in.
    public bool IsOffline => Stage == Stage.App && Connection is Connection.Disconnected or Connection.DatabaseDown;

    public ICommand SendNow    { get; }
    public ICommand RetryKept  { get; }
    public ICommand DiscardKept{ get; }

    /// Looks at whether the server can be reached, so the power button is
    /// grey without anyone clicking Sync and work sent itself as soon as the
    /// cable is back.
    /// <paramref name="force"/> is for the button people click to see whether
    /// anything is waiting. From the timer, without it, an idle computer that
    /// has reported Connected is left alone: it will learn for itself when a
    /// request fails, and asking again twice a minute would be the whole
    /// system's polling pointed at one machine.
    public async Task CheckNetworkAsync(bool force = false)
    {
        // Returns when signed out, outside the app, or while a check is already running.
        if (Stage != Stage.App || !api.SignedIn || checkingNetwork) return;
        // Connected with nothing waiting needs no second look.
        if (!force && Connection == Connection.Connected && KeptWaiting == 0) return;
        checkingNetwork = true;
        try
        {
            var health = await api.HealthAsync();
            if (health is null)
                Connection = api.CertificateProblem == CertificateProblem.None
                    ? Connection.Disconnected
                    : Connection.Untrusted;
            else if (!health.Database)
                Connection = Connection.DatabaseDown;
            else
            {
                // Recorded before the state is set to Connected, so a reconnect can be told apart
                // from a routine check.
                var wasDown = Connection != Connection.Connected;
                Connection = Connection.Connected;
                // Waiting work is sent on every successful check; the dashboard reloads only after
                // reconnecting and only on the home page.
                await api.SendSavedAsync();
                if (wasDown && Page == "home") await LoadDashboardAsync();
            }
        }
        finally { checkingNetwork = false; }
    }

    private void ShowOutbox()
    {
        // Everything still on disk, whoever it waited under. Only what the
        // person at this desk put there can be sent or discarded from here.
        var all = api.Outbox is { } work && me is not null
            ? work.Of(api.Server, me.Id)
            : Array.Empty<OutboxItem>();
        KeptWaiting = all.Count(i => i.State == "waiting");
        KeptRefused = all.Count(i => i.State == "refused");
        // Other users' waiting items are counted over the whole outbox, across servers, but are
        // never listed or made actionable here.
        OthersKept = api.Outbox is { } outbox && me is not null
            ? outbox.All.Count(i => i.Owner != me.Id && i.State == "waiting")
            : 0;
        // Announced even when the counts did not change, because a language change alters the
        // banner text without touching the counts.
        OnPropertyChanged(nameof(KeptText));
        OutboxRows.Clear();
        foreach (var item in all)
            OutboxRows.Add(new OutboxRow(
                item.Id,
                Describe(item.Method, item.Path),
                When(item.SavedAt),
                Loc.Instance[item.State == "refused" ? "OutboxStateRefused" : "OutboxStateWaiting"],
                item.Problem is null ? "" : Loc.Error(item.Problem),
                item.State == "refused"));
    }

    private void DiscardKeptWork(object? parameter)
    {
        // Only an item that still exists and belongs to the signed-in user can be removed, and
        // only after the user confirms.
        if (parameter is not Guid id || api.Outbox is not { } outbox) return;
        var item = outbox.All.FirstOrDefault(i => i.Id == id);
        if (item is null || me is null || item.Owner != me.Id) return;
        if (Confirm?.Invoke(string.Format(Loc.Instance["ConfirmDiscardKept"],
                Describe(item.Method, item.Path))) != true) return;
        outbox.Remove(id);
    }

    /// Names what was waiting without naming the id it was written down
    /// under. The person at the desk asked for something concrete; the
    /// category grounds it when the record no longer exists to read.
    public static string Describe(string method, string path)
    {
        // The query string is dropped and the first path segment is skipped. For example,
        // "/api/orders/42?x=1" becomes ["orders", "42"], giving the category "Orders" and the
        // target "42".
        var parts = path.Split('?')[0].Split('/', StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray();
        var category = parts.FirstOrDefault() switch
        {
            "patients" => "Patients",
            "doctors"  => "Doctors",
            "orders"   => "Orders",
            "specimens"=> "Specimens",
            "results"  => "Results",
            "reports"  => "Reports",
            "finance"  => "Cashier",
            "inventory"=> "Inventory",
            "quality"  => "Quality",
            "catalog"  => "Catalog",
            "test-setup"=>"TestSetup",
            "users"    => "Users",
            "laboratory"=>"Laboratory",
            "departments"=>"Departments",
            _          => "OutboxOther",
        };
        // A target that is a Guid or a number, or a path with only a category, falls back to the
        // HTTP method: POST gives "new", DELETE "remove", anything else "edit". For example,
        // ".../orders/42/mark-paid" gives the key "OutboxAct_mark_paid".
        var target = parts.Skip(1).LastOrDefault();
        var verb = target is null || Guid.TryParse(target, out _) || long.TryParse(target, out _)
            ? method switch { "POST" => "new", "DELETE" => "remove", _ => "edit" }
            : target;
        var key = "OutboxAct_" + verb.Replace('-', '_');
        var label = Loc.Instance[category];
        var act = Loc.Get(key, Loc.Instance.Language);
        // When the looked-up action text begins with '[', only the category label is returned;
        // otherwise the result reads "label · action".
        return act.StartsWith('[') ? label : $"{label} · {act}";
    }

    public DashboardDto? Dashboard
    {
        get => dashboard;
        private set => Set(ref dashboard, value);
    }
    public bool HasTiles
    {
        get => hasTiles;
        private set => Set(ref hasTiles, value);
    }

public async Task LoadDashboardAsync()
    {
        // Runs only for a signed-in session inside the app.
        if (Stage != Stage.App || !api.SignedIn) return;
        try
        {
            Dashboard = await api.DashboardAsync();
            // Network details are fetched only for users who manage settings or users, and backup
            // status only for users who manage backups.
            if (CanManageSettings || CanManageUsers) NetworkInfo = await api.NetworkAsync();
            if (CanManageBackup) backupState = await api.BackupStatusAsync();
        }
        catch (ApiException) { }
        // Runs even after a failed request, so the screen shows whatever did load.
        ShowDashboard();
        ShowNetwork();
    }

    private void Tile(string key, int? value, string page, string icon, int? warnAbove = null,
        string hint = "")
    {
        // A null value adds no tile. A value above warnAbove marks the tile; for example, a value
        // of 12 with warnAbove 10 is marked, while 10 is not.
        if (value is not { } v) return;
        Tiles.Add(new DashboardTile(Loc.Instance[key], v.ToString(global::System.Globalization.CultureInfo.InvariantCulture), hint,
            warnAbove is { } w && v > w, page, icon));
    }

    public NetworkDto? NetworkInfo
    {
        get => networkInfo;
        private set => Set(ref networkInfo, value);
    }
    public bool ShowNetworkCard
    {
        get => showNetworkCard;
        private set => Set(ref showNetworkCard, value);
    }

    public string ServerCode { get => serverCode; private set => Set(ref serverCode, value); }
    public string ServerPortText { get => serverPort; private set => Set(ref serverPort, value); }
    private string serverCode = "";
    private string serverPort = "";

    private void ShowNetwork()
    {
        Computers.Clear();
        // The card is shown only when network details were loaded; otherwise its texts are
        // emptied.
        ShowNetworkCard = networkInfo is not null;
        if (networkInfo is null) { ServerCode = ServerPortText = ""; return; }

        // A missing short code shows the NetworkNoHttps text in place of a code.
        ServerCode = networkInfo.ShortCode ?? Loc.Instance["NetworkNoHttps"];
        ServerPortText = networkInfo.Https
            ? string.Format(Loc.Instance["NetworkPort"], networkInfo.HttpsPort)
            : Loc.Instance["NetworkNoHttps"];
        foreach (var c in networkInfo.Computers)
            Computers.Add(new ComputerRow(c.Name, string.Format(Loc.Instance["DashPeople"], c.People),
                When(c.LastSeen)));
    }

    /// <summary>
    /// Converts the time with LabCalendar.Local and formats it the same way in every language, for
    /// example "2024-01-31 14:05".
    /// </summary>
    private static string When(DateTimeOffset at)
        => Lab.Domain.LabCalendar.Local(at).ToString("yyyy-MM-dd HH:mm", global::System.Globalization.CultureInfo.InvariantCulture);

    public ObservableCollection<OutboxRow> OutboxRows { get; } = new();
    public ObservableCollection<DashboardTile> Tiles { get; } = new();
    public ObservableCollection<ComputerRow> Computers { get; } = new();

}
