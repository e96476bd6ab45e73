using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lab.Application;
using Lab.Application.Archive;
using Lab.Application.Backup;
using Lab.Application.Dashboard;
using Lab.Application.Finance;
using Lab.Application.Inventory;
using Lab.Application.Laboratory;
using Lab.Application.Licensing;
using Lab.Application.Network;
using Lab.Application.Orders;
using Lab.Application.Patients;
using Lab.Application.Quality;
using Lab.Application.Reports;
using Lab.Application.Results;
using Lab.Application.Security;
using Lab.Application.Specimens;
using Lab.Application.TestSetup;
using Lab.Application.Interpretations;
using Lab.Application.Updates;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Lab.Domain;

namespace Lab.Desktop.Services;

/// The screen's single way to the server.
public sealed partial class LabApiClient
{
    /// <summary>
    /// This is the allowance used when no other wait is given. The client's own Timeout is
    /// infinite, so this is the only limit.
    /// </summary>
    public static readonly TimeSpan Wait = TimeSpan.FromSeconds(15); // once, for every request
    public static readonly TimeSpan LongWait = TimeSpan.FromMinutes(30); // backups, their password and restore checks

    /// <summary>
    /// This field is not readonly because ChangeServer and Trust swap it for a new client.
    /// </summary>
    private HttpClient http;
    private string? token;
    private string server;
    /// <summary>
    /// Only the second constructor sets this. When it is null, Create builds a handler that
    /// validates against Pins.
    /// </summary>
    private readonly HttpMessageHandler? handler;
    /// <summary>
    /// The count is 1 and is taken with WaitAsync(0), so a second pass is dropped rather than
    /// queued.
    /// </summary>
    private readonly SemaphoreSlim sending = new(1, 1); // no two worker passes leave together

    // Certificate pinning; pre-installation releases learn the certificate
    // on the setup screen.
    public CertificatePins Pins { get; } = new();

    public LabApiClient(string serverUrl)
    {
        server = serverUrl;
        http = Create(serverUrl);
    }

    public LabApiClient(string serverUrl, HttpMessageHandler handler)
    {
        this.handler = handler;
        server = serverUrl;
        http = Create(serverUrl);
    }

    /// The session ended on its own (the session ended elsewhere): the host shows the
    /// sign-in screen again.
    public event Action? SessionEnded;

    /// The host is unreachable — the master card goes offline.
    public event Action? WentOffline;

    /// Saved work worth reporting reached the server — `k` items.
    public event Action<int>? SavedWorkSent;

    /// <summary>
    /// This only tells whether a token is held. Logout, ChangeServer and a 401 on a request made
    /// with a token all clear it.
    /// </summary>
    public bool SignedIn => token is not null;

    public string Server => server;

    /// The local queue of saved work. Kept here so the workbench does not
    /// change shape between the consoles that may save and the one that must not.
    public Outbox? Outbox { get; set; }

    /// Whose saved work this is — set on sign-in, cleared with it.
    public Guid? Owner { get; set; }

    /// Another address: a new connection, no certificate trusted yet. The rest
    /// (token, pin) belongs to the old one.
    public void ChangeServer(string serverUrl)
    {
        var old = http;
        server = serverUrl;
        http = Create(serverUrl);
        // The old server's token must not travel to the new address.
        token = null;
        Owner = null; // a new server keeps no one's saved work
        old.Dispose();
    }

    /// Trusting this machine from now on: later calls carry the certificate and
    /// demand it.
    public void Trust(string fingerprint)
    {
        Pins.Pinned = fingerprint;
        var old = http;
        // When the handler is built here, the new client brings a new connection pool. The next
        // request then makes a fresh TLS handshake through the validator instead of reusing a
        // connection accepted before the pin.
        http = Create(server); // the validator sees the pin on the next request
        // The old client is disposed only after the field points at the new one, so http never
        // refers to a disposed client.
        old.Dispose();
    }

    private HttpClient Create(string serverUrl)
    {
        // An injected handler is used as it is, without the pinning validator below, so Pins take
        // effect only with the handler built here.
        var messageHandler = handler ?? new HttpClientHandler
        {
            // A custom validator replaces .NET's chain statement for every HttpClient
            // request, including pinned self-signed certificates.
            ServerCertificateCustomValidationCallback =
                (_, certificate, _, _) => Pins.Validate(certificate),
        };
        // The client disposes the handler only when it built it here. An injected handler belongs
        // to the caller and outlives every client that ChangeServer and Trust throw away.
        return new HttpClient(messageHandler, handler is null)
        {
            BaseAddress = new Uri(serverUrl),
            Timeout = Timeout.InfiniteTimeSpan, // the per-request allowance is Wait
        };
    }

    /// Restores a saved sign-in at startup — the next call already carries it.
    public void UseToken(string value) => token = value;

    /// Is the host there, and what does it say? Answers at boot, so the window
    /// already knows and its first controls are ready; `null` when no host answers in
    /// time.
    public async Task<HealthDto?> HealthAsync(CancellationToken ct = default)
    {
        // Only https is authentic, whatever a previous session
        // had pinned. TLS is the server's language; an
        // answer in it cannot be a pin left over from a server that denied one.
        if (!Https) Pins.ClearProblem();
        try
        {
            using var wait = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // The linked source keeps the caller's cancellation and adds the 15 s limit. Either
            // one ends in TaskCanceledException and a null result.
            wait.CancelAfter(Wait); // a dead server does not keep the boot waiting
            // This goes through http directly, without the Bearer header that SendRawAsync adds.
            using var response = await http.GetAsync("api/health", wait.Token); // readiness payload (no sensitive data; anonymous endpoint)
            // A body of JSON null also yields null, the same as no answer.
            return await response.Content.ReadFromJsonAsync<HealthDto>(wait.Token);
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonException or NotSupportedException)
        {
            return null; // unreachable (incl. certificate) or no answer: the window asks the person
        }
    }

    // Was the pinned machine reached? Untrusted, wrong or an ordinary
    // network problem. Only an https client is pinned; plain http has no such
    // question. (The server listens on https by default.)
    private bool Https => http.BaseAddress?.Scheme == Uri.UriSchemeHttps;
    /// <summary>
    /// On plain http this is always None, whatever Pins holds.
    /// </summary>
    public CertificateProblem CertificateProblem => Https ? Pins.Problem : CertificateProblem.None;

    // ---- Dashboard
    public Task<DashboardDto> DashboardAsync() =>
        SendAsync<DashboardDto>(HttpMethod.Get, "api/dashboard");

    public Task<NetworkDto> NetworkAsync() =>
        SendAsync<NetworkDto>(HttpMethod.Get, "api/network");

