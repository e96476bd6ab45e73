/*
 * Drives the finance endpoints through ApiFixture's test server, using an admin client plus
 * cashier and accountant clients. BillAsync is the common start: it registers a patient and orders
 * fasting glucose. It then finds the invoice that order created by the order number and can price
 * its single line. Every change sends the version read last, so tests refetch the invoice or reuse
 * the returned DTO before the next step. Tuples let one assertion check several fields together.
 */
using System.Net;
using System.Net.Http.Json;
using Lab.Application;
using Lab.Application.Finance;
using Lab.Application.Orders;
using Lab.Application.Patients;
using Lab.Domain;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

using static Lab.Server.Tests.Http;

namespace Lab.Server.Tests;

/// <summary>Finance jobs, through the hosted server as the desktop calls it.</summary>
public class FinanceJobsTests(ApiFixture api) : IClassFixture<ApiFixture>
{
    /// <summary>
    /// The lab calendar day when the class loads, used for the date filters and the expected
    /// expense number.
    /// </summary>
    private static readonly DateOnly Today = LabCalendar.Day(DateTimeOffset.UtcNow);

    /// <summary>A new patient's order for fasting glucose and its invoice, priced when a price is given.</summary>
    private static async Task<InvoiceDto> BillAsync(HttpClient admin, decimal? price)
    {
        // The patient is given an age of 30 with unit "y" instead of a birth date, under a random
        // six-character name.
        var patient = await Ok<PatientDto>(admin.PostAsJsonAsync("/api/patients", new SavePatientRequest(
            "Patient " + Guid.NewGuid().ToString("N")[..6], null, 30, "y", Sex.Male, null, null, null, true)));
        var order = await Ok<OrderDto>(admin.PostAsJsonAsync("/api/orders", new CreateOrderRequest(Guid.NewGuid(), patient.Id, null,
            OrderPriority.Routine, null, [StarterCatalog.TestId("CHEM-GLU-F")], [])));
        // Creating the order made its invoice; searching by the order number must find exactly one
        // row.
        var row = Assert.Single((await admin.GetFromJsonAsync<InvoiceRowDto[]>("/api/finance/invoices?q=" + order.OrderNo))!);
        var invoice = (await admin.GetFromJsonAsync<InvoiceDto>($"/api/finance/invoices/{row.Id}"))!;
        // The full invoice is fetched because pricing needs a line id and the version; with no
        // price, the unpriced invoice is returned as is.
        return price is { } p ? await Ok<InvoiceDto>(PriceAsync(admin, invoice, p)) : invoice;
    }

    /// <summary>
    /// Always prices the first line, which is the only one on a single-test order.
    /// </summary>
    private static Task<HttpResponseMessage> PriceAsync(HttpClient c, InvoiceDto i, decimal price) =>
        c.PutAsJsonAsync($"/api/finance/invoices/{i.Id}/lines/{i.Lines[0].Id}/price", new SetLinePriceRequest(price, "price list", i.Version));

    private static async Task<InvoiceDto> InvoiceAsync(HttpClient c, Guid id) =>
        (await c.GetFromJsonAsync<InvoiceDto>($"/api/finance/invoices/{id}"))!;

    /// <summary>
    /// A new idempotency key for each payment, so two calls never count as one.
    /// </summary>
    private static Task<HttpResponseMessage> PayAsync(HttpClient c, InvoiceDto i, decimal amount) =>
        c.PostAsJsonAsync($"/api/finance/invoices/{i.Id}/payments", new PayRequest(Guid.NewGuid(), amount, i.Version));

