/*
 * Drives the inventory and quality endpoints over HTTP with admin clients from ApiFixture,
 * unwrapping replies with the shared Ok and Refused helpers. The server's data lives on across
 * tests, so every test gives its codes and names its own number and checks only the rows it made.
 * Inventory tests build suppliers, items, purchases and received lots, then check FEFO plans,
 * issues, adjustments and supplier balances by traced quantities and values. Quality tests
 * register instruments, feed simulator messages, approve a starter test so controls can be set on
 * its numeric part, and post runs against the control range. Each change sends the Version from
 * the latest reply it got.
 */
using System.Net;
using System.Net.Http.Json;
using Lab.Application.Inventory;
using Lab.Application.Orders;
using Lab.Application.Patients;
using Lab.Application.Quality;
using Lab.Application.Security;
using Lab.Application.Specimens;
using Lab.Application.TestSetup;
using Lab.Domain;
using Xunit;

using static Lab.Server.Tests.Http;

namespace Lab.Server.Tests;

/// <summary>Inventory and quality jobs, through the hosted server as the desktop calls it.</summary>
public class InventoryQualityJobsTests(ApiFixture api) : IClassFixture<ApiFixture>
{
    /// <summary>
    /// Worked out once when the class loads, from LabCalendar's day for the current UTC time; all
    /// expiry dates and status days are offsets from it.
    /// </summary>
    private static readonly DateOnly Today = LabCalendar.Day(DateTimeOffset.UtcNow);
    /// <summary>
    /// Department ids come from DepartmentCatalog by code, so they match the codes the server
    /// echoes back.
    /// </summary>
    private static readonly Guid Chem = DepartmentCatalog.IdFor("CHEM");
    private static readonly Guid Hema = DepartmentCatalog.IdFor("HEMA");

    /// <summary>
    /// GET wrapped in Ok, which reads the reply body as T.
    /// </summary>
    private static Task<T> Get<T>(HttpClient c, string url) => Ok<T>(c.GetAsync(url));

    /// <summary>
    /// Only the name is given; the other supplier fields stay null.
    /// </summary>
    private static Task<SupplierDto> SupplierAsync(HttpClient c, string name) =>
        Ok<SupplierDto>(c.PostAsJsonAsync("/api/inventory/suppliers", new SaveSupplierRequest(name, null, null, null)));

    /// <summary>
    /// A consumable sold by the box, whose minimum stock is 0 unless a test sets one.
    /// </summary>
    private static Task<InventoryItemDto> ItemAsync(HttpClient c, string code, decimal min = 0) =>
        Ok<InventoryItemDto>(c.PostAsJsonAsync("/api/inventory/items", new SaveInventoryItemRequest(code, "Item " + code, "box", "consumable", null, min)));

    /// <summary>
    /// A purchase of one line for one item.
    /// </summary>
    private static Task<PurchaseOrderDto> OrderAsync(HttpClient c, Guid supplier, Guid item, decimal quantity) =>
        Ok<PurchaseOrderDto>(c.PostAsJsonAsync("/api/inventory/purchases", new CreatePurchaseRequest(supplier, "", [new(item, quantity)])));

    /// <summary>
    /// Always receives against the purchase's first line with the purchase's current Version, and
    /// returns the raw response so callers can check either success or refusal.
    /// </summary>
    private static Task<HttpResponseMessage> ReceiveAsync(HttpClient c, PurchaseOrderDto p, decimal quantity, string lot, DateOnly? expiry, decimal cost) =>
        c.PostAsJsonAsync($"/api/inventory/purchases/{p.Id}/receive", new ReceiveGoodsRequest("INV-1", [new(p.Lines[0].Id, quantity, lot, expiry, cost)], p.Version));

    /// <summary>One lot of a new item, bought from a new supplier and received.</summary>
    private static async Task<(SupplierDto Supplier, InventoryItemDto Item)> StockedAsync(HttpClient c, string code, params (decimal Quantity, string Lot, DateOnly Expiry, decimal Cost)[] lots)
    {
        // One supplier and one item per call, named from the code so tests don't share them.
        var supplier = await SupplierAsync(c, "Supplier " + code);
        var item = await ItemAsync(c, code);
        // Each lot gets its own purchase for exactly its quantity, which is then received in full,
        // so every lot ends up on hand at its given cost.
        foreach (var l in lots)
            await Ok<PurchaseOrderDto>(ReceiveAsync(c, await OrderAsync(c, supplier.Id, item.Id, l.Quantity), l.Quantity, l.Lot, l.Expiry, l.Cost));
        return (supplier, item);
    }

