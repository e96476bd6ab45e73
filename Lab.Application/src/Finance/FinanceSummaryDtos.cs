using Lab.Domain;

namespace Lab.Application.Finance;

/// <summary>One line of the per-department revenue table.</summary>
public sealed record DepartmentRevenueDto(string DepartmentCode, decimal Revenue);

/// <summary>One line of the per-test revenue table: each test with its count and the amount it brings in.</summary>
public sealed record TestRevenueDto(string TestCode, string TestName, int Count, decimal Amount);

/// <summary>One account of the general ledger, with its debit or credit balance in the period.</summary>
public sealed record AccountBalanceDto(
    string Code, string Category,
    string NameEn, string NameKu, string NameAr,
    decimal Debit, decimal Credit);

/// <summary>
/// The finance summary for a date period: what was charged and collected, the refunds and
/// expenses out, the profit, and a trial balance with whether it balances.
/// </summary>
public sealed record FinanceSummaryDto(
    DateOnly From,
    DateOnly To,
    decimal Charged,
    decimal Cancelled,
    decimal Discounts,
    decimal Revenue,
    decimal CashIn,
    decimal RefundsOut,
    decimal Expenses,
    decimal CashOverShort,
    decimal Profit,
    decimal Outstanding,
    decimal Credits,
    FinanceDayDto[] Days,
    DepartmentRevenueDto[] Departments,
    TestRevenueDto[] Tests,
    AccountBalanceDto[] TrialBalance,
    bool Balanced);
