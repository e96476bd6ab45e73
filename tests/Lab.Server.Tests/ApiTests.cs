/*
 * Covers first-run setup, health, malformed requests, sign-in and passwords, user access, the
 * audit log, the licence, network details, the dashboard and backups through the hosted API.
 * SetupApiTests runs on its own fixture so that it is the first to create the administrator.
 * ApiTests gets signed-in clients from the fixture's AdminAsync, UserAsync, CreateUserAsync and
 * SignInAsync. Both backup tests call SetUpBackupsAsync, which sets the backup password only when
 * none exists and then saves the daily time. The command-line test starts the built server as a
 * child process through RunServerAsync, pointing it at the same database and backup folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using Lab.Application;
using Lab.Application.Backup;
using Lab.Application.Dashboard;
using Lab.Application.Licensing;
using Lab.Application.Network;
using Lab.Application.Orders;
using Lab.Application.Patients;
using Lab.Application.Security;
using Lab.Domain;
using Npgsql;
using Xunit;

using static Lab.Server.Tests.Http;

namespace Lab.Server.Tests;

/// <summary>First-run setup, on a database of its own so no other test has made the administrator.</summary>
public class SetupApiTests(ApiFixture f) : IClassFixture<ApiFixture>
{
    [Fact]
    public async Task First_administrator_is_made_once()
    {
        using var client = f.CreateClient();
        // Status reports NeedsAdministrator for as long as no administrator exists.
        Assert.True((await client.GetFromJsonAsync<SetupStatusDto>("/api/setup/status"))!.NeedsAdministrator);
        // The setup call signs the new user in and answers with a login response, and that first
        // user holds both the admin and owner roles.
        var first = await client.PostAsJsonAsync("/api/setup/administrator", new SetupAdminRequest("owner", "Owner", ApiFixture.AdminPassword));
        var login = (await first.Content.ReadFromJsonAsync<LoginResponse>())!;
        // The roles are sorted before comparing, so the check does not depend on their order in
        // the response.
        Assert.Equal(["admin", "owner"], login.User.Roles.Order());
        // A second attempt is refused with 409 and setup_already_done, even with a different
        // username.
        var second = await client.PostAsJsonAsync("/api/setup/administrator", new SetupAdminRequest("other", "Other", ApiFixture.AdminPassword));
        Assert.Equal(HttpStatusCode.Conflict, second.StatusCode);
        Assert.Contains("setup_already_done", await second.Content.ReadAsStringAsync());
        Assert.False((await client.GetFromJsonAsync<SetupStatusDto>("/api/setup/status"))!.NeedsAdministrator);
    }
}

public class ApiTests(ApiFixture f) : IClassFixture<ApiFixture>
{
    private static async Task<string> Code(HttpResponseMessage r) => (await r.Content.ReadFromJsonAsync<Dictionary<string, object>>())!["code"].ToString()!;

    [Fact]
    public async Task Health_answers_with_the_database_and_version()
    {
        // The health endpoint is read with a client that has not signed in.
        var health = await f.CreateClient().GetFromJsonAsync<HealthDto>("/api/health");
        Assert.Equal("ok", health!.Status);
        Assert.True(health.Database);
        Assert.NotEmpty(health.Version);

        // With the database unreachable it answers degraded within seconds, well inside the desktop's 15 s wait.
        using var down = f.WithWebHostBuilder(b => b.UseSetting("Database:MigrateOnStartup", "false")
            .UseSetting("ConnectionStrings:Lab", new NpgsqlConnectionStringBuilder(f.ConnectionString) { Port = 1 }.ConnectionString));
        // The down host below is the fixture's host with migrations off and the fixture's
        // connection string moved to port 1. The stopwatch starts right before the call, so the
        // 10-second bound covers only this health request and its failed database probe.
        var stopwatch = Stopwatch.StartNew();
        var degraded = await down.CreateClient().GetAsync("/api/health");
        // An unreachable database gives 503, and the same health body reports Database as false.
        Assert.Equal(HttpStatusCode.ServiceUnavailable, degraded.StatusCode);
        Assert.False((await degraded.Content.ReadFromJsonAsync<HealthDto>())!.Database);
        Assert.InRange(stopwatch.Elapsed.TotalSeconds, 0, 10);
    }

    [Fact]
    public async Task Malformed_requests_answer_bad_request()
    {
        using var admin = await f.AdminAsync();
        // A body that is not JSON, a limit that is not a number, and a pay call with no body each
        // come back as 400 bad_request.
        await Refused(HttpStatusCode.BadRequest, "bad_request", admin.PostAsync("/api/patients", new StringContent("not json", Encoding.UTF8, "application/json")));
        await Refused(HttpStatusCode.BadRequest, "bad_request", admin.GetAsync("/api/audit?limit=abc"));
        await Refused(HttpStatusCode.BadRequest, "bad_request", admin.PostAsync($"/api/finance/refunds/{Guid.NewGuid()}/pay", null));
    }

    [Fact]
    public async Task Sign_in_me_and_sign_out()
    {
        using var admin = await f.AdminAsync();
        Assert.Equal("owner", (await admin.GetFromJsonAsync<MeDto>("/api/auth/me"))!.Username);
        // Logging out ends this client's session, so the same client then gets 401 from
        // /api/auth/me.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.PostAsync("/api/auth/logout", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await admin.GetAsync("/api/auth/me")).StatusCode);
        // A fresh client signing in with a wrong password gets 401.
        var wrong = await f.CreateClient().PostAsJsonAsync("/api/auth/login", new LoginRequest("owner", "not-the-password", null));
        Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
    }

    [Fact]
    public async Task Change_password_needs_the_current_one()
    {
        // CreateUserAsync returns the TemporaryPassword that the new user signs in with first.
        var made = await f.CreateUserAsync("clerk1", "receptionist");
        using var user = await f.SignInAsync("clerk1", made.TemporaryPassword);
        // A wrong current password is refused with wrong_current_password. The temporary password
        // still works in the next call, so the refused attempt changed nothing.
        var wrong = await user.PostAsJsonAsync("/api/auth/change-password", new ChangePasswordRequest("nope-nope-nope", "New-secret-2026"));
        Assert.Equal("wrong_current_password", await Code(wrong));
        var ok = await user.PostAsJsonAsync("/api/auth/change-password", new ChangePasswordRequest(made.TemporaryPassword, "New-secret-2026"));
        // A successful change clears MustChangePassword, and the sign-in that follows with the new
        // password must work.
        Assert.False((await ok.Content.ReadFromJsonAsync<MeDto>())!.MustChangePassword);
        (await f.SignInAsync("clerk1", "New-secret-2026")).Dispose();
    }

    [Fact]
    public async Task New_user_must_change_the_temporary_password_first()
    {
        var made = await f.CreateUserAsync("tech1", "technician");
        using var user = await f.SignInAsync("tech1", made.TemporaryPassword);
        // Until the temporary password is changed, /api/auth/me still answers but other endpoints
        // such as /api/laboratory answer 403 password_change_required.
        Assert.True((await user.GetFromJsonAsync<MeDto>("/api/auth/me"))!.MustChangePassword);
        var refused = await user.GetAsync("/api/laboratory");
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        Assert.Equal("password_change_required", await Code(refused));
    }

    [Fact]
    public async Task A_user_is_made_and_changed_with_no_department_list_sent()
    {
        using var admin = await f.AdminAsync();
        // Anonymous objects send only a username and roles, so the JSON carries no departments
        // member at all.
        var made = await Ok<TemporaryPasswordDto>(admin.PostAsJsonAsync("/api/users", new { username = "tech6", roles = new[] { "technician" } }));
        var changed = await Ok<UserDto>(admin.PutAsJsonAsync($"/api/users/{made.Id}/access", new { displayName = "Tech Six", roles = new[] { "technician" } }));
        // A missing departments list is stored as an empty one, giving zero departments.
        Assert.Equal(("Tech Six", 0), (changed.DisplayName, changed.Departments.Length));
    }

    [Fact]
    public async Task Audit_lists_newest_first_with_the_actor()
    {
        using var admin = await f.AdminAsync();
        var all = (await admin.GetFromJsonAsync<AuditDto[]>("/api/audit"))!;
        // The log must include the setup.administrator entry, with owner as the actor.
        Assert.Contains(all, a => a.Action == "setup.administrator" && a.Actor == "owner");
        // The ids in the returned order must equal the ids sorted by OccurredAt, newest first.
        // OrderByDescending is stable, so entries that share a timestamp keep their returned order
        // and do not fail the check.
        Assert.Equal(all.OrderByDescending(a => a.OccurredAt).Select(a => a.Id), all.Select(a => a.Id));
        Assert.Single((await admin.GetFromJsonAsync<AuditDto[]>("/api/audit?limit=1"))!);
        using var clerk = await f.UserAsync("clerk2", "receptionist");
        // A receptionist may not read the audit log.
        Assert.Equal(HttpStatusCode.Forbidden, (await clerk.GetAsync("/api/audit")).StatusCode);
    }

    [Fact]
    public async Task Licence_is_on_trial_and_refuses_a_bad_key()
    {
        using var admin = await f.AdminAsync();
        // With no key activated, the licence reports the trial state.
        Assert.Equal("trial", (await admin.GetFromJsonAsync<LicenseStatusDto>("/api/license"))!.State);
        // A malformed key is refused with 400 license_invalid.
        var bad = await admin.PostAsJsonAsync("/api/license/activate", new ActivateLicenseRequest("AAAA-BBBB"));
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
        Assert.Equal("license_invalid", await Code(bad));
    }

    [Fact]
    public async Task Network_shows_the_certificate_and_the_computers()
    {
        using var admin = await f.AdminAsync();
        var network = (await admin.GetFromJsonAsync<NetworkDto>("/api/network"))!;
        // The server is expected to run HTTPS on port 5443 and to report a 64-character
        // certificate fingerprint.
        Assert.True(network.Https);
        Assert.Equal(5443, network.HttpsPort);
        Assert.Equal(64, network.Fingerprint!.Length);
        // At least one computer named Desk1 must be listed with one or more people.
        Assert.Contains(network.Computers, c => c.Name == "Desk1" && c.People >= 1);
    }

    [Fact]
    public async Task Dashboard_shows_the_bench_only_to_whoever_works_it()
    {
        using var admin = await f.AdminAsync();
        // The patient is saved with a date of birth rather than an age. Only the order call is
        // checked for success.
        var patient = await (await admin.PostAsJsonAsync("/api/patients", new SavePatientRequest(
            "Dash Patient", new DateOnly(1990, 1, 1), null, null, Sex.Female, null, null, null))).Content.ReadFromJsonAsync<PatientDto>();
        (await admin.PostAsJsonAsync("/api/orders", new CreateOrderRequest(Guid.NewGuid(), patient!.Id, null,
            OrderPriority.Routine, null, [StarterCatalog.TestId("CHEM-GLU-F")], []))).EnsureSuccessStatusCode();
        var owner = (await admin.GetFromJsonAsync<DashboardDto>("/api/dashboard"))!;
        // The owner's clinical counts read 1 followed by seven zeros. That holds only while this
        // order is the only one placed by a test in this class.
        Assert.Equal(new ClinicalCountsDto(1, 0, 0, 0, 0, 0, 0, 0), owner.Clinical);
        using var clerk = await f.UserAsync("clerk3", "receptionist");
        // A receptionist gets the dashboard with Clinical left null.
        Assert.Null((await clerk.GetFromJsonAsync<DashboardDto>("/api/dashboard"))!.Clinical);
    }

    [Fact]
    public async Task Backup_password_settings_run_and_test_restore()
    {
        using var admin = await f.AdminAsync();
        // SetUpBackupsAsync returns the status after saving, so DailyAt reads 02:30.
        var status = await SetUpBackupsAsync(admin);
        Assert.Equal("02:30", status.DailyAt);
        // The backup runs at once, reports ok, and its file appears in the fixture's backup
        // folder.
        var run = await admin.PostAsync("/api/backup/run", null);
        var made = (await run.Content.ReadFromJsonAsync<BackupDto>())!;
        Assert.Equal("ok", made.Status);
        Assert.True(File.Exists(Path.Combine(f.BackupFolder, made.FileName)));
        status = (await admin.GetFromJsonAsync<BackupStatusDto>("/api/backup"))!;
        // The new backup is listed first, and LastOk is now set.
        Assert.Equal(made.Id, status.Backups.First().Id);
        Assert.NotNull(status.LastOk);

        // A test restore with the wrong password is refused as backup_password_wrong. With the
        // right password the check reports Ok.
        var wrong = await admin.PostAsJsonAsync($"/api/backup/{made.Id}/test-restore", new TestRestoreRequest("wrong password!"));
        Assert.Equal("backup_password_wrong", await Code(wrong));
        var check = await admin.PostAsJsonAsync($"/api/backup/{made.Id}/test-restore", new TestRestoreRequest(BackupPassword));
        Assert.True((await check.Content.ReadFromJsonAsync<RestoreCheckDto>())!.Ok);
    }

    [Fact]
    public async Task Command_line_backup_and_restore_of_a_kit()
    {
        using var admin = await f.AdminAsync();
        // The backup password and settings are saved through the API before the command-line
        // backup runs.
        await SetUpBackupsAsync(admin);
        // Backup mode is given no input. Exit code 0 means it worked, and the output names the
        // file after the text "Backup made: ".
        var made = await RunServerAsync(f.ConnectionString, null, "backup");
        Assert.Equal(0, made.Code);
        // Everything after that marker, trimmed, is the file name inside the backup folder.
        var file = Path.Combine(f.BackupFolder, made.Output.Split("Backup made: ")[1].Trim());

        // The restore goes into a new database whose name ends in a fresh Guid, so it stays apart
        // from the fixture's database. The finally block drops it even when an assertion fails.
        var target = new NpgsqlConnectionStringBuilder(f.ConnectionString) { Database = "lab_restored_" + Guid.NewGuid().ToString("N") };
        try
        {
            // The backup password reaches the restore through the child's standard input.
            var restored = await RunServerAsync(target.ConnectionString, BackupPassword, "restore", file);
            Assert.True(restored.Code == 0, restored.Output);
            Assert.Contains("Restored and checked.", restored.Output);
            // Restoring the same file into the now-filled database a second time exits with code
            // 1.
            Assert.Equal(1, (await RunServerAsync(target.ConnectionString, BackupPassword, "restore", file)).Code);
        }
        finally
        {
            // The drop runs from the postgres maintenance database because PostgreSQL will not
            // drop the database a session is connected to. WITH (FORCE) ends any sessions still
            // open on it.
            await using var c = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(f.ConnectionString) { Database = "postgres" }.ConnectionString);
            await c.OpenAsync();
            await new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{target.Database}\" WITH (FORCE)", c).ExecuteNonQueryAsync();
        }
    }

    private const string BackupPassword = "correct horse 1";

    /// <summary>Sets the backup password (once) and the daily time.</summary>
    private static async Task<BackupStatusDto> SetUpBackupsAsync(HttpClient admin)
    {
        // Configured says whether a backup password already exists. Two tests call this method,
        // and the password step runs only for whichever comes first.
        var status = (await admin.GetFromJsonAsync<BackupStatusDto>("/api/backup"))!;
        if (!status.Configured)
        {
            // The five-character password "short" is refused with backup_password_too_short.
            var shortOne = await admin.PostAsJsonAsync("/api/backup/password", new SetBackupPasswordRequest("short", null));
            Assert.Equal("backup_password_too_short", await Code(shortOne));
            Assert.Equal(HttpStatusCode.NoContent,
                (await admin.PostAsJsonAsync("/api/backup/password", new SetBackupPasswordRequest(BackupPassword, null))).StatusCode);
            // The status is read again so that the settings save sends its current Version.
            status = (await admin.GetFromJsonAsync<BackupStatusDto>("/api/backup"))!;
        }
        var saved = await admin.PutAsJsonAsync("/api/backup/settings", new SaveBackupSettingsRequest("02:30", null, status.Version));
        Assert.Equal(HttpStatusCode.NoContent, saved.StatusCode);
        return (await admin.GetFromJsonAsync<BackupStatusDto>("/api/backup"))!;
    }

    /// <summary>Runs the built server (Lab.Api.dll) in one of its command-line modes.</summary>
    private async Task<(int Code, string Output)> RunServerAsync(string connection, string? input, params string[] args)
    {
        // Runs the server assembly through the dotnet host from the test output folder, with all
        // three standard streams redirected.
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Lab.Api.dll"));
        foreach (var a in args) info.ArgumentList.Add(a);
        // Settings go in as environment variables, where a double underscore stands for the
        // section separator. For example, Backup__Folder is read as Backup:Folder.
        info.Environment["ConnectionStrings__Lab"] = connection;
        info.Environment["Backup__Folder"] = f.BackupFolder;
        info.Environment["Backup__PgBin"] = ApiFixture.PgBin;
        // License:MachineId is given a fixed value for the child process.
        info.Environment["License__MachineId"] = "test-machine";
        using var process = Process.Start(info)!;
        // One line is always written, empty when input is null. Standard input is then closed, so
        // a child that reads to the end of its input does not wait.
        await process.StandardInput.WriteLineAsync(input ?? "");
        process.StandardInput.Close();
        // Both reads start before waiting for exit, so a full output pipe cannot stall the child.
        // The result joins standard error after standard output.
        var output = process.StandardOutput.ReadToEndAsync();
        var errors = process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        return (process.ExitCode, await output + await errors);
    }
}