    [Fact]
    public async Task A_supplier_is_added_renamed_and_its_name_kept_unique()
    {
        using var admin = await api.AdminAsync();
        // The name is saved trimmed and the new supplier is active.
        var one = await SupplierAsync(admin, "  Supplier One ");
        Assert.Equal(("Supplier One", true), (one.Name, one.IsActive));
        await Refused(HttpStatusCode.BadRequest, "supplier_name_required", admin.PostAsJsonAsync("/api/inventory/suppliers", new SaveSupplierRequest(" ", null, null, null)));
        // Names are compared without regard to case, so "SUPPLIER ONE" clashes with the saved
        // "Supplier One".
        await Refused(HttpStatusCode.Conflict, "supplier_name_taken", admin.PostAsJsonAsync("/api/inventory/suppliers", new SaveSupplierRequest("SUPPLIER ONE", null, null, null)));
        var renamed = await Ok<SupplierDto>(admin.PutAsJsonAsync($"/api/inventory/suppliers/{one.Id}", new SaveSupplierRequest("Supplier Uno", "0750", null, null, true, one.Version)));
        // The list is read again to show that the rename and the phone number were stored.
        Assert.Equal(("Supplier Uno", "0750"), Assert.Single(await Get<SupplierDto[]>(admin, "/api/inventory/suppliers"), s => s.Id == one.Id) is var s ? (s.Name, s.Phone) : default);
        Assert.NotEqual(one.Version, renamed.Version);
    }

    [Fact]
    public async Task An_item_below_its_minimum_and_a_lot_expiring_soon_raise_alerts()
    {
        using var admin = await api.AdminAsync();
        // With a minimum of 5 and nothing on hand the item is low from the start, and its code
        // comes back upper-cased.
        var tips = await Ok<InventoryItemDto>(admin.PostAsJsonAsync("/api/inventory/items", new SaveInventoryItemRequest("tips", "Pipette tips", "box", "consumable", null, 5)));
        Assert.Equal(("TIPS", true, 0m), (tips.Code, tips.Low, tips.OnHand));
        await Refused(HttpStatusCode.BadRequest, "item_fields_required", admin.PostAsJsonAsync("/api/inventory/items", new SaveInventoryItemRequest("x", "", "box", "consumable", null, 0)));
        await Refused(HttpStatusCode.BadRequest, "item_kind_invalid", admin.PostAsJsonAsync("/api/inventory/items", new SaveInventoryItemRequest("x", "X", "box", "tool", null, 0)));
        // "TIPS " with a trailing space still clashes with the saved TIPS.
        await Refused(HttpStatusCode.Conflict, "item_code_taken", admin.PostAsJsonAsync("/api/inventory/items", new SaveInventoryItemRequest("TIPS ", "Other", "box", "consumable", null, 0)));
        Assert.Contains((await Get<StockAlertsDto>(admin, "/api/inventory/alerts")).Low, i => i.Id == tips.Id);

        var supplier = await SupplierAsync(admin, "Supplier 52");
        // Receiving 8 lifts the stock above the minimum of 5, and an expiry 10 days out puts the
        // lot in the expiring-soon list; 8 units cost 800 in total.
        await Ok<PurchaseOrderDto>(ReceiveAsync(admin, await OrderAsync(admin, supplier.Id, tips.Id, 8), 8, "T1", Today.AddDays(10), 800));
        var alerts = await Get<StockAlertsDto>(admin, "/api/inventory/alerts");
        Assert.DoesNotContain(alerts.Low, i => i.Id == tips.Id);
        Assert.Equal(("T1", 8m), Assert.Single(alerts.ExpiringSoon, l => l.ItemId == tips.Id) is var l ? (l.LotNo, l.Remaining) : default);
        var item = Assert.Single(await Get<InventoryItemDto[]>(admin, "/api/inventory/items"), i => i.Id == tips.Id);
        Assert.Equal((8m, 800m, Today.AddDays(10)), (item.OnHand, item.Value, item.NextExpiry));
    }

