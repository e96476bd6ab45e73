/*
 * Creates the storage for test results. Each order item has one results row holding its current
 * status and the numbers of its latest and released versions. result_versions keeps every version
 * with its workflow status and the users who entered, edited, returned or released it;
 * result_values holds one value per component of a version; critical_calls records who was told
 * about a version and how. Check constraints encode the workflow rules, and partial unique indexes
 * allow each result at most one open and one released version. No triggers are added, and Down
 * drops child tables before their parents.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddResults : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // LatestVersionNo and ReleasedVersionNo are plain integers, not keys, so nothing in
            // the schema links them to actual result_versions rows.
            migrationBuilder.CreateTable(
                name: "results",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrderItemId = table.Column<Guid>(type: "uuid", nullable: false),
                    OrderId = table.Column<Guid>(type: "uuid", nullable: false),
                    DepartmentId = table.Column<Guid>(type: "uuid", nullable: false),
                    Status = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                    LatestVersionNo = table.Column<int>(type: "integer", nullable: false),
                    ReleasedVersionNo = table.Column<int>(type: "integer", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_results", x => x.Id);
                    // The summary status has no 'superseded' value; that status exists only on
                    // result_versions.
                    table.CheckConstraint("ck_results_status", "\"Status\" IN ('entered','returned','released')");
                    // BETWEEN is inclusive. Example: with LatestVersionNo 3, a ReleasedVersionNo
                    // of null, 1, 2 or 3 passes, while 0 or 4 is rejected; a LatestVersionNo of 0
                    // fails whatever the release number.
                    table.CheckConstraint("ck_results_versions", "\"LatestVersionNo\" >= 1 AND (\"ReleasedVersionNo\" IS NULL OR \"ReleasedVersionNo\" BETWEEN 1 AND \"LatestVersionNo\")");
                    table.ForeignKey(
                        name: "FK_results_departments_DepartmentId",
                        column: x => x.DepartmentId,
                        principalTable: "departments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // All three parent keys use Restrict, so an order, order item or department
                    // referenced by a result cannot be deleted.
                    table.ForeignKey(
                        name: "FK_results_order_items_OrderItemId",
                        column: x => x.OrderItemId,
                        principalTable: "order_items",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_results_orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // EditedBy is a non-null uuid[] column, so the fewest editors it can record is an
            // empty array, and its elements are not checked against users.
            migrationBuilder.CreateTable(
                name: "result_versions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ResultId = table.Column<Guid>(type: "uuid", nullable: false),
                    VersionNo = table.Column<int>(type: "integer", nullable: false),
                    Status = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                    TestVersionId = table.Column<Guid>(type: "uuid", nullable: false),
                    SpecimenId = table.Column<Guid>(type: "uuid", nullable: false),
                    EnteredBy = table.Column<Guid>(type: "uuid", nullable: false),
                    EnteredAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    EditedBy = table.Column<List<Guid>>(type: "uuid[]", nullable: false),
                    Revision = table.Column<int>(type: "integer", nullable: false),
                    ReturnReason = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    ReturnedBy = table.Column<Guid>(type: "uuid", nullable: true),
                    ReturnedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ReleasedBy = table.Column<Guid>(type: "uuid", nullable: true),
                    ReleasedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    AmendReason = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_result_versions", x => x.Id);
                    // Only the first version may lack an amend reason. Example: VersionNo 2 with a
                    // null AmendReason is rejected, and VersionNo 1 may still carry one.
                    table.CheckConstraint("ck_result_versions_amend", "\"VersionNo\" = 1 OR \"AmendReason\" IS NOT NULL");
                    // A released or superseded version must carry both ReleasedBy and ReleasedAt;
                    // the check does not force entered or returned versions to leave them null.
                    table.CheckConstraint("ck_result_versions_released", "\"Status\" NOT IN ('released','superseded') OR (\"ReleasedBy\" IS NOT NULL AND \"ReleasedAt\" IS NOT NULL)");
                    // A returned version must state its reason; other statuses may leave
                    // ReturnReason null.
                    table.CheckConstraint("ck_result_versions_returned", "\"Status\" <> 'returned' OR \"ReturnReason\" IS NOT NULL");
                    table.CheckConstraint("ck_result_versions_status", "\"Status\" IN ('entered','returned','released','superseded')");
                    // The releaser may not appear in EditedBy. Example: EditedBy {A, B} with
                    // ReleasedBy B gives = ANY true, NOT gives false, and the row is rejected;
                    // ReleasedBy C passes. An empty EditedBy makes = ANY false, so any releaser
                    // passes, and a null ReleasedBy always passes.
                    table.CheckConstraint("ck_result_versions_two_people", "\"ReleasedBy\" IS NULL OR NOT (\"ReleasedBy\" = ANY (\"EditedBy\"))");
                    // ReturnedBy and ReleasedBy are nullable, so their user keys are checked only
                    // once they are set; EnteredBy must always name a user.
                    table.ForeignKey(
                        name: "FK_result_versions_results_ResultId",
                        column: x => x.ResultId,
                        principalTable: "results",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_result_versions_specimens_SpecimenId",
                        column: x => x.SpecimenId,
                        principalTable: "specimens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_result_versions_test_versions_TestVersionId",
                        column: x => x.TestVersionId,
                        principalTable: "test_versions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_result_versions_users_EnteredBy",
                        column: x => x.EnteredBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_result_versions_users_ReleasedBy",
                        column: x => x.ReleasedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_result_versions_users_ReturnedBy",
                        column: x => x.ReturnedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "critical_calls",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ResultVersionId = table.Column<Guid>(type: "uuid", nullable: false),
                    Revision = table.Column<int>(type: "integer", nullable: false),
                    Person = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: false),
                    Method = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                    ReadBack = table.Column<bool>(type: "boolean", nullable: false),
                    Note = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    RecordedBy = table.Column<Guid>(type: "uuid", nullable: false),
                    RecordedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_critical_calls", x => x.Id);
                    // Only phone, in_person and other are accepted; Person is required while Note
                    // is optional.
                    table.CheckConstraint("ck_critical_calls_method", "\"Method\" IN ('phone','in_person','other')");
                    // The bare column as the whole expression means ReadBack must be true; a row
                    // with false is rejected, so only confirmed read-backs can be stored.
                    table.CheckConstraint("ck_critical_calls_read_back", "\"ReadBack\"");
                    table.ForeignKey(
                        name: "FK_critical_calls_result_versions_ResultVersionId",
                        column: x => x.ResultVersionId,
                        principalTable: "result_versions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_critical_calls_users_RecordedBy",
                        column: x => x.RecordedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Number is numeric(24,6) while the range bounds are numeric(18,6): a value may have
            // up to 18 digits before the point, while a limit may have only 12.
            migrationBuilder.CreateTable(
                name: "result_values",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ResultVersionId = table.Column<Guid>(type: "uuid", nullable: false),
                    ComponentId = table.Column<Guid>(type: "uuid", nullable: false),
                    Code = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                    Name = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: false),
                    Section = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: true),
                    Unit = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: true),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    ResultType = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    Number = table.Column<decimal>(type: "numeric(24,6)", nullable: true),
                    Text = table.Column<string>(type: "character varying(2000)", maxLength: 2000, nullable: true),
                    Flag = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: true),
                    NormalLow = table.Column<decimal>(type: "numeric(18,6)", nullable: true),
                    NormalHigh = table.Column<decimal>(type: "numeric(18,6)", nullable: true),
                    NormalText = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: true),
                    CriticalLow = table.Column<decimal>(type: "numeric(18,6)", nullable: true),
                    CriticalHigh = table.Column<decimal>(type: "numeric(18,6)", nullable: true),
                    CriticalText = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_result_values", x => x.Id);
                    table.CheckConstraint("ck_result_values_flag", "\"Flag\" IS NULL OR \"Flag\" IN ('N','L','H','LL','HH','A','unconfigured')");
                    // Each type may use only its own value column, and both may be null. Example:
                    // a numeric row with Text set fails, a choice row with Number 5 fails, and a
                    // text row with both null passes.
                    table.CheckConstraint("ck_result_values_shape", "(\"ResultType\" = 'numeric' AND \"Text\" IS NULL) OR (\"ResultType\" <> 'numeric' AND \"Number\" IS NULL)");
                    table.CheckConstraint("ck_result_values_type", "\"ResultType\" IN ('numeric','choice','text')");
                    // Cascade is the only non-Restrict rule here: deleting a version deletes its
                    // values. A version with critical calls still cannot be deleted, because that
                    // key is Restrict.
                    table.ForeignKey(
                        name: "FK_result_values_result_versions_ResultVersionId",
                        column: x => x.ResultVersionId,
                        principalTable: "result_versions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_result_values_test_components_ComponentId",
                        column: x => x.ComponentId,
                        principalTable: "test_components",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateIndex(
                name: "IX_critical_calls_RecordedBy",
                table: "critical_calls",
                column: "RecordedBy");

            migrationBuilder.CreateIndex(
                name: "IX_critical_calls_ResultVersionId",
                table: "critical_calls",
                column: "ResultVersionId");

            migrationBuilder.CreateIndex(
                name: "IX_result_values_ComponentId",
                table: "result_values",
                column: "ComponentId");

            // Code is unique within a version, while ComponentId is indexed but not unique, so one
            // component could appear twice under different codes.
            migrationBuilder.CreateIndex(
                name: "IX_result_values_ResultVersionId_Code",
                table: "result_values",
                columns: new[] { "ResultVersionId", "Code" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_result_versions_EnteredBy",
                table: "result_versions",
                column: "EnteredBy");

            // Filtered unique index: among versions in 'entered' or 'returned', each ResultId
            // appears at most once. Example: version 2 cannot be inserted as 'entered' while
            // version 1 is still 'returned'; version 1 must first leave both states.
            migrationBuilder.CreateIndex(
                name: "IX_result_versions_one_open",
                table: "result_versions",
                column: "ResultId",
                unique: true,
                filter: "\"Status\" IN ('entered','returned')");

            // At most one released version per result. The index is checked as each row is
            // written, so the older version must stop being 'released' before a newer one takes
            // that status.
            migrationBuilder.CreateIndex(
                name: "IX_result_versions_one_released",
                table: "result_versions",
                column: "ResultId",
                unique: true,
                filter: "\"Status\" = 'released'");

            migrationBuilder.CreateIndex(
                name: "IX_result_versions_ReleasedBy",
                table: "result_versions",
                column: "ReleasedBy");

            // Version numbers are unique per result, so ResultId and a version number from results
            // resolve to at most one row.
            migrationBuilder.CreateIndex(
                name: "IX_result_versions_ResultId_VersionNo",
                table: "result_versions",
                columns: new[] { "ResultId", "VersionNo" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_result_versions_ReturnedBy",
                table: "result_versions",
                column: "ReturnedBy");

            migrationBuilder.CreateIndex(
                name: "IX_result_versions_SpecimenId",
                table: "result_versions",
                column: "SpecimenId");

            migrationBuilder.CreateIndex(
                name: "IX_result_versions_TestVersionId",
                table: "result_versions",
                column: "TestVersionId");

            // Ordered DepartmentId then Status, this index serves filters on the department alone
            // or on department and status, but not on status alone.
            migrationBuilder.CreateIndex(
                name: "IX_results_DepartmentId_Status",
                table: "results",
                columns: new[] { "DepartmentId", "Status" });

            migrationBuilder.CreateIndex(
                name: "IX_results_OrderId",
                table: "results",
                column: "OrderId");

            // Unique, so each order item has at most one results row.
            migrationBuilder.CreateIndex(
                name: "IX_results_OrderItemId",
                table: "results",
                column: "OrderItemId",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops these tables with their rows, so stored results, versions, values
            // and critical-call records are lost.
            migrationBuilder.DropTable(
                name: "critical_calls");

            // result_values and critical_calls both reference result_versions, and a foreign key
            // blocks dropping its target whatever its delete rule, so both go first.
            migrationBuilder.DropTable(
                name: "result_values");

            // result_versions references results, so it must be dropped before results.
            migrationBuilder.DropTable(
                name: "result_versions");

            // results goes last; the order, order item and department tables it references stay in
            // place.
            migrationBuilder.DropTable(
                name: "results");
        }
    }
}
