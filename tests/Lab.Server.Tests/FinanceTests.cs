/*
 * Runs FinanceService against the shared DbFixture database and checks its money rules: a discount
 * needs a second person, a payment can't exceed the balance, a refund must be approved and paid
 * from a drawer that holds it, nothing posts into a locked month, and the trial balance balances.
 * Each test seeds its own users, patient, order and invoice so tests that share the fixture don't
 * collide. Every change passes back the Version of the latest object it read, and refusals are
 * checked by AuthException code.
 */
using Lab.Domain;
using Lab.Infrastructure;
using Lab.Infrastructure.Finance;
using Lab.Infrastructure.Licensing;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Lab.Server.Tests;

public class FinanceTests(DbFixture f) : IClassFixture<DbFixture>
{
    /// <summary>
    /// Builds the service on the given context, with the fixture clock unless a test supplies
    /// another, and the fixture's license for that same context.
    /// </summary>
    private FinanceService Service(LabDbContext db, Lab.Application.IClock? clock = null) => new(db, clock ?? f.Clock, f.License(db));

    // Two staff and a visit of one test at 5000, billed the way reception bills it.
    private async Task<(User A, User B, Invoice Invoice)> SeedAsync(LabDbContext db)
    {
        // Ten hex characters from a new Guid keep user names, patient numbers and order numbers
        // unique across tests that share one database.
        var id = Guid.NewGuid().ToString("N")[..10];
        User a = new("a" + id, "Anna", "x", false), b = new("b" + id, "Bahoz", "x", false);
        var patient = new Patient { PatientNo = "P" + id, FullName = "Test Patient", NameKey = "test patient", BirthDate = new(1990, 1, 1) };
        var order = new Order { OrderNo = id, PatientId = patient.Id, IdempotencyKey = Guid.NewGuid(), RequestHash = "h" };
        var test = StarterCatalog.Tests[0];
        var item = new OrderItem { OrderId = order.Id, TestId = StarterCatalog.TestId(test.Code), TestCode = test.Code, TestName = test.Name, DepartmentId = DepartmentCatalog.IdFor(test.Department), Price = 5000 };
        db.AddRange(a, b, patient, order, item);
        // The invoice is made from the order and its one 5000 item before anything is saved, and
        // the single SaveChanges below stores it together with the added rows.
        var invoice = await Billing.SyncAsync(db, f.Clock.UtcNow, a.Id, order, [item], default);
        await db.SaveChangesAsync();
        return (a, b, invoice);
    }

    /// <summary>
    /// Passes only when the action throws AuthException carrying this exact code; any other
    /// exception type fails ThrowsAsync.
    /// </summary>
    private static async Task Refused(string code, Func<Task> act) =>
        Assert.Equal(code, (await Assert.ThrowsAsync<AuthException>(act)).Code);

    [Fact]
    public async Task A_discount_needs_a_second_person()
    {
        await using var db = f.Db();
        var (a, b, invoice) = await SeedAsync(db);
        var service = Service(db);
        // A discount of 1000 on the 5000 invoice, so the net checked at the end is 5000 − 1000 =
        // 4000.
        await service.AskDiscountAsync(a.Id, invoice.Id, new(1000, "staff family", invoice.Version), default);
        var request = await db.DiscountRequests.AsNoTracking().SingleAsync(d => d.InvoiceId == invoice.Id);
        // The person who asked is refused as decider, and the test then lets the other staff
        // member decide.
        await Refused("second_person_required", () => service.DecideDiscountAsync(a.Id, request.Id, new(true, null, request.Version), default));
        await service.DecideDiscountAsync(b.Id, request.Id, new(true, null, request.Version), default);
        Assert.Equal(4000, (await service.GetAsync(invoice.Id, default)).Net);
    }