    [Fact]
    public async Task An_order_makes_an_unpriced_invoice_that_is_found_and_priced()
    {
        using var admin = await api.AdminAsync();
        var invoice = await BillAsync(admin, null);
        // A new order's line starts without a price, and the invoice is flagged as having one.
        Assert.True(invoice.HasUnpriced);
        Assert.Null(Assert.Single(invoice.Lines).Price);
        // Fils could never be paid off: payments are whole amounts.
        await Refused(HttpStatusCode.BadRequest, "price_invalid", PriceAsync(admin, invoice, 7500.50m));
        var priced = await Ok<InvoiceDto>(PriceAsync(admin, invoice, 5000));
        // Gross rises by exactly the price, the balance equals 5000 because nothing is paid, and
        // no unpriced line is left.
        Assert.Equal((invoice.Gross + 5000, 5000m, false), (priced.Gross, priced.Balance, priced.HasUnpriced));
        // A line that already has a price cannot be priced again, even with the newer version.
        await Refused(HttpStatusCode.Conflict, "invoice_line_priced", PriceAsync(admin, priced, 6000));
        var owing = (await admin.GetFromJsonAsync<InvoiceRowDto[]>("/api/finance/invoices?owing=true"))!;
        // The owing filter lists this invoice with its 5000 balance.
        Assert.Equal(5000m, Assert.Single(owing, r => r.Id == invoice.Id).Balance);
    }

    [Fact]
    public async Task A_discount_is_asked_and_a_second_person_approves_it()
    {
        using var admin = await api.AdminAsync();
        using var accountant = await api.UserAsync("acct44", "accountant");
        var invoice = await BillAsync(admin, 5000);
        // The admin asks for 1000 off; the returned invoice carries the new version used by the
        // next request.
        var asked = await Ok<InvoiceDto>(admin.PostAsJsonAsync($"/api/finance/invoices/{invoice.Id}/discounts", new AskDiscountRequest(1000, "staff", invoice.Version)));
        // Only one discount may be pending on an invoice at a time.
        await Refused(HttpStatusCode.Conflict, "discount_pending", admin.PostAsJsonAsync($"/api/finance/invoices/{invoice.Id}/discounts", new AskDiscountRequest(500, "staff", asked.Version)));
        var pending = Assert.Single((await accountant.GetFromJsonAsync<DiscountDto[]>("/api/finance/discounts?status=pending"))!, d => d.InvoiceNo == invoice.InvoiceNo);
        // The user who asked cannot decide their own discount.
        await Refused(HttpStatusCode.Forbidden, "second_person_required", admin.PostAsJsonAsync($"/api/finance/discounts/{pending.Id}/decide", new DecideRequest(true, null, pending.Version)));
        var decided = await Ok<DiscountDto>(accountant.PostAsJsonAsync($"/api/finance/discounts/{pending.Id}/decide", new DecideRequest(true, null, pending.Version)));
        Assert.Equal(("approved", 1000m), (decided.Status, decided.Amount));
        var after = await InvoiceAsync(admin, invoice.Id);
        // Approval applies the discount: net is 5000 − 1000 = 4000, and with nothing paid the
        // balance is the same 4000.
        Assert.Equal((1000m, 4000m, 4000m), (after.Discount, after.Net, after.Balance));
    }

    [Fact]
    public async Task A_payment_from_an_open_drawer_gives_a_receipt_and_counts_prints()
    {
        using var admin = await api.AdminAsync();
        using var cashier = await api.UserAsync("cash45", "cashier");
        var invoice = await BillAsync(admin, 5000);
        // A payment is refused while no cash drawer is open.
        await Refused(HttpStatusCode.Conflict, "cash_not_open", PayAsync(cashier, invoice, 3000));
        await Ok<CashSessionDto>(cashier.PostAsJsonAsync("/api/finance/cash/open", new OpenCashRequest(0)));
        // 6000 is more than the 5000 owed.
        await Refused(HttpStatusCode.BadRequest, "amount_more_than_owed", PayAsync(cashier, invoice, 6000));
        // The version from billing still holds because the refused attempts changed nothing.
        var receipt = await Ok<ReceiptDto>(PayAsync(cashier, invoice, 3000));
        Assert.StartsWith("R", receipt.ReceiptNo);
        // 5000 − 3000 leaves 2000 owed after this receipt.
        Assert.Equal((3000m, 2000m), (receipt.Amount, receipt.BalanceAfter));
        Assert.Equal(receipt.ReceiptNo, (await cashier.GetFromJsonAsync<ReceiptDto>($"/api/finance/payments/{receipt.PaymentId}/receipt"))!.ReceiptNo);
        // Each print call returns the running print count, so the first gives 1 and the second
        // gives 2.
        Assert.Equal(1, await Ok<int>(cashier.PostAsync($"/api/finance/payments/{receipt.PaymentId}/printed", null)));
        Assert.Equal(2, await Ok<int>(cashier.PostAsync($"/api/finance/payments/{receipt.PaymentId}/printed", null)));
        Assert.Equal(2000m, (await InvoiceAsync(cashier, invoice.Id)).Balance);
        // The drawer opened at 0, so its received total is just this 3000.
        Assert.Equal(3000m, (await cashier.GetFromJsonAsync<CashStateDto>("/api/finance/cash/current"))!.Session!.Received);
    }

