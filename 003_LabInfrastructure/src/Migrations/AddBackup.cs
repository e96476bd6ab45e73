using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddBackup : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back deletes the table and every backup record stored in it.
            migrationBuilder.DropTable(
                name: "backup_records");

            // Saved backup settings are lost as well.
            migrationBuilder.DropTable(
                name: "backup_settings");
        }
    }
}
