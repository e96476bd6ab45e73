using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddLicenseAndInterpretations : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key must go first, because PostgreSQL refuses to drop interpretations
            // while result_versions still references it.
            migrationBuilder.DropForeignKey(
                name: "FK_result_versions_interpretations_InterpretationId",
                table: "result_versions");

            migrationBuilder.DropTable(
                name: "interpretations");

            migrationBuilder.DropTable(
                name: "license_records");

            // The index on InterpretationId goes before that column is dropped below.
            migrationBuilder.DropIndex(
                name: "IX_result_versions_InterpretationId",
                table: "result_versions");

            // Dropping these columns deletes any stored per-language interpretation text.
            migrationBuilder.DropColumn(
                name: "InterpretationAr",
                table: "result_versions");

            migrationBuilder.DropColumn(
                name: "InterpretationEn",
                table: "result_versions");

            migrationBuilder.DropColumn(
                name: "InterpretationId",
                table: "result_versions");

            migrationBuilder.DropColumn(
                name: "InterpretationKu",
                table: "result_versions");
        }
    }
}