    [Fact]
    public async Task A_refund_is_asked_approved_by_another_and_paid_out()
    {
        using var admin = await api.AdminAsync();
        using var cashier = await api.UserAsync("cash46", "cashier");
        using var accountant = await api.UserAsync("acct46", "accountant");
        var invoice = await BillAsync(admin, 5000);
        await Ok<CashSessionDto>(cashier.PostAsJsonAsync("/api/finance/cash/open", new OpenCashRequest(0)));
        // The invoice is paid in full, so the balance is 0 before any refund.
        await Ok<ReceiptDto>(PayAsync(cashier, invoice, 5000));
        // Refetched for the version after the payment, which the refund request must send.
        invoice = await InvoiceAsync(cashier, invoice.Id);
        // 6000 is more than the 5000 paid.
        await Refused(HttpStatusCode.BadRequest, "refund_too_large", admin.PostAsJsonAsync($"/api/finance/invoices/{invoice.Id}/refunds", new AskRefundRequest(6000, "test cancelled", invoice.Version)));
        await Ok<InvoiceDto>(admin.PostAsJsonAsync($"/api/finance/invoices/{invoice.Id}/refunds", new AskRefundRequest(1000, "test cancelled", invoice.Version)));
        var refund = Assert.Single((await cashier.GetFromJsonAsync<RefundDto[]>("/api/finance/refunds?status=pending"))!, x => x.InvoiceNo == invoice.InvoiceNo);
        // A pending refund cannot be paid out; this endpoint takes the version in the query
        // string.
        await Refused(HttpStatusCode.Conflict, "refund_not_approved", cashier.PostAsync($"/api/finance/refunds/{refund.Id}/pay?version={refund.Version}", null));
        // The user who asked cannot approve their own refund.
        await Refused(HttpStatusCode.Forbidden, "second_person_required", admin.PostAsJsonAsync($"/api/finance/refunds/{refund.Id}/decide", new DecideRequest(true, null, refund.Version)));
        var approved = await Ok<RefundDto>(accountant.PostAsJsonAsync($"/api/finance/refunds/{refund.Id}/decide", new DecideRequest(true, null, refund.Version)));
        // Paying out uses the version returned by the approval.
        var paid = await Ok<RefundDto>(cashier.PostAsync($"/api/finance/refunds/{refund.Id}/pay?version={approved.Version}", null));
        Assert.Equal("paid", paid.Status);
        Assert.StartsWith("B", paid.VoucherNo);
        var after = await InvoiceAsync(cashier, invoice.Id);
        // Refunding 1000 makes 1000 owed again: 5000 net − 5000 paid + 1000 refunded.
        Assert.Equal((1000m, 1000m), (after.Refunded, after.Balance));
        // Expected cash is 0 opening + 5000 received − 1000 paid out = 4000.
        Assert.Equal(4000m, (await cashier.GetFromJsonAsync<CashStateDto>("/api/finance/cash/current"))!.Session!.ExpectedNow);
    }

