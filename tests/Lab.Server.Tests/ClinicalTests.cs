/*
 * Exercises the clinical services directly against the migrated PostgreSQL database from
 * DbFixture, covering patients, orders, specimens, test setup and archiving. Each test opens its
 * own context and adds a fresh staff user. It builds the services on that context with the
 * fixture's shared clock and trial licence check. Data from earlier tests in the class stays
 * visible, but it never collides because names and keys are made unique. Refusals are checked
 * through the code on the AuthException the services throw.
 */
using Lab.Application.Orders;
using Lab.Application.Patients;
using Lab.Application.TestSetup;
using Lab.Domain;
using Lab.Infrastructure;
using Lab.Infrastructure.Archive;
using Lab.Infrastructure.Licensing;
using Lab.Infrastructure.Orders;
using Lab.Infrastructure.Patients;
using Lab.Infrastructure.Security;
using Lab.Infrastructure.Specimens;
using Lab.Infrastructure.TestSetup;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Lab.Server.Tests;

public class ClinicalTests(DbFixture f) : IClassFixture<DbFixture>
{
    /// <summary>
    /// Id of the fasting glucose test in the starter catalogue, which the migrated database holds,
    /// so orders can name it without creating a test first.
    /// </summary>
    private static readonly Guid Glucose = StarterCatalog.TestId("CHEM-GLU-F");

    private ILicenseProvider License(LabDbContext db) => f.License(db);

    /// <summary>
    /// Takes the first eight hex characters of a new GUID in upper case, e.g. a GUID starting
    /// 3f2a9c1b gives "3F2A9C1B", so names and usernames stay distinct between tests sharing one
    /// database.
    /// </summary>
    private static string Unique() => Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();

    private static async Task<User> StaffAsync(LabDbContext db)
    {
        // The user is saved before it is returned so its Id exists for the services that record
        // who acted; its username is the unique text in lower case after "u".
        var staff = new User("u" + Unique().ToLowerInvariant(), "Staff", "x", false);
        db.Users.Add(staff);
        await db.SaveChangesAsync();
        return staff;
    }

    // A patient of a unique name with one order for fasting glucose.
    private async Task<(PatientDto Patient, OrderDto Order)> OrderAsync(LabDbContext db, User staff)
    {
        // The unique name means no existing patient matches, so Saved is expected to be filled
        // here rather than a list of candidates.
        var patient = (await new PatientService(db, f.Clock, License(db)).SaveAsync(staff.Id, null,
            new("Patient " + Unique(), new DateOnly(1990, 1, 1), null, null, Sex.Female, null, null, null), default)).Saved;
        // A fresh idempotency key on every call, so each use of this helper creates a new order
        // rather than returning an earlier one.
        var order = await new OrderService(db, f.Clock, License(db)).CreateAsync(staff.Id,
            new(Guid.NewGuid(), patient.Id, null, OrderPriority.Routine, null, [Glucose], []), default);
        return (patient, order);
    }

    /// <summary>
    /// Requires act to throw AuthException, since any other exception type fails ThrowsAsync, and
    /// then compares its Code with the expected code.
    /// </summary>
    private static async Task Refused(string code, Func<Task> act) =>
        Assert.Equal(code, (await Assert.ThrowsAsync<AuthException>(act)).Code);

    [Fact]
    public async Task A_patient_sharing_a_name_is_held_until_confirmed_as_another_person()
    {
        await using var db = f.Db();
        var staff = await StaffAsync(db);
        var service = new PatientService(db, f.Clock, License(db));
        // The age is given as 30 years instead of a birth date, and the name contains a double
        // space.
        var request = new SavePatientRequest("Hawre  Ahmed", null, 30, AgeUnit.Years, Sex.Male, "0750 123 4567", null, null);
        // With neither a birth date nor an age value, the save is refused with
        // PatientErrors.BirthOrAge.
        await Refused(PatientErrors.BirthOrAge, () => service.SaveAsync(staff.Id, null, request with { AgeValue = null }, default));
        var first = (await service.SaveAsync(staff.Id, null, request, default)).Saved;
        // The age comes back as the value 30 with the unit code "y".
        Assert.Equal((30, "y"), (first.AgeNow, first.AgeNowUnit));

        // The same name in lower case with single spacing and no phone still matches, so nothing
        // is saved and the first patient is the only candidate.
        var held = await service.SaveAsync(staff.Id, null, request with { FullName = "hawre ahmed", Phone = null }, default);
        Assert.Null(held.Saved);
        Assert.Equal(first.Id, Assert.Single(held.Candidates).Id);
        // Once the caller confirms this is not a duplicate, even the original request saves a
        // second patient with its own number.
        var second = await service.SaveAsync(staff.Id, null, request with { ConfirmedNotDuplicate = true }, default);
        Assert.NotEqual(first.PatientNo, second.Saved.PatientNo);
    }

