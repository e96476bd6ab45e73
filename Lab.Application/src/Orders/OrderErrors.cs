/*
 * Error codes for tests, panels and orders, grouped by the comments below. Most values have no
 * common prefix. One of them is also the value of a constant in another class, so the string alone
 * does not always show where a code came from.
 */
namespace Lab.Application.Orders;

public static class OrderErrors
{
    // Tests
    public const string TestCodeRequired = "test_code_invalid";
    public const string TestNameRequired = "test_name_required";
    public const string TestCodeTaken = "test_code_taken";
    public const string PriceInvalid = "price_invalid";

    // Panels
    public const string TestNotFound = "test_not_found";
    public const string PanelNotFound = "panel_not_found";
    public const string PanelEmpty = "panel_empty";
    public const string PanelCodeTaken = "panel_code_taken";

    // Orders
    public const string NoTests = "order_no_tests";
    public const string TestInactive = "test_inactive";
    public const string DepartmentInactive = "order_department_inactive";
    public const string PriorityInvalid = "priority_invalid";
    public const string DoctorInactive = "doctor_inactive";
    public const string OrderNotFound = "order_not_found";
    public const string OrderCancelled = "order_cancelled";
    /// <summary>
    /// The value order_item_not_found is distinct from InventoryErrors.ItemNotFound, whose value is
    /// item_not_found.
    /// </summary>
    public const string ItemNotFound = "order_item_not_found";
    public const string ItemAlreadyCancelled = "order_item_cancelled";
    public const string LastItem = "order_last_item";
    /// <summary>
    /// The plain value reason_required is separate from ArchiveErrors.ReasonRequired, whose value
    /// is archive_reason_required.
    /// </summary>
    public const string ReasonRequired = "reason_required";

    /// <summary>
    /// This is the same string as NetworkErrors.KeyReused, so anything that receives
    /// idempotency_key_reused cannot tell from the code alone which of the two constants produced
    /// it.
    /// </summary>
    public const string IdempotencyKeyReused = "idempotency_key_reused";
    public const string IdempotencyKeyMissing = "idempotency_key_missing";

    public const string AlreadyOrdered = "tests_already_in_order";
}