    [Fact]
    public async Task A_lot_is_wasted_counted_and_rejected_and_its_movements_listed()
    {
        using var admin = await api.AdminAsync();
        // Ten units at a total cost of 1000, so each is valued at 100.
        var (_, item) = await StockedAsync(admin, "L53", (10, "L1", Today.AddDays(90), 1000));
        var lot = Assert.Single(await Get<LotDto[]>(admin, $"/api/inventory/lots?itemId={item.Id}"));
        Task<HttpResponseMessage> Adjust(string kind, decimal quantity, uint version) =>
            admin.PostAsJsonAsync($"/api/inventory/lots/{lot.Id}/adjust", new AdjustStockRequest(kind, quantity, "stocktake", version));
        // Wasting 2 leaves 8 units, worth 8 × 100 = 800.
        var wasted = await Ok<LotDto>(Adjust("waste", 2, lot.Version));
        Assert.Equal((8m, 800m), (wasted.Remaining, wasted.RemainingValue));
        await Refused(HttpStatusCode.BadRequest, "adjust_kind_invalid", Adjust("steal", 1, wasted.Version));
        // A count equal to what the lot already holds (8) is refused as no change.
        await Refused(HttpStatusCode.BadRequest, "count_unchanged", Adjust("count", 8, wasted.Version));
        // Marking stock expired is refused while the lot's expiry is still 90 days away.
        await Refused(HttpStatusCode.Conflict, "lot_not_expired", Adjust("expired", 1, wasted.Version));
        // Counting 9 adds one unit at 100, giving 900.
        var counted = await Ok<LotDto>(Adjust("count", 9, wasted.Version));
        Assert.Equal((9m, 900m), (counted.Remaining, counted.RemainingValue));
        var moves = await Get<StockMovementDto[]>(admin, $"/api/inventory/movements?itemId={item.Id}");
        // Movements come newest first, each with its signed quantity and value: +1/+100, −2/−200,
        // +10/+1000.
        Assert.Equal([("count", 1m, 100m), ("waste", -2m, -200m), ("receipt", 10m, 1000m)], moves.Select(m => (m.Kind, m.Quantity, m.Value)));

        var rejected = await Ok<LotDto>(admin.PostAsJsonAsync($"/api/inventory/lots/{lot.Id}/reject", new RejectLotRequest("damaged box", counted.Version)));
        // Rejecting keeps the 9 units on the lot but marks it rejected with the reason.
        Assert.Equal(("rejected", "damaged box", 9m), (rejected.Status, rejected.RejectReason, rejected.Remaining));
        await Refused(HttpStatusCode.Conflict, "lot_rejected", admin.PostAsJsonAsync($"/api/inventory/lots/{lot.Id}/reject", new RejectLotRequest("damaged box", rejected.Version)));
        // A rejected lot is left out of FEFO planning, so a request for 1 finds 0 usable and is 1
        // short.
        Assert.Equal((0m, 1m), (await Get<FefoPlanDto>(admin, $"/api/inventory/items/{item.Id}/fefo?quantity=1")) is var p ? (p.Usable, p.Short) : default);
    }

