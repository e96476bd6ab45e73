/*
 * Tests the catalog, test setup, interpretation, order and specimen endpoints by sending requests
 * through clients logged in via the shared ApiFixture server. Ok and Refused, imported statically
 * from Http, check each answer: a success with a typed body, or a refusal with a given status and
 * error code. The server and its data persist across every test in the class, so helpers create a
 * fresh patient and order for each call, and tests mostly work on different starter tests. Writes
 * carry the Version last read, and most tests chain it from one answer to the next request. The
 * simple-mode test turns a lab-wide flag on and turns it off in a finally block, leaving the
 * shared server with the mode off, as that test's own first request expects.
 */
using System.Net;
using System.Net.Http.Json;
using Lab.Application;
using Lab.Application.Interpretations;
using Lab.Application.Laboratory;
using Lab.Application.Orders;
using Lab.Application.Patients;
using Lab.Application.Specimens;
using Lab.Application.TestSetup;
using Lab.Domain;
using Xunit;

using static Lab.Server.Tests.Http;

namespace Lab.Server.Tests;

/// <summary>Catalog, test setup, interpretation, order and specimen jobs, through the hosted server.</summary>
public class CatalogOrderJobsTests(ApiFixture api) : IClassFixture<ApiFixture>
{
    /// <summary>
    /// Id of the CHEM department, used as the DepartmentId of tests created here; the server
    /// reports it back as DepartmentCode "CHEM".
    /// </summary>
    private static readonly Guid Chem = DepartmentCatalog.IdFor("CHEM");
    /// <summary>
    /// Resolves a starter catalog test code such as "CHEM-K" to its id, so tests can name seeded
    /// tests by code.
    /// </summary>
    private static Guid T(string code) => StarterCatalog.TestId(code);

    /// <summary>A new patient's order for these tests and panels.</summary>
    private static async Task<OrderDto> OrderAsync(HttpClient c, Guid[] tests, params Guid[] panels)
    {
        // Six hex characters from a new Guid make the patient's name unique per call.
        var patient = await Ok<PatientDto>(c.PostAsJsonAsync("/api/patients", new SavePatientRequest(
            "Patient " + Guid.NewGuid().ToString("N")[..6], null, 40, "y", Sex.Female, null, null, null, true)));
        // New Guids and a new patient on every call mean this always creates a new order rather
        // than replaying an earlier one.
        return await Ok<OrderDto>(c.PostAsJsonAsync("/api/orders", new CreateOrderRequest(Guid.NewGuid(), patient.Id, null,
            OrderPriority.Routine, null, tests, panels)));
    }

    /// <summary>
    /// Returns the raw response so callers can wrap it in Ok or in Refused; items are order item
    /// ids, and an empty list is allowed through to test the server's check.
    /// </summary>
    private static Task<HttpResponseMessage> CollectAsync(HttpClient c, OrderDto o, string type, params Guid[] items) =>
        c.PostAsJsonAsync("/api/specimens", new CollectRequest(Guid.NewGuid(), o.Id, items, type, null));

    [Fact]
    public async Task A_test_is_created_and_edited_in_the_catalog()
    {
        using var admin = await api.AdminAsync();
        // The code is sent in lower case on purpose: the server answers with "GLU2".
        var glu2 = new SaveTestRequest("glu2", "Glucose F", Chem, "Serum", 5000);
        var made = await Ok<TestDto>(admin.PostAsJsonAsync("/api/catalog/tests", glu2));
        Assert.Equal(("GLU2", "CHEM", 5000m), (made.Code, made.DepartmentCode, made.Price!.Value));
        // The edit passes the Version from the create answer; the later listing must show the
        // Version from this edit.
        var edited = await Ok<TestDto>(admin.PutAsJsonAsync($"/api/catalog/tests/{made.Id}", glu2 with { Name = "Glucose fasting", Price = 6000, Version = made.Version }));
        var listed = Assert.Single((await admin.GetFromJsonAsync<CatalogDto>("/api/catalog"))!.Tests, t => t.Id == made.Id);
        Assert.Equal(("Glucose fasting", 6000m), (listed.Name, listed.Price!.Value));
        Assert.Equal(edited.Version, listed.Version);
        await Refused(HttpStatusCode.BadRequest, "test_code_invalid", admin.PostAsJsonAsync("/api/catalog/tests", glu2 with { Code = "!" }));
        // Whole prices 5000 and 6000 pass, but 7500.50 with its fractional part is refused.
        await Refused(HttpStatusCode.BadRequest, "price_invalid", admin.PutAsJsonAsync($"/api/catalog/tests/{made.Id}", glu2 with { Price = 7500.50m, Version = edited.Version }));
        // Reposting the unchanged request conflicts because GLU2 now exists.
        await Refused(HttpStatusCode.Conflict, "test_code_taken", admin.PostAsJsonAsync("/api/catalog/tests", glu2));
        // A new code GLU3 makes the unknown department the only fault in this request.
        await Refused(HttpStatusCode.BadRequest, "unknown_department", admin.PostAsJsonAsync("/api/catalog/tests", glu2 with { Code = "GLU3", DepartmentId = Guid.NewGuid() }));
    }

