/*
 * Exercises the result, report, quality-control and stock services directly against a migrated
 * database from the shared DbFixture, using its clock and a fresh context per test. Each test
 * seeds its own users through UserAsync and, for results, an ordered and received test through
 * OrderedAsync. It then drives a service as a caller would and asserts on returned DTOs, on
 * AuthException codes for refusals, and on rows read back from the context. The fixture is shared
 * by the class, so tests use distinct user names and a distinct number n to keep seeded codes and
 * numbers apart.
 */
using Lab.Application.Inventory;
using Lab.Application.Licensing;
using Lab.Application.Quality;
using Lab.Application.Results;
using Lab.Domain;
using Lab.Infrastructure;
using Lab.Infrastructure.Inventory;
using Lab.Infrastructure.Licensing;
using Lab.Infrastructure.Quality;
using Lab.Infrastructure.Reports;
using Lab.Infrastructure.Results;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Lab.Server.Tests;

/// <summary>Results, reports, QC and stock, through the services against a migrated database.</summary>
public class ResultsQualityInventoryTests(DbFixture f) : IClassFixture<DbFixture>
{
    /// <summary>
    /// Chemistry department id, used both for the seeded order items and for the users' department
    /// lists, so department checks match for chemistry users.
    /// </summary>
    private static readonly Guid Chem = DepartmentCatalog.IdFor("CHEM");
    private static readonly CancellationToken None = CancellationToken.None;

    /// <summary>
    /// Licence stub: only EnsureCanRecordAsync succeeds, and status or activation throw, so a
    /// service path that reached them would fail the test.
    /// </summary>
    private sealed class Licensed : ILicenseProvider
    {
        public string Machine => "test";
        public Task<LicenseStatusDto> StatusAsync(CancellationToken ct) => throw new NotSupportedException();
        public Task<LicenseStatusDto> ActivateAsync(Guid actor, string key, CancellationToken ct) => throw new NotSupportedException();
        public Task EnsureCanRecordAsync(CancellationToken ct) => Task.CompletedTask;
    }

    /// <summary>
    /// Saves a User row first so the Id put into the CurrentUser refers to a stored user; the
    /// CurrentUser carries exactly the given permissions and the single given department.
    /// </summary>
    private static async Task<CurrentUser> UserAsync(LabDbContext db, string name, Guid department, params string[] permissions)
    {
        var user = new User(name, name, "x", false);
        db.Users.Add(user);
        await db.SaveChangesAsync();
        return new CurrentUser(user.Id, Guid.NewGuid(), name, name, false, [], [.. permissions], [department]);
    }

    /// <summary>A test with one numeric part (normal 70–110), ordered for an adult, its specimen received.</summary>
    private async Task<(Guid Item, Guid Order, Guid Test)> OrderedAsync(LabDbContext db, CurrentUser by, int n)
    {
        // One clock reading serves approval, collection and receipt, so the timestamps agree with
        // the business day used in the numbers.
        var now = f.Clock.UtcNow;
        var day = LabCalendar.Day(now);
        // n keeps seeded values apart: n = 1 gives test code T-GLU1 and sequence 901 for the
        // patient, order and specimen numbers.
        var test = new TestDefinition { Code = $"T-GLU{n}", Name = "Glucose", DepartmentId = Chem };
        var version = new TestVersion { TestId = test.Id, VersionNo = 1, Status = "approved", ApprovedBy = by.Id, ApprovedAt = now };
        version.Components.Add(new TestComponent
        {
            Id = Guid.NewGuid(), Code = "GLU", Name = "Glucose", Unit = "mg/dL", Decimals = 0,
            Rules = [new ReferenceRule { Id = Guid.NewGuid(), Low = 70, High = 110 }],
        });
        // The patient is male and born in 1980; the one reference rule sets only Low 70 and High
        // 110.
        var patient = new Patient { PatientNo = PatientNumber.Format(900 + n), FullName = "Test Patient", NameKey = "test patient", Sex = Sex.Male, BirthDate = new(1980, 1, 1) };
        var order = new Order { OrderNo = OrderNumber.Format(day, 900 + n), PatientId = patient.Id, IdempotencyKey = Guid.NewGuid(), RequestHash = "x" };
        var item = new OrderItem { OrderId = order.Id, TestId = test.Id, TestCode = test.Code, TestName = test.Name, DepartmentId = Chem };
        var specimen = new Specimen
        {
            OrderId = order.Id, SpecimenNo = SpecimenNumber.Format(day, 900 + n), SpecimenType = "serum", CollectedAt = now,
            CollectedBy = by.Id, ReceivedAt = now, ReceivedBy = by.Id, Status = "received", Condition = "acceptable",
            IdempotencyKey = Guid.NewGuid(), RequestHash = "x",
        };
        // The SpecimenItem ties the tube to the order item, and the tube is already stored as
        // received, so the item is ready for entry without the collection and receipt services.
        db.AddRange(test, version, patient, order, item, specimen, new SpecimenItem { SpecimenId = specimen.Id, OrderItemId = item.Id });
        await db.SaveChangesAsync();
        return (item.Id, order.Id, test.Id);
    }