    [Fact]
    public async Task A_purchase_is_received_in_parts_into_lots_and_another_cancelled()
    {
        using var admin = await api.AdminAsync();
        var supplier = await SupplierAsync(admin, "Supplier 54");
        var item = await ItemAsync(admin, "P54");
        await Refused(HttpStatusCode.BadRequest, "purchase_empty", admin.PostAsJsonAsync("/api/inventory/purchases", new CreatePurchaseRequest(supplier.Id, "", [])));
        await Refused(HttpStatusCode.BadRequest, "purchase_duplicate_item", admin.PostAsJsonAsync("/api/inventory/purchases",
            new CreatePurchaseRequest(supplier.Id, "", [new(item.Id, 1), new(item.Id, 2)])));
        var order = await OrderAsync(admin, supplier.Id, item.Id, 10);
        // A new purchase is open with nothing received, and shows the admin's display name as
        // creator.
        Assert.Equal(("open", "Owner", 10m, 0m), (order.Status, order.CreatedBy, order.Lines[0].Quantity, order.Lines[0].Received));
        // A lot whose expiry date was yesterday is refused at receipt.
        await Refused(HttpStatusCode.BadRequest, "lot_already_expired", ReceiveAsync(admin, order, 4, "A", Today.AddDays(-1), 400));
        // Receiving 4 of 10 keeps the order open and records one receipt worth 400.
        var part = await Ok<PurchaseOrderDto>(ReceiveAsync(admin, order, 4, "A", Today.AddDays(60), 400));
        Assert.Equal(("open", 4m, 400m), (part.Status, part.Lines[0].Received, Assert.Single(part.Receipts).Total));
        // Another 7 would make 4 + 7 = 11, more than the 10 ordered.
        await Refused(HttpStatusCode.BadRequest, "quantity_more_than_ordered", ReceiveAsync(admin, part, 7, "B", Today.AddDays(90), 700));
        // The remaining 6 makes 10 of 10, which completes the order with two receipts.
        var done = await Ok<PurchaseOrderDto>(ReceiveAsync(admin, part, 6, "B", Today.AddDays(90), 600));
        Assert.Equal(("completed", 10m, 2), (done.Status, done.Lines[0].Received, done.Receipts.Length));
        Assert.Equal(["A", "B"], (await Get<LotDto[]>(admin, $"/api/inventory/lots?itemId={item.Id}")).Select(l => l.LotNo));
        // A completed purchase takes no more receipts.
        await Refused(HttpStatusCode.Conflict, "purchase_closed", ReceiveAsync(admin, done, 1, "C", null, 0));

        var other = await OrderAsync(admin, supplier.Id, item.Id, 3);
        var cancelled = await Ok<PurchaseOrderDto>(admin.PostAsJsonAsync($"/api/inventory/purchases/{other.Id}/cancel", new CancelPurchaseRequest("ordered twice", other.Version)));
        // The cancellation records who cancelled and why, and a second cancel is refused because
        // the order is closed.
        Assert.Equal(("cancelled", "Owner", "ordered twice"), (cancelled.Status, cancelled.CancelledBy, cancelled.CancelReason));
        await Refused(HttpStatusCode.Conflict, "purchase_closed", admin.PostAsJsonAsync($"/api/inventory/purchases/{other.Id}/cancel", new CancelPurchaseRequest("ordered twice", cancelled.Version)));
        Assert.Contains(await Get<PurchaseOrderDto[]>(admin, "/api/inventory/purchases?status=cancelled"), p => p.Id == other.Id);
    }

    [Fact]
    public async Task Stock_is_issued_to_a_department_earliest_expiry_first()
    {
        using var admin = await api.AdminAsync();
        // LATE is 5 units for 500 (100 each) expiring in 200 days; SOON is 4 units for 200 (50
        // each) expiring in 40 days.
        var (_, item) = await StockedAsync(admin, "F55", (5, "LATE", Today.AddDays(200), 500), (4, "SOON", Today.AddDays(40), 200));
        var plan = await Get<FefoPlanDto>(admin, $"/api/inventory/items/{item.Id}/fefo?quantity=6");
        // For 6 units the plan takes all 4 from the lot expiring soonest and 2 from the later one;
        // usable is 5 + 4 = 9, so nothing is short.
        Assert.Equal([("SOON", 4m), ("LATE", 2m)], plan.Lots.Select(l => (l.LotNo, l.Quantity)));
        Assert.Equal((9m, 0m), (plan.Usable, plan.Short));
        await Refused(HttpStatusCode.BadRequest, "quantity_invalid", admin.GetAsync($"/api/inventory/items/{item.Id}/fefo?quantity=0"));
        // Issuing 10 is refused because only 9 are usable.
        await Refused(HttpStatusCode.Conflict, "stock_not_enough", admin.PostAsJsonAsync("/api/inventory/issues", new IssueStockRequest(Guid.NewGuid(), item.Id, Hema, 10, null, null)));

        var issue = await Ok<StockIssueDto>(admin.PostAsJsonAsync("/api/inventory/issues", new IssueStockRequest(Guid.NewGuid(), item.Id, Hema, 6, null, "bench")));
        // The issue is valued by the lots it drew on: 4 × 50 + 2 × 100 = 400.
        Assert.Equal(("HEMA", 6m, 400m), (issue.DepartmentCode, issue.Quantity, issue.Value));
        Assert.Equal([("SOON", 4m), ("LATE", 2m)], issue.Lots.Select(l => (l.LotNo, l.Quantity)));
        // SOON is used up and no longer listed, and LATE keeps 5 − 2 = 3.
        Assert.Equal([("LATE", 3m)], (await Get<LotDto[]>(admin, $"/api/inventory/lots?itemId={item.Id}")).Select(l => (l.LotNo, l.Remaining)));
        Assert.Contains(await Get<StockIssueDto[]>(admin, "/api/inventory/issues"), i => i.IssueNo == issue.IssueNo);
    }

