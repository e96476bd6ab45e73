/*
 * Adds two nullable columns, LiveBy (uuid) and LiveSince (timestamp with time zone), to
 * laboratory_settings, and Down drops both again to reverse the migration.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(LabDbContext))]
    [Migration("20261208141446_AddLaboratoryLive")]
    public partial class AddLaboratoryLive : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in the table need no value and read as NULL after the
            // column is added.
            migrationBuilder.AddColumn<Guid>(
                name: "LiveBy",
                table: "laboratory_settings",
                type: "uuid",
                nullable: true);

            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "LiveSince",
                table: "laboratory_settings",
                type: "timestamp with time zone",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any values stored in it, so rolling back loses that
            // data.
            migrationBuilder.DropColumn(
                name: "LiveBy",
                table: "laboratory_settings");

            // The two drops are independent, so their order does not matter.
            migrationBuilder.DropColumn(
                name: "LiveSince",
                table: "laboratory_settings");
        }
    }
}
