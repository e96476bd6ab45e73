using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using NpgsqlTypes;
using System;
using Microsoft.EntityFrameworkCore;
using Lab.Infrastructure.Persistence;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    [DbContext(typeof(LabDbContext))]
    [Migration("20261207162424_AddQuality")]
    public partial class AddQuality : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each trigger is dropped before the function it calls, because PostgreSQL will not
            // drop a function that a trigger still depends on. The result_versions trigger has to
            // be removed by name because that table is kept. IF EXISTS lets the script run again
            // after a partial rollback.
            migrationBuilder.Sql(@"DROP TRIGGER IF EXISTS result_versions_release_qc ON result_versions;
DROP FUNCTION IF EXISTS result_release_qc();
DROP FUNCTION IF EXISTS qc_state_of(uuid, date);
DROP TRIGGER IF EXISTS qc_runs_locked ON qc_runs;
DROP TRIGGER IF EXISTS qc_controls_locked ON qc_controls;
DROP FUNCTION IF EXISTS quality_locked();
DROP TRIGGER IF EXISTS maintenance_events_no_change ON maintenance_events;
DROP TRIGGER IF EXISTS instrument_messages_no_change ON instrument_messages;
DROP TRIGGER IF EXISTS qc_runs_no_delete ON qc_runs;
DROP TRIGGER IF EXISTS qc_controls_no_delete ON qc_controls;
DROP TRIGGER IF EXISTS instruments_no_delete ON instruments;", suppressTransaction: false);

            // The foreign key is dropped before its index and before the QcOverrideBy column it is
            // on.
            migrationBuilder.DropForeignKey(
                name: "FK_result_versions_users_QcOverrideBy",
                table: "result_versions");

            migrationBuilder.DropTable(
                name: "instrument_messages");

            migrationBuilder.DropTable(
                name: "maintenance_events");

            migrationBuilder.DropTable(
                name: "qc_runs");

            migrationBuilder.DropTable(
                name: "qc_controls");

            migrationBuilder.DropTable(
                name: "instruments");

            migrationBuilder.DropIndex(
                name: "IX_result_versions_QcOverrideBy",
                table: "result_versions");

            // Both checks are removed before the QC columns are dropped further down.
            migrationBuilder.DropCheckConstraint(
                name: "ck_result_versions_qc_override",
                table: "result_versions");

            migrationBuilder.DropCheckConstraint(
                name: "ck_result_versions_qc_state",
                table: "result_versions");

            // Role grants are deleted before the permission rows they refer to.
            migrationBuilder.DeleteData(
                table: "role_permissions",
                keyColumns: new[] { "PermissionCode", "RoleId" },
                keyValues: new object[] { "qc.manage", new Guid("39e51f48-2b77-ce3e-96cc-00b6cabe4ebb") });

            migrationBuilder.DeleteData(
                table: "role_permissions",
                keyColumns: new[] { "PermissionCode", "RoleId" },
                keyValues: new object[] { "qc.run", new Guid("39e51f48-2b77-ce3e-96cc-00b6cabe4ebb") });

            migrationBuilder.DeleteData(
                table: "role_permissions",
                keyColumns: new[] { "PermissionCode", "RoleId" },
                keyValues: new object[] { "instruments.manage", new Guid("527ac4ff-8317-d039-b8be-b80d6d54b408") });

            migrationBuilder.DeleteData(
                table: "role_permissions",
                keyColumns: new[] { "PermissionCode", "RoleId" },
                keyValues: new object[] { "qc.run", new Guid("5585e145-de93-c639-9197-df0dc461d680") });

            migrationBuilder.DeleteData(
                table: "permissions",
                keyColumn: "Code",
                keyValue: "instruments.manage");

            migrationBuilder.DeleteData(
                table: "permissions",
                keyColumn: "Code",
                keyValue: "qc.run");

            migrationBuilder.DropColumn(
                name: "QcOverrideBy",
                table: "result_versions");

            migrationBuilder.DropColumn(
                name: "QcOverrideReason",
                table: "result_versions");

            migrationBuilder.DropColumn(
                name: "QcState",
                table: "result_versions");

            // qc.manage is not deleted like the other two permissions. Only its Area is set back
            // to "stock".
            migrationBuilder.UpdateData(
                table: "permissions",
                keyColumn: "Code",
                keyValue: "qc.manage",
                column: "Area",
                value: "stock");
        }
    }
}
