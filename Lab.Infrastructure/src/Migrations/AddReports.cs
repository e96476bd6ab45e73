/*
 * Creates the storage for issued reports: templates that set paper, language and which marks to
 * show; numbered report versions per order and department, each holding a text snapshot, two fixed
 * 64-character digests and an optional link to the version it replaces; one PDF per version; and a
 * log of prints and exports. Tables are created in an order where each foreign key's target
 * already exists, indexes follow, and the triggers come last because they attach to the finished
 * tables. Down undoes this in reverse: triggers and functions first, then tables from referencing
 * to referenced.
 */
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
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Issued reports are append-only; the triggers below hold that in the database.
            migrationBuilder.CreateTable(
                name: "report_templates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    DepartmentId = table.Column<Guid>(type: "uuid", nullable: true),
                    Paper = table.Column<string>(type: "character varying(2)", maxLength: 2, nullable: false),
                    Language = table.Column<string>(type: "character varying(2)", maxLength: 2, nullable: false),
                    VersionNo = table.Column<int>(type: "integer", nullable: false),
                    Title = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: true),
                    Footer = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    ShowLogo = table.Column<bool>(type: "boolean", nullable: false),
                    ShowStamp = table.Column<bool>(type: "boolean", nullable: false),
                    ShowSignature = table.Column<bool>(type: "boolean", nullable: false),
                    SavedBy = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_report_templates", x => x.Id);
                    // Both language codes and both paper sizes are two characters, matching the
                    // varchar(2) columns; any other value fails the insert or update with a check
                    // violation.
                    table.CheckConstraint("ck_report_templates_language", "\"Language\" IN ('ku','ar','en')");
                    table.CheckConstraint("ck_report_templates_paper", "\"Paper\" IN ('A4','A5')");
                    // Template numbering starts at 1. With the unique index on (DepartmentId,
                    // VersionNo), a department's templates never repeat a number, but nothing here
                    // requires the numbers to be consecutive.
                    table.CheckConstraint("ck_report_templates_version", "\"VersionNo\" >= 1");
                    // Restrict means a department or user cannot be deleted while a template still
                    // points to it; DepartmentId may be null, and a null skips the check.
                    table.ForeignKey(
                        name: "FK_report_templates_departments_DepartmentId",
                        column: x => x.DepartmentId,
                        principalTable: "departments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_report_templates_users_SavedBy",
                        column: x => x.SavedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // xmin is mapped as a row version, so EF Core adds it to the WHERE clause of updates;
            // if the row changed after it was read, no row matches and SaveChanges raises a
            // concurrency exception.
            migrationBuilder.CreateTable(
                name: "report_versions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrderId = table.Column<Guid>(type: "uuid", nullable: false),
                    DepartmentId = table.Column<Guid>(type: "uuid", nullable: true),
                    VersionNo = table.Column<int>(type: "integer", nullable: false),
                    Paper = table.Column<string>(type: "character varying(2)", maxLength: 2, nullable: false),
                    Language = table.Column<string>(type: "character varying(2)", maxLength: 2, nullable: false),
                    TemplateId = table.Column<Guid>(type: "uuid", nullable: true),
                    TemplateVersionNo = table.Column<int>(type: "integer", nullable: false),
                    PageCount = table.Column<int>(type: "integer", nullable: false),
                    ReleasedTests = table.Column<int>(type: "integer", nullable: false),
                    PendingTests = table.Column<int>(type: "integer", nullable: false),
                    HasAmendment = table.Column<bool>(type: "boolean", nullable: false),
                    Snapshot = table.Column<string>(type: "text", nullable: false),
                    ContentSha256 = table.Column<string>(type: "character(64)", fixedLength: true, maxLength: 64, nullable: false),
                    PdfSha256 = table.Column<string>(type: "character(64)", fixedLength: true, maxLength: 64, nullable: false),
                    IssuedBy = table.Column<Guid>(type: "uuid", nullable: false),
                    IssuedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    SupersedesId = table.Column<Guid>(type: "uuid", nullable: true),
                    PrintCount = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_report_versions", x => x.Id);
                    // A version needs at least one released test, while pending tests may be zero.
                    // Example: 3 released and 0 pending passes; 0 released and 2 pending is
                    // rejected.
                    table.CheckConstraint("ck_report_versions_released", "\"ReleasedTests\" >= 1 AND \"PendingTests\" >= 0");
                    // Compares two booleans, so a row passes only when both sides match. VersionNo
                    // 1 with a null SupersedesId passes; VersionNo 2 with a null SupersedesId
                    // gives false = true and is rejected; VersionNo 1 that names a predecessor is
                    // rejected too. The check does not require the predecessor to belong to the
                    // same order or to have the number one lower.
                    table.CheckConstraint("ck_report_versions_supersedes", "(\"VersionNo\" = 1) = (\"SupersedesId\" IS NULL)");
                    // PageCount must be at least 1; PrintCount starts at zero or more and, through
                    // the trigger below, can only grow.
                    table.CheckConstraint("ck_report_versions_version", "\"VersionNo\" >= 1 AND \"PrintCount\" >= 0 AND \"PageCount\" >= 1");
                    table.ForeignKey(
                        name: "FK_report_versions_departments_DepartmentId",
                        column: x => x.DepartmentId,
                        principalTable: "departments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_report_versions_orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // TemplateId is nullable while TemplateVersionNo is not, and the number is a
                    // plain integer with no key, so the database does not tie it to the template
                    // row's current VersionNo.
                    table.ForeignKey(
                        name: "FK_report_versions_report_templates_TemplateId",
                        column: x => x.TemplateId,
                        principalTable: "report_templates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Self-reference from a version to the one it replaces; Restrict stops the
                    // earlier version from being deleted while a later one names it.
                    table.ForeignKey(
                        name: "FK_report_versions_report_versions_SupersedesId",
                        column: x => x.SupersedesId,
                        principalTable: "report_versions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_report_versions_users_IssuedBy",
                        column: x => x.IssuedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // The PDF has its own table keyed by the version's Id, so each version has at most one
            // file and report_versions rows carry no bytea column.
            migrationBuilder.CreateTable(
                name: "report_files",
                columns: table => new
                {
                    ReportVersionId = table.Column<Guid>(type: "uuid", nullable: false),
                    Pdf = table.Column<byte[]>(type: "bytea", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_report_files", x => x.ReportVersionId);
                    table.ForeignKey(
                        name: "FK_report_files_report_versions_ReportVersionId",
                        column: x => x.ReportVersionId,
                        principalTable: "report_versions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Output entries use a database-generated bigint identity rather than a Guid; rows are
            // only inserted, because the trigger below rejects any update or delete.
            migrationBuilder.CreateTable(
                name: "report_outputs",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    ReportVersionId = table.Column<Guid>(type: "uuid", nullable: false),
                    Kind = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    By = table.Column<Guid>(type: "uuid", nullable: false),
                    At = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    Reason = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_report_outputs", x => x.Id);
                    // Only print and export are recorded; Reason is optional for both.
                    table.CheckConstraint("ck_report_outputs_kind", "\"Kind\" IN ('print','export')");
                    table.ForeignKey(
                        name: "FK_report_outputs_report_versions_ReportVersionId",
                        column: x => x.ReportVersionId,
                        principalTable: "report_versions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_report_outputs_users_By",
                        column: x => x.By,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // These single-column indexes back the foreign keys, so lookups by user or version,
            // and the Restrict checks when a parent is deleted, need not scan report_outputs.
            migrationBuilder.CreateIndex(
                name: "IX_report_outputs_By",
                table: "report_outputs",
                column: "By");

            migrationBuilder.CreateIndex(
                name: "IX_report_outputs_ReportVersionId",
                table: "report_outputs",
                column: "ReportVersionId");

            // NullsDistinct false makes null DepartmentId values compare equal in this unique
            // index, so two templates with a null DepartmentId cannot both use VersionNo 1; by
            // default PostgreSQL treats nulls as distinct and both would be accepted.
            migrationBuilder.CreateIndex(
                name: "IX_report_templates_DepartmentId_VersionNo",
                table: "report_templates",
                columns: new[] { "DepartmentId", "VersionNo" },
                unique: true)
                .Annotation("Npgsql:NullsDistinct", false);

            migrationBuilder.CreateIndex(
                name: "IX_report_templates_SavedBy",
                table: "report_templates",
                column: "SavedBy");

            migrationBuilder.CreateIndex(
                name: "IX_report_versions_DepartmentId",
                table: "report_versions",
                column: "DepartmentId");

            migrationBuilder.CreateIndex(
                name: "IX_report_versions_IssuedAt",
                table: "report_versions",
                column: "IssuedAt");

            migrationBuilder.CreateIndex(
                name: "IX_report_versions_IssuedBy",
                table: "report_versions",
                column: "IssuedBy");

            // Version numbers are unique per order and department, with null departments compared
            // as equal as above. Example: order O with a null department may hold versions 1 and
            // 2, but another row O, null, 2 fails.
            migrationBuilder.CreateIndex(
                name: "IX_report_versions_OrderId_DepartmentId_VersionNo",
                table: "report_versions",
                columns: new[] { "OrderId", "DepartmentId", "VersionNo" },
                unique: true)
                .Annotation("Npgsql:NullsDistinct", false);

            migrationBuilder.CreateIndex(
                name: "IX_report_versions_SupersedesId",
                table: "report_versions",
                column: "SupersedesId");

            migrationBuilder.CreateIndex(
                name: "IX_report_versions_TemplateId",
                table: "report_versions",
                column: "TemplateId");

            // report_versions_locked serves two tables. On an UPDATE of report_versions it turns
            // both row images into jsonb, removes PrintCount and UpdatedAt from each and compares
            // the rest; if nothing else differs and PrintCount did not decrease, the new row is
            // kept. Example: PrintCount 3 to 4 with a new UpdatedAt passes; 3 to 2, or any
            // Snapshot change, raises. Deletes, the statement-level TRUNCATE, and every update or
            // delete on report_outputs fall through to the exception. report_files_locked raises
            // unconditionally.
            migrationBuilder.Sql(
                """
                CREATE FUNCTION report_versions_locked() RETURNS trigger LANGUAGE plpgsql AS $$
                BEGIN
                    -- An issued version only counts its prints; its outputs and everything else stay as written.
                    IF TG_OP = 'UPDATE' AND TG_TABLE_NAME = 'report_versions' THEN
                        IF to_jsonb(NEW) - 'PrintCount' - 'UpdatedAt' = to_jsonb(OLD) - 'PrintCount' - 'UpdatedAt'
                           AND NEW."PrintCount" >= OLD."PrintCount" THEN
                            RETURN NEW;
                        END IF;
                    END IF;
                    RAISE EXCEPTION '% rows cannot be changed or deleted', TG_TABLE_NAME;
                END $$;
                CREATE FUNCTION report_files_locked() RETURNS trigger LANGUAGE plpgsql AS $$
                BEGIN
                    RAISE EXCEPTION 'report files cannot be changed or deleted';
                END $$;
                CREATE TRIGGER report_versions_no_change BEFORE UPDATE OR DELETE ON report_versions
                    FOR EACH ROW EXECUTE FUNCTION report_versions_locked();
                CREATE TRIGGER report_versions_no_truncate BEFORE TRUNCATE ON report_versions
                    FOR EACH STATEMENT EXECUTE FUNCTION report_versions_locked();
                CREATE TRIGGER report_outputs_no_change BEFORE UPDATE OR DELETE ON report_outputs
                    FOR EACH ROW EXECUTE FUNCTION report_versions_locked();
                CREATE TRIGGER report_files_no_change BEFORE UPDATE OR DELETE ON report_files
                    FOR EACH ROW EXECUTE FUNCTION report_files_locked();
                """);
        }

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

            // report_outputs references report_versions, so it is removed before that table.
            migrationBuilder.DropTable(
                name: "report_outputs");

            // Files and outputs, the tables pointing at report_versions, are gone by now; its own
            // SupersedesId key refers back to itself and does not block the drop.
            migrationBuilder.DropTable(
                name: "report_versions");

            // Templates go last, after every other report table is already gone.
            migrationBuilder.DropTable(
                name: "report_templates");
        }
    }
}
