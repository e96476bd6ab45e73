/*
 * Drives result entry, review, release, amendment and report issue through the hosted HTTP API
 * with real sign-ins. SetUpAsync prepares the shared database once with an approved glucose
 * definition, a control and a passing run. ReceivedAsync then builds a fresh patient, order and
 * received tube, and ReleasedAsync adds an entry by a technician and a release by a different
 * reviewer. Tests call endpoints with clients of different roles and check returned DTOs, or the
 * status and error code of refusals through Refused. Each write after the first carries the
 * Version from the previous response, so versions are threaded step to step. PDFs are checked by
 * extracting their text.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using Lab.Application.Interpretations;
using Lab.Application.Orders;
using Lab.Application.Patients;
using Lab.Application.Quality;
using Lab.Application.Reports;
using Lab.Application.Results;
using Lab.Application.Security;
using Lab.Application.Specimens;
using Lab.Application.TestSetup;
using Lab.Domain;
using Xunit;

using static Lab.Server.Tests.Http;

namespace Lab.Server.Tests;

/// <summary>Results and reports jobs, through the hosted server as the desktop calls it.</summary>
public class ResultsReportsJobsTests(ApiFixture api) : IClassFixture<ApiFixture>
{
    /// <summary>
    /// Fasting glucose from the starter catalogue; its one component is saved and entered under the
    /// code GLU-F.
    /// </summary>
    private static readonly Guid Glu = StarterCatalog.TestId("CHEM-GLU-F");
    private static readonly Guid Chem = DepartmentCatalog.IdFor("CHEM");

    /// <summary>A chemistry-bench user with these roles, signed in with their own password.</summary>
    private async Task<HttpClient> StaffAsync(HttpClient admin, string name, string role)
    {
        // The user gets one role and only the chemistry department; the response carries the
        // temporary password used for the first sign-in.
        var made = await Ok<TemporaryPasswordDto>(admin.PostAsJsonAsync("/api/users", new CreateUserRequest(name, name, [role], [Chem])));
        var client = await api.SignInAsync(name, made.TemporaryPassword);
        (await client.PostAsJsonAsync("/api/auth/change-password",
            new ChangePasswordRequest(made.TemporaryPassword, ApiFixture.AdminPassword))).EnsureSuccessStatusCode();
        return client;
    }

    /// <summary>Once per database: fasting glucose approved (normal 70-110, critical 40-400) and today's QC passed.</summary>
    private static async Task SetUpAsync(HttpClient admin)
    {
        // A non-null Approved version means an earlier test on this database already ran this
        // setup, so it returns early and the existing control and runs are kept.
        var setup = (await admin.GetFromJsonAsync<TestSetupDto>($"/api/test-setup/tests/{Glu}"))!;
        if (setup.Approved is not null) return;
        // Rule varies only the kind and the bounds; every other rule field is the same for both
        // rules.
        RuleDto Rule(string kind, decimal low, decimal high) => new(kind, "any", 0, "y", null, null, low, high, null);
        // Saving the draft needs the draft's current Version, and approval needs the Version the
        // save returned, so these steps only work in this order.
        var saved = (await Ok<TestSetupDto>(admin.PutAsJsonAsync($"/api/test-setup/versions/{setup.Draft!.Id}", new SaveDraftRequest("Hexokinase", "",
            [new("GLU-F", "Glucose", "", "numeric", "mg/dL", 0, null, [Rule("normal", 70, 110), Rule("critical", 40, 400)])], setup.Draft.Version)))).Draft!;
        await Ok<TestSetupDto>(admin.PostAsJsonAsync($"/api/test-setup/versions/{saved.Id}/approve", new ApproveRequest(saved.Version)));
        // The control's range is 80 to 110 and it expires 180 days ahead, so the run of 95 that
        // follows falls inside the range.
        var control = await Ok<QcControlDto>(admin.PostAsJsonAsync("/api/quality/controls", new SaveQcControlRequest(Glu, "GLU-F", null,
            "L1 ctrl", "L1", "123", LabCalendar.Day(DateTimeOffset.UtcNow).AddDays(180), 80, 110)));
        await QcAsync(admin, 95);
    }

    private static async Task QcAsync(HttpClient c, decimal value)
    {
        // Assert.Single fails unless exactly one glucose control exists, so every run is recorded
        // on the control made in SetUpAsync.
        var control = Assert.Single((await c.GetFromJsonAsync<QcControlDto[]>($"/api/quality/controls?testId={Glu}"))!);
        await Ok<QcRunDto>(c.PostAsJsonAsync("/api/quality/runs", new AddQcRunRequest(control.Id, value, "")));
    }

    /// <summary>A new patient's fasting glucose with its tube collected and received.</summary>
    private static async Task<(Guid Item, OrderDto Order)> ReceivedAsync(HttpClient admin)
    {
        await SetUpAsync(admin);
        // Six hex characters of a new Guid keep patient names distinct across tests that share the
        // database.
        var patient = await Ok<PatientDto>(admin.PostAsJsonAsync("/api/patients", new SavePatientRequest(
            "Patient " + Guid.NewGuid().ToString("N")[..6], null, 30, "y", Sex.Male, null, null, null, true)));
        var order = await Ok<OrderDto>(admin.PostAsJsonAsync("/api/orders", new CreateOrderRequest(Guid.NewGuid(), patient.Id, null,
            OrderPriority.Routine, null, [Glu], [])));
        var item = order.Items.Single().Id;
        // The tube holds only this order's single item; receiving it passes the Version returned
        // by collection.
        var tube = await Ok<SpecimenDto>(admin.PostAsJsonAsync("/api/specimens", new CollectRequest(Guid.NewGuid(), order.Id, [item], "Serum", null)));
        await Ok<SpecimenDto>(admin.PostAsJsonAsync($"/api/specimens/{tube.Id}/receive", new ReceiveRequest("acceptable", null, tube.Version)));
        return (item, order);
    }

    /// <summary>
    /// version is 0 for a first save and otherwise the Version last returned for the item; words
    /// optionally attaches an interpretation.
    /// </summary>
    private static Task<HttpResponseMessage> SaveAsync(HttpClient c, Guid item, string value, uint version, ResultInterpretationDto? words = null) =>
        c.PutAsJsonAsync($"/api/results/items/{item}", new SaveResultRequest([new("GLU-F", value)], version, words));

    /// <summary>A value entered by the technician and released by the reviewer.</summary>
    private async Task<(Guid Item, OrderDto Order, ResultItemDto Released)> ReleasedAsync(HttpClient admin, string suffix, string value)
    {
        // Separate technician and reviewer accounts let the release come from someone other than
        // the person who entered the value; both clients are disposed on return, while the
        // released DTO goes back to the caller.
        using var tech = await StaffAsync(admin, "tech" + suffix, "technician");
        using var reviewer = await StaffAsync(admin, "rev" + suffix, "reviewer");
        var (item, order) = await ReceivedAsync(admin);
        var saved = await Ok<ResultItemDto>(SaveAsync(tech, item, value, 0));
        return (item, order, await Ok<ResultItemDto>(reviewer.PostAsJsonAsync($"/api/results/items/{item}/release", new ReleaseRequest(saved.Version))));
    }

    /// <summary>The text of a PDF, as poppler's pdftotext reads it, with ligatures (ﬀ in a name) read as their letters.</summary>
    private static async Task<string> TextOf(HttpResponseMessage pdf)
    {
        Assert.True(pdf.IsSuccessStatusCode, await pdf.Content.ReadAsStringAsync());
        Assert.Equal("application/pdf", pdf.Content.Headers.ContentType!.MediaType);
        // With "-q - -", pdftotext reads the PDF from standard input and writes its text to
        // standard output without messages.
        using var p = Process.Start(new ProcessStartInfo("pdftotext", "-q - -")
            { RedirectStandardInput = true, RedirectStandardOutput = true })!;
        await p.StandardInput.BaseStream.WriteAsync(await pdf.Content.ReadAsByteArrayAsync());
        // Closing input marks the end of the PDF so pdftotext can finish; the output is read fully
        // before waiting for exit, so a full output pipe cannot stall the process.
        p.StandardInput.Close();
        var text = await p.StandardOutput.ReadToEndAsync();
        await p.WaitForExitAsync();
        Assert.Equal(0, p.ExitCode);
        // FormKC folds compatibility characters such as the ﬀ ligature into plain letters, so
        // Contains checks on names match.
        return text.Normalize(System.Text.NormalizationForm.FormKC);
    }

    [Fact]
    public async Task A_received_tube_is_listed_entered_flagged_and_carries_its_interpretation()
    {
        using var admin = await api.AdminAsync();
        using var tech = await StaffAsync(admin, "tech34", "technician");
        var (item, order) = await ReceivedAsync(admin);
        // Searching the worklist by order number finds only this item, waiting because nothing has
        // been entered yet.
        var row = Assert.Single((await tech.GetFromJsonAsync<WorklistRowDto[]>($"/api/results/worklist?q={order.OrderNo}"))!);
        Assert.Equal((item, "waiting"), (row.OrderItemId, row.Status));
        // Saves an interpretation tied to glucose; its English text is attached to the result in
        // the save below.
        var words = await Ok<InterpretationDto>(admin.PutAsJsonAsync("/api/interpretations",
            new SaveInterpretationRequest(null, "High", "", "", "Above the fasting range", [Glu], true, 0)));
        // The empty value is refused with 400, and the next save still passes version 0.
        await Refused(HttpStatusCode.BadRequest, "result_empty", SaveAsync(tech, item, "", 0));
        // 150 is above the normal high of 110 but below the critical high of 400, so the flag is
        // H, not HH.
        var saved = await Ok<ResultItemDto>(SaveAsync(tech, item, "150", 0, new(words.Id, "", "", words.TextEn)));
        Assert.Equal(("entered", "H", 150m), (saved.WorkStatus, saved.Parts.Single().Flag, saved.Parts.Single().Number));
        Assert.Equal("Above the fasting range", saved.Interpretation!.En);
        Assert.Equal("entered", Assert.Single((await tech.GetFromJsonAsync<WorklistRowDto[]>($"/api/results/worklist?q={order.OrderNo}"))!).Status);
    }

    [Fact]
    public async Task A_reviewer_returns_anothers_entry_for_correction()
    {
        using var admin = await api.AdminAsync();
        using var tech = await StaffAsync(admin, "tech35", "technician");
        using var reviewer = await StaffAsync(admin, "rev35", "reviewer");
        var (item, _) = await ReceivedAsync(admin);
        var saved = await Ok<ResultItemDto>(SaveAsync(tech, item, "95", 0));
        // "ok" is refused as a reason, while "check dilution" is accepted against the same
        // saved.Version.
        await Refused(HttpStatusCode.BadRequest, "reason_required", reviewer.PostAsJsonAsync($"/api/results/items/{item}/return", new ReturnResultRequest("ok", saved.Version)));
        var returned = await Ok<ResultItemDto>(reviewer.PostAsJsonAsync($"/api/results/items/{item}/return", new ReturnResultRequest("check dilution", saved.Version)));
        Assert.Equal(("returned", "check dilution"), (returned.WorkStatus, returned.Versions.Single().ReturnReason));
        // An entry already returned cannot be returned again, even with its current Version.
        await Refused(HttpStatusCode.Conflict, "result_returned", reviewer.PostAsJsonAsync($"/api/results/items/{item}/return", new ReturnResultRequest("check again", returned.Version)));
        // The technician corrects it, which puts it back into review.
        Assert.Equal("entered", (await Ok<ResultItemDto>(SaveAsync(tech, item, "96", returned.Version))).WorkStatus);
    }

    [Fact]
    public async Task A_critical_value_call_is_recorded_against_the_current_revision()
    {
        using var admin = await api.AdminAsync();
        using var tech = await StaffAsync(admin, "tech36", "technician");
        using var reviewer = await StaffAsync(admin, "rev36", "reviewer");
        var (item, _) = await ReceivedAsync(admin);
        // 450 exceeds the critical high of 400, so the flag is HH and release is refused until a
        // call is recorded.
        var saved = await Ok<ResultItemDto>(SaveAsync(tech, item, "450", 0));
        Assert.Equal("HH", saved.Parts.Single().Flag);
        await Refused(HttpStatusCode.Conflict, "result_critical_not_called", reviewer.PostAsJsonAsync($"/api/results/items/{item}/release", new ReleaseRequest(saved.Version)));
        // A call without read-back is refused; the same call with read-back true is accepted.
        await Refused(HttpStatusCode.BadRequest, "result_read_back_required", reviewer.PostAsJsonAsync($"/api/results/items/{item}/critical-call",
            new CriticalCallRequest("Dr A", "phone", false, null, saved.Version)));
        var called = await Ok<ResultItemDto>(reviewer.PostAsJsonAsync($"/api/results/items/{item}/critical-call",
            new CriticalCallRequest("Dr A", "phone", true, null, saved.Version)));
        // The call is stored on the one version with the reviewer's user name as recorder, and
        // CoversCurrent is true because the value has not changed since.
        var call = Assert.Single(called.Versions.Single().Calls);
        Assert.Equal(("Dr A", "rev36", true), (call.Person, call.RecordedBy, call.CoversCurrent));
        // Release passes called.Version, the Version returned by the call.
        var released = await Ok<ResultItemDto>(reviewer.PostAsJsonAsync($"/api/results/items/{item}/release", new ReleaseRequest(called.Version)));
        Assert.Equal("released", released.WorkStatus);
    }

    [Fact]
    public async Task A_second_person_releases_once_todays_qc_is_valid()
    {
        using var admin = await api.AdminAsync();
        // tech37 is given the reviewer role, so the refusal below rests on who entered the value,
        // not on a missing permission.
        using var tech = await StaffAsync(admin, "tech37", "reviewer");
        using var reviewer = await StaffAsync(admin, "rev37", "reviewer");
        var (item, order) = await ReceivedAsync(admin);
        var saved = await Ok<ResultItemDto>(SaveAsync(tech, item, "95", 0));
        // The closure reuses saved.Version; the later success shows the refused attempts left it
        // unchanged.
        var release = () => reviewer.PostAsJsonAsync($"/api/results/items/{item}/release", new ReleaseRequest(saved.Version));
        await Refused(HttpStatusCode.Forbidden, "result_release_own", tech.PostAsJsonAsync($"/api/results/items/{item}/release", new ReleaseRequest(saved.Version)));
        // 150 is outside the control range 80–110, so release is refused; a later run of 96 lies
        // inside it and release then succeeds.
        await QcAsync(tech, 150);
        await Refused(HttpStatusCode.Conflict, "qc_not_valid", release());
        await QcAsync(tech, 96);
        var released = await Ok<ResultItemDto>(release());
        var version = released.Versions.Single();
        Assert.Equal(("released", "rev37", "valid"), (version.Status, version.ReleasedBy, version.QcState));
        var row = Assert.Single((await tech.GetFromJsonAsync<WorklistRowDto[]>($"/api/results/worklist?q={order.OrderNo}"))!);
        // The worklist row shows the item released at version 1.
        Assert.Equal(("released", 1), (row.Status, row.ReleasedVersionNo));
    }

    [Fact]
    public async Task Amending_opens_version_2_while_version_1_stays_released()
    {
        using var admin = await api.AdminAsync();
        using var reviewer = await StaffAsync(admin, "amend38", "reviewer");
        var (item, _, released) = await ReleasedAsync(admin, "38", "95");
        // "x" is refused as an amendment reason.
        await Refused(HttpStatusCode.BadRequest, "reason_required", reviewer.PostAsJsonAsync($"/api/results/items/{item}/amend", new AmendRequest("x", released.Version)));
        // Amending opens version 2 as entered, with the reason and the copied value 95, while
        // version 1 stays released; versions come newest first.
        var amending = await Ok<ResultItemDto>(reviewer.PostAsJsonAsync($"/api/results/items/{item}/amend", new AmendRequest("transcription error", released.Version)));
        Assert.Equal("amending", amending.WorkStatus);
        Assert.Equal([(2, "entered", "transcription error", 95m), (1, "released", null, 95m)],
            amending.Versions.Select(v => (v.VersionNo, v.Status, v.AmendReason, v.Parts.Single().Number!.Value)));
        // The current version 2 is not released, so a second amendment is refused with 409.
        await Refused(HttpStatusCode.Conflict, "result_not_released", reviewer.PostAsJsonAsync($"/api/results/items/{item}/amend", new AmendRequest("again please", amending.Version)));
    }

    [Fact]
    public async Task The_order_is_found_and_its_draft_pdf_shows_patient_and_value()
    {
        using var admin = await api.AdminAsync();
        // An order with no tube yet: the next tube's number, read as an order number, names this one.
        var waiting = await Ok<PatientDto>(admin.PostAsJsonAsync("/api/patients", new SavePatientRequest("Waiting", null, 30, "y", Sex.Male, null, null, null, true)));
        await Ok<OrderDto>(admin.PostAsJsonAsync("/api/orders", new CreateOrderRequest(Guid.NewGuid(), waiting.Id, null, OrderPriority.Routine, null, [Glu], [])));
        var (_, order, released) = await ReleasedAsync(admin, "39", "123");
        // The search by order number lists this order alone, with its one test released out of
        // one.
        var row = Assert.Single((await admin.GetFromJsonAsync<ReportOrderRowDto[]>($"/api/reports/orders?q={order.OrderNo}"))!);
        Assert.Equal((1, 1), (row.ReleasedTests, row.TotalTests));
        // Searching by the specimen number resolves to the same order.
        Assert.Equal(order.Id, Assert.Single((await admin.GetFromJsonAsync<ReportOrderRowDto[]>($"/api/reports/orders?q={released.SpecimenNo}"))!).OrderId);
        var detail = (await admin.GetFromJsonAsync<ReportOrderDto>($"/api/reports/orders/{order.Id}"))!;
        Assert.Contains(detail.Scopes, s => s.DepartmentId == null && s.CanIssue);
        // The draft covers the whole order (null scope), and the response must carry no-store
        // caching.
        var draft = await admin.PostAsJsonAsync($"/api/reports/orders/{order.Id}/draft", new ReportScopeRequest(null));
        Assert.Equal("no-store", draft.Headers.CacheControl!.ToString());
        var text = await TextOf(draft);
        Assert.Contains(order.PatientName, text);
        Assert.Contains("123", text);
    }

    [Fact]
    public async Task Issuing_makes_version_1_and_an_unchanged_reissue_keeps_it()
    {
        using var admin = await api.AdminAsync();
        var (_, order, _) = await ReleasedAsync(admin, "40", "88");
        var first = await Ok<IssueReportDto>(admin.PostAsJsonAsync($"/api/reports/orders/{order.Id}/issue", new ReportScopeRequest(null)));
        // The first issue makes version 1 with one released test and an 8-character fingerprint.
        Assert.Equal((true, 1, 1, 8), (first.Created, first.Report.VersionNo, first.Report.ReleasedTests, first.Report.Fingerprint.Length));
        var again = await Ok<IssueReportDto>(admin.PostAsJsonAsync($"/api/reports/orders/{order.Id}/issue", new ReportScopeRequest(null)));
        // An unchanged reissue returns the same report with Created false, and the order lists a
        // single version.
        Assert.Equal((false, first.Report.Id), (again.Created, again.Report.Id));
        var detail = (await admin.GetFromJsonAsync<ReportOrderDto>($"/api/reports/orders/{order.Id}"))!;
        Assert.Equal(first.Report.Id, Assert.Single(detail.Versions).Id);
    }

    [Fact]
    public async Task The_issued_pdf_opens_and_a_print_then_a_reprint_with_reason_are_counted()
    {
        using var admin = await api.AdminAsync();
        var (_, order, _) = await ReleasedAsync(admin, "41", "101");
        var issued = (await Ok<IssueReportDto>(admin.PostAsJsonAsync($"/api/reports/orders/{order.Id}/issue", new ReportScopeRequest(null)))).Report;
        var text = await TextOf(await admin.GetAsync($"/api/reports/versions/{issued.Id}/pdf"));
        Assert.Contains(order.PatientName, text);
        Assert.Contains("101", text);
        // Records an output of the issued version with a kind, a reason and a Version; later calls
        // pass printed.Version, the one the first print returned.
        Task<HttpResponseMessage> Output(string kind, string reason, uint version) =>
            admin.PostAsJsonAsync($"/api/reports/versions/{issued.Id}/output", new ReportOutputRequest(kind, reason, version));
        // "fax" is not an accepted output kind.
        await Refused(HttpStatusCode.BadRequest, "report_output_kind_invalid", Output("fax", "", issued.Version));
        var printed = await Ok<ReportVersionDto>(Output("print", "", issued.Version));
        Assert.Equal(1, printed.PrintCount);
        // A second print without a reason is refused as a reprint; with a reason it is accepted
        // and the count becomes 2.
        await Refused(HttpStatusCode.BadRequest, "report_reprint_reason_required", Output("print", "", printed.Version));
        Assert.Equal(2, (await Ok<ReportVersionDto>(Output("print", "patient lost it", printed.Version))).PrintCount);
        // An unknown version id gives 404.
        await Refused(HttpStatusCode.NotFound, "report_not_found", admin.GetAsync($"/api/reports/versions/{Guid.NewGuid()}/pdf"));
    }

    [Fact]
    public async Task A_saved_template_is_listed_and_shapes_the_sample_pdf()
    {
        using var admin = await api.AdminAsync();
        // Template varies only the paper, the title and the base version number.
        SaveReportTemplateRequest Template(string paper, string title, int baseNo) =>
            new(null, paper, "en", title, "Thank you", true, true, true, baseNo);
        // A3 is refused as paper.
        await Refused(HttpStatusCode.BadRequest, "report_paper_invalid", admin.PutAsJsonAsync("/api/reports/templates", Template("A3", "Report", 0)));
        // A4 with base 0 is saved as version 1.
        var saved = await Ok<ReportTemplateDto>(admin.PutAsJsonAsync("/api/reports/templates", Template("A4", "Glucose Centre Report", 0)));
        Assert.Equal((1, "Glucose Centre Report"), (saved.VersionNo, saved.Title));
        // A second save still based on 0, now that version 1 exists, is refused as a conflict.
        await Refused(HttpStatusCode.Conflict, "report_template_changed", admin.PutAsJsonAsync("/api/reports/templates", Template("A5", "Report", 0)));
        Assert.Contains((await admin.GetFromJsonAsync<ReportTemplateDto[]>("/api/reports/templates"))!, t => t.DepartmentId == null && t.VersionNo == 1);
        // The sample PDF is rendered with the saved title.
        var text = await TextOf(await admin.GetAsync("/api/reports/templates/sample"));
        Assert.Contains("Glucose Centre Report", text);
    }
}
