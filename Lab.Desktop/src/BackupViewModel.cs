/*
 * Drives the backup screen: it loads the server's backup status, turns it into list rows and a
 * header warning, and sends password, schedule, run-now and restore-check requests through the API
 * client. Every assignment to Status rebuilds Rows and re-announces each text derived from it, and
 * every assignment to Check does the same for CheckRows, so the bound view only reads computed
 * properties. Password fields are copied into locals and cleared before a request is awaited.
 * After an action the status is fetched again without touching the edit boxes, so the list matches
 * the server while unsaved edits stay.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using Lab.Application.Backup;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;
using Lab.Domain;

namespace Lab.Desktop;

/// <summary>One backup, as the screen lists it.</summary>
public sealed record BackupRow(
	long Id, string When, string What, string Size, string Hash, bool Ok, string Problem,
	string Second, bool SecondBad, string Tested, bool TestedBad, bool CanTest);

/// <summary>One line of the check: table, expected, found.</summary>
public sealed record RestoreCountRow(string Table, string Expected, string Found, bool Same);

/// <summary>
/// Off-site backups: the password (<see cref="LabApiClient.SetBackupPasswordAsync"/>), the daily time,
/// an optional second folder, a backup on demand, and a check that a copy reads back.
/// </summary>
public sealed class BackupViewModel : PageModel
{
	private readonly LabApiClient api;
	/// <summary>
	/// Supplies "now" for the lateness rule behind Attention and NeedsAttention; the constructor
	/// defaults it to the current UTC time.
	/// </summary>
	private readonly Func<DateTimeOffset> clock;

	public ObservableCollection<BackupRow> Rows { get; } = new();

	public ObservableCollection<RestoreCountRow> CheckRows { get; } = new();

	/// <summary>
	/// Defaults to refusing, so the password step stops at the confirmation unless the host
	/// replaces this.
	/// </summary>
	public Func<string, bool> Confirm { get; set; } = _ => false;

	/// <summary>Asks for a folder (a second copy elsewhere), null when cancelled.</summary>
	public Func<string?> PickFolder { get; set; } = () => null;

	/// <summary>
	/// "BackupRunning" while a backup is being made; "BackupChecking" for a check that reads
	/// a copy back. Null when nothing runs.
	/// </summary>
	private string? workingKey;

	public BackupViewModel(LabApiClient api, Func<DateTimeOffset>? clock = null)
	{
		this.api = api;
		this.clock = clock ?? (() => DateTimeOffset.UtcNow);

		SetPassword = new Command(async _ => await SetPasswordAsync());
		SaveSettings = new Command(async _ => await SaveSettingsAsync());
		RunNow = new Command(async _ => await RunNowAsync());
		// The parameter must arrive as a boxed long; any other value, an int included, does
		// nothing.
		TestRestore = new Command(async p => { if (p is long id) await TestRestoreAsync(id); });
		ChooseFolder = new Command(_ => { var folder = PickFolder(); if (folder != null) SecondFolderText = folder; });
		RemoveFolder = new Command(_ => SecondFolderText = "");
		UseDriveFolder = new Command(_ => SecondFolderText = DriveFolder.Path);
		Reload = new Command(async _ => await LoadAsync());
	}

	public ICommand UseDriveFolder { get; }
	public ICommand SetPassword { get; }
	public ICommand SaveSettings { get; }
	public ICommand RunNow { get; }
	public ICommand TestRestore { get; }
	public ICommand ChooseFolder { get; }
	public ICommand RemoveFolder { get; }
	public ICommand Reload { get; }

	// ---------------------------------------------------------------- Status --

	public BackupStatusDto? Status
	{
		get => status;
		// Calling Show here means quiet refreshes redraw the list and header just as a full load
		// does.
		private set { Set(ref status, value); Show(); }
	}
	private BackupStatusDto? status;

	public bool Configured => status?.Configured == true;
	/// <summary>
	/// Unlike !Configured, this is false while status is null, so neither the set-up nor the
	/// configured view shows before the first load.
	/// </summary>
	public bool NotConfigured => status is { Configured: false };
	public string SetPasswordText => Loc.Instance[Configured ? "BackupChangePassword" : "BackupSetPassword"];
	public bool HasRows => Rows.Count > 0;

	public string LastOkText => status?.LastOk is { } last ? When(last) : Loc.Instance["BackupNever"];
	public string NextRunText => status?.NextRun is { } next ? When(next) : "—";
	public string FreeText => status is null ? "" : SizeText.Of(status.FreeBytes);
	public string FolderText => status?.Folder ?? "";

	/// <summary>The rule, worded once, here — not four times in the picker.</summary>
	public string KeepText => status is null ? ""
		: string.Format(Loc.Instance["BackupKeepText"], status.KeepDaily, status.KeepMonthly);

	/// <summary>
	/// Where a copy is kept besides the server, or that there is none.
	/// </summary>
	public string SecondText
		=> status is null ? ""
		: status.SecondFolder is not { Length: > 0 } ? Loc.Instance["BackupNoSecond"]
		: status.SecondFolderReachable ? status.SecondFolder
		: status.SecondFolder + "  —  " + Loc.Instance["BackupSecondMissing"];

	public bool SecondBad => status is { } s && s.SecondFolder is { Length: > 0 } && !s.SecondFolderReachable;

	/// <summary>What the header line warns about — or "" when all is well.</summary>
	public string Attention
	{
		// Both this and NeedsAttention read the clock afresh, but the view only re-reads them when
		// Show raises their change notices.
		get { var key = Problem(status, clock()); return key is null ? "" : Loc.Instance[key]; }
	}
	public bool NeedsAttention => Problem(status, clock()) is not null;

	/// <summary>
	/// The one thing a data manager has to notice: backups not set up, the last one failed,
	/// none succeeded in a day and a half, or the second folder cannot be reached.
	/// Null when all is well.
	/// </summary>
	public static string? Problem(BackupStatusDto? s, DateTimeOffset now)
	{
		// The checks run in priority order and the first match wins. The first entry of Backups is
		// taken as the latest, and while a backup is running an earlier failure is not reported.
		if (s is null) return null;
		if (!s.Configured) return "BackupAttentionNotSet";
		var last = s.Backups.FirstOrDefault();
		if (!s.Running && last is { Status: "failed" }) return "BackupAttentionFailed";
		if (s.LastOk is not { } ok) return "BackupAttentionNone";
		// Example: last success at 10:00 on one day and now 23:00 the next day is 37 hours, which
		// is over the limit and gives BackupAttentionLate.
		if (now - ok > TimeSpan.FromHours(36)) return "BackupAttentionLate";
		if (!string.IsNullOrEmpty(s.SecondFolder) && !s.SecondFolderReachable) return "BackupAttentionSecond";
		return null;
	}

	/// <summary>Time, as the server hears it: zero-padded 24-hour.</summary>
	public string DailyAtText { get => dailyAtText; set => Set(ref dailyAtText, value); }
	private string dailyAtText = "23:00";

	/// <summary>An empty box is no extra copy.</summary>
	public string SecondFolderText { get => secondFolderText; set => Set(ref secondFolderText, value); }
	private string secondFolderText = "";

	public string NewPassword { get; set; } = "";
	public string RepeatPassword { get; set; } = "";
	public string CurrentPassword { get; set; } = "";
	public string TestPassword { get; set; } = "";

	/// <summary>Passwords do not outlive the step that used them.</summary>
	public event Action? PasswordsCleared;

	private void ClearPasswords()
	{
		// The event lets a view that keeps its own copy of the typed text empty it as well.
		NewPassword = RepeatPassword = CurrentPassword = TestPassword = "";
		PasswordsCleared?.Invoke();
	}

	public string Working => workingKey is null ? "" : Loc.Instance[workingKey];
	public bool IsWorking => workingKey is not null;
	private void Work(string? key)
	{
		workingKey = key;
		OnPropertyChanged(nameof(Working));
		OnPropertyChanged(nameof(IsWorking));
	}

	// ----------------------------------------------------------- Checking --

	public RestoreCheckDto? Check
	{
		get => check;
		private set { Set(ref check, value); ShowCheck(); }
	}
	private RestoreCheckDto? check;
	/// <summary>
	/// The Check setter leaves this alone, so it is assigned just before Check and used in
	/// CheckTitle.
	/// </summary>
	private long checkedId;

	public bool HasCheck => check is not null;
	public bool CheckOk => check?.Ok == true;
	public string CheckTitle => check is null ? ""
		: string.Format(Loc.Instance[check.Ok ? "BackupCheckPassed" : "BackupCheckFailed"], checkedId);

	/// <summary>
	/// Fill overwrites the edit boxes with server values, while RefreshQuietlyAsync only replaces
	/// Status.
	/// </summary>
	public Task LoadAsync() => RunAsync(async () => Fill(await api.BackupStatusAsync()));

	private void Fill(BackupStatusDto s)
	{
		Status = s;
		DailyAtText = s.DailyAt;
		SecondFolderText = s.SecondFolder ?? "";
	}

	private async Task RefreshQuietlyAsync()
	{
		// Only ApiException is swallowed, and the old status stays. Any other exception
		// propagates.
		try { Status = await api.BackupStatusAsync(); }
		catch (ApiException) { }
	}

	private async Task SetPasswordAsync()
	{
		if (Busy || status is null) return;

		var changing = Configured;
		// A current password is required only when one is already configured.
		if (changing && CurrentPassword.Length == 0) { Say("BackupCurrentNeeded", true); return; }
		// Fewer than 10 characters is refused before asking for confirmation.
		if (NewPassword.Length < 10) { Say("backup_password_too_short", true); return; }
		if (NewPassword != RepeatPassword) { Say("PasswordsDiffer", true); return; }
		if (!Confirm(Loc.Instance[changing ? "ConfirmBackupPasswordChange" : "ConfirmBackupPasswordSet"])) return;

		// The values are captured before ClearPasswords, so the request still has them. The fields
		// are emptied whether or not the request succeeds.
		var password = NewPassword;
		var current = changing ? CurrentPassword : null;
		ClearPasswords();
		if (await RunAsync(() => api.SetBackupPasswordAsync(password, current), changing ? "BackupPasswordChanged" : "BackupPasswordSet"))
			await RefreshQuietlyAsync();
	}

	private async Task SaveSettingsAsync()
	{
		if (Busy || status is null) return;

		// Both "7:05" and "07:05" parse. The value is sent back as "07:05", the zero-padded form
		// the server expects.
		if (!TimeOnly.TryParseExact(PatientsViewModel.Digits(DailyAtText.Trim()), ["HH:mm", "H:mm"],
			CultureInfo.InvariantCulture, DateTimeStyles.None, out var t))
		{ Say("backup_bad_time", true); return; }

		var folder = SecondFolderText.Trim();
		var request = new SaveBackupSettingsRequest(
			t.ToString("HH:mm", CultureInfo.InvariantCulture), folder.Length == 0 ? null : folder, status.Version);

		if (await RunAsync(() => api.SaveBackupSettingsAsync(request), "Saved"))
		{
			// The box takes the normalised time, so "7:05" shows as "07:05" after saving.
			DailyAtText = request.DailyAt;
			await RefreshQuietlyAsync();
		}
	}

	private async Task RunNowAsync()
	{
		if (Busy || status is null) return;
		if (!Configured) { Say("backup_not_configured", true); return; }

		// The indicator is reset in finally, so it clears even if RunAsync throws. The status is
		// refreshed whether the run succeeded or not.
		Work("BackupRunning");
		try { await RunAsync(() => api.RunBackupAsync(), "BackupMade"); }
		finally { Work(null); }
		await RefreshQuietlyAsync();
	}

	private async Task TestRestoreAsync(long id)
	{
		if (Busy) return;
		if (TestPassword.Length == 0) { Say("BackupEnterPassword", true); return; }

		// Reading the whole encrypted copy back is the slowest thing this screen does.
		var password = TestPassword;
		ClearPasswords();
		// Clearing the old result first keeps a previous check's table from showing during the
		// slow read-back.
		Check = null;
		Work("BackupChecking");
		RestoreCheckDto? done = null;
		try { await RunAsync(async () => done = await api.TestRestoreAsync(id, password)); }
		finally { Work(null); }

		if (done is not null)
		{
			checkedId = id;
			Check = done;
			// On failure the server's problem key is shown, or backup_counts_differ when it gives
			// none.
			Say(done.Ok ? "BackupCheckOk" : done.Problem ?? "backup_counts_differ", !done.Ok);
		}
		await RefreshQuietlyAsync();
	}

	public void Clear()
	{
		// These fields are set directly, which skips their setters. Show and ShowCheck below then
		// empty the collections and raise the notices.
		status = null;
		check = null;
		checkedId = 0;
		DailyAtText = "23:00";
		SecondFolderText = "";
		ClearPasswords();
		Work(null);
		Say(null, false);
		Show();
		ShowCheck();
	}

	protected override void OnLanguageChanged()
	{
		Show();
		ShowCheck();
		// The working text is localized, so it is announced again even though workingKey is
		// unchanged.
		OnPropertyChanged(nameof(Working));
	}

	// ------------------------------------------------------------- Showing --

	private void Show()
	{
		Rows.Clear();
		// With no status the list simply ends up empty.
		foreach (var b in status?.Backups ?? [])
			Rows.Add(Row(b));

		// Every property derived from status must be named here, or the view will not see it
		// change.
		foreach (var property in (string[])[nameof(Configured), nameof(NotConfigured), nameof(SetPasswordText),
			nameof(HasRows), nameof(LastOkText), nameof(NextRunText), nameof(FreeText), nameof(FolderText), nameof(KeepText),
			nameof(SecondText), nameof(SecondBad), nameof(Attention), nameof(NeedsAttention)])
			OnPropertyChanged(property);
	}

	public static BackupRow Row(BackupDto b)
	{
		var ok = b.Status == "ok";
		// The kind string picks the localization key, and removed backups get a suffix.
		var what = Loc.Instance["BackupKind_" + b.Kind] + (b.Removed ? "  ·  " + Loc.Instance["BackupRemoved"] : "");
		var problem = ok ? "" : Loc.Error(b.Problem ?? "backup_failed");
		var second = b.SecondCopy switch
		{
			"copied" => Loc.Instance["BackupSecondCopied"],
			"failed" => Loc.Instance["BackupSecondFailed"] + (b.SecondProblem is { } sp ? " — " + Loc.Error(sp) : ""),
			_ => "",
		};
		// Only backups with a test time get this text. Anything but a confirmed true result is
		// worded as a failed test, while the TestedBad flag below is set only for an explicit
		// false.
		var tested = b.RestoreTestedAt is { } checkedAt
			? (b.RestoreTestOk != true
				? string.Format(Loc.Instance["BackupTestedBad"], When(checkedAt))
					+ (b.RestoreTestProblem is { } tp ? " — " + Loc.Error(tp) : "")
				: string.Format(Loc.Instance["BackupTestedOk"], When(checkedAt)))
			: "";

		// Testing is offered only for successful backups that have not been removed.
		return new BackupRow(
			b.Id, When(b.StartedAt), what, ok ? SizeText.Of(b.Bytes) : "", b.ShortHash ?? "", ok, problem,
			second, b.SecondCopy == "failed", tested, b.RestoreTestOk == false, ok && !b.Removed);
	}

	private void ShowCheck()
	{
		CheckRows.Clear();
		foreach (var c in check?.Counts ?? [])
			CheckRows.Add(new RestoreCountRow(c.Table, c.Expected.ToString(CultureInfo.InvariantCulture),
				c.Found < 0 ? "—" : c.Found.ToString(CultureInfo.InvariantCulture), c.Expected == c.Found));

		OnPropertyChanged(nameof(HasCheck));
		OnPropertyChanged(nameof(CheckOk));
		OnPropertyChanged(nameof(CheckTitle));
	}

	/// <summary>
	/// Times are shown in the lab's local time in a fixed invariant format, independent of UI
	/// culture.
	/// </summary>
	private static string When(DateTimeOffset at) => LabCalendar.Local(at).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
}