    [Fact]
    public async Task A_panel_is_made_from_tests_and_edited()
    {
        using var admin = await api.AdminAsync();
        // Lower-case code and two starter tests; the assertions compare arrays in order, so the
        // panel keeps its tests in the order given.
        var lipid = new SavePanelRequest("lipid", "Lipid profile", [T("CHEM-CHOL"), T("CHEM-TG")]);
        var made = await Ok<PanelDto>(admin.PostAsJsonAsync("/api/catalog/panels", lipid));
        Assert.Equal("LIPID", made.Code);
        Assert.Equal([T("CHEM-CHOL"), T("CHEM-TG")], made.TestIds);
        // The edit replaces the whole test list, here HDL then CHOL, and that order is kept too.
        var edited = await Ok<PanelDto>(admin.PutAsJsonAsync($"/api/catalog/panels/{made.Id}", lipid with { TestIds = [T("CHEM-HDL"), T("CHEM-CHOL")], Version = made.Version }));
        var listed = Assert.Single((await admin.GetFromJsonAsync<CatalogDto>("/api/catalog"))!.Panels, p => p.Id == made.Id);
        Assert.Equal([T("CHEM-HDL"), T("CHEM-CHOL")], edited.TestIds);
        // The catalog listing matches the edit's Version and holds 2 tests.
        Assert.Equal((edited.Version, 2), (listed.Version, listed.TestIds.Length));
        // Code P2 avoids the code clash so only the empty test list is at fault; the next line
        // does the same for an unknown test id.
        await Refused(HttpStatusCode.BadRequest, "panel_empty", admin.PostAsJsonAsync("/api/catalog/panels", lipid with { Code = "P2", TestIds = [] }));
        await Refused(HttpStatusCode.BadRequest, "unknown_test", admin.PostAsJsonAsync("/api/catalog/panels", lipid with { Code = "P2", TestIds = [Guid.NewGuid()] }));
        // Reusing the LIPID code, stored in upper case, conflicts.
        await Refused(HttpStatusCode.Conflict, "panel_code_taken", admin.PostAsJsonAsync("/api/catalog/panels", lipid));
    }

    /// <summary>
    /// Builds a draft with one component of the given code and one "normal" rule whose Low is low;
    /// defaults give code UREA and Low 15. The version must be the draft's current Version.
    /// </summary>
    private static SaveDraftRequest Draft(uint version, string code = "UREA", decimal low = 15) => new("Urease", "",
        [new(code, "Urea", "", "numeric", "mg/dL", 0, null, [new("normal", "any", 0, "y", null, null, low, 45, null)])], version);