    [Fact]
    public async Task The_drawer_is_opened_closed_with_a_count_and_listed()
    {
        using var admin = await api.AdminAsync();
        using var cashier = await api.UserAsync("cash47", "cashier");
        // Closing is refused when no drawer is open.
        await Refused(HttpStatusCode.Conflict, "cash_not_open", cashier.PostAsJsonAsync("/api/finance/cash/close", new CloseCashRequest(0, null, 0)));
        var opened = await Ok<CashSessionDto>(cashier.PostAsJsonAsync("/api/finance/cash/open", new OpenCashRequest(500)));
        // A second open is refused while one is still open.
        await Refused(HttpStatusCode.Conflict, "cash_already_open", cashier.PostAsJsonAsync("/api/finance/cash/open", new OpenCashRequest(0)));
        // Expected cash starts at the opening 500.
        Assert.Equal(500m, (await cashier.GetFromJsonAsync<CashStateDto>("/api/finance/cash/current"))!.Session!.ExpectedNow);
        // Counting 400 against the 500 expected leaves a difference, which needs a note.
        await Refused(HttpStatusCode.BadRequest, "note_required", cashier.PostAsJsonAsync("/api/finance/cash/close", new CloseCashRequest(400, null, opened.Version)));
        // The count matches the expected cash, so the drawer closes with no note and a difference
        // of 0.
        var closed = await Ok<CashSessionDto>(cashier.PostAsJsonAsync("/api/finance/cash/close", new CloseCashRequest(500, null, opened.Version)));
        Assert.Equal(("closed", 0m), (closed.Status, closed.Difference));
        // After closing there is no current session.
        Assert.Null((await cashier.GetFromJsonAsync<CashStateDto>("/api/finance/cash/current"))!.Session);
        // Sessions are listed for a from–to day range, here today to today.
        var sessions = (await admin.GetFromJsonAsync<CashSessionDto[]>($"/api/finance/cash/sessions?from={Today:yyyy-MM-dd}&to={Today:yyyy-MM-dd}"))!;
        var listed = Assert.Single(sessions, s => s.Id == opened.Id);
        Assert.Equal((500m, (decimal?)500m), (listed.OpeningBalance, listed.Counted));
    }

    [Fact]
    public async Task An_expense_is_recorded_under_a_new_category()
    {
        using var admin = await api.AdminAsync();
        var category = await Ok<ExpenseCategoryDto>(admin.PostAsJsonAsync("/api/finance/expense-categories", new SaveExpenseCategoryRequest("Electricity")));
        // The same name in other letter case counts as taken.
        await Refused(HttpStatusCode.Conflict, "category_name_taken", admin.PostAsJsonAsync("/api/finance/expense-categories", new SaveExpenseCategoryRequest("ELECTRICITY")));
        Assert.Contains(category, (await admin.GetFromJsonAsync<ExpenseCategoryDto[]>("/api/finance/expense-categories"))!);
        // "card" is not an accepted source, while "bank" is.
        await Refused(HttpStatusCode.BadRequest, "expense_source_invalid", admin.PostAsJsonAsync("/api/finance/expenses", new RecordExpenseRequest(category.Id, 25000, "card", "May")));
        var expense = await Ok<ExpenseDto>(admin.PostAsJsonAsync("/api/finance/expenses", new RecordExpenseRequest(category.Id, 25000, "bank", "May")));
        // Expense numbers begin with E followed by the day as yyMMdd.
        Assert.StartsWith("E" + Today.ToString("yyMMdd"), expense.ExpenseNo);
        Assert.Equal(("Electricity", 25000m), (expense.Category, expense.Amount));
        var listed = (await admin.GetFromJsonAsync<ExpenseDto[]>("/api/finance/expenses"))!;
        Assert.Equal(expense.ExpenseNo, Assert.Single(listed, e => e.Id == expense.Id).ExpenseNo);
    }