    [Fact]
    public async Task A_supplier_is_paid_part_of_what_is_owed()
    {
        using var admin = await api.AdminAsync();
        // One received lot worth 1500 is what the supplier is owed.
        var (supplier, _) = await StockedAsync(admin, "S56", (10, "L1", Today.AddDays(90), 1500));
        Task<HttpResponseMessage> Pay(decimal amount, string source) =>
            admin.PostAsJsonAsync("/api/inventory/supplier-payments", new PaySupplierRequest(Guid.NewGuid(), supplier.Id, amount, source, "Jan"));
        // 1600 is more than the 1500 owed.
        await Refused(HttpStatusCode.BadRequest, "supplier_more_than_owed", Pay(1600, "bank"));
        await Refused(HttpStatusCode.BadRequest, "expense_source_invalid", Pay(100, "card"));
        // A cash payment is refused because no cash session is opened in this test.
        await Refused(HttpStatusCode.Conflict, "cash_not_open", Pay(100, "cash"));
        var paid = await Ok<SupplierPaymentDto>(Pay(600, "bank"));
        Assert.Equal(("Supplier S56", 600m, "Owner"), (paid.SupplierName, paid.Amount, paid.PaidBy));
        var balance = Assert.Single(await Get<SupplierBalanceDto[]>(admin, "/api/inventory/supplier-balances"), b => b.SupplierId == supplier.Id);
        // After paying 600 the balance is 1500 − 600 = 900.
        Assert.Equal((1500m, 600m, 900m), (balance.Received, balance.Paid, balance.Balance));
        Assert.Contains(await Get<SupplierPaymentDto[]>(admin, "/api/inventory/supplier-payments"), p => p.PaymentNo == paid.PaymentNo);
    }

    // ----- quality ------------------------------------------------------

    private static Task<HttpResponseMessage> InstrumentAsync(HttpClient c, string code, string kind, Guid? department = null) =>
        c.PostAsJsonAsync("/api/quality/instruments", new SaveInstrumentRequest(code, "Instrument " + code, department ?? Chem, kind, "", ""));

    /// <summary>The starter test's draft v1, saved with its one numeric part (normal 70-110) and approved.</summary>
    private static async Task<Guid> ApprovedAsync(HttpClient admin, string code)
    {
        // If the test already has an approved version it is used as is, so several tests can call
        // this for the same code.
        var id = StarterCatalog.TestId(code);
        var setup = await Get<TestSetupDto>(admin, $"/api/test-setup/tests/{id}");
        if (setup.Approved is not null) return id;
        // The part code is everything after the first '-': "CHEM-GLU-R" gives "GLU-R".
        var part = code[(code.IndexOf('-') + 1)..];
        // The draft is saved with one numeric part in mg/dL and a normal range of 70 to 110, then
        // approved using the Version the save returned.
        var saved = (await Ok<TestSetupDto>(admin.PutAsJsonAsync($"/api/test-setup/versions/{setup.Draft!.Id}", new SaveDraftRequest("Method", "",
            [new(part, code, "", "numeric", "mg/dL", 0, null, [new("normal", "any", 0, "y", null, null, 70, 110, null)])], setup.Draft.Version)))).Draft!;
        await Ok<TestSetupDto>(admin.PostAsJsonAsync($"/api/test-setup/versions/{saved.Id}/approve", new ApproveRequest(saved.Version)));
        return id;
    }

    /// <summary>
    /// By default the control accepts 80 to 110 and expires 180 days from today; tests vary the lot
    /// to make a control new or a duplicate.
    /// </summary>
    private static Task<HttpResponseMessage> ControlAsync(HttpClient c, Guid test, string part, string lot, decimal low = 80, decimal high = 110, int days = 180) =>
        c.PostAsJsonAsync("/api/quality/controls", new SaveQcControlRequest(test, part, null, "L1 ctrl", "L1", lot, Today.AddDays(days), low, high));

