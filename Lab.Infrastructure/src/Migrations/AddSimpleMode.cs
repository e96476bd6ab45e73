/*
 * Entity Framework Core migration that adds a required boolean SimpleMode column to
 * laboratory_settings and drops it on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Lab.Infrastructure.Migrations
{
    [DbContext(typeof(LabDbContext))]
    [Migration("20261208144855_AddSimpleMode")]
    public partial class AddSimpleMode : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows receive false from the default, so the non-nullable column needs no
            // backfill.
            migrationBuilder.AddColumn<bool>(
                name: "SimpleMode",
                table: "laboratory_settings",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rollback discards stored SimpleMode values, and reapplying Up resets every row to
            // false.
            migrationBuilder.DropColumn(
                name: "SimpleMode",
                table: "laboratory_settings");
        }
    }
}
