/*
 * Immutable records carry finance data in and out: requests to open and close cash, save expense
 * categories and record expenses, plus read-side shapes for categories, expenses and daily totals.
 */
using System;

namespace Lab.Application.Finance;

public sealed record OpenCashRequest(decimal OpeningBalance);
public sealed record CloseCashRequest(decimal Counted, string? Note, uint Version);

public sealed record ExpenseCategoryDto(Guid Id, string Name, bool IsActive, uint Version);
/// <summary>
/// Callers may omit IsActive and Version, which then default to true and 0.
/// </summary>
public sealed record SaveExpenseCategoryRequest(string Name, bool IsActive = true, uint Version = 0);

public sealed record ExpenseDto(Guid Id, string ExpenseNo, DateOnly Day, string Category, decimal Amount,
                                string? Source, string? Note, string RecordedBy, DateTimeOffset At);
public sealed record RecordExpenseRequest(Guid CategoryId, decimal Amount, string? Source, string? Note);

public sealed record FinanceDayDto(DateOnly Day, decimal Revenue, decimal CashIn, decimal Refunds, decimal Expenses);