    // ---- First run
    public Task<SetupStatusDto> SetupStatusAsync() => SendAsync<SetupStatusDto>(HttpMethod.Get, "api/setup/status");
    public Task<LoginResponse> SetupAdministratorAsync(SetupAdminRequest request) =>
        SendAsync<LoginResponse>(HttpMethod.Post, "api/setup/administrator", request);

    // ---- Sign-in
    public Task<LoginResponse> LoginAsync(LoginRequest request) =>
        SendAsync<LoginResponse>(HttpMethod.Post, "api/auth/login", request);

    public Task<MeDto> MeAsync() => SendAsync<MeDto>(HttpMethod.Get, "api/auth/me");

    public Task<MeDto> ChangePasswordAsync(ChangePasswordRequest request) =>
        SendAsync<MeDto>(HttpMethod.Post, "api/auth/change-password", request);

    /// Closes the session server-side (C-TECHNICAL-DECISIONS §7). Best effort:
    /// an offline server still loses the local session.
    public async Task LogoutAsync()
    {
        // Without a token there is nothing to close server-side, so no request is sent.
        if (token is null) return;
        // SessionEnded is not requested for a sign-out the user started. The finally clears the
        // token even when an exception of another type escapes.
        try { await SendAsync(HttpMethod.Post, "api/auth/logout", raiseSessionEnded: false); }
        catch (ApiException) { /* the local session is over either way */ }
        finally { token = null; }
    }

    // ---- Administration
    public Task<List<DepartmentDto>> DepartmentsAsync() =>
        SendAsync<List<DepartmentDto>>(HttpMethod.Get, "api/departments");

    public Task<List<UserDto>> UsersAsync() => SendAsync<List<UserDto>>(HttpMethod.Get, "api/users");
    public Task<List<RoleDto>> RolesAsync() => SendAsync<List<RoleDto>>(HttpMethod.Get, "api/roles");

    public Task<TemporaryPasswordDto> CreateUserAsync(CreateUserRequest request) =>
        SendAsync<TemporaryPasswordDto>(HttpMethod.Post, "api/users", request);

    public Task<UserDto> UpdateAccessAsync(Guid id, UpdateUserAccessRequest request) =>
        SendAsync<UserDto>(HttpMethod.Put, $"api/users/{id}/access", request);

    public Task<TemporaryPasswordDto> ResetPasswordAsync(Guid id) =>
        SendAsync<TemporaryPasswordDto>(HttpMethod.Post, $"api/users/{id}/reset-password");

    /// <summary>
    /// true posts to reactivate and false to deactivate. The request carries no body.
    /// </summary>
    public Task SetActiveAsync(Guid id, bool active) =>
        SendAsync(HttpMethod.Post, $"api/users/{id}/{(active ? "reactivate" : "deactivate")}");

    // ---- Licence & backup
    public Task<LicenseStatusDto> LicenseAsync() => SendAsync<LicenseStatusDto>(HttpMethod.Get, "api/license");
    public Task<LicenseStatusDto> ActivateLicenseAsync(string key) =>
        SendAsync<LicenseStatusDto>(HttpMethod.Post, "api/license/activate", new ActivateLicenseRequest(key));

    public Task<BackupStatusDto> BackupStatusAsync() => SendAsync<BackupStatusDto>(HttpMethod.Get, "api/backup");

    /// <summary>
    /// No body is read, so the response is disposed at once.
    /// </summary>
    public async Task SetBackupPasswordAsync(string password, string? current) =>
        (await SendAsync(HttpMethod.Post, "api/backup/password",
            new SetBackupPasswordRequest(password, current), wait: LongWait)).Dispose(); // an rsa-2048 setup takes ~7 min on the weakest test target

    public async Task SaveBackupSettingsAsync(SaveBackupSettingsRequest request) =>
        (await SendAsync(HttpMethod.Put, "api/backup/settings", request)).Dispose();

    /// The copy takes whatever the link takes.
    public Task<BackupDto> RunBackupAsync() => SendAsync<BackupDto>(HttpMethod.Post, "api/backup/run", wait: LongWait);
    public Task<RestoreCheckDto> TestRestoreAsync(long id, string password) =>
        SendAsync<RestoreCheckDto>(HttpMethod.Post, $"api/backup/{id}/test-restore", new TestRestoreRequest(password), wait: LongWait);

    // ---- Laboratory identity & settings
    public Task<LaboratoryDto> LaboratoryAsync() => SendAsync<LaboratoryDto>(HttpMethod.Get, "api/laboratory");

    public Task<LaboratoryDto> SaveLaboratoryAsync(UpdateLaboratoryRequest request) =>
        SendAsync<LaboratoryDto>(HttpMethod.Put, "api/laboratory", request);

    public Task<LaboratoryDto> SetLaboratoryLiveAsync(bool live) =>
        SendAsync<LaboratoryDto>(HttpMethod.Put, "api/laboratory/live", new SetLiveRequest(live));

    public Task<LaboratoryDto> SetSimpleModeAsync(bool on) =>
        SendAsync<LaboratoryDto>(HttpMethod.Put, "api/laboratory/simple-mode", new SetSimpleModeRequest(on));

    /// The stored PNG, or `null` when none is set yet.
    public async Task<byte[]?> LaboratoryImageAsync(string kind)
    {
        try
        {
            // Only a 404 means no image is set; every other failure propagates.
            using var response = await SendAsync(HttpMethod.Get, $"api/laboratory/images/{kind}");
            return await response.Content.ReadAsByteArrayAsync();
        }
        catch (ApiException e) when (e.Status == 404) { return null; }
    }

    /// `data` is PNG bytes.
    public async Task SetLaboratoryImageAsync(string kind, byte[] data)
    {
        // The using disposes the content once the send has finished with it.
        using var content = new ByteArrayContent(data);
        content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        (await SendAsync(HttpMethod.Put, $"api/laboratory/images/{kind}", content)).Dispose();
    }

    public async Task RemoveLaboratoryImageAsync(string kind) =>
        (await SendAsync(HttpMethod.Delete, $"api/laboratory/images/{kind}")).Dispose();

    // ---- Administration follow-ups
    public async Task ActivateDepartmentAsync(Guid id, string approvedBy) =>
        (await SendAsync(HttpMethod.Post, $"api/departments/{id}/activate",
            new ActivateDepartmentRequest(approvedBy))).Dispose();

    public async Task DeactivateDepartmentAsync(Guid id) =>
        (await SendAsync(HttpMethod.Post, $"api/departments/{id}/deactivate")).Dispose();

