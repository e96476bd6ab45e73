using System.Data;
using System.Security.Cryptography;
using Lab.Application.Finance;
using Microsoft.EntityFrameworkCore;
using Lab.Infrastructure.Security;
using Lab.Domain;
using ZXing;

namespace Lab.Infrastructure.Finance;

public sealed partial class FinanceService
{
    public async Task<ReceiptDto> ReceiptAsync(Guid paymentId, CancellationToken ct)
    {
        Payment? payment = await db.Payments.AsNoTracking().SingleOrDefaultAsync(p => p.Id == paymentId, ct)
            ?? throw new Lab.Infrastructure.Security.AuthException("finance_request_not_found", 404);
        Invoice invoice = await db.Invoices.AsNoTracking().Include(i => i.Lines).SingleAsync(i => i.Id == payment.InvoiceId, ct);
        var patient = await db.Patients.AsNoTracking().Where(p => p.Id == invoice.PatientId).Select(p => new { p.PatientNo, p.FullName }).SingleAsync(ct);
        string receivedBy = await db.Users.AsNoTracking().Where(u => u.Id == payment.ReceivedBy).Select(u => u.DisplayName).SingleAsync(ct);
        // The count is zero when no prints are recorded for this payment.
        int printCount = await db.ReceiptPrints.CountAsync(p => p.PaymentId == paymentId, ct);
        var departments = await this.DepartmentCodesAsync(ct);
        // Only active lines print, in creation order with test code as a tiebreak; the department
        // is empty when not found in the code lookup.
        InvoiceLineDto[] lines = invoice.Lines.Where(l => l.Status == "active")
            .OrderBy(l => l.CreatedAt).ThenBy(l => l.TestCode)
            .Select(l => ToDto(l, departments)).ToArray();
        return new ReceiptDto(payment.Id, payment.ReceiptNo, payment.CreatedAt, invoice.InvoiceNo, patient.PatientNo, patient.FullName, lines, invoice.Gross, invoice.Discount, invoice.Net, payment.Amount, payment.BalanceAfter, receivedBy, printCount);
    }

    public async Task<ExpenseDto> RecordExpenseAsync(RecordExpenseRequest r, Guid actor, CancellationToken ct)
    {
        await license.EnsureCanRecordAsync(ct);
        if (!Lab.Domain.Money.IsAmount(r.Amount)) throw new Lab.Infrastructure.Security.AuthException("amount_invalid", 400);
        if (!Lab.Domain.ExpenseSource.All.Contains(r.Source ?? "")) throw new Lab.Infrastructure.Security.AuthException("expense_source_invalid", 400);
        string note = Text(r.Note, 300);
        ExpenseCategory category = await db.ExpenseCategories.AsNoTracking().SingleOrDefaultAsync(c => c.Id == r.CategoryId, ct) ?? throw new Lab.Infrastructure.Security.AuthException("category_not_found", 404);
        if (!category.IsActive) throw new Lab.Infrastructure.Security.AuthException("category_inactive", 400);
        Expense expense = await RecordExpenseAsync(r, actor, category, note, ct);
#if false // a second numbering and transaction for the same expense; the core in FinanceService.CashOut posts its journal and cash movement
        // The execution strategy wraps the whole transaction, so a retry reruns the count, insert
        // and audit together rather than resuming partway.
        Expense expense = await this.db.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
        {
            await using LabDb tx = await this.db.TxAsync(IsolationLevel.Serializable, ct);
            // The sequence counts every stored expense, not just today's: with 41 rows already
            // present the new number ends in "-42"; only the date prefix changes daily.
            // Serializable isolation makes concurrent recorders see a consistent count.
            int n = await tx.Expenses.CountAsync(ct) + 1;
            Expense e = new()
            {
                ExpenseNo = "EXP-" + DateTimeOffset.UtcNow.ToString("yyyyMMdd") + "-" + n,
                Day = localDay(DateTimeOffset.UtcNow),
                CategoryId = r.CategoryId,
                Amount = r.Amount,
                Source = r.Source!,
                Note = note,
                RecordedBy = actor
            };
            tx.Expenses.Add(e);
            // The audit row goes through the same transactional context before saving, so it
            // commits or rolls back with the expense.
            await this.audits.WriteAsync(tx, actor, "finance", "expense.record", "expense", e.Id, "success", null, new { e.Amount, e.Source, category.Code }, ct);
            await tx.SaveChangesAsync(ct);
            await tx.CommitAsync(ct);
            return e;
        });
#endif
        string recordedBy = await db.Users.AsNoTracking().Where(u => u.Id == actor).Select(u => u.DisplayName).SingleAsync(ct);
        return new ExpenseDto(expense.Id, expense.ExpenseNo, expense.Day, category.Name, expense.Amount, expense.Source, expense.Note, recordedBy, expense.CreatedAt);
    }
}
