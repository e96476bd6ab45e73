/*
 * Finance error codes, kept as string constants, for invoices and their lines, payments,
 * discounts, refunds, requests, cash, expense categories and periods. Most values have no shared
 * prefix, so each string is told apart only by its own words, and no two values in this class are
 * equal.
 */
namespace Lab.Application.Finance;

public static class FinanceErrors
{
    public const string InvoiceNotFound = "invoice_not_found";
    public const string LineNotFound = "invoice_line_not_found";
    public const string LineAlreadyPriced = "invoice_line_priced";
    public const string LineCancelled = "invoice_line_cancelled";
    public const string Unpriced = "invoice_unpriced";
    public const string AmountInvalid = "amount_invalid";
    /// <summary>
    /// InventoryErrors.MoreThanOwed has the same member name, but its value is
    /// supplier_more_than_owed, so the two are different codes.
    /// </summary>
    public const string MoreThanOwed = "amount_more_than_owed";
    public const string DiscountTooLarge = "discount_too_large";
    public const string DiscountPending = "discount_pending";
    public const string RefundTooLarge = "refund_too_large";
    public const string RequestNotFound = "finance_request_not_found";
    public const string AlreadyDecided = "finance_request_decided";
    /// <summary>
    /// The value is second_person_required, which reads differently from the member name; anything
    /// that matches codes by string sees the value.
    /// </summary>
    public const string SamePerson = "second_person_required";
    public const string NoteRequired = "note_required";
    public const string RefundNotApproved = "refund_not_approved";
    public const string CashNotOpen = "cash_not_open";
    public const string CashAlreadyOpen = "cash_already_open";
    public const string CashShort = "cash_not_enough";
    public const string CategoryNameRequired = "category_name_required";
    public const string CategoryNameTaken = "category_name_taken";
    public const string CategoryNotFound = "category_not_found";
    public const string CategoryInactive = "category_inactive";
    public const string SourceInvalid = "expense_source_invalid";
    /// <summary>
    /// QualityErrors.RangeInvalid is a separate code with the value qc_range_invalid.
    /// </summary>
    public const string RangeInvalid = "date_range_invalid";
    public const string PeriodInvalid = "period_invalid";
    public const string PeriodNotFinished = "period_not_finished";
    public const string PeriodLocked = "period_locked";
    public const string PeriodAlreadyLocked = "period_already_locked";
}
