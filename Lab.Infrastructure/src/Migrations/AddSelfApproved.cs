/*
 * Adds a non-null SelfApproved flag to result versions and relaxes the two-people check so that a
 * flagged row may be released by one of its own editors. Down removes the flag and restores the
 * stricter check.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(LabDbContext))]
    [Migration("20261208145554_AddSelfApproved")]
    public partial class AddSelfApproved : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropCheckConstraint(
                name: "ck_result_versions_two_people",
                table: "result_versions");

            // Existing rows get false, so the rebuilt check accepts exactly the rows the old one
            // did.
            migrationBuilder.AddColumn<bool>(
                name: "SelfApproved",
                table: "result_versions",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // For example, ReleasedBy 'a' with EditedBy {a,b} passes only when SelfApproved is
            // true.
            migrationBuilder.AddCheckConstraint(
                name: "ck_result_versions_two_people",
                table: "result_versions",
                sql: "\"ReleasedBy\" IS NULL OR \"SelfApproved\" OR NOT (\"ReleasedBy\" = ANY (\"EditedBy\"))");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The check references SelfApproved, so it is dropped before the column.
            migrationBuilder.DropCheckConstraint(
                name: "ck_result_versions_two_people",
                table: "result_versions");

            migrationBuilder.DropColumn(
                name: "SelfApproved",
                table: "result_versions");

            // Re-adding the check tests existing rows, so self-approved releases by an editor make
            // this step fail.
            migrationBuilder.AddCheckConstraint(
                name: "ck_result_versions_two_people",
                table: "result_versions",
                sql: "\"ReleasedBy\" IS NULL OR NOT (\"ReleasedBy\" = ANY (\"EditedBy\"))");
        }
    }
}