    private static Task<HttpResponseMessage> RunAsync(HttpClient c, Guid control, decimal value) =>
        c.PostAsJsonAsync("/api/quality/runs", new AddQcRunRequest(control, value, ""));

    [Fact]
    public async Task An_instrument_is_registered_with_a_unique_code_and_known_kind()
    {
        using var admin = await api.AdminAsync();
        // The code is saved upper-cased and the department defaults to CHEM.
        var sim = await Ok<InstrumentDto>(InstrumentAsync(admin, "sim57", "simulator"));
        Assert.Equal(("SIM57", "CHEM", "simulator"), (sim.Code, sim.DepartmentCode, sim.Kind));
        await Refused(HttpStatusCode.BadRequest, "instrument_kind_invalid", InstrumentAsync(admin, "r57", "robot"));
        await Refused(HttpStatusCode.BadRequest, "instrument_fields_required", InstrumentAsync(admin, " ", "simulator"));
        await Refused(HttpStatusCode.Conflict, "instrument_code_taken", InstrumentAsync(admin, "SIM57", "analyzer"));
        // The update moves the instrument to haematology and sets its serial number.
        var moved = await Ok<InstrumentDto>(admin.PutAsJsonAsync($"/api/quality/instruments/{sim.Id}",
            new SaveInstrumentRequest("sim57", "Simulator", Hema, "simulator", "X1", "SN1", true, sim.Version)));
        Assert.Equal(("HEMA", "SN1"), Assert.Single(await Get<InstrumentDto[]>(admin, "/api/quality/instruments"), i => i.Id == sim.Id) is var i ? (i.DepartmentCode, i.SerialNo) : default);
        Assert.NotEqual(sim.Version, moved.Version);
    }

    [Fact]
    public async Task Maintenance_is_logged_by_the_instruments_department_only()
    {
        using var admin = await api.AdminAsync();
        var sim = await Ok<InstrumentDto>(InstrumentAsync(admin, "sim58", "simulator"));
        // The description is saved trimmed.
        var entry = await Ok<MaintenanceEventDto>(admin.PostAsJsonAsync($"/api/quality/instruments/{sim.Id}/log", new AddMaintenanceRequest("calibration", " Two-point cal done ")));
        Assert.Equal(("SIM58", "Two-point cal done", "Owner"), (entry.InstrumentCode, entry.Description, entry.By));
        await Refused(HttpStatusCode.BadRequest, "maintenance_kind_invalid", admin.PostAsJsonAsync($"/api/quality/instruments/{sim.Id}/log", new AddMaintenanceRequest("cleaning", "wiped down")));
        // A two-letter description is refused, while the longer one above was accepted.
        await Refused(HttpStatusCode.BadRequest, "maintenance_description_required", admin.PostAsJsonAsync($"/api/quality/instruments/{sim.Id}/log", new AddMaintenanceRequest("calibration", "ok")));
        // A technician limited to haematology, while the instrument belongs to chemistry.
        var made = await Ok<TemporaryPasswordDto>(admin.PostAsJsonAsync("/api/users", new CreateUserRequest("hema58", "hema58", ["technician"], [Hema])));
        using var hema = await api.SignInAsync("hema58", made.TemporaryPassword);
        (await hema.PostAsJsonAsync("/api/auth/change-password", new ChangePasswordRequest(made.TemporaryPassword, ApiFixture.AdminPassword))).EnsureSuccessStatusCode();
        await Refused(HttpStatusCode.Forbidden, "qc_not_your_department", hema.PostAsJsonAsync($"/api/quality/instruments/{sim.Id}/log", new AddMaintenanceRequest("repair", "Replaced the lamp")));
        // Only the admin's calibration entry was logged; the refused attempts left nothing.
        Assert.Equal([entry.Id], (await Get<MaintenanceEventDto[]>(admin, $"/api/quality/instruments/{sim.Id}/log")).Select(m => m.Id));
    }

