/*
 * Adds the test catalog and ordering schema. Tests belong to departments, panels bundle tests
 * through test_panel_items, and orders for patients hold per-test order_items, alongside a per-day
 * counter table keyed by date. Order and panel lines store their own test code, name and other
 * columns beside the foreign keys, so those values stay as written even if the catalog row changes
 * later. Partial and plain unique indexes, check constraints and Restrict foreign keys enforce the
 * rules in the database: one live line per test per order, one order per idempotency key, and
 * cancellation only with a reason. Up also seeds a catalog.manage permission, grants it to two
 * roles and loads a starter list of tests.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddCatalogAndOrders : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // One counter row per calendar date with an integer Last value and no foreign keys, so
            // this table can be created and dropped independently of the rest.
            migrationBuilder.CreateTable(
                name: "order_day_counters",
                columns: table => new
                {
                    Day = table.Column<DateOnly>(type: "date", nullable: false),
                    Last = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // Keying on Day allows at most one row per date, so two writers that both
                    // insert a counter for the same date collide on the key instead of producing
                    // two counters.
                    table.PrimaryKey("PK_order_day_counters", x => x.Day);
                });

            // Panels are named bundles of tests. Id is supplied by the caller, Code is made unique
            // by IX_test_panels_Code below, and xmin acts as the row version so concurrent edits
            // of the same panel are detected by EF Core.
            migrationBuilder.CreateTable(
                name: "test_panels",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Code = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                    Name = table.Column<string>(type: "character varying(150)", maxLength: 150, nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // Nothing else constrains panels here; IsActive and SortOrder take any value.
                    table.PrimaryKey("PK_test_panels", x => x.Id);
                });

            // Each test belongs to exactly one department and must name it. Price is
            // numeric(18,2), so PostgreSQL rounds input to two decimals (12.345 is stored as
            // 12.35) and allows up to 16 digits before the point. SpecimenType and Price may both
            // be null.
            migrationBuilder.CreateTable(
                name: "tests",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Code = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                    Name = table.Column<string>(type: "character varying(150)", maxLength: 150, nullable: false),
                    DepartmentId = table.Column<Guid>(type: "uuid", nullable: false),
                    SpecimenType = table.Column<string>(type: "character varying(80)", maxLength: 80, nullable: true),
                    Price = table.Column<decimal>(type: "numeric(18,2)", nullable: true),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_tests", x => x.Id);
                    // A missing price is allowed and so is 0, but a negative price such as -1.00
                    // is rejected.
                    table.CheckConstraint("ck_tests_price", "\"Price\" IS NULL OR \"Price\" >= 0");
                    // A department cannot be deleted while any test still points at it; the tests
                    // must be moved or removed first.
                    table.ForeignKey(
                        name: "FK_tests_departments_DepartmentId",
                        column: x => x.DepartmentId,
                        principalTable: "departments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Join table between panels and tests. It has its own uuid Id plus copies of the test
            // code and name, and the pair (PanelId, TestId) is made unique by an index further
            // down.
            migrationBuilder.CreateTable(
                name: "test_panel_items",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    PanelId = table.Column<Guid>(type: "uuid", nullable: false),
                    TestId = table.Column<Guid>(type: "uuid", nullable: false),
                    TestCode = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                    TestName = table.Column<string>(type: "character varying(150)", maxLength: 150, nullable: false)
                },
                constraints: table =>
                {
                    // The key is the row's own Id rather than the (PanelId, TestId) pair, which is
                    // why uniqueness of the pair needs a separate unique index.
                    table.PrimaryKey("PK_test_panel_items", x => x.Id);
                    // This is the only cascade in the schema: deleting a panel removes its item
                    // rows with it. A panel referenced by any order line still cannot be deleted,
                    // because FK_order_items_test_panels_PanelId is Restrict.
                    table.ForeignKey(
                        name: "FK_test_panel_items_test_panels_PanelId",
                        column: x => x.PanelId,
                        principalTable: "test_panels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // A test that still appears in any panel cannot be deleted until it is removed
                    // from those panels.
                    table.ForeignKey(
                        name: "FK_test_panel_items_tests_TestId",
                        column: x => x.TestId,
                        principalTable: "tests",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Orders belong to one patient and optionally a referring doctor. OrderNo and
            // IdempotencyKey are each unique through indexes below. RequestHash is a non-null
            // string of up to 64 characters kept alongside the key; it is not part of any index.
            // Cancellation fields are nullable and only CancelReason is tied to status by a check.
            migrationBuilder.CreateTable(
                name: "orders",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrderNo = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    PatientId = table.Column<Guid>(type: "uuid", nullable: false),
                    DoctorId = table.Column<Guid>(type: "uuid", nullable: true),
                    Priority = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    Status = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                    Notes = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    CancelReason = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    CancelledBy = table.Column<Guid>(type: "uuid", nullable: true),
                    CancelledAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedBy = table.Column<Guid>(type: "uuid", nullable: true),
                    IdempotencyKey = table.Column<Guid>(type: "uuid", nullable: false),
                    RequestHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // Id is a caller-supplied uuid; OrderNo is a separate, unique, human-facing
                    // number, not the key.
                    table.PrimaryKey("PK_orders", x => x.Id);
                    // A cancelled order must have a reason: status cancelled with a null
                    // CancelReason is rejected. An active order with a reason passes, and
                    // CancelledBy and CancelledAt are not checked at all.
                    table.CheckConstraint("ck_orders_cancel_reason", "\"Status\" <> 'cancelled' OR \"CancelReason\" IS NOT NULL");
                    // Only the two lower-case values pass; 'Urgent' or an empty string is
                    // rejected.
                    table.CheckConstraint("ck_orders_priority", "\"Priority\" IN ('routine','urgent')");
                    // Orders are either active or cancelled; any other status string fails the
                    // insert or update.
                    table.CheckConstraint("ck_orders_status", "\"Status\" IN ('active','cancelled')");
                    // A patient with any order cannot be deleted.
                    table.ForeignKey(
                        name: "FK_orders_patients_PatientId",
                        column: x => x.PatientId,
                        principalTable: "patients",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // DoctorId is nullable, so an order may have no referring doctor; a doctor
                    // named on any order cannot be deleted.
                    table.ForeignKey(
                        name: "FK_orders_referring_doctors_DoctorId",
                        column: x => x.DoctorId,
                        principalTable: "referring_doctors",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Users who cancelled or created orders cannot be deleted while those orders
                    // exist; both columns are nullable.
                    table.ForeignKey(
                        name: "FK_orders_users_CancelledBy",
                        column: x => x.CancelledBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // CreatedBy is nullable, so an order row can exist without a recorded creator.
                    table.ForeignKey(
                        name: "FK_orders_users_CreatedBy",
                        column: x => x.CreatedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Order lines carry their own TestCode, TestName, DepartmentId, PanelName and Price
            // next to the TestId and PanelId keys. PanelId and PanelName are null for a test
            // ordered on its own. Each line has its own status, cancellation fields and xmin row
            // version, so lines can be cancelled and concurrency-checked one by one.
            migrationBuilder.CreateTable(
                name: "order_items",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrderId = table.Column<Guid>(type: "uuid", nullable: false),
                    TestId = table.Column<Guid>(type: "uuid", nullable: false),
                    TestCode = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                    TestName = table.Column<string>(type: "character varying(150)", maxLength: 150, nullable: false),
                    DepartmentId = table.Column<Guid>(type: "uuid", nullable: false),
                    PanelId = table.Column<Guid>(type: "uuid", nullable: true),
                    PanelName = table.Column<string>(type: "character varying(150)", maxLength: 150, nullable: true),
                    Price = table.Column<decimal>(type: "numeric(18,2)", nullable: true),
                    Status = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                    CancelReason = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    CancelledBy = table.Column<Guid>(type: "uuid", nullable: true),
                    CancelledAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // Each line has its own uuid key, so several rows for the same order and test
                    // can exist; only the partial index below limits the live ones.
                    table.PrimaryKey("PK_order_items", x => x.Id);
                    // Same rule as on orders: a line with status cancelled must carry a reason.
                    table.CheckConstraint("ck_order_items_cancel_reason", "\"Status\" <> 'cancelled' OR \"CancelReason\" IS NOT NULL");
                    // Like the catalog price, a line price may be null or zero but never negative.
                    table.CheckConstraint("ck_order_items_price", "\"Price\" IS NULL OR \"Price\" >= 0");
                    // Lines use 'ordered' rather than the order's 'active' for their live state;
                    // the partial unique index below filters on this exact string.
                    table.CheckConstraint("ck_order_items_status", "\"Status\" IN ('ordered','cancelled')");
                    // The department copied onto the line must still exist, and a department with
                    // any order line cannot be deleted.
                    table.ForeignKey(
                        name: "FK_order_items_departments_DepartmentId",
                        column: x => x.DepartmentId,
                        principalTable: "departments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Unlike panel items, order lines do not cascade: deleting an order that still
                    // has lines fails, so lines must be removed first.
                    table.ForeignKey(
                        name: "FK_order_items_orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Nullable, so a line may have no panel. When set, the panel cannot be
                    // deleted, which also blocks the cascade from a panel to its own items.
                    table.ForeignKey(
                        name: "FK_order_items_test_panels_PanelId",
                        column: x => x.PanelId,
                        principalTable: "test_panels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // A test that appears on any order line, ordered or cancelled, cannot be
                    // deleted.
                    table.ForeignKey(
                        name: "FK_order_items_tests_TestId",
                        column: x => x.TestId,
                        principalTable: "tests",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // The user who cancelled a line must still exist; the column is null for
                    // uncancelled lines.
                    table.ForeignKey(
                        name: "FK_order_items_users_CancelledBy",
                        column: x => x.CancelledBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Plain indexes on the foreign-key columns of order_items let lookups and Restrict
            // checks on the referenced rows find matching lines without scanning the table.
            migrationBuilder.CreateIndex(
                name: "IX_order_items_CancelledBy",
                table: "order_items",
                column: "CancelledBy");

            migrationBuilder.CreateIndex(
                name: "IX_order_items_DepartmentId",
                table: "order_items",
                column: "DepartmentId");

            // Only lines with status 'ordered' are in this index. An order can therefore hold at
            // most one live line per test, but any number of cancelled ones. For example, if test
            // T is ordered on order O, a second ordered line for T fails; once the first is set to
            // cancelled, a new ordered line for T is accepted. Because it leads with OrderId, it
            // also serves lookups of an order's live lines.
            migrationBuilder.CreateIndex(
                name: "IX_order_items_OrderId_TestId",
                table: "order_items",
                columns: new[] { "OrderId", "TestId" },
                unique: true,
                filter: "\"Status\" = 'ordered'");

            // Supports finding lines that came from a given panel and the Restrict check when a
            // panel is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_order_items_PanelId",
                table: "order_items",
                column: "PanelId");

            // Supports the Restrict check on tests and lookups of every order line for a test.
            migrationBuilder.CreateIndex(
                name: "IX_order_items_TestId",
                table: "order_items",
                column: "TestId");

            // Indexes the cancelling user on orders, mirroring the one on order_items.
            migrationBuilder.CreateIndex(
                name: "IX_orders_CancelledBy",
                table: "orders",
                column: "CancelledBy");

            // Serves listing or filtering orders by creation time across all patients.
            migrationBuilder.CreateIndex(
                name: "IX_orders_CreatedAt",
                table: "orders",
                column: "CreatedAt");

            // Indexes the creating user for lookups and the Restrict check on users.
            migrationBuilder.CreateIndex(
                name: "IX_orders_CreatedBy",
                table: "orders",
                column: "CreatedBy");

            // Most orders may have a null DoctorId; the index still serves lookups of orders for a
            // given doctor.
            migrationBuilder.CreateIndex(
                name: "IX_orders_DoctorId",
                table: "orders",
                column: "DoctorId");

            // A second order with the same IdempotencyKey is rejected with a unique violation
            // instead of creating a duplicate order. RequestHash is not part of this index, so the
            // same key with a different hash is still rejected.
            migrationBuilder.CreateIndex(
                name: "IX_orders_IdempotencyKey",
                table: "orders",
                column: "IdempotencyKey",
                unique: true);

            // Two orders can never share an OrderNo; if the same number is produced twice, the
            // second insert fails.
            migrationBuilder.CreateIndex(
                name: "IX_orders_OrderNo",
                table: "orders",
                column: "OrderNo",
                unique: true);

            // Serves a patient's orders sorted or ranged by creation time. Because PatientId
            // leads, it also covers lookups by patient alone, so there is no separate PatientId
            // index.
            migrationBuilder.CreateIndex(
                name: "IX_orders_PatientId_CreatedAt",
                table: "orders",
                columns: new[] { "PatientId", "CreatedAt" });

            // A test can appear at most once in a panel. With PanelId leading, this index also
            // serves lookups of a panel's items, so PanelId needs no index of its own.
            migrationBuilder.CreateIndex(
                name: "IX_test_panel_items_PanelId_TestId",
                table: "test_panel_items",
                columns: new[] { "PanelId", "TestId" },
                unique: true);

            // Supports the Restrict check on tests and finding the panels that contain a given
            // test.
            migrationBuilder.CreateIndex(
                name: "IX_test_panel_items_TestId",
                table: "test_panel_items",
                column: "TestId");

            // Panel codes are unique with ordinary case-sensitive comparison, so 'LIPID' and
            // 'lipid' would count as different codes.
            migrationBuilder.CreateIndex(
                name: "IX_test_panels_Code",
                table: "test_panels",
                column: "Code",
                unique: true);

            // Test codes are unique on the same case-sensitive terms; the seeded codes below all
            // use upper case.
            migrationBuilder.CreateIndex(
                name: "IX_tests_Code",
                table: "tests",
                column: "Code",
                unique: true);

            // Supports listing tests by department and the Restrict check when a department is
            // deleted.
            migrationBuilder.CreateIndex(
                name: "IX_tests_DepartmentId",
                table: "tests",
                column: "DepartmentId");

            // Adds one row to the existing permissions table. The column types are given
            // explicitly because that table's model is not part of this migration's own
            // operations.
            migrationBuilder.InsertData(
                table: "permissions",
                columns: new[] { "Code", "Area" },
                columnTypes: new[] { "character varying(60)", "character varying(20)" },
                values: new object[,]
                {
                    { "catalog.manage", "system" }
                });

            // Grants the new permission to two roles by Id. It runs after the permissions insert,
            // so neither link names a code before that code exists.
            migrationBuilder.InsertData(
                table: "role_permissions",
                columns: new[] { "PermissionCode", "RoleId" },
                columnTypes: new[] { "text", "uuid" },
                values: new object[,]
                {
                    { "catalog.manage", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "catalog.manage", new Guid("e55d7525-e6af-d432-a18a-1b44247d0ac2") }
                });

            // Seeds the catalog with fixed Ids and identical created and updated timestamps, so
            // every database ends up with the same rows. All are active, have no price, and must
            // name a department that already exists or FK_tests_departments_DepartmentId fails.
            // SortOrder runs in steps of 10 and groups by code prefix: CHEM from 10 to 360, HORM
            // from 370 to 560, PARA from 570 to 620, HEMA from 630 to 730. For example, CHEM-GLU-F
            // at 10 sorts first and HEMA-SICK at 730 sorts last. The gaps leave room to place new
            // tests between existing ones.
            migrationBuilder.InsertData(
                table: "tests",
                columns: new[] { "Id", "Code", "CreatedAt", "DepartmentId", "IsActive", "Name", "Price", "SortOrder", "SpecimenType", "UpdatedAt" },
                columnTypes: new[] { "uuid", "character varying(30)", "timestamp with time zone", "uuid", "boolean", "character varying(150)", "numeric(18,2)", "integer", "character varying(80)", "timestamp with time zone" },
                values: new object[,]
                {
                    { new Guid("00c4ebbb-13c7-b136-acb5-63082c68ffca"), "CHEM-K", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Potassium", null, 90, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("02740388-abc4-293b-b725-2888d8eed964"), "CHEM-TG", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Triglycerides", null, 230, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("03c04b39-367f-1b32-8141-0b9db9d12287"), "CHEM-CKMB", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "CK-MB", null, 310, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("0418778e-8312-0835-beb0-45085c694719"), "CHEM-MG", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Magnesium", null, 130, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("04a4046b-6eef-9936-8699-e1bdabfef07a"), "PARA-OB", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("0a06c485-b880-d53a-b130-4ae1a97b258d"), true, "Occult blood", null, 590, "Stool", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("068992ef-159d-d23f-b718-501eb12a531a"), "HEMA-ESR", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"), true, "ESR", null, 680, "Whole blood (EDTA)", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("0bcb6803-13ab-7831-9833-0c0d832745d4"), "CHEM-NA", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Sodium", null, 80, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("0c34f28d-56fe-b335-afcf-626a33d9c5fd"), "HORM-FSH", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("9e096034-887d-4130-a128-675b3940d737"), true, "FSH", null, 420, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("123e04bb-1812-2d3f-b127-c7f7371712d0"), "PARA-GSE", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("0a06c485-b880-d53a-b130-4ae1a97b258d"), true, "Stool examination", null, 570, "Stool", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("19d8ee57-c479-c431-8b60-16a033b542b1"), "CHEM-CA", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Calcium", null, 110, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("1c6ec3c5-4f7f-da34-9ca0-165df1369cec"), "HORM-FT3", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("9e096034-887d-4130-a128-675b3940d737"), true, "Free T3", null, 400, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("1f67805b-1f9b-a03f-a247-461d7791f413"), "CHEM-FE", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Iron", null, 340, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("288d0f3c-3763-eb39-89f1-9b93dce09d9f"), "HORM-FOL", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("9e096034-887d-4130-a128-675b3940d737"), true, "Folate", null, 540, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("2f038e2a-e7e1-893b-93f0-daeb042dbac0"), "CHEM-HDL", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "HDL cholesterol", null, 240, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("31e97105-7315-aa36-bfaa-c0e9648db756"), "CHEM-CREA", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Creatinine", null, 60, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("369cb071-10f2-4d32-a52e-efee4a751ffa"), "CHEM-TP", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Total protein", null, 200, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("381fbe16-b307-dc3e-a43a-c92ade70a9fd"), "CHEM-ALB", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Albumin", null, 210, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("3fd464e0-e59c-de33-ac4a-e99f1e22bab1"), "HEMA-BT-CT", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"), true, "Bleeding and clotting time", null, 720, "Whole blood (EDTA)", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("47301a77-3075-5339-bcc1-8d9b6c49c9f8"), "HORM-PTH", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("9e096034-887d-4130-a128-675b3940d737"), true, "PTH", null, 550, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("481c2c84-7b43-8c34-8205-6dba1ca51bb6"), "CHEM-UREA", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Urea", null, 50, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("498e70d3-8db7-5033-9078-294e262d6cff"), "CHEM-CHOL", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Cholesterol", null, 220, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("4dc6d5fb-1774-c03f-b40e-3f4fa53eefbb"), "CHEM-FERR", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Ferritin", null, 360, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("51f02e47-e55c-c83c-a203-1bfdd6c9cb25"), "HORM-T4", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("9e096034-887d-4130-a128-675b3940d737"), true, "T4", null, 390, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("5225dc58-13d3-b336-9bbd-63c23dd6a2f8"), "CHEM-ALT", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "ALT", null, 140, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("5d0652e5-e798-9036-a855-0c1faba0e8d0"), "HEMA-DIFF", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"), true, "Differential count", null, 640, "Whole blood (EDTA)", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("5ee78e0f-efca-4b37-8ec7-69496a850467"), "HORM-FT4", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("9e096034-887d-4130-a128-675b3940d737"), true, "Free T4", null, 410, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("5f0b33e1-4553-4e37-9475-4f8ef3ff49d3"), "CHEM-GLU-F", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Glucose (fasting)", null, 10, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("63e5b0d0-9e00-b934-9c62-10f9e8e8eab0"), "HEMA-PLT", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"), true, "Platelets", null, 670, "Whole blood (EDTA)", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("63f49907-296c-bb3e-9984-966ad3fe4686"), "HORM-PROG", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("9e096034-887d-4130-a128-675b3940d737"), true, "Progesterone", null, 460, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("656858bc-70ef-1e34-842e-c177300ea56c"), "CHEM-LDH", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "LDH", null, 330, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("6aeb383d-965e-8134-9b80-578ee0ddaca6"), "CHEM-CL", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Chloride", null, 100, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("6f29f64c-425a-f23b-9503-56854115a3ca"), "CHEM-LDL", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "LDL cholesterol", null, 250, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("74fbeea8-56af-3c35-8f53-4505a351bbff"), "CHEM-AST", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "AST", null, 150, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("766d0452-4e4b-8032-a70c-820eca08d24c"), "HORM-PSA", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("9e096034-887d-4130-a128-675b3940d737"), true, "PSA", null, 560, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("81ea9a59-ccb1-aa37-b234-ed3b0c2e4773"), "CHEM-AMY", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Amylase", null, 280, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("8abccf55-e8f8-2932-929f-37a37763c9e6"), "CHEM-VLDL", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "VLDL cholesterol", null, 260, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("8f660775-9eca-7832-bfe8-423e3bc9fea0"), "HEMA-ABO", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"), true, "Blood group", null, 710, "Whole blood (EDTA)", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("93cd399a-a5ce-ae32-893a-0f068418063a"), "HORM-B12", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("9e096034-887d-4130-a128-675b3940d737"), true, "Vitamin B12", null, 530, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("9409957a-b240-ce36-b730-a94e1b8a76b7"), "HORM-TSH", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("9e096034-887d-4130-a128-675b3940d737"), true, "TSH", null, 370, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("944f57c2-b5ef-c535-b61b-c83a10487f0a"), "HEMA-RETIC", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"), true, "Reticulocytes", null, 690, "Whole blood (EDTA)", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("96602b96-f016-1331-89bd-5cdc6ea2587d"), "HEMA-HCT", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"), true, "Hematocrit (PCV)", null, 660, "Whole blood (EDTA)", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("99a56937-d4f8-cf3b-88c1-1bfd0440e27a"), "CHEM-DBIL", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Direct bilirubin", null, 190, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("a0ca91a1-a3a9-6b3e-aa3c-957179eb60db"), "HORM-T3", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("9e096034-887d-4130-a128-675b3940d737"), true, "T3", null, 380, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("a0dd0272-39e5-3539-a515-6348cfeb796b"), "CHEM-PHOS", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Phosphorus", null, 120, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("a3bb1714-b387-1e30-87cb-61c0f67e684b"), "CHEM-GLU-R", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Glucose (random)", null, 20, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("a6bc632a-c149-f935-8a4d-136c64dae520"), "PARA-OP", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("0a06c485-b880-d53a-b130-4ae1a97b258d"), true, "Ova and parasites", null, 620, "Stool", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("aa0abc2b-fe5f-e939-ab48-d2024c6524c2"), "CHEM-CRP", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "C-reactive protein", null, 270, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("af570500-75e8-853c-8b02-c094d2f7271a"), "CHEM-GGT", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "GGT", null, 170, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("b3d86518-d41f-d038-9080-7d1fee6b0747"), "HORM-TESTO", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("9e096034-887d-4130-a128-675b3940d737"), true, "Testosterone", null, 470, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("b4e0a2b4-cf3b-2d39-b15e-337ffafc8cda"), "CHEM-HBA1C", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "HbA1c", null, 40, "Whole blood (EDTA)", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("b7423798-cbf1-7036-b06c-f6df6174d59a"), "HEMA-SICK", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"), true, "Sickling test", null, 730, "Whole blood (EDTA)", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("ba9dca6a-5fbd-cb38-8118-dcf0505fcde3"), "HORM-PRL", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("9e096034-887d-4130-a128-675b3940d737"), true, "Prolactin", null, 440, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("bb0b03f8-468e-693b-bc3e-527fbf6d6058"), "PARA-HPA", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("0a06c485-b880-d53a-b130-4ae1a97b258d"), true, "H. pylori antigen", null, 600, "Stool", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("beae7cd3-f19d-8136-908a-97dad6236da9"), "CHEM-CK", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Creatine kinase", null, 300, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("c081b74c-66de-6b3d-b252-09b333741e2f"), "CHEM-UA", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Uric acid", null, 70, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("c3e07c39-2d30-7d35-aba4-3be6ddacfb29"), "CHEM-GLU-PP", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Glucose (2 h after meal)", null, 30, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("c78f452e-1d1a-6f3c-bc5d-53b6c35631e4"), "HORM-BHCG", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("9e096034-887d-4130-a128-675b3940d737"), true, "Beta hCG", null, 490, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("caebfca6-bffd-6731-a6a9-eeddda72f151"), "HORM-AMH", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("9e096034-887d-4130-a128-675b3940d737"), true, "AMH", null, 480, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("cc8dda9c-6f6f-2c3b-aa57-9d49d378892c"), "PARA-TOXO", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("0a06c485-b880-d53a-b130-4ae1a97b258d"), true, "Toxoplasma antibodies", null, 610, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("cd7c0062-dd25-ba3e-9a69-c35a3118fd40"), "HORM-E2", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("9e096034-887d-4130-a128-675b3940d737"), true, "Estradiol", null, 450, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("cf0b3824-1b04-703c-87bd-acde882eb006"), "CHEM-TROP", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Troponin", null, 320, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("d044cb1e-09ee-6139-a901-7c1494c1609c"), "CHEM-LIP", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Lipase", null, 290, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("d5073802-dbca-2531-a3c2-2463f1098a2b"), "HEMA-CBC", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"), true, "Complete blood count", null, 630, "Whole blood (EDTA)", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("df52522f-b2af-9933-8b14-d92799a7f11d"), "CHEM-ALP", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Alkaline phosphatase", null, 160, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("e788e645-839c-ee3f-aa76-46617613f93f"), "CHEM-TBIL", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "Total bilirubin", null, 180, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("e7f5a352-db31-5b32-a20a-167b47cedb9d"), "CHEM-TIBC", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("769cd4cb-d2a9-a331-b962-0a87bf61b48a"), true, "TIBC", null, 350, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("eb28ba17-cf2f-e238-b3da-bcf7547ff0ef"), "HEMA-BF", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"), true, "Blood film", null, 700, "Whole blood (EDTA)", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("ec33bdcc-5997-d234-b42b-b91dcf28d22f"), "HORM-VITD", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("9e096034-887d-4130-a128-675b3940d737"), true, "Vitamin D", null, 520, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("f0e511fe-d7d8-5f38-b994-de534c153812"), "HORM-CORT", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("9e096034-887d-4130-a128-675b3940d737"), true, "Cortisol", null, 500, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("f42969af-c381-bb36-8d51-51bc7635f68d"), "PARA-GUE", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("0a06c485-b880-d53a-b130-4ae1a97b258d"), true, "Urine examination", null, 580, "Urine", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("f75ea2b1-9f03-3b33-b104-a454387d319a"), "HEMA-HGB", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("3d6bb930-1302-cf3c-8fef-2d8a506a40ab"), true, "Hemoglobin", null, 650, "Whole blood (EDTA)", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("f8b64074-29af-c139-a28b-f1ab62cb9694"), "HORM-INS", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("9e096034-887d-4130-a128-675b3940d737"), true, "Insulin", null, 510, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) },
                    { new Guid("ffca4d16-c01a-653a-88be-d0e0b7cdc924"), "HORM-LH", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), new Guid("9e096034-887d-4130-a128-675b3940d737"), true, "LH", null, 430, "Serum", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) }
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The counter table has no foreign keys in either direction, so it can be dropped
            // first without affecting the rest.
            migrationBuilder.DropTable(
                name: "order_day_counters");

            // Line tables are dropped before orders, test_panels and tests, so no table is dropped
            // while another may still reference its rows.
            migrationBuilder.DropTable(
                name: "order_items");

            // Panel items reference both panels and tests, so they go before either of those
            // tables.
            migrationBuilder.DropTable(
                name: "test_panel_items");

            // Orders can go only once order_items, the sole table referencing them, is gone.
            migrationBuilder.DropTable(
                name: "orders");

            // Panels are referenced by both item tables, which have been dropped above.
            migrationBuilder.DropTable(
                name: "test_panels");

            // Dropping tests also removes every seeded test row, so no separate DeleteData is
            // needed for the catalog seed.
            migrationBuilder.DropTable(
                name: "tests");

            // The role link names the permission code, so it is removed before the permission row
            // itself.
            migrationBuilder.DeleteData(
                table: "role_permissions",
                keyColumns: new[] { "PermissionCode", "RoleId" },
                keyValues: new object[] { "catalog.manage", new Guid("527ac4ff-8317-d039-b8be-b80d6d54b408") });

            // Removes the permission by its Code alone; after this no trace of catalog.manage
            // added by Up remains.
            migrationBuilder.DeleteData(
                table: "permissions",
                keyColumn: "Code",
                keyValue: "catalog.manage");
        }
    }
}