    [Fact]
    public async Task An_order_is_created_once_per_key_and_never_empty()
    {
        await using var db = f.Db();
        var staff = await StaffAsync(db);
        var (patient, _) = await OrderAsync(db, staff);
        var orders = new OrderService(db, f.Clock, License(db));
        // Glucose is listed twice, yet the asserted order has a single item, so repeated test ids
        // collapse into one.
        var request = new CreateOrderRequest(Guid.NewGuid(), patient.Id, null, OrderPriority.Urgent, null, [Glucose, Glucose], []);

        var order = await orders.CreateAsync(staff.Id, request, default);
        // The same key with the same request returns the existing order instead of creating
        // another.
        var again = await orders.CreateAsync(staff.Id, request, default);
        Assert.Equal((order.Id, 1), (again.Id, again.Items.Length));
        // Reusing the key with a different body is refused rather than answered with the stored
        // order.
        await Refused("idempotency_key_reused", () => orders.CreateAsync(staff.Id, request with { Notes = "other" }, default));
        // A new key with an empty test list is refused, so an order always carries at least one
        // test.
        await Refused("order_no_tests", () => orders.CreateAsync(staff.Id, request with { IdempotencyKey = Guid.NewGuid(), TestIds = [] }, default));
    }

    [Fact]
    public async Task A_specimen_is_received_only_in_a_listed_condition_and_holds_its_order()
    {
        await using var db = f.Db();
        var staff = await StaffAsync(db);
        var (_, order) = await OrderAsync(db, staff);
        var specimens = new SpecimenService(db, f.Clock, License(db));
        // One serum tube is collected for the order's only item, the glucose test.
        var tube = await specimens.CollectAsync(staff.Id, new(Guid.NewGuid(), order.Id, [order.Items[0].Id], "Serum", null), default);

        // "ok" is not among the listed conditions; tube.Version is the concurrency version the
        // receive call checks.
        await Refused("specimen_condition_invalid", () => specimens.ReceiveAsync(staff.Id, tube.Id, new("ok", null, tube.Version), default));
        // Hemolyzed is a listed condition, so a poor specimen is still received, and the result
        // carries its order's number.
        var received = await specimens.ReceiveAsync(staff.Id, tube.Id, new(SpecimenCondition.Hemolyzed, null, tube.Version), default);
        Assert.Equal(("received", order.OrderNo), (received.Status, received.OrderNo));
        // Once a specimen exists, the order can no longer be cancelled.
        await Refused("order_has_specimen", () => new OrderService(db, f.Clock, License(db))
            .CancelAsync(staff.Id, order.Id, new("wrong patient", order.Version), default));
    }

    [Fact]
    public async Task A_draft_failing_the_setup_check_is_refused_and_a_used_department_kept()
    {
        await using var db = f.Db();
        var staff = await StaffAsync(db);
        var setup = new TestSetupService(db, f.Clock);
        // Nine decimals is the value under test; the test only asserts that the decimals problem
        // is among those reported, though the same component also appears twice and several fields
        // are null.
        var part = new ComponentDto("GLU", "Glucose", null!, "numeric", "mg/dL", 9, null, []);
        // Setup checks fail with SetupInvalidException and a list of problems, not with
        // AuthException.
        var error = await Assert.ThrowsAsync<SetupInvalidException>(() =>
            setup.SaveDraftAsync(staff.Id, Guid.NewGuid(), new(null!, null!, [part, part], 0), default));
        Assert.Equal("setup_invalid", error.Message);
        Assert.Contains(error.Problems, p => p.Code == "setup_decimals_invalid");

        // A department with a unique code that nothing uses is deleted outright and is gone from
        // the table.
        var unused = await setup.CreateDepartmentAsync(staff.Id, new("T" + Unique(), "Test", "Test", "Test"), default);
        await setup.DeleteDepartmentAsync(staff.Id, unused.Id, default);
        Assert.False(await db.Departments.AnyAsync(d => d.Id == unused.Id));
        // The seeded CHEM department is refused as in use.
        await Refused("department_in_use", () => setup.DeleteDepartmentAsync(staff.Id, DepartmentCatalog.IdFor("CHEM"), default));
    }

    [Fact]
    public async Task Archiving_a_patient_with_orders_hides_it_and_archiving_the_order_cancels_it()
    {
        await using var db = f.Db();
        var staff = await StaffAsync(db);
        var (patient, order) = await OrderAsync(db, staff);
        // The owner-role user is built by hand because the archive service takes a CurrentUser in
        // place of a staff id.
        var owner = new CurrentUser(staff.Id, Guid.NewGuid(), staff.Username, "Owner", false, ["owner"], [], []);
        var orders = new OrderService(db, f.Clock, License(db));
        // The archive service is given the order and specimen services on the same context.
        var archive = new ArchiveService(db, f.Clock, orders, new SpecimenService(db, f.Clock, License(db)));

        // Hiding the patient also removes it from search by its full name.
        Assert.Equal("hidden", (await archive.DeleteAsync(owner, "patient", patient.Id, new("registered twice"), default)).Outcome);
        Assert.Empty(await new PatientService(db, f.Clock, License(db)).SearchAsync(patient.FullName, null, default));
        // Archiving the order reports hidden as well, and the order then reads as cancelled.
        Assert.Equal("hidden", (await archive.DeleteAsync(owner, "order", order.Id, new("registered twice"), default)).Outcome);
        Assert.Equal("cancelled", (await orders.GetAsync(order.Id, default)).Status);
    }
}