    [Fact]
    public async Task A_simulator_message_is_matched_to_a_received_tube_and_a_bad_one_quarantined()
    {
        using var admin = await api.AdminAsync();
        var sim = await Ok<InstrumentDto>(InstrumentAsync(admin, "sim59", "simulator"));
        var analyzer = await Ok<InstrumentDto>(InstrumentAsync(admin, "an59", "analyzer"));
        var patient = await Ok<PatientDto>(admin.PostAsJsonAsync("/api/patients", new SavePatientRequest("Patient 59", null, 30, "y", Sex.Male, null, null, null, true)));
        var order = await Ok<OrderDto>(admin.PostAsJsonAsync("/api/orders", new CreateOrderRequest(Guid.NewGuid(), patient.Id, null,
            OrderPriority.Routine, null, [StarterCatalog.TestId("CHEM-UREA")], [])));
        // The tube is collected for the order's one item and received as acceptable, so a message
        // can be matched to it.
        var tube = await Ok<SpecimenDto>(admin.PostAsJsonAsync("/api/specimens", new CollectRequest(Guid.NewGuid(), order.Id, [order.Items.Single().Id], "Serum", null)));
        await Ok<SpecimenDto>(admin.PostAsJsonAsync($"/api/specimens/{tube.Id}/receive", new ReceiveRequest("acceptable", null, tube.Version)));
        Task<HttpResponseMessage> Send(Guid instrument, string raw) =>
            admin.PostAsJsonAsync($"/api/quality/instruments/{instrument}/messages", new ReceiveInstrumentMessageRequest(raw));

        // Three lines: a message id, the specimen number and a result with test code and value;
        // the lower-case code still matches CHEM-UREA.
        var raw = $"MSG|m1\nSPEC|{tube.SpecimenNo}\nRES|chem-urea|35";
        var matched = await Ok<InstrumentMessageDto>(Send(sim.Id, raw));
        Assert.Equal(("matched", false, order.OrderNo, "CHEM-UREA", "35"), (matched.Status, matched.Duplicate, matched.OrderNo, matched.TestCode, matched.ValueText));
        // Sending the same text again returns the same message, flagged as a duplicate.
        Assert.Equal((matched.Id, true), (await Ok<InstrumentMessageDto>(Send(sim.Id, raw))) is var again ? (again.Id, again.Duplicate) : default);
        // A specimen number that matches no tube is quarantined rather than refused.
        var unknown = await Ok<InstrumentMessageDto>(Send(sim.Id, "MSG|m2\nSPEC|99999999999\nRES|CHEM-UREA|35"));
        Assert.Equal(("quarantined", "unknown_specimen"), (unknown.Status, unknown.Problem));
        var garbled = await Ok<InstrumentMessageDto>(Send(sim.Id, "MSG|m3\nhello"));
        Assert.Equal(("quarantined", "unreadable"), (garbled.Status, garbled.Problem));
        // A blank message is refused outright, while the unreadable one above was quarantined.
        await Refused(HttpStatusCode.BadRequest, "instrument_message_unreadable", Send(sim.Id, "  "));
        // Only a simulator-kind instrument takes messages here.
        await Refused(HttpStatusCode.Conflict, "instrument_not_simulator", Send(analyzer.Id, raw));
        // Quarantined messages are listed newest first.
        Assert.Equal([garbled.Id, unknown.Id], (await Get<InstrumentMessageDto[]>(admin, $"/api/quality/messages?instrumentId={sim.Id}&status=quarantined")).Select(m => m.Id));
    }

    [Fact]
    public async Task A_qc_control_is_defined_for_a_numeric_part_and_switched_off()
    {
        using var admin = await api.AdminAsync();
        var test = await ApprovedAsync(admin, "CHEM-GLU-R");
        // The part code is accepted in lower case and comes back as GLU-R, with the unit from the
        // approved version.
        var control = await Ok<QcControlDto>(ControlAsync(admin, test, "glu-r", "123"));
        Assert.Equal(("CHEM-GLU-R", "GLU-R", "CHEM", "mg/dL", true), (control.TestCode, control.ComponentCode, control.DepartmentCode, control.Unit, control.IsActive));
        // A low limit equal to the high limit is refused.
        await Refused(HttpStatusCode.BadRequest, "qc_range_invalid", ControlAsync(admin, test, "GLU-R", "124", 110, 110));
        await Refused(HttpStatusCode.BadRequest, "qc_control_expired", ControlAsync(admin, test, "GLU-R", "124", days: -1));
        // A part the approved version doesn't have as a numeric part is refused.
        await Refused(HttpStatusCode.BadRequest, "qc_component_not_numeric", ControlAsync(admin, test, "NOPE", "124"));
        // A second control for the same test, part and lot is refused.
        await Refused(HttpStatusCode.Conflict, "qc_control_taken", ControlAsync(admin, test, "GLU-R", "123"));
        var off = await Ok<QcControlDto>(admin.PostAsJsonAsync($"/api/quality/controls/{control.Id}/active", new SetQcControlActiveRequest(false, control.Version)));
        Assert.False(off.IsActive);
        // The list holds only active controls unless all=true is asked for.
        Assert.Empty(await Get<QcControlDto[]>(admin, $"/api/quality/controls?testId={test}"));
        Assert.Single(await Get<QcControlDto[]>(admin, $"/api/quality/controls?testId={test}&all=true"));
        await Refused(HttpStatusCode.Conflict, "qc_control_inactive", RunAsync(admin, control.Id, 95));
    }

