using Lab.Application;
using Lab.Application.Finance;
using Lab.Domain;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Finance;

public sealed partial class FinanceService
{
	public async Task<FinanceSummaryDto> SummaryAsync(DateOnly? from, DateOnly? to, CancellationToken ct)
	{
		var (first, last) = Days(from, to);

		// 1. **One query**: every journal line in the window as a flat row
		//    the figures below can read.
		var rows = await (from l in db.JournalLines.AsNoTracking()
		join e in db.JournalEntries on l.EntryId equals e.Id
		where e.Day >= first && e.Day <= last
		select new
		{
			Day = e.Day,
			Kind = e.Kind,
			AccountCode = l.AccountCode,
			Debit = l.Debit,
			Credit = l.Credit,
			DepartmentId = l.DepartmentId
		}).ToListAsync(ct);

		// 2. The bank: cash is only the 1000 lines.
		const string cash = AccountCodes.Cash;
		const string revenueCode = AccountCodes.TestRevenue;
		const string discountsAllowedCode = AccountCodes.Discounts;

		decimal charged = (from x in rows
				where x.AccountCode == revenueCode
				select x.Credit).Sum();
		decimal cancelled = (from x in rows
				where x.AccountCode == revenueCode
				select x.Debit).Sum();
		decimal discounts = (from x in rows
				where x.AccountCode == discountsAllowedCode
				select x.Debit - x.Credit).Sum();
		// For example, 1,000 credited and 100 debited to revenue, with 50 of discounts, gives 850.
		decimal revenue = (charged - cancelled) - discounts;

		decimal payments = (from x in rows
				where x.AccountCode == cash && x.Kind == "payment"
				select x.Debit).Sum();
		decimal refundsPaid = (from x in rows
				where x.AccountCode == cash && x.Kind == "refund"
				select x.Credit).Sum();

		decimal expenses = (from x in rows
				where IsExpense(x.AccountCode)
				select x.Debit - x.Credit).Sum();
		decimal cashOverShort = (from x in rows
				where x.AccountCode == AccountCodes.CashOverShort
				select x.Debit - x.Credit).Sum();

		// Only days that have lines appear. Each day's revenue is net of refunds and discounts,
		// like the totals.
		var days = (from g in rows.GroupBy(x => x.Day)
				orderby g.Key
				select g).Select(g => new FinanceDayDto(g.Key, (from x in g
					where x.AccountCode == revenueCode
					select x.Credit - x.Debit).Sum() - (from x in g
					where x.AccountCode == discountsAllowedCode
					select x.Debit - x.Credit).Sum(), (from x in g
					where x.AccountCode == cash && x.Kind == "payment"
					select x.Debit).Sum(), (from x in g
					where x.AccountCode == cash && x.Kind == "refund"
					select x.Credit).Sum(), (from x in g
					where IsExpense(x.AccountCode)
					select x.Debit - x.Credit).Sum())).ToArray();

		// 3. Revenue per department: what the revenue account took in, net
		//    of refunds, largest first.
		var codes = await DepartmentCodesAsync(ct);

		// Lines without a department group under a null key with an empty code. A department
		// missing from the codes map takes Normalize(null).
		var departments = (from x in rows
					where x.AccountCode == revenueCode
					group x by x.DepartmentId).Select(g => new DepartmentRevenueDto(g.Key is Guid id ? (codes.GetValueOrDefault(id) ?? Lab.Domain.DepartmentCodes.Normalize(null)) : string.Empty, g.Sum(x => x.Credit - x.Debit)))
			.OrderByDescending(d => d.Revenue)
			.ToArray();

		// 4. Tests taken in the window, counted from active, priced invoice
		//    lines by when they were created.
		var (start, end) = (Lab.Domain.LabCalendar.Start(first), Lab.Domain.LabCalendar.Start(last.AddDays(1)));
		// The window is half-open, ending at the start of the day after the last, so lines created
		// on the last day still count. Lines without a price are left out.
		var testTotals = await db.InvoiceLines.AsNoTracking().Where(l => l.Status == "active" && l.Price != null && l.CreatedAt >= start && l.CreatedAt < end).GroupBy(l => new { l.TestCode, l.TestName }).Select(g => new
			{
				TestCode = g.Key.TestCode,
				TestName = g.Key.TestName,
				Count = g.Count(),
				Amount = g.Sum(l => l.Price ?? 0m)
			})
			.ToListAsync(ct);
		var tests = (from i in testTotals
				orderby i.Amount descending, i.TestCode
				select new TestRevenueDto(i.TestCode, i.TestName, i.Count, i.Amount)).ToArray();

		// 5. The trial balance to date: every line the books hold up to the
		//    end of the window, summed per account.
		var balances = await (from l in db.JournalLines.AsNoTracking()
		join e in db.JournalEntries on l.EntryId equals e.Id
		where e.Day <= last
		group l by l.AccountCode).Select(g => new
			{
				Code = g.Key,
				Debit = g.Sum(x => x.Debit),
				Credit = g.Sum(x => x.Credit)
			})
			.ToListAsync(ct);

		// 6. The chart paired with those sums, in code order — the sheet reads
		//    the chart, not the ledger's rows, so an account with nothing on it
		//    still gets its zero line.
		var accounts = await db.Accounts.AsNoTracking().OrderBy(a => a.Code).ToListAsync(ct);
		var accountBalances = accounts.Select(a =>
		{
			// A code with lines but no chart entry is absent from the sheet and from the balance
			// check.
			var b = balances.FirstOrDefault(x => x.Code == a.Code);
			return new AccountBalanceDto(a.Code, a.Category, a.NameEn, a.NameKu, a.NameAr, b?.Debit ?? 0m, b?.Credit ?? 0m);
		}).ToArray();

		// 7. What is owed: the open balance of each invoice, left out where
		//    it is settled.
		var totals = await (from i in db.Invoices.AsNoTracking()
		select i.Gross - i.Discount - i.Paid + i.Refunded).Where(b => b != 0m).ToListAsync(ct);

		// Cash over/short on 5900 is summed as debit minus credit, so it is negated for the summary and
		// subtracted from the net result. Owed sums the positive invoice balances; credit negates
		// the sum of the negative ones, so both read positive. Invoices are taken regardless of
		// the window. The last flag holds only when the sheet's debits equal its credits.
		return new FinanceSummaryDto(first, last, charged, cancelled, discounts, revenue, payments, refundsPaid, expenses, 0m - cashOverShort, revenue - expenses - cashOverShort, totals.Where(b => b > 0m).Sum(), 0m - totals.Where(b => b < 0m).Sum(), days, departments, tests, accountBalances, accountBalances.Sum(a => a.Debit) == accountBalances.Sum(a => a.Credit));
	}
}