    public Task<DepartmentDto> RenameDepartmentAsync(Guid id, RenameDepartmentRequest request) =>
        SendAsync<DepartmentDto>(HttpMethod.Put, $"api/departments/{id}", request);

    public async Task DeleteDepartmentAsync(Guid id) =>
        (await SendAsync(HttpMethod.Delete, $"api/departments/{id}")).Dispose();

    // ---- Audit trail
    public Task<List<AuditDto>> AuditAsync(int take = 200) =>
        SendAsync<List<AuditDto>>(HttpMethod.Get, $"api/audit?limit={take}");

    // ---- Patients
    /// Empty `query` lists per the server's rule (newest first, capped).
    public Task<List<PatientDto>> SearchPatientsAsync(string query, int take = 50) =>
        SendAsync<List<PatientDto>>(HttpMethod.Get, $"api/patients?q={Uri.EscapeDataString(query.Trim())}&take={take}");

    public Task<PatientDto> PatientAsync(Guid id) =>
        SendAsync<PatientDto>(HttpMethod.Get, $"api/patients/{id}");

    /// A create returns the result or the candidate list the server saw (`409`). The
    /// body is matched by code, not type, so some future 409 cannot be taken for one.
    public async Task<PatientSaveOutcome> SavePatientAsync(Guid? id, SavePatientRequest request)
    {
        try
        {
            // A null id creates with POST, and an id updates that record with PUT. The other Save
            // methods that take a Guid? follow the same rule.
            var dto = id is { } pid
                ? await SendAsync<PatientDto>(HttpMethod.Put, $"api/patients/{pid}", request)
                : await SendAsync<PatientDto>(HttpMethod.Post, "api/patients", request);
            // A saved patient always comes with an empty candidate list.
            return new PatientSaveOutcome(dto, []);
        }
        catch (ApiException e) when (e.Status == 409 && e.Code == "possible_duplicate" && e.Body is not null)
        {
            // Only a 409 with code "possible_duplicate" and a body lands here; any other 409
            // propagates unchanged.
            try
            {
                // JsonSerializerOptions.Web reads camelCase names and matches them
                // case-insensitively.
                var body = JsonSerializer.Deserialize<PossibleDuplicateDto>(e.Body, JsonSerializerOptions.Web);
                // A missing candidate list becomes an empty one, and the outcome then carries no
                // patient.
                return new PatientSaveOutcome(null, body?.Candidates ?? []);
            }
            catch (JsonException) { throw new ApiException("server_error", e.Status); }
        }
    }

    // ---- Doctors. Any active user reads the list (reception needs it);
    // change is laboratory.
    /// Brand-new doctors rank first server-side, so a new name is one keystroke away.
    public Task<List<DoctorDto>> DoctorsAsync(string query = "", bool includeInactive = false) =>
        SendAsync<List<DoctorDto>>(
            HttpMethod.Get,
            "api/doctors?q=" + Uri.EscapeDataString(query.Trim())
                + "&all=" + (includeInactive ? "true" : "false"));

    public Task<DoctorDto> SaveDoctorAsync(Guid? id, SaveDoctorRequest request) =>
        id is { } did
            ? SendAsync<DoctorDto>(HttpMethod.Put, $"api/doctors/{did}", request)
            : SendAsync<DoctorDto>(HttpMethod.Post, "api/doctors", request);

    // ---- Catalogue (`GET /api/catalog`)
    /// One round trip: every test may become an order line, every panel a package.
    public Task<CatalogDto> CatalogAsync() =>
        SendAsync<CatalogDto>(HttpMethod.Get, "api/catalog");

    // ---- Orders
    public Task<TestDto> SaveTestAsync(Guid? id, SaveTestRequest request) =>
        id is { } testId
            ? SendAsync<TestDto>(HttpMethod.Put, $"api/catalog/tests/{testId}", request)
            : SendAsync<TestDto>(HttpMethod.Post, "api/catalog/tests", request);

    public Task<PanelDto> SavePanelAsync(Guid? id, SavePanelRequest request) =>
        id is { } panelId
            ? SendAsync<PanelDto>(HttpMethod.Put, $"api/catalog/panels/{panelId}", request)
            : SendAsync<PanelDto>(HttpMethod.Post, "api/catalog/panels", request);

    public Task<List<OrderSummaryDto>> SearchOrdersAsync(string query, Guid? patientId = null, int take = 50) =>
        SendAsync<List<OrderSummaryDto>>(
            HttpMethod.Get,
            $"api/orders?q={Uri.EscapeDataString(query.Trim())}&take={take}"
                + (patientId is { } p ? $"&patientId={p}" : ""));

    public Task<OrderDto> OrderAsync(Guid id) =>
        SendAsync<OrderDto>(HttpMethod.Get, $"api/orders/{id}");

    public Task<OrderDto> CreateOrderAsync(CreateOrderRequest request) =>
        SendAsync<OrderDto>(HttpMethod.Post, "api/orders", request);

    public Task<OrderDto> AddOrderItemsAsync(Guid id, AddOrderItemsRequest request) =>
        SendAsync<OrderDto>(HttpMethod.Post, $"api/orders/{id}/items", request);

    public Task<OrderDto> CancelOrderAsync(Guid id, CancelRequest request) =>
        SendAsync<OrderDto>(HttpMethod.Post, $"api/orders/{id}/cancel", request);

    public Task<OrderDto> CancelOrderItemAsync(Guid id, Guid itemId, CancelRequest request) => // the first live caller of cancel
        SendAsync<OrderDto>(HttpMethod.Post, $"api/orders/{id}/items/{itemId}/cancel", request);

    // ---- Specimens (`/api/specimens/…`)
    public Task<List<PendingOrderDto>> PendingCollectionsAsync(int take = 100) =>
        SendAsync<List<PendingOrderDto>>(HttpMethod.Get, $"api/specimens/pending?take={take}");

    public Task<List<SpecimenSummaryDto>> SearchSpecimensAsync(string query, int take = 50) =>
        SendAsync<List<SpecimenSummaryDto>>(HttpMethod.Get, $"api/specimens?q={Uri.EscapeDataString(query.Trim())}&take={take}");

    public Task<CollectionDto> CollectionAsync(Guid orderId) =>
        SendAsync<CollectionDto>(HttpMethod.Get, $"api/specimens/collection/{orderId}");

    /// `take-all`: resolves the open specimen of every eligible line.
    public Task<CollectionDto> TakeAllSpecimensAsync(Guid orderId) =>
        SendAsync<CollectionDto>(HttpMethod.Post, $"api/specimens/take-all/{orderId}", new { });