    [Fact]
    public async Task Runs_pass_or_fail_on_the_range_and_a_failure_takes_one_corrective_action()
    {
        using var admin = await api.AdminAsync();
        var test = await ApprovedAsync(admin, "CHEM-CREA");
        var control = await Ok<QcControlDto>(ControlAsync(admin, test, "CREA", "61"));
        // 95 lies within 80 to 110 and passes; 150 is above and fails.
        var pass = await Ok<QcRunDto>(RunAsync(admin, control.Id, 95));
        var fail = await Ok<QcRunDto>(RunAsync(admin, control.Id, 150));
        Assert.Equal((true, false), (pass.Pass, fail.Pass));
        // A value with seven decimal places is refused.
        await Refused(HttpStatusCode.BadRequest, "qc_value_invalid", RunAsync(admin, control.Id, 95.1234567m));
        await Refused(HttpStatusCode.Conflict, "qc_run_passed", admin.PostAsJsonAsync($"/api/quality/runs/{pass.Id}/action", new CorrectiveActionRequest("Recalibrated")));
        var acted = await Ok<QcRunDto>(admin.PostAsJsonAsync($"/api/quality/runs/{fail.Id}/action", new CorrectiveActionRequest("Recalibrated")));
        Assert.Equal(("Recalibrated", "Owner"), (acted.CorrectiveAction, acted.ActionBy));
        await Refused(HttpStatusCode.Conflict, "qc_action_already_written", admin.PostAsJsonAsync($"/api/quality/runs/{fail.Id}/action", new CorrectiveActionRequest("Again")));
        // A runs query reaching 200 days back is refused as too wide.
        await Refused(HttpStatusCode.BadRequest, "qc_range_too_wide", admin.GetAsync($"/api/quality/runs?from={Today.AddDays(-200):yyyy-MM-dd}"));
        var runs = await Get<QcRunDto[]>(admin, $"/api/quality/runs?controlId={control.Id}");
        // Runs are listed oldest first, and only the failed one carries the corrective action.
        Assert.Equal([(95m, true, null), (150m, false, "Recalibrated")], runs.Select(r => (r.Value, r.Pass, r.CorrectiveAction)));
    }

    [Fact]
    public async Task Todays_qc_status_is_missing_then_valid_then_failed_and_a_new_day_starts_missing()
    {
        using var admin = await api.AdminAsync();
        var test = await ApprovedAsync(admin, "CHEM-UA");
        var control = await Ok<QcControlDto>(ControlAsync(admin, test, "UA", "62"));
        async Task<QcTestStateDto> State(DateOnly day) => Assert.Single(await Get<QcTestStateDto[]>(admin, $"/api/quality/status?day={day:yyyy-MM-dd}"), s => s.TestId == test);
        // Before any run today the test's QC state is missing.
        Assert.Equal("missing", (await State(Today)).State);
        await Ok<QcRunDto>(RunAsync(admin, control.Id, 100));
        Assert.Equal("valid", (await State(Today)).State);
        // A second run of 10, below 80, turns the day to failed even though the first run passed,
        // and the control shows two runs today.
        await Ok<QcRunDto>(RunAsync(admin, control.Id, 10));
        var today = await State(Today);
        Assert.Equal(("failed", false, 10m, 2), (today.State, today.Controls[0].LatestPass, today.Controls[0].LatestValue, today.Controls[0].RunsToday));
        // The release gate reads one day's runs, and so does the status of another day.
        Assert.Equal(("missing", 0), (await State(Today.AddDays(1))) is var next ? (next.State, next.Controls[0].RunsToday) : default);
    }
}