    [Fact]
    public async Task Result_is_flagged_and_release_needs_another_person_and_passing_qc()
    {
        await using var db = f.Db();
        var tech = await UserAsync(db, "tech1", Chem, "results.enter", "results.release", "qc.run");
        var senior = await UserAsync(db, "senior1", Chem, "results.release");
        var outsider = await UserAsync(db, "other1", DepartmentCatalog.IdFor("HEMA"), "results.enter");
        var (item, _, test) = await OrderedAsync(db, tech, 1);
        var results = new ResultService(db, f.Clock, new Licensed());

        // Version 0 is passed for the first save; 150 is above High 110, so the single part is
        // flagged H.
        var saved = await results.SaveAsync(tech, item, new SaveResultRequest([new("GLU", "150")], 0), None);
        Assert.Equal("H", saved.Parts.Single().Flag);
        Assert.Equal("entered", (await results.WorklistAsync(tech, null, "open", null, null, None)).Single(r => r.OrderItemId == item).Status);

        // Items of another department are neither listed nor opened.
        Assert.Empty(await results.WorklistAsync(outsider, null, null, null, null, None));
        // The outsider belongs only to the HEMA department, so opening a chemistry item is refused
        // even with results.enter.
        var hidden = await Assert.ThrowsAsync<AuthException>(() => results.ItemAsync(outsider, item, None));
        Assert.Equal("result_not_your_department", hidden.Code);

        // tech holds results.release but entered this version, so releasing it is refused.
        var own = await Assert.ThrowsAsync<AuthException>(() => results.ReleaseAsync(tech, item, new(saved.Version), None));
        Assert.Equal("result_release_own", own.Code);

        // The control's range of 1 to 2 makes the run value 5 below a failure, and expiry 30 days
        // ahead keeps expiry out of the outcome.
        var control = new QcControl
        {
            TestId = test, DepartmentId = Chem, ComponentCode = "GLU", Material = "serum", Level = "1", LotNo = "QC1",
            ExpiryDate = LabCalendar.Day(f.Clock.UtcNow).AddDays(30), Low = 1, High = 2, CreatedBy = tech.Id,
        };
        db.QcControls.Add(control);
        await db.SaveChangesAsync();
        await new QualityService(db, f.Clock).AddRunAsync(tech, new AddQcRunRequest(control.Id, 5, ""), None);
        // senior is a different person with results.release, so the refusal here is the
        // qc_not_valid code after the failing run.
        var qc = await Assert.ThrowsAsync<AuthException>(() => results.ReleaseAsync(senior, item, new(saved.Version), None));
        Assert.Equal("qc_not_valid", qc.Code);
    }