    // ---- Archive (`/api/archive/…`)
    public Task<DeleteResultDto> DeleteItemAsync(string kind, Guid id, string reason) =>
        SendAsync<DeleteResultDto>(HttpMethod.Post, $"api/archive/{kind}/{id}/delete", new DeleteRequest(reason));

    public Task<List<ArchivedItemDto>> ArchivedAsync() => SendAsync<List<ArchivedItemDto>>(HttpMethod.Get, "api/archive");

    public Task RestoreItemAsync(string kind, Guid id) => SendAsync(HttpMethod.Post, $"api/archive/{kind}/{id}/restore", new { });

    public Task<SpecimenDto> SpecimenAsync(Guid id) =>
        SendAsync<SpecimenDto>(HttpMethod.Get, $"api/specimens/{id}");

    public Task<SpecimenDto> SpecimenByNumberAsync(string number) =>
        SendAsync<SpecimenDto>(HttpMethod.Get, $"api/specimens/by-number/{Uri.EscapeDataString(number.Trim())}");

    public Task<SpecimenDto> CollectAsync(CollectRequest request) =>
        SendAsync<SpecimenDto>(HttpMethod.Post, "api/specimens", request);

    public Task<SpecimenDto> ReceiveSpecimenAsync(Guid id, ReceiveRequest request) =>
        SendAsync<SpecimenDto>(HttpMethod.Post, $"api/specimens/{id}/receive", request);

    public Task<SpecimenDto> RejectSpecimenAsync(Guid id, RejectRequest request) =>
        SendAsync<SpecimenDto>(HttpMethod.Post, $"api/specimens/{id}/reject", request);

    public Task<SpecimenDto> RecollectSpecimenAsync(Guid id, RecollectRequest request) =>
        SendAsync<SpecimenDto>(HttpMethod.Post, $"api/specimens/{id}/recollect", request);

    public Task<SpecimenDto> LabelPrintedAsync(Guid id) =>
        SendAsync<SpecimenDto>(HttpMethod.Post, $"api/specimens/{id}/printed", new { });

    // ---- Test setup
    public Task<TestSetupRowDto[]> TestSetupListAsync() =>
        SendAsync<TestSetupRowDto[]>(HttpMethod.Get, "api/test-setup");

    public Task<TestSetupDto> TestSetupAsync(Guid testId) =>
        SendAsync<TestSetupDto>(HttpMethod.Get, $"api/test-setup/tests/{testId}");

    public Task<TestVersionDto> TestVersionAsync(Guid id) =>
        SendAsync<TestVersionDto>(HttpMethod.Get, $"api/test-setup/versions/{id}");

    public Task<TestSetupDto> CreateTestDraftAsync(Guid testId) =>
        SendAsync<TestSetupDto>(HttpMethod.Post, $"api/test-setup/tests/{testId}/draft", new { });

    public Task<TestSetupDto> SaveTestDraftAsync(Guid id, SaveDraftRequest request) =>
        SendAsync<TestSetupDto>(HttpMethod.Put, $"api/test-setup/versions/{id}", request);

    public Task<TestSetupDto> ApproveTestVersionAsync(Guid id, uint version) =>
        SendAsync<TestSetupDto>(HttpMethod.Post, $"api/test-setup/versions/{id}/approve", new ApproveRequest(version));

    public Task<TestSetupDto> DiscardTestDraftAsync(Guid id, uint version) => // a draft that is no good comes back out
        SendAsync<TestSetupDto>(HttpMethod.Post, $"api/test-setup/versions/{id}/discard", new ApproveRequest(version));

    public Task<DepartmentDto> CreateDepartmentAsync(CreateDepartmentRequest request) =>
        SendAsync<DepartmentDto>(HttpMethod.Post, "api/departments", request);

    // ---- Results & laboratory worklist (`/api/results/…`)
    public Task<WorklistRowDto[]> WorklistAsync(Guid? department, string? status, string? query, int take = 200) =>
        SendAsync<WorklistRowDto[]>(HttpMethod.Get,
            $"api/results/worklist?take={take}"
            + (department is { } d ? $"&department={d}" : "")
            + (string.IsNullOrEmpty(status) ? "" : $"&status={Uri.EscapeDataString(status)}")
            + (string.IsNullOrWhiteSpace(query) ? "" : $"&q={Uri.EscapeDataString(query.Trim())}"));

    public Task<ResultItemDto> ResultItemAsync(Guid orderItemId) =>
        SendAsync<ResultItemDto>(HttpMethod.Get, $"api/results/items/{orderItemId}");

    public Task<ResultItemDto> SaveResultAsync(Guid orderItemId, SaveResultRequest request) =>
        SendAsync<ResultItemDto>(HttpMethod.Put, $"api/results/items/{orderItemId}", request);

    public Task<ResultItemDto> ReturnResultAsync(Guid orderItemId, ReturnResultRequest request) =>
        SendAsync<ResultItemDto>(HttpMethod.Post, $"api/results/items/{orderItemId}/return", request);

    public Task<ResultItemDto> CriticalCallAsync(Guid orderItemId, CriticalCallRequest request) =>
        SendAsync<ResultItemDto>(HttpMethod.Post, $"api/results/items/{orderItemId}/critical-call", request);

    /// <summary>
    /// Without an override reason the request sends null for it.
    /// </summary>
    public Task<ResultItemDto> ReleaseResultAsync(Guid orderItemId, uint version, string? qcOverrideReason = null) =>
        SendAsync<ResultItemDto>(HttpMethod.Post, $"api/results/items/{orderItemId}/release", new ReleaseRequest(version, qcOverrideReason));

    public Task<ResultItemDto> AmendResultAsync(Guid orderItemId, AmendRequest request) =>
        SendAsync<ResultItemDto>(HttpMethod.Post, $"api/results/items/{orderItemId}/amend", request);

    // ---- Reports (`/api/reports/…`)
    public Task<ReportOrderRowDto[]> ReportOrdersAsync(string? query, int take = 100) =>
        SendAsync<ReportOrderRowDto[]>(HttpMethod.Get,
            $"api/reports/orders?take={take}{(string.IsNullOrWhiteSpace(query) ? "" : $"&q={Uri.EscapeDataString(query.Trim())}")}");

    public Task<ReportOrderDto> ReportOrderAsync(Guid orderId) =>
        SendAsync<ReportOrderDto>(HttpMethod.Get, $"api/reports/orders/{orderId}");

    public Task<byte[]> ReportDraftAsync(Guid orderId, Guid? department) =>
        BytesAsync(HttpMethod.Post, $"api/reports/orders/{orderId}/draft",
            new ReportScopeRequest(department));

    public Task<IssueReportDto> IssueReportAsync(Guid orderId, Guid? department) =>
        SendAsync<IssueReportDto>(HttpMethod.Post, $"api/reports/orders/{orderId}/issue",
            new ReportScopeRequest(department));

