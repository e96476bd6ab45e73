using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(LabDbContext))]
    [Migration("20261207114720_AddReports")]
    public partial class AddReports : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Triggers and their functions are not tracked by the model
            // snapshot, so their drops are hand-written.
            migrationBuilder.Sql(
                """
                DROP TRIGGER IF EXISTS report_outputs_no_change ON report_outputs;
                DROP TRIGGER IF EXISTS report_versions_no_truncate ON report_versions;
                DROP TRIGGER IF EXISTS report_versions_no_change ON report_versions;
                DROP TRIGGER IF EXISTS report_files_no_change ON report_files;
                DROP FUNCTION IF EXISTS report_versions_locked();
                DROP FUNCTION IF EXISTS report_files_locked();
                """);

            // PostgreSQL refuses to drop a table while another table's foreign key still
            // references it, so a referencing table has to be dropped before the table it points
            // to. Keep that order when adding or moving drops.
            migrationBuilder.DropTable(
                name: "report_files");

            migrationBuilder.DropTable(
                name: "report_outputs");

            migrationBuilder.DropTable(
                name: "report_versions");

            // Templates go last, after every other report table is already gone.
            migrationBuilder.DropTable(
                name: "report_templates");
        }
    }
}
