using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddResults : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops these tables with their rows, so stored results, versions, values
            // and critical-call records are lost.
            migrationBuilder.DropTable(
                name: "critical_calls");

            migrationBuilder.DropTable(
                name: "result_values");

            migrationBuilder.DropTable(
                name: "result_versions");

            migrationBuilder.DropTable(
                name: "results");
        }
    }
}
