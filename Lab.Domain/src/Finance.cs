using System.Globalization;

namespace Lab.Domain;
/// The two rules every finance figure in this lab is checked against, so there is one of each. An amount is positive, whole, and under the cap; a count of money may also be zero. Whole because the currency has no fils in practice, and a money field that quietly holds 7,525.50 is how a till opens a difference nobody can name. The cap is far past any real figure.
public static class Money
{
    public const decimal Max = 1_000_000_000m;
    /// <summary>
    /// 7,525 passes. 7,525.50, zero and anything past Max fail, while Max itself passes.
    /// </summary>
    public static bool IsAmount(decimal value) => value is > 0 and <= Max && decimal.Truncate(value) == value;
    /// <summary>
    /// Zero is allowed for a count, such as an empty drawer counted at close.
    /// </summary>
    public static bool IsCount(decimal value) => value == 0 || IsAmount(value);
    // Whole dinars show without ".00"; a fil, where a converted rate produces one, shows as it is. The reports and the day close both owe the same settlement figure, and they must say it the same way.
    public static string Format(decimal value) => value.ToString(decimal.Truncate(value) == value ? "#,0" : "#,0.00", System.Globalization.CultureInfo.InvariantCulture);
}
/// The codes of the accounts the ledger writes to.
public static class AccountCodes
{
    /// <summary>
    /// Each constant has to match a code in All below, since the ledger writes lines under these
    /// strings.
    /// </summary>
    public const string Bank = "1010";
    public const string Cash = "1000";
    public const string Discounts = "4900";
    public const string Expenses = "5000";
    public const string CashOverShort = "5900";
    public const string Inventory = "1200";
    public const string Receivable = "1100";
    public const string TestRevenue = "4000";
    public const string StockLosses = "5150";
    public const string SuppliersPayable = "2000";
    public const string SuppliesUsed = "5100";
    /// The starter chart, each code with what it is called in the languages the books are read in.
    public static readonly IReadOnlyList<Seed> All =
    [
        // The assets, then the obligation, then what earned it and what the earning gave back. Supplies used and stock losses are the two shapes stock can leave in.
        new("1000", "asset", "Cash box", "قاسە", "الصندوق"),
        new("1010", "asset", "Bank and other payments", "بانک و پارەدانی تر", "المصرف ومدفوعات أخرى"),
        new("1100", "asset", "Patients owe (receivable)", "قەرزی نەخۆشەکان", "ذمم المرضى"),
        new("1200", "asset", "Laboratory stock", "کۆگای تاقیگە", "مخزون المختبر"),
        new("2000", "liability", "Owed to suppliers", "قەرزی دابینکەران", "ذمم الموردين"),
        new("4000", "revenue", "Test revenue", "داهاتی پشکنین", "إيرادات التحاليل"),
        new("4900", "contra_revenue", "Discounts given", "داشکاندن", "الخصومات الممنوحة"),
        new("5000", "expense", "Expenses", "خەرجییەکان", "المصروفات"),
        new("5100", "expense", "Supplies used", "کەرەستەی بەکارهاتوو", "المستلزمات المستهلكة"),
        new("5150", "expense", "Stock written off", "کەرەستەی فڕێدراو", "المخزون المشطوب"),
        new("5900", "expense", "Cash over / short", "زیادە و کەمی قاسە", "زيادة ونقص الصندوق"),
    ];
    /// <summary>
    /// Category takes one of the values used above: asset, liability, revenue, contra_revenue or
    /// expense.
    /// </summary>
    public sealed record Seed(string Code, string Category, string NameEn, string NameKu, string NameAr);
}
public sealed class Account
{
    public string Code { get; set; } = "";
    public string Category { get; set; } = "";
    public string NameEn { get; set; } = "";
    public string NameKu { get; set; } = "";
    public string NameAr { get; set; } = "";
}
public sealed class Invoice : Entity
{
    public string InvoiceNo { get; set; } = "";
    public Guid OrderId { get; set; }
    public Guid PatientId { get; set; }
    public decimal Gross { get; set; }
    public decimal Discount { get; set; }
    public decimal Paid { get; set; }
    // Money given back is kept apart from Paid and counted back in the balance, so a takings report can count what came in without also counting what went back out.
    public decimal Refunded { get; set; }
    public decimal Net => Gross - Discount;
    /// <summary>
    /// Gross 50,000, discount 5,000 and paid 45,000 give a balance of 0. A 10,000 refund raises it
    /// to 10,000, while Net stays 45,000.
    /// </summary>
    public decimal Balance => Gross - Discount - Paid + Refunded;
    public List<InvoiceLine> Lines { get; set; } = new();
}
public sealed class InvoiceLine : Entity
{
    public Guid InvoiceId { get; set; }
    public Guid OrderItemId { get; set; }
    public Guid DepartmentId { get; set; }
    public string TestCode { get; set; } = "";
    public string TestName { get; set; } = "";
    public decimal? Price { get; set; }
    public string Status { get; set; } = "active";
}
public sealed class DiscountRequest : Entity
{
    public Guid InvoiceId { get; set; }
    public decimal Amount { get; set; }
    public string Reason { get; set; } = "";
    public Guid RequestedBy { get; set; }
    public string Status { get; set; } = "pending";
    public Guid? DecidedBy { get; set; }
    public DateTimeOffset? DecidedAt { get; set; }
    public string? DecisionNote { get; set; }
}
public sealed class Payment : Entity
{
    public string ReceiptNo { get; set; } = "";
    public Guid InvoiceId { get; set; }
    public Guid CashSessionId { get; set; }
    public decimal Amount { get; set; }
    public decimal BalanceAfter { get; set; }
    public Guid ReceivedBy { get; set; }
    public Guid IdempotencyKey { get; set; }
    // Remembered so a retry can be told apart from a different payment that happens to carry the same key (ADR 0011): a key is only "the same attempt" when the bytes of the request match too.
    public string RequestHash { get; set; } = "";
}
public sealed class Refund : Entity
{
    // Assigned only when the refund is paid: the instant of payment is the one that puts the voucher inside the day the money moves.
    public string? VoucherNo { get; set; }
    public Guid InvoiceId { get; set; }
    public decimal Amount { get; set; }
    public string Reason { get; set; } = "";
    public Guid RequestedBy { get; set; }
    public string Status { get; set; } = "pending";
    public Guid? DecidedBy { get; set; }
    public DateTimeOffset? DecidedAt { get; set; }
    public string? DecisionNote { get; set; }
    // Set when the cashier actually hands the money over - the refund is not money out until then (ADR 0011).
    public Guid? PaidBy { get; set; }
    public DateTimeOffset? PaidAt { get; set; }
    public Guid? CashSessionId { get; set; }
}
public sealed class CashSession : Entity
{
    public Guid CashierId { get; set; }
    public decimal OpeningBalance { get; set; }
    public DateTimeOffset OpenedAt { get; set; }
    public DateTimeOffset? ClosedAt { get; set; }
    public decimal? Expected { get; set; }
    public decimal? Counted { get; set; }
    public string? CloseNote { get; set; }
    public string Status { get; set; } = "open";
}
public sealed class CashMovement
{
    /// <summary>
    /// This is not an Entity, so a movement has no Guid id, timestamps or Version, only its own
    /// time.
    /// </summary>
    public long Id { get; set; }
    public Guid CashSessionId { get; set; }
    public string Kind { get; set; } = "";
    public Guid SourceId { get; set; }
    public decimal Amount { get; set; }
    public DateTimeOffset At { get; set; }
}
/// What an expense is spent on. Soft-only by design: a category that was used stays (ADR 0012), because the expense - and the journal line behind it - keeps the name it was recorded under.
public sealed class ExpenseCategory : Entity
{
    public string Name { get; set; } = "";
    public bool IsActive { get; set; } = true;
}
/// Where an expense is paid from (ADR 0015): the cash box, or a bank transfer. Fixed here as well as in the column check, so an invalid source is a domain error before it is a constraint.
public static class ExpenseSource
{
    public const string Cash = "cash", Bank = "bank";
    /// <summary>
    /// Lookups are ordinal and case-sensitive, so "Cash" is not a valid source and only "cash" is.
    /// </summary>
    public static readonly IReadOnlySet<string> All = new HashSet<string> { Cash, Bank };
}
public sealed class Expense : Entity
{
    public Guid CategoryId { get; set; }
    public decimal Amount { get; set; }
    public string Source { get; set; } = ExpenseSource.Cash;
    // Set only for a cash expense - a bank payment moves no money out of the box, so there is no session to tie it to (ADR 0015).
    public Guid? CashSessionId { get; set; }
    public string? Note { get; set; }
    public Guid RecordedBy { get; set; }
    // The lab's day of the payment, assigned when it is recorded - the journal entry carries the same day so every figure asks one column (ADR 0012). A date, not an instant: the day a payment is made in is what the till and the day close agree on.
    public DateOnly Day { get; set; }
    public string ExpenseNo { get; set; } = "";
}
/// <summary>
/// This is not an Entity either, so the entry keeps its own day and time.
/// </summary>
public sealed class JournalEntry
{
    public long Id { get; set; }
    public string Kind { get; set; } = "";
    public string Reference { get; set; } = "";
    public DateOnly Day { get; set; }
    public DateTimeOffset At { get; set; }
    public Guid? CreatedBy { get; set; }
    public List<JournalLine> Lines { get; set; } = new();
}
public sealed class JournalLine
{
    public long Id { get; set; }
    public long EntryId { get; set; }
    public string AccountCode { get; set; } = "";
    public decimal Debit { get; set; }
    public decimal Credit { get; set; }
    public Guid? DepartmentId { get; set; }
}
/// A month the books are closed for (ADR 0012): the row is the lock. Accounting corrections in a locked month are refused; operational corrections are not - they go through their approval flows, which do not ask this table.
public sealed class FinancePeriodLock
{
    public DateOnly Month { get; set; }
    public Guid LockedBy { get; set; }
    public DateTimeOffset LockedAt { get; set; }
}
/// The latest number issued for one kind on one day (ADR 0012). PK (day, kind).
public sealed class FinanceDayCounter
{
    public DateOnly Day { get; set; }
    public string Kind { get; set; } = "";
    /// <summary>
    /// This is the latest count issued for this day and kind, and each day and kind starts its own
    /// count.
    /// </summary>
    public int Last { get; set; }
}
/// Every printing of a receipt, each to its own row (ADR 0012): the audit trail is the printed paper against the system, and a cashier who reprints a receipt must not be able to hide it.
public sealed class ReceiptPrint
{
    public long Id { get; set; }
    public Guid PaymentId { get; set; }
    public Guid By { get; set; }
    public DateTimeOffset At { get; set; }
}
/// How a finance number is written on paper and on screen: a one-letter kind, the lab's day and a running count.
public static class FinanceNumber
{
    /// <summary>
    /// The letters must stay distinct, because the day and count alone repeat across kinds.
    /// </summary>
    public const string Receipt = "R", Refund = "B", Expense = "E";
    /// <summary>
    /// Count 42 on a day ends "-0042". A count past 9999 prints every digit, so 12345 gives
    /// "-12345" and the number gets longer.
    /// </summary>
    public static string Format(string kind, DateOnly day, int count) =>
        kind + day.ToString("yyMMdd", System.Globalization.CultureInfo.InvariantCulture)
            + "-" + count.ToString("0000", System.Globalization.CultureInfo.InvariantCulture);
}
/// A department code as the books show it: trimmed and upper-case; no code reads as empty.
public static class DepartmentCodes
{
    public static string Normalize(string? code) => (code ?? "").Trim().ToUpperInvariant();
}