    [Fact]
    public async Task The_reports_carry_a_charge_and_a_payment()
    {
        using var admin = await api.AdminAsync();
        var day = $"from={Today:yyyy-MM-dd}&to={Today:yyyy-MM-dd}";
        // Taken before billing because other tests in the class also post today, so only the
        // differences are compared.
        var before = (await admin.GetFromJsonAsync<FinanceSummaryDto>("/api/finance/reports/summary?" + day))!;
        var invoice = await BillAsync(admin, 5000);
        // The admin opens its own drawer so that it can take the payment.
        await Ok<CashSessionDto>(admin.PostAsJsonAsync("/api/finance/cash/open", new OpenCashRequest(0)));
        var receipt = await Ok<ReceiptDto>(PayAsync(admin, invoice, 2000));
        var after = (await admin.GetFromJsonAsync<FinanceSummaryDto>("/api/finance/reports/summary?" + day))!;
        // Charged rises by 5000 and cash in by 2000, and outstanding rises by 5000 − 2000 = 3000,
        // with the books still balanced.
        Assert.Equal((5000m, 2000m, 3000m, true), (after.Charged - before.Charged, after.CashIn - before.CashIn, after.Outstanding - before.Outstanding, after.Balanced));
        var owed = (await admin.GetFromJsonAsync<OutstandingDto[]>("/api/finance/reports/outstanding"))!;
        Assert.Equal(3000m, Assert.Single(owed, o => o.Id == invoice.Id).Balance);
        var journal = (await admin.GetFromJsonAsync<JournalEntryDto[]>("/api/finance/journal?" + day))!;
        // The payment's journal entry carries the receipt number as its reference.
        var entry = Assert.Single(journal, e => e.Reference == receipt.ReceiptNo);
        // That entry debits account 1000 with the 2000 paid.
        Assert.Equal(2000m, Assert.Single(entry.Lines, l => l.AccountCode == "1000").Debit);
        // A range that ends before it starts is refused.
        await Refused(HttpStatusCode.BadRequest, "date_range_invalid", admin.GetAsync($"/api/finance/reports/summary?from={Today:yyyy-MM-dd}&to={Today.AddDays(-1):yyyy-MM-dd}"));
    }

    [Fact]
    public async Task A_finished_month_is_locked_and_refuses_postings()
    {
        using var admin = await api.AdminAsync();
        var invoice = await BillAsync(admin, null);
        // First day of last month: on the 17th, AddDays(1 − 17) gives the 1st, and AddMonths(-1)
        // steps back one month.
        var last = Today.AddDays(1 - Today.Day).AddMonths(-1);
        // The current month has not ended, so it cannot be locked.
        await Refused(HttpStatusCode.BadRequest, "period_not_finished", admin.PostAsJsonAsync("/api/finance/periods/lock", new LockPeriodRequest(Today.Year, Today.Month)));
        var locked = await Ok<PeriodLockDto>(admin.PostAsJsonAsync("/api/finance/periods/lock", new LockPeriodRequest(last.Year, last.Month)));
        Assert.Equal(last, locked.Month);
        // Locking the same month twice is refused.
        await Refused(HttpStatusCode.Conflict, "period_already_locked", admin.PostAsJsonAsync("/api/finance/periods/lock", new LockPeriodRequest(last.Year, last.Month)));
        Assert.Contains(locked.Month, (await admin.GetFromJsonAsync<PeriodLockDto[]>("/api/finance/periods"))!.Select(p => p.Month));
        // The same server with its clock in the locked month: pricing would post into it.
        using var past = api.WithWebHostBuilder(b => b.ConfigureTestServices(s =>
            s.AddSingleton<IClock>(new TestClock { UtcNow = LabCalendar.Start(last.AddDays(14)) })));
        using var client = past.CreateClient();
        // The second host has no login of its own, so it reuses the admin client's authorization
        // header.
        client.DefaultRequestHeaders.Authorization = admin.DefaultRequestHeaders.Authorization;
        // The invoice was made this month, but with the clock on the 15th of the locked month,
        // pricing is refused as a locked-period posting.
        await Refused(HttpStatusCode.Conflict, "period_locked", PriceAsync(client, invoice, 5000));
    }
}