    /// The original of one issue — reprints and versions alike.
    public Task<byte[]> ReportPdfAsync(Guid versionId) =>
        BytesAsync(HttpMethod.Get, $"api/reports/versions/{versionId}/pdf");

    public Task<ReportVersionDto> ReportOutputAsync(Guid versionId, ReportOutputRequest request) =>
        SendAsync<ReportVersionDto>(HttpMethod.Post, $"api/reports/versions/{versionId}/output", request);

    public Task<ReportTemplateDto[]> ReportTemplatesAsync() =>
        SendAsync<ReportTemplateDto[]>(HttpMethod.Get, "api/reports/templates");

    public Task<ReportTemplateDto> SaveReportTemplateAsync(SaveReportTemplateRequest request) =>
        SendAsync<ReportTemplateDto>(HttpMethod.Put, "api/reports/templates", request);

    /// null = the laboratory default; `department` previews the department pack
    public Task<byte[]> ReportSampleAsync(Guid? department) =>
        BytesAsync(HttpMethod.Get, "api/reports/templates/sample" + (department is { } d ? $"?department={d}" : ""));

    // ---- Finance (`/api/finance/…`)
    public Task<InvoiceRowDto[]> InvoicesAsync(string? query, bool owing, int take = 100) =>
        SendAsync<InvoiceRowDto[]>(HttpMethod.Get,
            $"api/finance/invoices?take={take}&owing={(owing ? "true" : "false")}"
            + (string.IsNullOrWhiteSpace(query) ? "" : $"&q={Uri.EscapeDataString(query.Trim())}"));

    public Task<InvoiceDto> InvoiceAsync(Guid id) =>
        SendAsync<InvoiceDto>(HttpMethod.Get, $"api/finance/invoices/{id}");

    public Task<InvoiceDto> SetLinePriceAsync(Guid id, Guid lineId, SetLinePriceRequest request) =>
        SendAsync<InvoiceDto>(HttpMethod.Put, $"api/finance/invoices/{id}/lines/{lineId}/price", request);

    public Task<InvoiceDto> AskDiscountAsync(Guid id, AskDiscountRequest request) =>
        SendAsync<InvoiceDto>(HttpMethod.Post, $"api/finance/invoices/{id}/discounts", request);

    public Task<ReceiptDto> PayAsync(Guid id, PayRequest request) =>
        SendAsync<ReceiptDto>(HttpMethod.Post, $"api/finance/invoices/{id}/payments", request);

    public Task<InvoiceDto> AskRefundAsync(Guid id, AskRefundRequest request) =>
        SendAsync<InvoiceDto>(HttpMethod.Post, $"api/finance/invoices/{id}/refunds", request);

    public Task<ReceiptDto> ReceiptAsync(Guid paymentId) =>
        SendAsync<ReceiptDto>(HttpMethod.Get, $"api/finance/payments/{paymentId}/receipt");

    /// Audit trail: attributes every emission (reprints included).
    public Task<int> ReceiptPrintedAsync(Guid paymentId) =>
        SendAsync<int>(HttpMethod.Post, $"api/finance/payments/{paymentId}/printed", new { });

    /// "" lists every request. `null` keeps the pending queue.
    public Task<DiscountDto[]> DiscountsAsync(string? status) =>
        SendAsync<DiscountDto[]>(HttpMethod.Get, "api/finance/discounts" + (status is null ? "" : $"?status={status}"));

    public Task<DiscountDto> DecideDiscountAsync(Guid id, DecideRequest request) =>
        SendAsync<DiscountDto>(HttpMethod.Post, $"api/finance/discounts/{id}/decide", request);

    public Task<RefundDto[]> RefundsAsync(string? status) =>
        SendAsync<RefundDto[]>(HttpMethod.Get, "api/finance/refunds" + (status is null ? "" : $"?status={status}"));

    public Task<RefundDto> DecideRefundAsync(Guid id, DecideRequest request) =>
        SendAsync<RefundDto>(HttpMethod.Post, $"api/finance/refunds/{id}/decide", request);

    public Task<RefundDto> PayRefundAsync(Guid id, uint version) =>
        SendAsync<RefundDto>(HttpMethod.Post, $"api/finance/refunds/{id}/pay?version={version}", new { });

    public Task<CashStateDto> CashAsync() =>
        SendAsync<CashStateDto>(HttpMethod.Get, "api/finance/cash/current");

    public Task<CashSessionDto> OpenCashAsync(OpenCashRequest request) =>
        SendAsync<CashSessionDto>(HttpMethod.Post, "api/finance/cash/open", request);

    public Task<CashSessionDto> CloseCashAsync(CloseCashRequest request) =>
        SendAsync<CashSessionDto>(HttpMethod.Post, "api/finance/cash/close", request);

    public Task<CashSessionDto[]> CashSessionsAsync(DateOnly from, DateOnly to) =>
        SendAsync<CashSessionDto[]>(HttpMethod.Get, $"api/finance/cash/sessions?from={Day(from)}&to={Day(to)}");

    public Task<ExpenseCategoryDto[]> ExpenseCategoriesAsync() =>
        SendAsync<ExpenseCategoryDto[]>(HttpMethod.Get, "api/finance/expense-categories");

    public Task<ExpenseCategoryDto> SaveExpenseCategoryAsync(Guid? id, SaveExpenseCategoryRequest request) =>
        id is { } cid
            ? SendAsync<ExpenseCategoryDto>(HttpMethod.Put, $"api/finance/expense-categories/{cid}", request)
            : SendAsync<ExpenseCategoryDto>(HttpMethod.Post, "api/finance/expense-categories", request);

    public Task<ExpenseDto[]> ExpensesAsync(DateOnly from, DateOnly to) =>
        SendAsync<ExpenseDto[]>(HttpMethod.Get, $"api/finance/expenses?from={Day(from)}&to={Day(to)}");

    public Task<ExpenseDto> RecordExpenseAsync(RecordExpenseRequest request) =>
        SendAsync<ExpenseDto>(HttpMethod.Post, "api/finance/expenses", request);

    public Task<FinanceSummaryDto> FinanceSummaryAsync(DateOnly from, DateOnly to) =>
        SendAsync<FinanceSummaryDto>(HttpMethod.Get, $"api/finance/reports/summary?from={Day(from)}&to={Day(to)}");

    // ---- Finance closure (`/api/finance/…`)
    public Task<OutstandingDto[]> OutstandingAsync() =>
        SendAsync<OutstandingDto[]>(HttpMethod.Get, "api/finance/reports/outstanding");