    [Fact]
    public async Task A_draft_is_saved_discarded_and_started_again()
    {
        using var admin = await api.AdminAsync();
        var urea = T("CHEM-UREA");
        var setup = (await admin.GetFromJsonAsync<TestSetupDto>($"/api/test-setup/tests/{urea}"))!;
        // A seeded test already has draft number 1, so starting another one conflicts.
        Assert.Equal((1, "draft"), (setup.Draft!.VersionNo, setup.Draft.Status));
        await Refused(HttpStatusCode.Conflict, "setup_draft_exists", admin.PostAsync($"/api/test-setup/tests/{urea}/draft", null));
        // Saving replaces the draft's method, components and rules with those of Draft.
        var saved = await Ok<TestSetupDto>(admin.PutAsJsonAsync($"/api/test-setup/versions/{setup.Draft.Id}", Draft(setup.Draft.Version)));
        Assert.Equal(("Urease", "UREA", 15m), (saved.Draft!.Method, saved.Draft.Components.Single().Code, saved.Draft.Components[0].Rules[0].Low!.Value));
        var row = Assert.Single((await admin.GetFromJsonAsync<TestSetupRowDto[]>("/api/test-setup"))!, r => r.TestId == urea);
        // The summary row counts the saved draft: one component and one normal rule.
        Assert.Equal((true, 1, 1), (row.HasDraft, row.Components, row.NormalRules));
        // An empty component code is refused; the body is only searched for "setup_invalid", not
        // for the exact code field Refused looks for.
        var invalid = await admin.PutAsJsonAsync($"/api/test-setup/versions/{saved.Draft.Id}", Draft(saved.Draft.Version, code: ""));
        Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);
        Assert.Contains("setup_invalid", await invalid.Content.ReadAsStringAsync());
        // Discard takes an ApproveRequest carrying the draft's Version and leaves the test without
        // a draft.
        var discarded = await Ok<TestSetupDto>(admin.PostAsJsonAsync($"/api/test-setup/versions/{saved.Draft.Id}/discard", new ApproveRequest(saved.Draft.Version)));
        Assert.Null(discarded.Draft);
        // The discarded version is gone, not just marked, so reading it gives 404.
        await Refused(HttpStatusCode.NotFound, "setup_version_not_found", admin.GetAsync($"/api/test-setup/versions/{saved.Draft.Id}"));
        // With no draft left, a new one can be started.
        var again = await Ok<TestSetupDto>(admin.PostAsync($"/api/test-setup/tests/{urea}/draft", null));
        Assert.Equal("draft", again.Draft!.Status);
    }

    [Fact]
    public async Task Approving_a_version_retires_the_one_before()
    {
        using var admin = await api.AdminAsync();
        var crea = T("CHEM-CREA");
        var draft = (await admin.GetFromJsonAsync<TestSetupDto>($"/api/test-setup/tests/{crea}"))!.Draft!;
        var saved = (await Ok<TestSetupDto>(admin.PutAsJsonAsync($"/api/test-setup/versions/{draft.Id}", Draft(draft.Version, "CREA")))).Draft!;
        // A Version seven past the current one is stale and is refused before any state change.
        await Refused(HttpStatusCode.Conflict, "changed_by_someone_else", admin.PostAsJsonAsync($"/api/test-setup/versions/{saved.Id}/approve", new ApproveRequest(saved.Version + 7)));
        var first = await Ok<TestSetupDto>(admin.PostAsJsonAsync($"/api/test-setup/versions/{saved.Id}/approve", new ApproveRequest(saved.Version)));
        // Approving moves the version to Approved with the same Id and leaves no Draft.
        Assert.Equal((saved.Id, "approved", (TestVersionDto?)null), (first.Approved!.Id, first.Approved.Status, first.Draft));
        // An approved version can no longer be edited as a draft.
        await Refused(HttpStatusCode.Conflict, "setup_not_draft", admin.PutAsJsonAsync($"/api/test-setup/versions/{saved.Id}", Draft(first.Approved.Version, "CREA")));
        var next = (await Ok<TestSetupDto>(admin.PostAsync($"/api/test-setup/tests/{crea}/draft", null))).Draft!;
        // The next draft is number 2 and starts with the approved component CREA.
        Assert.Equal((2, "CREA"), (next.VersionNo, next.Components.Single().Code));
        // Version 2 changes the rule's Low from 15 to 20.
        var v2 = (await Ok<TestSetupDto>(admin.PutAsJsonAsync($"/api/test-setup/versions/{next.Id}", Draft(next.Version, "CREA", 20)))).Draft!;
        var second = await Ok<TestSetupDto>(admin.PostAsJsonAsync($"/api/test-setup/versions/{v2.Id}/approve", new ApproveRequest(v2.Version)));
        Assert.Equal((2, 20m), (second.Approved!.VersionNo, second.Approved.Components[0].Rules[0].Low!.Value));
        // Once version 2 is approved, version 1 stays listed in Versions with status "retired".
        Assert.Equal("retired", Assert.Single(second.Versions, v => v.Id == saved.Id).Status);
    }

    [Fact]
    public async Task An_interpretation_is_saved_and_listed_for_readers_only()
    {
        using var admin = await api.AdminAsync();
        // A cashier, used at the end to check that interpretations are closed to that role.
        using var cashier = await api.UserAsync("cash27", "cashier");
        // A null Id makes the PUT create a new interpretation for CHEM-K.
        var normal = new SaveInterpretationRequest(null, "Normal", "", "", "Within limits", [T("CHEM-K")], true, 0);
        var saved = await Ok<InterpretationDto>(admin.PutAsJsonAsync("/api/interpretations", normal));
        Assert.Equal(["CHEM-K"], saved.TestCodes);
        // The same PUT with Id and Version set edits the existing interpretation instead.
        var edited = await Ok<InterpretationDto>(admin.PutAsJsonAsync("/api/interpretations", normal with { Id = saved.Id, TextEn = "Normal range", Version = saved.Version }));
        // The test query filters the list: the entry appears for CHEM-K and not for CHEM-NA.
        var listed = Assert.Single((await admin.GetFromJsonAsync<InterpretationDto[]>($"/api/interpretations?test={T("CHEM-K")}"))!, i => i.Id == saved.Id);
        Assert.Equal(("Normal range", edited.Version), (listed.TextEn, listed.Version));
        Assert.DoesNotContain((await admin.GetFromJsonAsync<InterpretationDto[]>($"/api/interpretations?test={T("CHEM-NA")}"))!, i => i.Id == saved.Id);
        // A name of a single space counts as missing.
        await Refused(HttpStatusCode.BadRequest, "interpretation_name_required", admin.PutAsJsonAsync("/api/interpretations", normal with { Name = " " }));
        await Refused(HttpStatusCode.BadRequest, "interpretation_text_required", admin.PutAsJsonAsync("/api/interpretations", normal with { TextEn = "" }));
        await Refused(HttpStatusCode.Forbidden, "interpretation_not_allowed", cashier.GetAsync("/api/interpretations"));
    }

    [Fact]
    public async Task An_order_is_made_from_tests_and_a_panel_once_per_key()
    {
        using var admin = await api.AdminAsync();
        // Panel LFT holds ALT and AST; the order below names ALT both directly and through this
        // panel.
        var panel = await Ok<PanelDto>(admin.PostAsJsonAsync("/api/catalog/panels", new SavePanelRequest("LFT", "Liver", [T("CHEM-ALT"), T("CHEM-AST")])));
        var patient = await Ok<PatientDto>(admin.PostAsJsonAsync("/api/patients", new SavePatientRequest("Order Patient", null, 30, "y", Sex.Male, null, null, null, true)));
        var request = new CreateOrderRequest(Guid.NewGuid(), patient.Id, null, OrderPriority.Routine, null, [T("CHEM-ALT"), T("CHEM-UA")], [panel.Id]);
        var order = await Ok<OrderDto>(admin.PostAsJsonAsync("/api/orders", request));
        // Order numbers are the lab day as yyMMdd, a dash and four digits.
        Assert.Matches($"^{LabCalendar.Day(DateTimeOffset.UtcNow):yyMMdd}-\\d{{4}}$", order.OrderNo);
        // ALT ordered twice appears once, so the order has 3 items, not 4.
        Assert.Equal(new[] { "CHEM-ALT", "CHEM-AST", "CHEM-UA" }, order.Items.Select(i => i.TestCode).Order());
        // The item that came only from the panel records the panel's name.
        Assert.Equal("Liver", Assert.Single(order.Items, i => i.TestCode == "CHEM-AST").PanelName);
        // Reposting the same request with the same key returns the first order.
        Assert.Equal(order.Id, (await Ok<OrderDto>(admin.PostAsJsonAsync("/api/orders", request))).Id);
        // The patient still has one order with 3 tests, so the replay made no second order.
        Assert.Equal(3, Assert.Single((await admin.GetFromJsonAsync<OrderSummaryDto[]>($"/api/orders?patientId={patient.Id}"))!).TestCount);
        // The same key with different content conflicts instead of replaying.
        await Refused(HttpStatusCode.Conflict, "idempotency_key_reused", admin.PostAsJsonAsync("/api/orders", request with { TestIds = [T("CHEM-UA")] }));
        await Refused(HttpStatusCode.BadRequest, "idempotency_key_missing", admin.PostAsJsonAsync("/api/orders", request with { IdempotencyKey = Guid.Empty }));
        // Each of these requests gets a fresh key so only the targeted check fails.
        await Refused(HttpStatusCode.BadRequest, "priority_invalid", admin.PostAsJsonAsync("/api/orders", request with { IdempotencyKey = Guid.NewGuid(), Priority = "asap" }));
        await Refused(HttpStatusCode.BadRequest, "order_no_tests", admin.PostAsJsonAsync("/api/orders", request with { IdempotencyKey = Guid.NewGuid(), TestIds = [], PanelIds = [] }));
    }

    [Fact]
    public async Task Tests_are_added_and_cancelled_then_the_order()
    {
        using var admin = await api.AdminAsync();
        var order = await OrderAsync(admin, [T("CHEM-NA")]);
        var added = await Ok<OrderDto>(admin.PostAsJsonAsync($"/api/orders/{order.Id}/items", new AddOrderItemsRequest([T("CHEM-K"), T("CHEM-CL")], [], order.Version)));
        // One test plus two added gives 3 items.
        Assert.Equal(3, added.Items.Length);
        await Refused(HttpStatusCode.BadRequest, "tests_already_in_order", admin.PostAsJsonAsync($"/api/orders/{order.Id}/items", new AddOrderItemsRequest([T("CHEM-K")], [], added.Version)));
        var k = added.Items.Single(i => i.TestCode == "CHEM-K").Id;
        // The reason "no" is refused while "not needed" passes; the order's Version is unchanged,
        // so the next call reuses added.Version.
        await Refused(HttpStatusCode.BadRequest, "reason_required", admin.PostAsJsonAsync($"/api/orders/{order.Id}/items/{k}/cancel", new CancelRequest("no", added.Version)));
        var cancelled = await Ok<OrderDto>(admin.PostAsJsonAsync($"/api/orders/{order.Id}/items/{k}/cancel", new CancelRequest("not needed", added.Version)));
        Assert.Equal(("cancelled", "not needed"), (cancelled.Items.Single(i => i.Id == k).Status, cancelled.Items.Single(i => i.Id == k).CancelReason));
        var na = cancelled.Items.Single(i => i.TestCode == "CHEM-NA").Id;
        // Collecting a tube for NA ties that item to a specimen.
        await Ok<SpecimenDto>(CollectAsync(admin, order, "Serum", na));
        // The order is read again for its current Version before the next write.
        var current = (await admin.GetFromJsonAsync<OrderDto>($"/api/orders/{order.Id}"))!;
        await Refused(HttpStatusCode.Conflict, "order_item_has_specimen", admin.PostAsJsonAsync($"/api/orders/{order.Id}/items/{na}/cancel", new CancelRequest("not needed", current.Version)));
        var other = await OrderAsync(admin, [T("CHEM-CA")]);
        // Cancelling the only item of an order is refused; the whole order must be cancelled
        // instead.
        await Refused(HttpStatusCode.BadRequest, "order_last_item", admin.PostAsJsonAsync($"/api/orders/{other.Id}/items/{other.Items[0].Id}/cancel", new CancelRequest("not needed", other.Version)));
        var gone = await Ok<OrderDto>(admin.PostAsJsonAsync($"/api/orders/{other.Id}/cancel", new CancelRequest("patient left", other.Version)));
        Assert.Equal(("cancelled", "cancelled"), (gone.Status, gone.Items[0].Status));
        // A cancelled order drops out of the pending collection list.
        Assert.DoesNotContain((await admin.GetFromJsonAsync<PendingOrderDto[]>("/api/specimens/pending"))!, p => p.OrderId == other.Id);
    }

    [Fact]
    public async Task A_tube_is_collected_for_the_pending_order_and_its_label_printed()
    {
        using var admin = await api.AdminAsync();
        using var collector = await api.UserAsync("coll30", "collector");
        var order = await OrderAsync(admin, [T("CHEM-MG"), T("HEMA-ESR")]);
        // Both tests are still waiting, so the pending entry counts 2.
        Assert.Equal(2, Assert.Single((await collector.GetFromJsonAsync<PendingOrderDto[]>("/api/specimens/pending"))!, p => p.OrderId == order.Id).PendingTests);
        var groups = (await collector.GetFromJsonAsync<CollectionDto>($"/api/specimens/collection/{order.Id}"))!.Pending;
        // Pending items are grouped by specimen type, Serum first here, so MG and ESR need
        // separate tubes.
        Assert.Equal(new[] { "Serum", "Whole blood (EDTA)" }, groups.Select(g => g.SpecimenType));
        var serum = groups[0].Tests.Select(t => t.OrderItemId).ToArray();
        var tube = await Ok<SpecimenDto>(CollectAsync(collector, order, "Serum", serum));
        // Specimen numbers are eleven digits.
        Assert.Matches("^\\d{11}$", tube.SpecimenNo);
        Assert.Equal(("collected", "CHEM-MG", order.OrderNo), (tube.Status, tube.Tests.Single().TestCode, tube.OrderNo));
        var after = (await collector.GetFromJsonAsync<CollectionDto>($"/api/specimens/collection/{order.Id}"))!;
        // After the serum tube only the EDTA group is still pending, and the one tube is listed.
        Assert.Equal(("Whole blood (EDTA)", tube.Id), (after.Pending.Single().SpecimenType, after.Specimens.Single().Id));
        // Items already in a tube don't count as pending, so collecting them again leaves no
        // tests.
        await Refused(HttpStatusCode.BadRequest, "specimen_no_tests", CollectAsync(collector, order, "Serum", serum));
        await Ok<SpecimenDto>(collector.PostAsync($"/api/specimens/{tube.Id}/printed", null));
        // Printing again is not refused; each print adds its own "label_printed" history entry.
        var printed = await Ok<SpecimenDto>(collector.PostAsync($"/api/specimens/{tube.Id}/printed", null));
        Assert.Equal(2, printed.History.Count(e => e.Action == "label_printed"));
        Assert.Equal(tube.Id, (await collector.GetFromJsonAsync<SpecimenDto>($"/api/specimens/by-number/{tube.SpecimenNo}"))!.Id);
        Assert.Contains((await collector.GetFromJsonAsync<SpecimenSummaryDto[]>($"/api/specimens?q={tube.SpecimenNo}"))!, s => s.Id == tube.Id);
        // "12" does not match the specimen number format.
        await Refused(HttpStatusCode.BadRequest, "specimen_no_invalid", collector.GetAsync("/api/specimens/by-number/12"));
        await Refused(HttpStatusCode.BadRequest, "specimen_type_required", CollectAsync(collector, order, " ", after.Pending[0].Tests[0].OrderItemId));
        // No items at all is refused the same way as items already collected.
        await Refused(HttpStatusCode.BadRequest, "specimen_no_tests", CollectAsync(collector, order, "Blood"));
    }

    [Fact]
    public async Task A_collected_tube_is_received_once()
    {
        using var admin = await api.AdminAsync();
        var order = await OrderAsync(admin, [T("CHEM-ALP")]);
        var tube = await Ok<SpecimenDto>(CollectAsync(admin, order, "Serum", order.Items[0].Id));
        // "ok" is not an accepted condition; "other" is accepted only with a note.
        await Refused(HttpStatusCode.BadRequest, "specimen_condition_invalid", admin.PostAsJsonAsync($"/api/specimens/{tube.Id}/receive", new ReceiveRequest("ok", null, tube.Version)));
        await Refused(HttpStatusCode.BadRequest, "specimen_condition_note_required", admin.PostAsJsonAsync($"/api/specimens/{tube.Id}/receive", new ReceiveRequest("other", null, tube.Version)));
        var received = await Ok<SpecimenDto>(admin.PostAsJsonAsync($"/api/specimens/{tube.Id}/receive", new ReceiveRequest("other", "cap loose", tube.Version)));
        Assert.Equal(("received", "other", "cap loose"), (received.Status, received.Condition, received.ConditionNote));
        // The history entry joins condition and note as "other: cap loose".
        Assert.Contains(received.History, e => e.Detail == "other: cap loose");
        // A received tube is no longer collected, so a second receive conflicts.
        await Refused(HttpStatusCode.Conflict, "specimen_not_collected", admin.PostAsJsonAsync($"/api/specimens/{tube.Id}/receive", new ReceiveRequest("acceptable", null, received.Version)));
    }

    [Fact]
    public async Task A_rejected_tube_is_recollected_as_a_new_one()
    {
        using var admin = await api.AdminAsync();
        var order = await OrderAsync(admin, [T("CHEM-GGT")]);
        var tube = await Ok<SpecimenDto>(CollectAsync(admin, order, "Serum", order.Items[0].Id));
        // Recollecting is allowed only after the tube is rejected.
        await Refused(HttpStatusCode.Conflict, "specimen_not_rejected", admin.PostAsJsonAsync($"/api/specimens/{tube.Id}/recollect", new RecollectRequest(Guid.NewGuid(), tube.Version)));
        await Refused(HttpStatusCode.BadRequest, "reason_required", admin.PostAsJsonAsync($"/api/specimens/{tube.Id}/reject", new RejectRequest("no", tube.Version)));
        var rejected = await Ok<SpecimenDto>(admin.PostAsJsonAsync($"/api/specimens/{tube.Id}/reject", new RejectRequest("hemolysed", tube.Version)));
        Assert.Equal(("rejected", "hemolysed"), (rejected.Status, rejected.RejectReason));
        // A rejected tube can no longer have its label printed.
        await Refused(HttpStatusCode.Conflict, "specimen_rejected", admin.PostAsync($"/api/specimens/{tube.Id}/printed", null));
        // Recollecting creates a new tube with its own number for the same test.
        var again = await Ok<SpecimenDto>(admin.PostAsJsonAsync($"/api/specimens/{tube.Id}/recollect", new RecollectRequest(Guid.NewGuid(), rejected.Version)));
        Assert.NotEqual(tube.SpecimenNo, again.SpecimenNo);
        Assert.Equal(("collected", tube.SpecimenNo, "CHEM-GGT"), (again.Status, again.RecollectOfNo, again.Tests.Single().TestCode));
        // The two tubes are linked both ways: the new one by RecollectOfNo, the old one by
        // RecollectedAsNo.
        Assert.Equal(again.SpecimenNo, (await admin.GetFromJsonAsync<SpecimenDto>($"/api/specimens/{tube.Id}"))!.RecollectedAsNo);
    }

    [Fact]
    public async Task Simple_mode_takes_all_tubes_of_a_visit_at_once()
    {
        using var admin = await api.AdminAsync();
        var order = await OrderAsync(admin, [T("CHEM-TBIL"), T("HEMA-HGB")]);
        // Simple mode starts off, so take-all is refused.
        await Refused(HttpStatusCode.Conflict, "simple_mode_off", admin.PostAsync($"/api/specimens/take-all/{order.Id}", null));
        var lab = (await admin.GetFromJsonAsync<LaboratoryDto>("/api/laboratory"))!;
        // The lab profile is saved with its current Version before simple mode is switched on.
        await Ok<LaboratoryDto>(admin.PutAsJsonAsync("/api/laboratory", new UpdateLaboratoryRequest("Visit Lab", "", "", "", "0750 123 4567", "lab@example.com", "en", lab.Version)));
        await Ok<LaboratoryDto>(admin.PutAsJsonAsync("/api/laboratory/simple-mode", new SetSimpleModeRequest(true)));
        try
        {
            // Take-all makes one tube per pending specimen group, here serum and EDTA, and marks
            // each received.
            var taken = await Ok<CollectionDto>(admin.PostAsync($"/api/specimens/take-all/{order.Id}", null));
            Assert.Empty(taken.Pending);
            Assert.Equal(2, taken.Specimens.Length);
            Assert.All(taken.Specimens, s => Assert.Equal("received", s.Status));
            var tube = (await admin.GetFromJsonAsync<SpecimenDto>($"/api/specimens/{taken.Specimens[0].Id}"))!;
            // Tubes taken this way are received with condition "acceptable".
            Assert.Equal("acceptable", tube.Condition);
            var again = await Ok<CollectionDto>(admin.PostAsync($"/api/specimens/take-all/{order.Id}", null));
            // With nothing pending, a second take-all creates nothing and returns the same tubes.
            Assert.Equal(taken.Specimens.Select(s => s.Id).Order(), again.Specimens.Select(s => s.Id).Order());
            await Ok<SpecimenDto>(admin.PostAsJsonAsync($"/api/specimens/{tube.Id}/reject", new RejectRequest("hemolysed", tube.Version)));
            var retaken = await Ok<CollectionDto>(admin.PostAsync($"/api/specimens/take-all/{order.Id}", null));
            Assert.Empty(retaken.Pending);
            // Rejecting one tube puts its test back in pending, so take-all adds a replacement: 2
            // original tubes plus 1 new.
            Assert.Equal(3, retaken.Specimens.Length);
        }
        finally
        {
            // Runs even when an assertion fails, so simple mode is always switched back off on the
            // shared server.
            await Ok<LaboratoryDto>(admin.PutAsJsonAsync("/api/laboratory/simple-mode", new SetSimpleModeRequest(false)));
        }
    }
}
