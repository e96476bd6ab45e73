using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddCatalogAndOrders : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "order_day_counters");

            // Line tables are dropped before orders, test_panels and tests, so no table is dropped
            // while another may still reference its rows.
            migrationBuilder.DropTable(
                name: "order_items");

            migrationBuilder.DropTable(
                name: "test_panel_items");

            migrationBuilder.DropTable(
                name: "orders");

            migrationBuilder.DropTable(
                name: "test_panels");

            migrationBuilder.DropTable(
                name: "tests");

            // The role link names the permission code, so it is removed before the permission row
            // itself.
            migrationBuilder.DeleteData(
                table: "role_permissions",
                keyColumns: new[] { "PermissionCode", "RoleId" },
                keyValues: new object[] { "catalog.manage", new Guid("527ac4ff-8317-d039-b8be-b80d6d54b408") });

            migrationBuilder.DeleteData(
                table: "permissions",
                keyColumn: "Code",
                keyValue: "catalog.manage");
        }
    }
}
