using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Lab.Infrastructure.Migrations;

[DbContext(typeof(LabDbContext))]
[Migration("20261207152047_AddInventory")]
public partial class AddInventory : Migration
{
    /// <summary>
    /// Order matters here: the accounts-no-delete trigger is disabled in the first SQL block and
    /// stays off until the last step, so every account deletion below runs while it is off.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Remove the inventory, vendor, AP and payout triggers and functions, and let the accounts
        // added by the up step be deleted.
        migrationBuilder.Sql(
            """
            DROP TRIGGER IF EXISTS stock_movements_match_lot ON stock_movements;
            DROP TRIGGER IF EXISTS inventory_lots_match_movements ON inventory_lots;
            DROP TRIGGER IF EXISTS stock_movements_no_change ON stock_movements;
            DROP TRIGGER IF EXISTS goods_receipts_no_change ON goods_receipts;
            DROP TRIGGER IF EXISTS goods_receipt_lines_no_change ON goods_receipt_lines;
            DROP TRIGGER IF EXISTS stock_issues_no_change ON stock_issues;
            DROP TRIGGER IF EXISTS supplier_payments_no_change ON supplier_payments;
            DROP TRIGGER IF EXISTS inventory_lots_no_delete ON inventory_lots;
            DROP TRIGGER IF EXISTS purchase_orders_no_delete ON purchase_orders;
            DROP TRIGGER IF EXISTS purchase_order_lines_no_delete ON purchase_order_lines;
            DROP TRIGGER IF EXISTS inventory_items_no_delete ON inventory_items;
            DROP TRIGGER IF EXISTS suppliers_no_delete ON suppliers;
            DROP TRIGGER IF EXISTS inventory_lots_decided ON inventory_lots;
            DROP TRIGGER IF EXISTS purchase_orders_decided ON purchase_orders;
            DROP TRIGGER IF EXISTS purchase_order_lines_decided ON purchase_order_lines;
            DROP TRIGGER IF EXISTS stock_movements_lot_usable ON stock_movements;
            DROP FUNCTION IF EXISTS stock_issue_lot_usable();
            DROP FUNCTION IF EXISTS inventory_decided_locked();
            DROP FUNCTION IF EXISTS inventory_lot_matches_movements();
            ALTER TABLE accounts DISABLE TRIGGER accounts_no_delete;
            """
        );

        // The dependent tables in reverse dependency order so each drop has nothing pointing at it.
        migrationBuilder.DropTable(name: "goods_receipt_lines");

        migrationBuilder.DropTable(name: "stock_issues");

        migrationBuilder.DropTable(name: "stock_movements");

        migrationBuilder.DropTable(name: "supplier_payments");

        migrationBuilder.DropTable(name: "goods_receipts");

        migrationBuilder.DropTable(name: "purchase_order_lines");

        migrationBuilder.DropTable(name: "inventory_lots");

        migrationBuilder.DropTable(name: "purchase_orders");

        migrationBuilder.DropTable(name: "inventory_items");

        migrationBuilder.DropTable(name: "suppliers");

        // The kind constraints are dropped here and re-added below with their earlier lists.
        migrationBuilder.DropCheckConstraint(name: "ck_journal_entries_kind", table: "journal_entries");

        migrationBuilder.DropCheckConstraint(name: "ck_cash_movements_kind", table: "cash_movements");

        // The accounts added by the up step.
        migrationBuilder.DeleteData(
            table: "accounts",
            keyColumn: "Code",
            keyValue: "1200");

        migrationBuilder.DeleteData(
            table: "accounts",
            keyColumn: "Code",
            keyValue: "2000");

        migrationBuilder.DeleteData(
            table: "accounts",
            keyColumn: "Code",
            keyValue: "5100");

        migrationBuilder.DeleteData(
            table: "accounts",
            keyColumn: "Code",
            keyValue: "5150");

        // The inventory.manage and suppliers.pay grants, the suppliers.pay permission and the
        // inventory manager role this milestone added.
        migrationBuilder.DeleteData(
            table: "role_permissions",
            keyColumns: new[] { "PermissionCode", "RoleId" },
            keyValues: new object[] { "inventory.manage", new Guid("4ae8d16d-0adc-3239-81e7-63c695679c14") });

        migrationBuilder.DeleteData(
            table: "role_permissions",
            keyColumns: new[] { "PermissionCode", "RoleId" },
            keyValues: new object[] { "suppliers.pay", new Guid("cf85fbf1-dd2a-683f-ae66-92982ce8b815") });

        // This runs after the suppliers.pay grant is removed, so no role_permissions row still
        // names this permission. The inventory.manage permission is not deleted here.
        migrationBuilder.DeleteData(
            table: "permissions",
            keyColumn: "Code",
            keyValue: "suppliers.pay");

        // This runs after the role's inventory.manage grant is removed. Only this role is deleted;
        // the role that held suppliers.pay is kept.
        migrationBuilder.DeleteData(
            table: "roles",
            keyColumn: "Id",
            keyValue: new Guid("4ae8d16d-0adc-3239-81e7-63c695679c14"));

        // Back to the constraints the previous milestone ended on, so reverting the schema leaves it
        // the same as reverting the code: each list without the value this migration added, and with
        // the accounts-no-delete trigger live again.
        migrationBuilder.AddCheckConstraint(
            name: "ck_journal_entries_kind",
            table: "journal_entries",
            sql: "\"Kind\" IN ('charge','discount','payment','refund','expense','cash_difference')");

        // PostgreSQL checks existing rows when it adds a check constraint. So this step, and the
        // journal one above, fail if any row still holds a kind outside the restored list.
        migrationBuilder.AddCheckConstraint(
            name: "ck_cash_movements_kind",
            table: "cash_movements",
            sql: "\"Kind\" IN ('payment','refund','expense')");

        // This must stay last. If the trigger is enabled before the account deletions above, those
        // deletions are blocked.
        migrationBuilder.Sql(
            """
            ALTER TABLE accounts ENABLE TRIGGER accounts_no_delete;
            """
        );
    }
}