    [Fact]
    public async Task A_payment_over_the_balance_is_refused()
    {
        await using var db = f.Db();
        var (a, _, invoice) = await SeedAsync(db);
        var service = Service(db);
        // A cash session with a zero opening amount is opened before any payment is taken.
        await service.OpenCashAsync(a.Id, new(0), default);
        // 5001 is one over the 5000 owed; the exact 5000 then leaves a balance of 0 on a one-line
        // receipt.
        await Refused("amount_more_than_owed", () => service.PayAsync(a.Id, invoice.Id, new(Guid.NewGuid(), 5001, invoice.Version), default));
        var receipt = await service.PayAsync(a.Id, invoice.Id, new(Guid.NewGuid(), 5000, invoice.Version), default);
        Assert.Equal((0m, 1), (receipt.BalanceAfter, receipt.Lines.Length));
    }

    [Fact]
    public async Task A_refund_is_paid_only_once_approved_and_from_a_drawer_that_holds_it()
    {
        await using var db = f.Db();
        var (a, b, invoice) = await SeedAsync(db);
        var service = Service(db);
        await service.OpenCashAsync(a.Id, new(0), default);
        await service.PayAsync(a.Id, invoice.Id, new(Guid.NewGuid(), 5000, invoice.Version), default);
        // The invoice is read again so the refund request carries its current Version rather than
        // the one from seeding.
        var asked = await service.AskRefundAsync(a.Id, invoice.Id, new(2000, "test not done", (await service.GetAsync(invoice.Id, default)).Version), default);
        var refund = Assert.Single(asked.Refunds);
        await Refused("refund_not_approved", () => service.PayRefundAsync(refund.Id, a.Id, refund.Version, default));
        var approved = await service.DecideRefundAsync(b.Id, refund.Id, new(true, null, refund.Version), default);
        // B's drawer holds only its opening 1000, so the 2000 refund is refused from it.
        await service.OpenCashAsync(b.Id, new(1000), default);
        await Refused("cash_not_enough", () => service.PayRefundAsync(refund.Id, b.Id, approved.Version, default));
        // A's drawer took the 5000 payment, so after paying the 2000 refund it expects 5000 − 2000
        // = 3000.
        var paid = await service.PayRefundAsync(refund.Id, a.Id, approved.Version, default);
        Assert.Equal("paid", paid.Status);
        Assert.Equal(3000, (await service.CurrentCashAsync(a.Id, default)).Session!.ExpectedNow);
    }

    [Fact]
    public async Task Nothing_posts_into_a_locked_month()
    {
        await using var db = f.Db();
        var (a, _, _) = await SeedAsync(db);
        // The month before the current day as LabCalendar reckons it from the fixture clock.
        var month = LabCalendar.Day(f.Clock.UtcNow).AddMonths(-1);
        await Service(db).LockPeriodAsync(a.Id, new(month.Year, month.Month), default);
        var category = await Service(db).SaveCategoryAsync(a.Id, null, new("Rent " + a.Id), default);
        // A service whose clock reads noon on the first day of the locked month, so the expense
        // falls inside it.
        var then = Service(db, new TestClock { UtcNow = LabCalendar.Start(month).AddHours(12) });
        await Refused("period_locked", () => then.RecordExpenseAsync(new(category.Id, 100, ExpenseSource.Bank, null), a.Id, default));
    }

    [Fact]
    public async Task The_summary_trial_balance_balances()
    {
        await using var db = f.Db();
        var (a, _, invoice) = await SeedAsync(db);
        var service = Service(db);
        await service.OpenCashAsync(a.Id, new(0), default);
        // A part payment of 3000 of the 5000, leaving a balance on the invoice.
        await service.PayAsync(a.Id, invoice.Id, new(Guid.NewGuid(), 3000, invoice.Version), default);
        var category = await service.SaveCategoryAsync(a.Id, null, new("Supplies " + a.Id), default);
        var expense = await service.RecordExpenseAsync(new(category.Id, 1000, ExpenseSource.Cash, null), a.Id, default);
        Assert.Contains(await service.ExpensesAsync(null, null, default), e => e.Id == expense.Id);
        var summary = await service.SummaryAsync(null, null, default);
        Assert.True(summary.Balanced);
        // The 1000 cash expense appears as a 1000 debit on the expenses account.
        Assert.Equal(1000, summary.TrialBalance.Single(x => x.Code == AccountCodes.Expenses).Debit);
    }
}
