using Lab.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using System;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    public partial class AddTestSetup : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // reference_rules and test_components are dropped before test_versions.
            migrationBuilder.DropTable(
                name: "reference_rules");

            migrationBuilder.DropTable(
                name: "test_components");

            migrationBuilder.DropTable(
                name: "test_versions");

            // The grant is removed before the permission row, so no role_permissions entry is left
            // naming a "tests.setup" code that no longer exists.
            migrationBuilder.DeleteData(
                table: "role_permissions",
                keyColumns: new[] { "PermissionCode", "RoleId" },
                keyValues: new object[] { "tests.setup", new Guid("39e51f48-2b77-ce3e-96cc-00b6cabe4ebb") });

            migrationBuilder.DeleteData(
                table: "permissions",
                keyColumn: "Code",
                keyValue: "tests.setup");
        }
    }
}