    public Task<JournalEntryDto[]> JournalAsync(DateOnly from, DateOnly to, int take = 500) =>
        SendAsync<JournalEntryDto[]>(HttpMethod.Get, $"api/finance/journal?from={Day(from)}&to={Day(to)}&take={take}");

    public Task<PeriodLockDto[]> PeriodsAsync() =>
        SendAsync<PeriodLockDto[]>(HttpMethod.Get, "api/finance/periods");

    public Task<PeriodLockDto> LockPeriodAsync(LockPeriodRequest request) =>
        SendAsync<PeriodLockDto>(HttpMethod.Post, "api/finance/periods/lock", request);

    // ---- Suppliers
    public Task<SupplierDto[]> SuppliersAsync() =>
        SendAsync<SupplierDto[]>(HttpMethod.Get, "api/inventory/suppliers");

    public Task<SupplierDto> SaveSupplierAsync(Guid? id, SaveSupplierRequest request) =>
        id is { } sid
            ? SendAsync<SupplierDto>(HttpMethod.Put, $"api/inventory/suppliers/{sid}", request)
            : SendAsync<SupplierDto>(HttpMethod.Post, "api/inventory/suppliers", request);

    // ---- Inventory (`/api/inventory/…`)
    public Task<InventoryItemDto[]> InventoryItemsAsync(bool activeOnly = false) =>
        SendAsync<InventoryItemDto[]>(HttpMethod.Get, "api/inventory/items?active=" + (activeOnly ? "true" : "false"));

    public Task<InventoryItemDto> SaveInventoryItemAsync(Guid? id, SaveInventoryItemRequest request) =>
        id is { } iid
            ? SendAsync<InventoryItemDto>(HttpMethod.Put, $"api/inventory/items/{iid}", request)
            : SendAsync<InventoryItemDto>(HttpMethod.Post, "api/inventory/items", request);

