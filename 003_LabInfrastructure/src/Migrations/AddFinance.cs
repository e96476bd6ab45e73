using System;
using Lab.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    /// <summary>
    /// The finance module — the lab's own books.
    /// </summary>
    [DbContext(typeof(LabDbContext))]
    [Migration("20261207143725_AddFinance")]
    public partial class AddFinance : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The triggers and their functions are not EF configuration, so EF's own
            // Down cannot reach them.
            migrationBuilder.Sql(
                "DROP TRIGGER IF EXISTS invoice_lines_decided ON invoice_lines;\r\n"
                + "DROP TRIGGER IF EXISTS discount_requests_decided ON discount_requests;\r\n"
                + "DROP TRIGGER IF EXISTS refunds_decided ON refunds;\r\n"
                + "DROP TRIGGER IF EXISTS cash_sessions_decided ON cash_sessions;\r\n"
                + "DROP TRIGGER IF EXISTS journal_lines_balanced ON journal_lines;\r\n"
                + "DROP TRIGGER IF EXISTS journal_entries_have_lines ON journal_entries;\r\n"
                + "DROP TRIGGER IF EXISTS journal_entries_period_open ON journal_entries;\r\n"
                + "DROP TRIGGER IF EXISTS journal_entries_no_change ON journal_entries;\r\n"
                + "DROP TRIGGER IF EXISTS journal_lines_no_change ON journal_lines;\r\n"
                + "DROP TRIGGER IF EXISTS payments_no_change ON payments;\r\n"
                + "DROP TRIGGER IF EXISTS cash_movements_no_change ON cash_movements;\r\n"
                + "DROP TRIGGER IF EXISTS expenses_no_change ON expenses;\r\n"
                + "DROP TRIGGER IF EXISTS receipt_prints_no_change ON receipt_prints;\r\n"
                + "DROP TRIGGER IF EXISTS finance_period_locks_no_change ON finance_period_locks;\r\n"
                + "DROP TRIGGER IF EXISTS invoices_no_delete ON invoices;\r\n"
                + "DROP TRIGGER IF EXISTS invoice_lines_no_delete ON invoice_lines;\r\n"
                + "DROP TRIGGER IF EXISTS discount_requests_no_delete ON discount_requests;\r\n"
                + "DROP TRIGGER IF EXISTS refunds_no_delete ON refunds;\r\n"
                + "DROP TRIGGER IF EXISTS cash_sessions_no_delete ON cash_sessions;\r\n"
                + "DROP TRIGGER IF EXISTS accounts_no_delete ON accounts;\r\n"
                + "DROP TRIGGER IF EXISTS expense_categories_no_delete ON expense_categories;\r\n"
                + "DROP FUNCTION IF EXISTS finance_decided_locked();\r\n"
                + "DROP FUNCTION IF EXISTS finance_locked();\r\n"
                + "DROP FUNCTION IF EXISTS journal_entry_period_open();\r\n"
                + "DROP FUNCTION IF EXISTS journal_entry_has_lines();\r\n"
                + "DROP FUNCTION IF EXISTS journal_entry_balanced();");

            // Tables are dropped in an order where a table goes before any table it may reference.
            // PostgreSQL refuses to drop a table that a foreign key still points at unless CASCADE
            // is used, and DropTable does not add it. Dropping a table also drops any trigger
            // still on it, but the SQL block above already removed the triggers so their functions
            // could go too.
            migrationBuilder.DropTable(
                name: "cash_movements");

            migrationBuilder.DropTable(
                name: "discount_requests");

            migrationBuilder.DropTable(
                name: "expenses");

            migrationBuilder.DropTable(
                name: "finance_day_counters");

            migrationBuilder.DropTable(
                name: "finance_period_locks");

            migrationBuilder.DropTable(
                name: "invoice_lines");

            migrationBuilder.DropTable(
                name: "journal_lines");

            migrationBuilder.DropTable(
                name: "receipt_prints");

            migrationBuilder.DropTable(
                name: "refunds");

            // The lookup tables expense_categories and accounts come only after expenses and
            // journal_lines, the tables that may point at them, are gone.
            migrationBuilder.DropTable(
                name: "expense_categories");

            migrationBuilder.DropTable(
                name: "accounts");

            migrationBuilder.DropTable(
                name: "journal_entries");

            migrationBuilder.DropTable(
                name: "payments");

            migrationBuilder.DropTable(
                name: "cash_sessions");

            // Invoices go last, after invoice_lines, discount_requests, refunds and payments have
            // all been dropped.
            migrationBuilder.DropTable(
                name: "invoices");

            // The role grants are removed before the permission rows they name. Otherwise
            // role_permissions would be left holding a code that no longer exists, or the
            // permission delete would be blocked.
            migrationBuilder.DeleteData(
                table: "role_permissions",
                keyColumns: new[] { "PermissionCode", "RoleId" },
                keyValues: new object[] { "periods.close", new Guid("cf85fbf1-dd2a-683f-ae66-92982ce8b815") });

            migrationBuilder.DeleteData(
                table: "role_permissions",
                keyColumns: new[] { "PermissionCode", "RoleId" },
                keyValues: new object[] { "refunds.approve", new Guid("cf85fbf1-dd2a-683f-ae66-92982ce8b815") });

            // The permission rows are removed only once no grant refers to them.
            migrationBuilder.DeleteData(
                table: "permissions",
                keyColumn: "Code",
                keyValue: "periods.close");

            migrationBuilder.DeleteData(
                table: "permissions",
                keyColumn: "Code",
                keyValue: "refunds.approve");
        }
    }
}
