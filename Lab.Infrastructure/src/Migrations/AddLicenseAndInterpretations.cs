/*
 * Adds an interpretations table, which holds text in three languages and a list of test ids, and a
 * license_records table. It also adds four nullable columns to result_versions that point at an
 * interpretation and hold per-language interpretation text. Up creates both tables and their
 * indexes before it adds the result_versions columns and the foreign key to interpretations, so
 * the referenced table already exists. Down undoes these steps in the reverse dependency order.
 * Every new foreign key uses Restrict, so users and interpretations cannot be deleted while rows
 * still point at them.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddLicenseAndInterpretations : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each language text holds up to 4000 characters. TestIds is a PostgreSQL uuid array
            // with no foreign key, so the ids in it are not checked against any table. xmin is
            // mapped with rowVersion, which EF Core uses as an optimistic concurrency token.
            migrationBuilder.CreateTable(
                name: "interpretations",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    TextKu = table.Column<string>(type: "character varying(4000)", maxLength: 4000, nullable: false),
                    TextAr = table.Column<string>(type: "character varying(4000)", maxLength: 4000, nullable: false),
                    TextEn = table.Column<string>(type: "character varying(4000)", maxLength: 4000, nullable: false),
                    TestIds = table.Column<List<Guid>>(type: "uuid[]", nullable: false),
                    Active = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedBy = table.Column<Guid>(type: "uuid", nullable: false),
                    UpdatedBy = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_interpretations", x => x.Id);
                    // Any single text may be an empty string, but not all three at once. For
                    // TextKu '', TextAr '' and TextEn 'abc' the sum is 0 + 0 + 3 > 0 and the row
                    // passes, while three empty strings sum to 0 and the row is rejected.
                    table.CheckConstraint("ck_interpretations_text", "length(\"TextKu\") + length(\"TextAr\") + length(\"TextEn\") > 0");
                    // CreatedBy and UpdatedBy both point at users with Restrict, so a user who
                    // created or last updated an interpretation cannot be deleted.
                    table.ForeignKey(
                        name: "FK_interpretations_users_CreatedBy",
                        column: x => x.CreatedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_interpretations_users_UpdatedBy",
                        column: x => x.UpdatedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each row holds a key of up to 2000 characters and a Machine value of at most 19
            // characters, and ActivatedBy is tied to a users row.
            migrationBuilder.CreateTable(
                name: "license_records",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Key = table.Column<string>(type: "character varying(2000)", maxLength: 2000, nullable: false),
                    Machine = table.Column<string>(type: "character varying(19)", maxLength: 19, nullable: false),
                    ActivatedBy = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_license_records", x => x.Id);
                    // With Restrict, a user named in ActivatedBy cannot be deleted while the
                    // license record exists.
                    table.ForeignKey(
                        name: "FK_license_records_users_ActivatedBy",
                        column: x => x.ActivatedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each foreign key column gets its own index. Name is indexed but not unique, so two
            // interpretations may share a name.
            migrationBuilder.CreateIndex(
                name: "IX_interpretations_CreatedBy",
                table: "interpretations",
                column: "CreatedBy");

            migrationBuilder.CreateIndex(
                name: "IX_interpretations_Name",
                table: "interpretations",
                column: "Name");

            migrationBuilder.CreateIndex(
                name: "IX_interpretations_UpdatedBy",
                table: "interpretations",
                column: "UpdatedBy");

            migrationBuilder.CreateIndex(
                name: "IX_license_records_ActivatedBy",
                table: "license_records",
                column: "ActivatedBy");

            // Indexing CreatedAt lets license records be filtered or ordered by creation time
            // without scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_license_records_CreatedAt",
                table: "license_records",
                column: "CreatedAt");

            // The column is nullable with no default, so existing result_versions rows get NULL
            // and need no backfill.
            migrationBuilder.AddColumn<Guid>(
                name: "InterpretationId",
                table: "result_versions",
                type: "uuid",
                nullable: true);

            // The three text columns have the same 4000-character limit as the interpretations
            // texts. They are nullable, so a version may carry none, some or all of them.
            migrationBuilder.AddColumn<string>(
                name: "InterpretationKu",
                table: "result_versions",
                type: "character varying(4000)",
                maxLength: 4000,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "InterpretationAr",
                table: "result_versions",
                type: "character varying(4000)",
                maxLength: 4000,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "InterpretationEn",
                table: "result_versions",
                type: "character varying(4000)",
                maxLength: 4000,
                nullable: true);

            // This index backs the foreign key added next and lookups of result versions by
            // interpretation.
            migrationBuilder.CreateIndex(
                name: "IX_result_versions_InterpretationId",
                table: "result_versions",
                column: "InterpretationId");

            // Restrict means an interpretation that any result version points at cannot be deleted
            // until that link is cleared.
            migrationBuilder.AddForeignKey(
                name: "FK_result_versions_interpretations_InterpretationId",
                table: "result_versions",
                column: "InterpretationId",
                principalTable: "interpretations",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key must go first, because PostgreSQL refuses to drop interpretations
            // while result_versions still references it.
            migrationBuilder.DropForeignKey(
                name: "FK_result_versions_interpretations_InterpretationId",
                table: "result_versions");

            // Dropping the table also removes its own indexes and its foreign keys to users.
            migrationBuilder.DropTable(
                name: "interpretations");

            // No other object created here points at license_records, so its place in this
            // sequence does not matter.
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