    // Where the issue would come from, oldest expiry first.
    public Task<FefoPlanDto> FefoPlanAsync(Guid itemId, decimal quantity) =>
        SendAsync<FefoPlanDto>(HttpMethod.Get,
            $"api/inventory/items/{itemId}/fefo?quantity={quantity.ToString(
                System.Globalization.CultureInfo.InvariantCulture)}");

    public Task<LotDto[]> LotsAsync(Guid itemId, bool all = false) =>
        SendAsync<LotDto[]>(HttpMethod.Get, $"api/inventory/lots?itemId={itemId}&all={(all ? "true" : "false")}");

    public Task<LotDto> AdjustLotAsync(Guid lotId, AdjustStockRequest request) =>
        SendAsync<LotDto>(HttpMethod.Post, $"api/inventory/lots/{lotId}/adjust", request);

    public Task<LotDto> RejectLotAsync(Guid lotId, RejectLotRequest request) =>
        SendAsync<LotDto>(HttpMethod.Post, $"api/inventory/lots/{lotId}/reject", request);

    public Task<StockAlertsDto> StockAlertsAsync() =>
        SendAsync<StockAlertsDto>(HttpMethod.Get, "api/inventory/alerts");

    public Task<StockMovementDto[]> StockMovementsAsync(Guid itemId, DateOnly from, DateOnly to) =>
        SendAsync<StockMovementDto[]>(HttpMethod.Get, $"api/inventory/movements?itemId={itemId}&from={Day(from)}&to={Day(to)}");

    public Task<PurchaseOrderDto[]> PurchasesAsync(string? status = null) =>
        SendAsync<PurchaseOrderDto[]>(HttpMethod.Get, "api/inventory/purchases" + (string.IsNullOrEmpty(status) ? "" : $"?status={Uri.EscapeDataString(status)}"));

    public Task<PurchaseOrderDto> PurchaseAsync(Guid id) =>
        SendAsync<PurchaseOrderDto>(HttpMethod.Get, $"api/inventory/purchases/{id}");

    public Task<PurchaseOrderDto> CreatePurchaseAsync(CreatePurchaseRequest request) =>
        SendAsync<PurchaseOrderDto>(HttpMethod.Post, "api/inventory/purchases", request);

    public Task<PurchaseOrderDto> CancelPurchaseAsync(Guid id, CancelPurchaseRequest request) =>
        SendAsync<PurchaseOrderDto>(HttpMethod.Post, $"api/inventory/purchases/{id}/cancel", request);

    public Task<PurchaseOrderDto> ReceiveGoodsAsync(Guid id, ReceiveGoodsRequest request) =>
        SendAsync<PurchaseOrderDto>(HttpMethod.Post, $"api/inventory/purchases/{id}/receive", request);

    public Task<StockIssueDto[]> StockIssuesAsync(DateOnly from, DateOnly to) =>
        SendAsync<StockIssueDto[]>(HttpMethod.Get, $"api/inventory/issues?from={Day(from)}&to={Day(to)}");

    public Task<StockIssueDto> IssueStockAsync(IssueStockRequest request) =>
        SendAsync<StockIssueDto>(HttpMethod.Post, "api/inventory/issues", request);

    public Task<SupplierBalanceDto[]> SupplierBalancesAsync() =>
        SendAsync<SupplierBalanceDto[]>(HttpMethod.Get, "api/inventory/supplier-balances");

    public Task<SupplierPaymentDto[]> SupplierPaymentsAsync(DateOnly from, DateOnly to) =>
        SendAsync<SupplierPaymentDto[]>(HttpMethod.Get, $"api/inventory/supplier-payments?from={Day(from)}&to={Day(to)}");

    public Task<SupplierPaymentDto> PaySupplierAsync(PaySupplierRequest request) =>
        SendAsync<SupplierPaymentDto>(HttpMethod.Post, "api/inventory/supplier-payments", request);

    // ---- Quality (`/api/quality/…`)
    public Task<InstrumentDto[]> InstrumentsAsync() =>
        SendAsync<InstrumentDto[]>(HttpMethod.Get, "api/quality/instruments");

    public Task<InstrumentDto> SaveInstrumentAsync(Guid? id, SaveInstrumentRequest request) =>
        id is { } iid
            ? SendAsync<InstrumentDto>(HttpMethod.Put, $"api/quality/instruments/{iid}", request)
            : SendAsync<InstrumentDto>(HttpMethod.Post, "api/quality/instruments", request);

    public Task<MaintenanceEventDto[]> InstrumentLogAsync(Guid id) =>
        SendAsync<MaintenanceEventDto[]>(HttpMethod.Get, $"api/quality/instruments/{id}/log");

    public Task<MaintenanceEventDto> AddInstrumentLogAsync(Guid id, AddMaintenanceRequest request) =>
        SendAsync<MaintenanceEventDto>(HttpMethod.Post, $"api/quality/instruments/{id}/log", request);

    public Task<InstrumentMessageDto> SendInstrumentMessageAsync(Guid id, ReceiveInstrumentMessageRequest request) =>
        SendAsync<InstrumentMessageDto>(HttpMethod.Post, $"api/quality/instruments/{id}/messages", request);

    public Task<InstrumentMessageDto[]> InstrumentMessagesAsync(Guid? instrumentId = null) =>
        SendAsync<InstrumentMessageDto[]>(HttpMethod.Get,
            $"api/quality/messages{(instrumentId is { } iid ? $"?instrumentId={iid}" : "")}");

    public Task<QcControlDto[]> QcControlsAsync(bool all = false) =>
        SendAsync<QcControlDto[]>(HttpMethod.Get, $"api/quality/controls?all={(all ? "true" : "false")}");

    public Task<QcControlDto> SaveQcControlAsync(SaveQcControlRequest request) =>
        SendAsync<QcControlDto>(HttpMethod.Post, "api/quality/controls", request);

    public Task<QcControlDto> SetQcControlActiveAsync(Guid id, SetQcControlActiveRequest request) =>
        SendAsync<QcControlDto>(HttpMethod.Post, $"api/quality/controls/{id}/active", request);

    public Task<QcRunDto[]> QcRunsAsync(DateOnly from, DateOnly to) =>
        SendAsync<QcRunDto[]>(HttpMethod.Get, $"api/quality/runs?from={Day(from)}&to={Day(to)}");

    public Task<QcRunDto> AddQcRunAsync(AddQcRunRequest request) =>
        SendAsync<QcRunDto>(HttpMethod.Post, "api/quality/runs", request);

    public Task<QcRunDto> QcActionAsync(long runId, CorrectiveActionRequest request) =>
        SendAsync<QcRunDto>(HttpMethod.Post, $"api/quality/runs/{runId}/action", request);

    public Task<QcTestStateDto[]> QcStatusAsync() =>
        SendAsync<QcTestStateDto[]>(HttpMethod.Get, "api/quality/status");

    /// The host's contractual date form for every `date` query value.
    private static string Day(DateOnly d) =>
        d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

    private async Task<byte[]> BytesAsync(HttpMethod method, string path, object? body = null)
    {
        using var response = await SendAsync(method, path, body, keepOffline: false);
        // A failure while reading the body after the headers arrived is reported as "offline" with
        // status 0.
        try { return await response.Content.ReadAsByteArrayAsync(); }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        { throw new ApiException("offline", 0); }
    }

    /// Sends everything saved while the host was out. A second pass while
    /// one is running is a no-op — the two could otherwise send an item twice.
    /// Each deferred request goes once, in order. Recognised answers end the item —
    /// they are answers, not failures to repeat.
    public async Task<int> SendSavedAsync()
    {
        // Nothing is replayed without an outbox, a known owner and a token. ChangeServer clears
        // Owner and token, so a new server gets nothing until a sign-in sets them again.
        if (Outbox is null || Owner is not { } owner || token is null) return 0;
        // WaitAsync(0) does not wait. A second caller returns 0 at once while the running pass
        // sends the items.
        if (!await sending.WaitAsync(0)) return 0; // the running pass sends them
        var sent = 0;
        try
        {
            // Only this server's and this owner's items, one at a time, in order.
            // A failure that says where we are stops the pass; one that was read as an
            // answer ends its item.
            foreach (var item in Outbox.Of(server, owner).Where(i => i.State == "waiting"))
            {
                // Each item carries its saved key as Idempotency-Key on every attempt. With
                // raiseSessionEnded true, a 401 here also clears the token, fires SessionEnded
                // and, as "session_ended", stops the pass.
                try {
                    (await SendRawAsync(
                        new HttpMethod(item.Method), item.Path, item.Body,
                        item.ContentType, item.Key, raiseSessionEnded: true)).Dispose();
                }
                catch (ApiException e) when (
                    e.Code is "offline" or "certificate_unknown" or "certificate_changed"
                           or "session_ended" or "request_in_progress"
                    || e.Status >= 500 || e.Status == 429) // stop the pass on any of these
                {
                    // These answers say where the server or session stands, not what it makes of
                    // this item. The item is marked tried rather than removed, and the pass ends
                    // so later items never overtake it.
                    Outbox.Tried(item.Id, DateTimeOffset.UtcNow); // later, not now
                    break;
                }
                catch (ApiException e) { Outbox.Refused(item.Id, e.Code, DateTimeOffset.UtcNow); continue; }
                // An item leaves the outbox only after a success answer. Any other ApiException
                // either marked it refused, and the pass went on, or ended the pass. An exception
                // of another type leaves the loop, still releases the semaphore and raises no
                // SavedWorkSent.
                Outbox.Remove(item.Id);
                sent++;
            }
        }
        finally { sending.Release(); }
        // This is raised after the semaphore is released, and only when at least one item went
        // through.
        if (sent > 0) SavedWorkSent?.Invoke(sent); // the console's notice reports these
        return sent;
    }

    /// Whether a request may wait in the queue: sign-in, setup, licence and backup
    /// calls may not.
    public static bool MayWait(string path) =>
        !path.StartsWith("api/auth/", StringComparison.OrdinalIgnoreCase)
        && !path.StartsWith("api/setup/", StringComparison.OrdinalIgnoreCase)
        && !path.StartsWith("api/license", StringComparison.OrdinalIgnoreCase)
        && !path.StartsWith("api/backup", StringComparison.OrdinalIgnoreCase);

    public string ServerAddress => server;

    /// Is there something newer.
    public Task<UpdateInfoDto> UpdateInfoAsync() => SendAsync<UpdateInfoDto>(HttpMethod.Get, "api/update");

    public Task<List<InterpretationDto>> InterpretationsAsync(bool all = false) =>
        SendAsync<List<InterpretationDto>>(HttpMethod.Get,
            "api/interpretations?all=" + (all ? "true" : "false"));

    public Task<InterpretationDto> SaveInterpretationAsync(SaveInterpretationRequest request) =>
        SendAsync<InterpretationDto>(HttpMethod.Put, "api/interpretations", request);

    /// Fetches the whole installer to `file` and checks it, reporting progress in percent when
    /// there is a total size. `false` when it does not match what the server said it carried —
    /// the caller must not run it. Streams in 1 MiB chunks, so
    /// an installer of any size costs none of this machine's heap.
    public async Task<bool> DownloadUpdateAsync(
        string file, string sha256, IProgress<int>? progress, CancellationToken ct = default)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, "api/update/setup");
        if (token is not null) request.Headers.Authorization = new("Bearer", token);
        // The pin is cleared before the send, as SendRawAsync does.
        if (!Https) Pins.ClearProblem(); // plain http is never pinned
        HttpResponseMessage response;
        // ResponseHeadersRead returns once the headers arrive, so the body streams through the
        // buffer below instead of being held whole. Only ct bounds this download; the 15 s Wait
        // does not apply.
        try { response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct); }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        { throw new ApiException("offline", 0); }
        using (response)
        {
            // Any non-success status ends here with that status attached, and the error body is
            // never read.
            if (!response.IsSuccessStatusCode)
                throw new ApiException("update_not_available", (int)response.StatusCode);
            // Without a Content-Length header, total stays 0 and no progress is ever reported.
            var total = response.Content.Headers.ContentLength ?? 0;
            await using var source = await response.Content.ReadAsStreamAsync(ct);
            // FileMode.Create truncates an existing file at this path. FileShare.None keeps
            // anything else from opening it while it is written.
            await using var target = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None);
            var buffer = new byte[1 << 20];
            long done = 0;
            for (int read; (read = await source.ReadAsync(buffer, ct)) > 0;)
            {
                await target.WriteAsync(buffer.AsMemory(0, read), ct);
                done += read;
                // done * 100 is computed in long before the cast. For example, 300 MiB done of
                // 1200 MiB reports 25.
                if (total > 0) progress?.Report((int)(done * 100 / total)); // unknown size reports nothing
            }
        }
        // The writing stream closed when the using block above ended, so every byte is on disk and
        // the FileShare.None lock is gone before the file is read back for hashing.
        await using var check = File.OpenRead(file);
        var hash = await System.Security.Cryptography.SHA256.HashDataAsync(check, ct);
        // The comparison is ordinal on lowercase hex, so the expected digest must be 64 lowercase
        // hex characters; the same digest in uppercase reads as a mismatch. On false the written
        // file stays at that path.
        return string.Equals(Convert.ToHexStringLower(hash), sha256, StringComparison.Ordinal);
    }

    // The host's support error body (`Lab.Api/src/Program.cs`) — one place, so a new
    // error text does not have to land again in every console.
    private sealed record ErrorBody(string? Code);

    private async Task<T> SendAsync<T>(HttpMethod method, string path, object? body = null, TimeSpan? wait = null)
    {
        using var response = await SendAsync(method, path, body, wait: wait);
        try
        {
            // A body of JSON null is treated like unreadable JSON: "server_error" with the
            // response's status.
            return await response.Content.ReadFromJsonAsync<T>()
                   ?? throw new ApiException("server_error", (int)response.StatusCode);
        }
        catch (JsonException) { throw new ApiException("server_error", (int)response.StatusCode); }
    }

    // One attempt with its own deadline and message — also what the outbox retries
    // with. The body may be read by an earlier attempt, so it is rebuilt from bytes.
    private async Task<HttpResponseMessage> SendRawAsync(
        HttpMethod method, string path, byte[]? body, string? contentType,
        string? key, bool raiseSessionEnded, TimeSpan? wait = null)
    {
        // An HttpRequestMessage can be sent only once, so each attempt builds a new one from the
        // stored bytes.
        using var request = new HttpRequestMessage(method, path);
        if (token is not null)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        // The header is added only when a key is given.
        if (key is not null) request.Headers.Add("Idempotency-Key", key);
        if (body is not null)
        {
            request.Content = new ByteArrayContent(body);
            // MediaTypeHeaderValue.Parse throws FormatException on a malformed stored type.
            if (contentType is not null) request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
        }
        if (!Https) Pins.ClearProblem();
        // This deadline belongs to this request alone: 15 s unless a wait is given, with no caller
        // token. Running past it surfaces as TaskCanceledException, which the catch below turns
        // into "offline".
        using var limit = new CancellationTokenSource(wait ?? Wait);
        HttpResponseMessage response;
        try { response = await http.SendAsync(request, limit.Token); }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
            // A pinning failure is a verdict about the machine, not about its wire:
            // it must reach the sign-in screen, not join the outbox's retries.
            switch (CertificateProblem)
            {
                case CertificateProblem.Unknown: throw new ApiException("certificate_unknown", 0);
                case CertificateProblem.Changed: throw new ApiException("certificate_changed", 0);
            }
            // Out of reach: the console shows the host offline.
            WentOffline?.Invoke();
            throw new ApiException("offline", 0);
        }

        // A success response goes back undisposed. The caller owns it and must dispose it, as the
        // callers above do.
        if (response.IsSuccessStatusCode)
            return response;

        // The support error body (`Lab.Api/src/Program.cs`): a stable code for
        // the screen and, here, the raw body too — the outbox's
        // contested-resource case needs its payload.
        var status = (int)response.StatusCode;
        // The body is read before the response is disposed, because after Dispose its content can
        // no longer be read.
        var (code, raw) = await ReadCodeAsync(response);
        response.Dispose();

        // Only a held token turns a 401 into an ended session. A 401 without a token, such as a
        // refused sign-in, falls through and keeps the server's own code.
        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && token is not null)
        {
            // The token is cleared before SessionEnded runs, so a handler already sees SignedIn as
            // false.
            token = null; // the session is over
            if (raiseSessionEnded) SessionEnded?.Invoke();
            throw new ApiException("session_ended", status);
        }

        // The server's code wins. Without one, 429 becomes "too_many_attempts", 403 becomes
        // "forbidden" and anything else becomes "server_error". The raw body goes along either
        // way.
        throw new ApiException(
            code ?? (status == 429 ? "too_many_attempts" : status == 403 ? "forbidden" : "server_error"),
            status, raw);
    }

    private static async Task<(string? Code, string? Body)> ReadCodeAsync(HttpResponseMessage response)
    {
        string? text;
        // If the content cannot be read, both parts come back null and the caller falls back to a
        // code chosen by status.
        try { text = await response.Content.ReadAsStringAsync(); }
        catch (Exception e) when (e is HttpRequestException or InvalidOperationException)
        { return (null, null); }
        // A body that is not JSON drops both values, so its raw text is not passed on either.
        try
        {
            // A body of JSON null or a blank code gives a null code but keeps the text. For
            // example, {"code":"  "} returns (null, that text).
            var code = JsonSerializer.Deserialize<ErrorBody>(text, JsonSerializerOptions.Web)?.Code;
            return (string.IsNullOrWhiteSpace(code) ? null : code, text);
        }
        catch (Exception e) when (e is JsonException or NotSupportedException
            or InvalidOperationException or ArgumentException)
        { return (null, null); }
    }
}
