using Microsoft.EntityFrameworkCore.Migrations;
using System;
namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddSpecimens : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "specimen_day_counters");

            migrationBuilder.DropTable(
                name: "specimen_events");

            migrationBuilder.DropTable(
                name: "specimen_items");

            // Dropped last, after its item, event and counter tables, so no foreign key from them
            // can block the drop.
            migrationBuilder.DropTable(
                name: "specimens");

            // Matches both key columns, so only this role loses the permission.
            migrationBuilder.DeleteData(
                table: "role_permissions",
                keyColumns: new[] { "PermissionCode", "RoleId" },
                keyValues: new object[] { "specimens.write", new Guid("5585e145-de93-c639-9197-df0dc461d680") });
        }
    }
}