    [Fact]
    public async Task Report_issued_twice_unchanged_keeps_one_version()
    {
        await using var db = f.Db();
        var tech = await UserAsync(db, "tech2", Chem, "results.enter");
        var senior = await UserAsync(db, "senior2", Chem, "results.release");
        var (item, order, _) = await OrderedAsync(db, tech, 2);
        var results = new ResultService(db, f.Clock, new Licensed());
        // 90 lies inside 70–110, entered by tech and released by senior.
        var saved = await results.SaveAsync(tech, item, new SaveResultRequest([new("GLU", "90")], 0), None);
        await results.ReleaseAsync(senior, item, new(saved.Version), None);

        var reports = new ReportService(db, f.Clock, new Licensed(), new ReportOptions { Font = "DejaVu Sans" });
        // Issuing a second time with nothing changed returns the existing report with Created
        // false, and the count on ReportVersions shows a single stored row.
        var first = await reports.IssueAsync(senior, order, null, None);
        var second = await reports.IssueAsync(senior, order, null, None);

        Assert.True(first.Created);
        Assert.False(second.Created);
        Assert.Equal(first.Report.Id, second.Report.Id);
        Assert.Equal(1, await db.ReportVersions.CountAsync(v => v.OrderId == order));
        // After the issue, every scope without a department reports UpToDate and every department
        // scope reports it is not.
        Assert.True((await reports.OrderAsync(order, None)).Scopes.All(s => s.UpToDate == (s.DepartmentId == null)));
    }

    [Fact]
    public async Task Receiving_refuses_more_than_ordered_and_fefo_takes_the_earliest_usable_lot()
    {
        await using var db = f.Db();
        // keeper is given no permissions; the inventory calls take only the user id.
        var keeper = await UserAsync(db, "keeper1", Chem);
        var stock = new InventoryService(db, f.Clock, new Licensed());
        var supplier = await stock.SaveSupplierAsync(keeper.Id, null, new("Supplier", null, null, null), None);
        var reagent = await stock.SaveItemAsync(keeper.Id, null, new("RGT-1", "Reagent", "box", ItemKind.Reagent, null, 0), None);
        // A purchase of 10 units on one line; every receipt below is checked against that ordered
        // quantity.
        var po = await stock.CreatePurchaseAsync(keeper.Id, new(supplier.Id, "", [new(reagent.Id, 10)]), None);
        var line = po.Lines.Single().Id;
        var today = LabCalendar.Day(f.Clock.UtcNow);
        // Builds a receipt of several lots on that one line, each expiring Days after today and
        // carrying po.Version as returned when the purchase was created.
        ReceiveGoodsRequest Receive(params (string Lot, decimal Quantity, int Days)[] lots) =>
            new("INV-1", [.. lots.Select(l => new ReceiveLineRequest(line, l.Quantity, l.Lot, today.AddDays(l.Days), 0))], po.Version);

        // 11 exceeds the 10 ordered, so the receipt is refused as a whole.
        var over = await Assert.ThrowsAsync<AuthException>(() => stock.ReceiveAsync(keeper.Id, po.Id, Receive(("A", 11, 60)), None));
        Assert.Equal("quantity_more_than_ordered", over.Code);

        // 4 + 3 + 3 = 10 fills the order exactly; BAD expires in 10 days, SOON in 30 and LATE in
        // 60.
        await stock.ReceiveAsync(keeper.Id, po.Id, Receive(("LATE", 4, 60), ("SOON", 3, 30), ("BAD", 3, 10)), None);
        var bad = await db.InventoryLots.AsNoTracking().SingleAsync(l => l.LotNo == "BAD");
        // Rejecting BAD takes the earliest-expiring lot out of use; the call passes the lot's
        // current Version.
        await stock.RejectLotAsync(keeper.Id, bad.Id, new("damaged box", bad.Version), None);

        // Planning 2 units: BAD is rejected, SOON expires before LATE and its 3 units cover the 2,
        // so it is the only lot planned.
        var plan = await stock.PlanAsync(reagent.Id, 2, None);
        Assert.Equal("SOON", plan.Lots.Single().LotNo);
    }
}
