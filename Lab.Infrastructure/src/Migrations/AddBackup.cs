/*
 * Creates the two PostgreSQL tables behind backups. backup_records holds one row per backup run:
 * its outcome, file details, second-copy result and restore-test result. backup_settings holds the
 * key pair, daily time, retention counts and optional second folder. Check constraints make each
 * run row self-consistent, so code that writes a run must set Status, Problem, FileName, Sha256
 * and Bytes together. Every link to users uses Restrict, so a user named on these rows cannot be
 * deleted while the rows exist.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(LabDbContext))]
    [Migration("20261208101830_AddBackup")]
    public partial class AddBackup : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Id is a GENERATED ALWAYS identity, so PostgreSQL fills it and ordinary inserts must
            // leave it out. Bytes is non-null, but only the ok branch of the check below requires
            // it to be positive, so a failed run can store 0. KeyId and Sha256 are fixed-length
            // character columns, so a value shorter than 16 or 64 characters is padded with
            // spaces.
            migrationBuilder.CreateTable(
                name: "backup_records",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityAlwaysColumn),
                    StartedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    FinishedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    Day = table.Column<DateOnly>(type: "date", nullable: false),
                    Kind = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    Status = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    Problem = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: true),
                    StartedBy = table.Column<Guid>(type: "uuid", nullable: true),
                    KeyId = table.Column<string>(type: "character(16)", fixedLength: true, maxLength: 16, nullable: true),
                    FileName = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    Bytes = table.Column<long>(type: "bigint", nullable: false),
                    Sha256 = table.Column<string>(type: "character(64)", fixedLength: true, maxLength: 64, nullable: true),
                    SecondCopy = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    SecondProblem = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: true),
                    RemovedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    RestoreTestedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    RestoreTestedBy = table.Column<Guid>(type: "uuid", nullable: true),
                    RestoreTestOk = table.Column<bool>(type: "boolean", nullable: true),
                    RestoreTestProblem = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_backup_records", x => x.Id);
                    // The comparison is case-sensitive, so 'Manual' is rejected even though
                    // 'manual' passes.
                    table.CheckConstraint("ck_backup_records_kind", "\"Kind\" IN ('scheduled', 'manual')");
                    // An ok row must carry FileName, Sha256, a positive Bytes and no Problem. For
                    // example, ok with Bytes 1048576 passes, but ok with Bytes 0 fails. A failed
                    // row only needs Problem; its file columns are left free, so a failed run may
                    // still carry a FileName.
                    table.CheckConstraint("ck_backup_records_ok", "(\"Status\" = 'ok' AND \"FileName\" IS NOT NULL AND \"Sha256\" IS NOT NULL AND \"Bytes\" > 0 AND \"Problem\" IS NULL) OR (\"Status\" = 'failed' AND \"Problem\" IS NOT NULL)");
                    table.CheckConstraint("ck_backup_records_second", "\"SecondCopy\" IN ('none', 'copied', 'failed')");
                    // There is no third status value, so every row must already be ok or failed
                    // when it is first inserted, even though FinishedAt may be null.
                    table.CheckConstraint("ck_backup_records_status", "\"Status\" IN ('ok', 'failed')");
                    // Deleting a user fails while any run names them as restore tester; the
                    // StartedBy key below does the same for whoever started a run.
                    table.ForeignKey(
                        name: "FK_backup_records_users_RestoreTestedBy",
                        column: x => x.RestoreTestedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_backup_records_users_StartedBy",
                        column: x => x.StartedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Id has no value generation, so the caller supplies it. xmin maps to PostgreSQL's
            // system row version, which EF Core adds to the WHERE clause of updates, so saving a
            // stale copy of the settings fails with a concurrency error instead of overwriting
            // newer values.
            migrationBuilder.CreateTable(
                name: "backup_settings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    PublicKey = table.Column<byte[]>(type: "bytea", nullable: false),
                    SealedPrivateKey = table.Column<byte[]>(type: "bytea", nullable: false),
                    KeyId = table.Column<string>(type: "character(16)", fixedLength: true, maxLength: 16, nullable: false),
                    DailyAt = table.Column<TimeOnly>(type: "time without time zone", nullable: false),
                    SecondFolder = table.Column<string>(type: "character varying(260)", maxLength: 260, nullable: true),
                    KeepDaily = table.Column<int>(type: "integer", nullable: false),
                    KeepMonthly = table.Column<int>(type: "integer", nullable: false),
                    UpdatedBy = table.Column<Guid>(type: "uuid", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_backup_settings", x => x.Id);
                    // At least one daily backup must always be kept, while monthly retention may
                    // be turned off with 0; KeepDaily 0 is rejected.
                    table.CheckConstraint("ck_backup_settings_keep", "\"KeepDaily\" >= 1 AND \"KeepMonthly\" >= 0");
                    // Both key columns are already non-null; this also rejects empty byte arrays,
                    // so each must hold at least one byte.
                    table.CheckConstraint("ck_backup_settings_key", "octet_length(\"PublicKey\") > 0 AND octet_length(\"SealedPrivateKey\") > 0");
                    table.ForeignKey(
                        name: "FK_backup_settings_users_UpdatedBy",
                        column: x => x.UpdatedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateIndex(
                name: "IX_backup_records_RestoreTestedBy",
                table: "backup_records",
                column: "RestoreTestedBy");

            // Serves listing and range queries on runs by start time. The other indexes here cover
            // the user foreign-key columns.
            migrationBuilder.CreateIndex(
                name: "IX_backup_records_StartedAt",
                table: "backup_records",
                column: "StartedAt");

            migrationBuilder.CreateIndex(
                name: "IX_backup_records_StartedBy",
                table: "backup_records",
                column: "StartedBy");

            migrationBuilder.CreateIndex(
                name: "IX_backup_settings_UpdatedBy",
                table: "backup_settings",
                column: "UpdatedBy");
        }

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
