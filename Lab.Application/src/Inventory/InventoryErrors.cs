/*
 * Inventory error codes, kept as string constants, for suppliers, items, purchases and their
 * lines, lots, stock and departments. The values have no common prefix. Three members share a name
 * with a member of another class, but none of them shares that member's value, so matching by
 * string tells them apart.
 */
namespace Lab.Application.Inventory;

public static class InventoryErrors
{
    public const string SupplierNameRequired = "supplier_name_required";
    public const string SupplierNameTaken = "supplier_name_taken";
    public const string SupplierNotFound = "supplier_not_found";
    public const string SupplierInactive = "supplier_inactive";
    public const string ItemFieldsRequired = "item_fields_required";
    public const string ItemCodeTaken = "item_code_taken";
    public const string ItemNotFound = "item_not_found";
    public const string ItemInactive = "item_inactive";
    public const string ItemKindInvalid = "item_kind_invalid";
    public const string QuantityInvalid = "quantity_invalid";
    public const string PurchaseEmpty = "purchase_empty";
    public const string PurchaseItemTwice = "purchase_item_twice";
    public const string PurchaseNotFound = "purchase_not_found";
    public const string PurchaseClosed = "purchase_closed";
    public const string PurchaseLineNotFound = "purchase_line_not_found";
    public const string MoreThanOrdered = "more_than_ordered";
    public const string LotNoRequired = "lot_no_required";
    public const string ExpiryRequired = "expiry_required";
    /// <summary>
    /// LotExpired below is a different code: lot_already_expired and lot_expired are two separate
    /// strings.
    /// </summary>
    public const string AlreadyExpired = "lot_already_expired";
    public const string CostInvalid = "cost_invalid";
    public const string LotNotFound = "lot_not_found";
    public const string LotRejected = "lot_rejected";
    public const string LotExpired = "lot_expired";
    public const string LotNotExpired = "lot_not_expired";
    public const string LotOtherItem = "lot_other_item";
    /// <summary>
    /// FinanceErrors.CashShort has the similar value cash_not_enough; the two strings are distinct
    /// codes.
    /// </summary>
    public const string NotEnoughStock = "stock_not_enough";
    public const string AdjustKindInvalid = "adjust_kind_invalid";
    public const string CountUnchanged = "count_unchanged";
    /// <summary>
    /// This value has no prefix, unlike QualityErrors.DepartmentNotFound, whose value is
    /// qc_department_not_found.
    /// </summary>
    public const string DepartmentNotFound = "department_not_found";
    /// <summary>
    /// The value starts with supplier_ even though the member name does not, which keeps it apart
    /// from FinanceErrors.MoreThanOwed and its value amount_more_than_owed.
    /// </summary>
    public const string MoreThanOwed = "supplier_more_than_owed";
}
