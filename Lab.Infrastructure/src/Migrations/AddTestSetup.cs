/*
 * Adds versioned test definitions: each test has numbered versions, each version lists result
 * components, and each component holds reference rules picked by kind, sex and age band. Deletes
 * cascade downward from a version to its components and their rules, while links to tests and
 * users use Restrict. Filtered unique indexes let a test hold at most one draft and one approved
 * version at a time. Up then seeds a "tests.setup" permission granted to two roles, a draft
 * version 1 for each seeded test, and the components of those drafts. Down drops the tables
 * child-first and deletes the permission rows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using System;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    public partial class AddTestSetup : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each row ties one test to a numbered definition. Status, together with the approver
            // and timestamp columns, records where the version is in its lifecycle. Method and
            // Note are free text of up to 150 and 500 characters. CreatedBy, ApprovedBy,
            // ApprovedAt and RetiredAt are nullable, and only ck_test_versions_approved below
            // makes any of them mandatory. xmin is mapped as the row version, so EF Core compares
            // it on update and a write based on a stale read fails with a concurrency exception
            // instead of overwriting.
            migrationBuilder.CreateTable(
                name: "test_versions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    TestId = table.Column<Guid>(type: "uuid", nullable: false),
                    VersionNo = table.Column<int>(type: "integer", nullable: false),
                    Status = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    Method = table.Column<string>(type: "character varying(150)", maxLength: 150, nullable: true),
                    Note = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    CreatedBy = table.Column<Guid>(type: "uuid", nullable: true),
                    ApprovedBy = table.Column<Guid>(type: "uuid", nullable: true),
                    ApprovedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    RetiredAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // Id is the key that test_components reference. The human-facing VersionNo is
                    // unique only within one test, through IX_test_versions_TestId_VersionNo.
                    table.PrimaryKey("PK_test_versions", x => x.Id);
                    // Any status other than 'draft' needs both approval columns. For example, an
                    // 'approved' row with ApprovedBy set but ApprovedAt null is refused. A
                    // 'retired' row must also keep both, so clearing them when a version is
                    // retired fails. Drafts may leave them null, which is how the seeded rows
                    // pass. RetiredAt is not required by any check, even for 'retired'.
                    table.CheckConstraint("ck_test_versions_approved", "\"Status\" = 'draft' OR (\"ApprovedBy\" IS NOT NULL AND \"ApprovedAt\" IS NOT NULL)");
                    // Status accepts only these three lowercase words and is compared as exact
                    // text. The filtered indexes below rely on the same literal values 'draft' and
                    // 'approved'.
                    table.CheckConstraint("ck_test_versions_status", "\"Status\" IN ('draft','approved','retired')");
                    // A version cannot be inserted for a test id that has no tests row. A test
                    // that has any version, including a retired one, cannot be deleted.
                    table.ForeignKey(
                        name: "FK_test_versions_tests_TestId",
                        column: x => x.TestId,
                        principalTable: "tests",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // A NULL ApprovedBy is not checked against users, so drafts need no approver.
                    // Once set, the user it names cannot be deleted while the version refers to
                    // them.
                    table.ForeignKey(
                        name: "FK_test_versions_users_ApprovedBy",
                        column: x => x.ApprovedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // CreatedBy is nullable and the seeded versions leave it empty, which this key
                    // accepts. A non-null value must name an existing user, and that user is then
                    // protected from deletion by Restrict.
                    table.ForeignKey(
                        name: "FK_test_versions_users_CreatedBy",
                        column: x => x.CreatedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // A component is one result line within a version. Code is a short identifier of up to
            // 30 characters, and Name is its display label. ResultType selects numeric, choice or
            // text. Unit, Decimals and Section are optional. Choices holds up to 2000 characters,
            // and the seed stores options separated by newlines, such as A, B, AB and O for blood
            // group. SortOrder is an unchecked integer, and the seed spaces it in steps of 10
            // within each version.
            migrationBuilder.CreateTable(
                name: "test_components",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    VersionId = table.Column<Guid>(type: "uuid", nullable: false),
                    Code = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                    Name = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: false),
                    ResultType = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    Unit = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: true),
                    Decimals = table.Column<int>(type: "integer", nullable: true),
                    Section = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: true),
                    Choices = table.Column<string>(type: "character varying(2000)", maxLength: 2000, nullable: true),
                    SortOrder = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // Id is the key that reference_rules use. Code is not unique on its own: it is
                    // unique only together with VersionId, through
                    // IX_test_components_VersionId_Code.
                    table.PrimaryKey("PK_test_components", x => x.Id);
                    // BETWEEN is inclusive, so 0 and 6 pass while -1 and 7 are refused. NULL
                    // leaves the place count unset, and every seeded component uses NULL. Six
                    // matches the number of fractional digits that numeric(18,6) gives Low and
                    // High in reference_rules.
                    table.CheckConstraint("ck_test_components_decimals", "\"Decimals\" IS NULL OR \"Decimals\" BETWEEN 0 AND 6");
                    // Only these three exact values are accepted. No constraint links Choices,
                    // Unit or Decimals to the chosen type, so for example a 'text' row may carry a
                    // Unit, as the seeded "/HPF" rows do.
                    table.CheckConstraint("ck_test_components_type", "\"ResultType\" IN ('numeric','choice','text')");
                    // This is a Cascade key, unlike the Restrict keys on test_versions. Deleting a
                    // version deletes its components, and through the cascade on reference_rules
                    // it also deletes their rules. For example, deleting the seeded version whose
                    // components run WBC, RBC, HGB through MPV removes those ten rows together.
                    table.ForeignKey(
                        name: "FK_test_components_test_versions_VersionId",
                        column: x => x.VersionId,
                        principalTable: "test_versions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each rule belongs to one component and describes a range for one kind, sex and age
            // band. Low and High are numeric(18,6), so values keep up to six decimal places and
            // twelve digits before the point. Text holds a range written as words, up to 60
            // characters. The age bounds store a count and a unit letter side by side. Up seeds no
            // rules, so this table starts empty.
            migrationBuilder.CreateTable(
                name: "reference_rules",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ComponentId = table.Column<Guid>(type: "uuid", nullable: false),
                    Kind = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    Sex = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    AgeFrom = table.Column<int>(type: "integer", nullable: false),
                    AgeFromUnit = table.Column<string>(type: "character varying(1)", maxLength: 1, nullable: false),
                    AgeTo = table.Column<int>(type: "integer", nullable: true),
                    AgeToUnit = table.Column<string>(type: "character varying(1)", maxLength: 1, nullable: true),
                    Low = table.Column<decimal>(type: "numeric(18,6)", nullable: true),
                    High = table.Column<decimal>(type: "numeric(18,6)", nullable: true),
                    Text = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: true),
                    SortOrder = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // Id is a surrogate key. No unique index stops two rules for the same
                    // component from covering the same kind, sex and age band.
                    table.PrimaryKey("PK_reference_rules", x => x.Id);
                    // AgeFrom must be zero or more, with a unit of 'd', 'm' or 'y'. AgeTo and
                    // AgeToUnit must be both NULL, for an open upper end, or both set, with AgeTo
                    // zero or more. For example, 0 'd' to 28 'd' passes, 18 'y' with no upper
                    // bound passes, and AgeTo 12 with a NULL AgeToUnit is refused. The check does
                    // not compare the lower bound with the upper one.
                    table.CheckConstraint("ck_reference_rules_age", "\"AgeFrom\" >= 0 AND \"AgeFromUnit\" IN ('d','m','y') AND ((\"AgeTo\" IS NULL AND \"AgeToUnit\" IS NULL) OR (\"AgeTo\" >= 0 AND \"AgeToUnit\" IN ('d','m','y')))");
                    // Kind is either 'normal' or 'critical'. Both kinds sit in the same table and
                    // are told apart only by this column.
                    table.CheckConstraint("ck_reference_rules_kind", "\"Kind\" IN ('normal','critical')");
                    // When both limits are present, Low must be strictly less than High. For
                    // example, 3.5 and 5.5 pass, while 5.5 and 5.5 or 6 and 5 are refused. If
                    // either limit is NULL the check passes, which allows one-sided ranges such as
                    // only a Low of 3.5, or a rule with no numeric limits at all.
                    table.CheckConstraint("ck_reference_rules_limits", "\"Low\" IS NULL OR \"High\" IS NULL OR \"Low\" < \"High\"");
                    // Sex accepts only these three exact values.
                    table.CheckConstraint("ck_reference_rules_sex", "\"Sex\" IN ('any','male','female')");
                    // This Cascade key is the second step of the chain from test_versions.
                    // Removing a component, directly or through its version, removes all of its
                    // rules with no separate delete needed.
                    table.ForeignKey(
                        name: "FK_reference_rules_test_components_ComponentId",
                        column: x => x.ComponentId,
                        principalTable: "test_components",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // PostgreSQL does not index foreign key columns on its own. This index serves lookups
            // of a component's rules and the cascade delete from test_components without a full
            // scan of this table.
            migrationBuilder.CreateIndex(
                name: "IX_reference_rules_ComponentId",
                table: "reference_rules",
                column: "ComponentId");

            // The same code may appear in different versions, but only once per version. For
            // example, HGB exists in two seeded versions, yet a second HGB in the same version is
            // refused. VersionId leads the index, so it also serves lookups by version and the
            // cascade from test_versions.
            migrationBuilder.CreateIndex(
                name: "IX_test_components_VersionId_Code",
                table: "test_components",
                columns: new[] { "VersionId", "Code" },
                unique: true);

            // This plain index on ApprovedBy lets the Restrict check on deleting a user, and
            // queries by approver, find matching versions without scanning the table.
            migrationBuilder.CreateIndex(
                name: "IX_test_versions_ApprovedBy",
                table: "test_versions",
                column: "ApprovedBy");

            // This is the same kind of index for CreatedBy. Seeded rows hold NULL there.
            migrationBuilder.CreateIndex(
                name: "IX_test_versions_CreatedBy",
                table: "test_versions",
                column: "CreatedBy");

            // This partial unique index covers only rows with Status 'approved', so a test has at
            // most one approved version. An update that makes a second version 'approved' is
            // refused while another version of that test is still 'approved', so the old one must
            // leave that status first. PostgreSQL checks a unique index as each statement runs, so
            // this order matters even inside one transaction.
            migrationBuilder.CreateIndex(
                name: "IX_test_versions_one_approved",
                table: "test_versions",
                column: "TestId",
                unique: true,
                filter: "\"Status\" = 'approved'");

            // This partial index covers only drafts, so each test has at most one draft at a time.
            // Retired rows are outside both filters, so for example a test can hold a retired
            // version 1, an approved version 2 and a draft version 3, but adding a second draft is
            // refused. The seed depends on this too: each seeded draft must name a different
            // TestId.
            migrationBuilder.CreateIndex(
                name: "IX_test_versions_one_draft",
                table: "test_versions",
                column: "TestId",
                unique: true,
                filter: "\"Status\" = 'draft'");

            // Version numbers are unique per test. Every seeded row uses 1, so the next version of
            // a seeded test needs another number. No check requires the numbers to be positive or
            // to follow in order.
            migrationBuilder.CreateIndex(
                name: "IX_test_versions_TestId_VersionNo",
                table: "test_versions",
                columns: new[] { "TestId", "VersionNo" },
                unique: true);

            // This inserts the permission code that the grants below name. It comes before the
            // role_permissions rows so that those grants refer to a code that already exists when
            // they are written. Down removes it by Code in its last step.
            migrationBuilder.InsertData(
                table: "permissions",
                columns: new[] { "Code", "Area" },
                columnTypes: new[] { "character varying(60)", "character varying(20)" },
                values: new object[,]
                {
                    { "tests.setup", "clinical" }
                });

            // Two grants give "tests.setup" to two roles. Each row is identified by the pair of
            // PermissionCode and RoleId, which is the same key pair that Down uses to delete a
            // grant.
            migrationBuilder.InsertData(
                table: "role_permissions",
                columns: new[] { "PermissionCode", "RoleId" },
                columnTypes: new[] { "text", "uuid" },
                values: new object[,]
                {
                    { "tests.setup", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "tests.setup", new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276") }
                });

            // This seeds version 1 as a draft for each listed test, and it runs after the indexes
            // so those rules apply to it. With Status 'draft', ck_test_versions_approved allows
            // ApprovedBy and ApprovedAt to stay NULL. Each TestId must differ from the others and
            // must already exist in tests, or IX_test_versions_one_draft or the Restrict key
            // refuses the row. CreatedAt and UpdatedAt share one fixed timestamp at zero offset,
            // and CreatedBy, Method, Note and RetiredAt are left NULL.
            migrationBuilder.InsertData(
                table: "test_versions",
                columns: new[] { "Id", "ApprovedAt", "ApprovedBy", "CreatedAt", "CreatedBy", "Method", "Note", "RetiredAt", "Status", "TestId", "UpdatedAt", "VersionNo" },
                columnTypes: new[] { "uuid", "timestamp with time zone", "uuid", "timestamp with time zone", "uuid", "character varying(150)", "character varying(500)", "timestamp with time zone", "character varying(10)", "uuid", "timestamp with time zone", "integer" },
                values: new object[,]
                {
                    { new Guid("0c03771b-27d1-113d-8ae9-5af7ea8adfa7"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("b4e0a2b4-cf3b-2d39-b15e-337ffafc8cda"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("5d0652e5-e798-9036-a855-0c1faba0e8d0"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("15d834e1-c354-f631-a218-08ee23c246d1"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("caebfca6-bffd-6731-a6a9-eeddda72f151"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("17c7f760-2c3b-153a-806e-e88ee4881e1e"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("c78f452e-1d1a-6f3c-bc5d-53b6c35631e4"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("193c2741-e28d-5633-927f-9b9622d0b64c"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("31e97105-7315-aa36-bfaa-c0e9648db756"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("1bce1bf0-d137-a435-b3a7-8a4f88d2d1a3"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("e7f5a352-db31-5b32-a20a-167b47cedb9d"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("20915375-a2d9-d73e-b267-44874d16ae32"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("c081b74c-66de-6b3d-b252-09b333741e2f"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("20e7dacb-4eea-c036-80e9-23e808d96522"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("766d0452-4e4b-8032-a70c-820eca08d24c"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("215ddfa7-0b41-3b38-a6c7-d71f2d3215d9"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("ba9dca6a-5fbd-cb38-8118-dcf0505fcde3"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("2579f6fe-83c0-1c3a-89c2-c68287115406"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("eb28ba17-cf2f-e238-b3da-bcf7547ff0ef"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("292ac652-9de3-443a-9502-44d1304e2fc9"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("ec33bdcc-5997-d234-b42b-b91dcf28d22f"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("2d96bbbd-7b6d-c03d-814a-e5130b2f82a6"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("4dc6d5fb-1774-c03f-b40e-3f4fa53eefbb"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("4263d48c-40fd-293c-b0d1-ef2f5d654245"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("5ee78e0f-efca-4b37-8ec7-69496a850467"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("428d352b-a1c1-c13d-abf1-80b55e0358e1"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("cc8dda9c-6f6f-2c3b-aa57-9d49d378892c"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("46636a96-4a83-df31-97db-4aa73b96c78f"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("00c4ebbb-13c7-b136-acb5-63082c68ffca"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("469761b3-f253-cb3d-b067-dc574a23fc04"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("0bcb6803-13ab-7831-9833-0c0d832745d4"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("47771fc8-4944-0630-a579-1c8e4c832489"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("19d8ee57-c479-c431-8b60-16a033b542b1"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("484a9d83-450f-243a-a1b0-3c79ba5f91cb"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("aa0abc2b-fe5f-e939-ab48-d2024c6524c2"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("4cd68111-f849-2430-8599-04284e0fa306"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("a0dd0272-39e5-3539-a515-6348cfeb796b"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("51800bbd-6a71-f132-bc75-876e3640a919"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("f0e511fe-d7d8-5f38-b994-de534c153812"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("53079185-9463-9534-ac95-d3ac43116fdb"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("63f49907-296c-bb3e-9984-966ad3fe4686"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("56c10adb-a482-7e35-84d0-2a3cd991b1a9"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("6aeb383d-965e-8134-9b80-578ee0ddaca6"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("604f2758-3001-e43f-8640-b44473160c6a"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("03c04b39-367f-1b32-8141-0b9db9d12287"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("61362b59-aa9d-c830-a30f-e57576d546c5"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("5f0b33e1-4553-4e37-9475-4f8ef3ff49d3"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("6b2ea203-5eee-1b3e-8796-479055cf67eb"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("96602b96-f016-1331-89bd-5cdc6ea2587d"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("d5073802-dbca-2531-a3c2-2463f1098a2b"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("7270f4a7-d81d-e733-a58d-73fecad5e536"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("74fbeea8-56af-3c35-8f53-4505a351bbff"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("736e65d6-6230-7d31-a14c-7a99eb95c530"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("944f57c2-b5ef-c535-b61b-c83a10487f0a"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("76dc2f8b-264c-4c39-a32d-ec964245f887"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("2f038e2a-e7e1-893b-93f0-daeb042dbac0"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("7c927aa1-950d-c333-9e1f-6c27bf24ce06"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("f75ea2b1-9f03-3b33-b104-a454387d319a"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("7e31c999-0075-1f35-a2b4-79717453957a"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("a6bc632a-c149-f935-8a4d-136c64dae520"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("835c5b4f-78f7-863a-ade3-c857c93243c6"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("f8b64074-29af-c139-a28b-f1ab62cb9694"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("88271ee2-463a-da35-a5f7-0125fab6db51"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("c3e07c39-2d30-7d35-aba4-3be6ddacfb29"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("8948a675-df52-5930-8744-10ceb4a1f7c3"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("498e70d3-8db7-5033-9078-294e262d6cff"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("123e04bb-1812-2d3f-b127-c7f7371712d0"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("8f511cd6-3610-bf34-82e2-d42a318817f2"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("288d0f3c-3763-eb39-89f1-9b93dce09d9f"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("93d3c293-c5d6-cb33-a7e9-637d16605895"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("b3d86518-d41f-d038-9080-7d1fee6b0747"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("9f247d17-9061-3432-8b10-c3e4af2f5188"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("93cd399a-a5ce-ae32-893a-0f068418063a"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("a0d84098-3d06-b93d-b365-61301bfe514d"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("6f29f64c-425a-f23b-9503-56854115a3ca"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("a31d05ce-f130-ef3d-b5fd-1f1b0b5639c6"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("381fbe16-b307-dc3e-a43a-c92ade70a9fd"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("a3e84370-8149-a738-9f9b-e0f0cb31befa"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("b7423798-cbf1-7036-b06c-f6df6174d59a"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("a3fe7d7e-9250-7136-97d9-36fcd8a9796d"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("3fd464e0-e59c-de33-ac4a-e99f1e22bab1"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("a4361561-1ad7-f830-a55e-3bfbadc9dacd"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("656858bc-70ef-1e34-842e-c177300ea56c"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("a71a0277-2eec-d431-8f8b-3d7e1978da13"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("81ea9a59-ccb1-aa37-b234-ed3b0c2e4773"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("af276070-f2ce-b537-ae4b-a12250dc92e9"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("cd7c0062-dd25-ba3e-9a69-c35a3118fd40"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("b39d495a-6386-0430-843d-fc811577fbdb"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("cf0b3824-1b04-703c-87bd-acde882eb006"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("b555a04c-3ae0-2030-a52a-14c2cdc65c56"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("068992ef-159d-d23f-b718-501eb12a531a"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("bc4458b9-3faf-c130-bd18-ca3c80e6c766"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("ffca4d16-c01a-653a-88be-d0e0b7cdc924"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("c4c359c5-d48f-5038-9f7f-d28732dbbb04"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("8f660775-9eca-7832-bfe8-423e3bc9fea0"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("c4f25e99-cee7-323b-8418-9a84e244d1f7"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("51f02e47-e55c-c83c-a203-1bfdd6c9cb25"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("c718e3c4-3fc6-ef38-8296-e2b972539ef6"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("04a4046b-6eef-9936-8699-e1bdabfef07a"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("c9e9e984-504d-0b39-bd4a-ac839c43f4c9"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("beae7cd3-f19d-8136-908a-97dad6236da9"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("cbe99369-8b18-fb3c-a1a4-44ab8176cdf3"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("0c34f28d-56fe-b335-afcf-626a33d9c5fd"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("d26590c1-d101-f135-bbc8-e8bb0df15004"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("0418778e-8312-0835-beb0-45085c694719"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("d351bafa-1c13-2e30-973e-c535309b741f"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("02740388-abc4-293b-b725-2888d8eed964"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("d36cc2ec-5ae1-e330-9ba3-3314beef2007"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("9409957a-b240-ce36-b730-a94e1b8a76b7"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("d60b1902-536d-9533-af7c-e842e9ee8ad2"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("1c6ec3c5-4f7f-da34-9ca0-165df1369cec"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("d8c8b5db-4df4-5e33-93c2-94779a27866d"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("5225dc58-13d3-b336-9bbd-63c23dd6a2f8"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("d8f3fa44-9823-f936-b59e-72d45fd2e6e8"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("369cb071-10f2-4d32-a52e-efee4a751ffa"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("da72f120-e1d1-1e32-984a-bdf992391b0d"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("a3bb1714-b387-1e30-87cb-61c0f67e684b"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("dbf380c8-7b2f-463a-97f2-1a655ebc5077"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("e788e645-839c-ee3f-aa76-46617613f93f"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("dcbb468c-bf40-cf31-ad98-ca1bfca8cda3"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("bb0b03f8-468e-693b-bc3e-527fbf6d6058"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("e1e2df33-7ebf-263c-8c22-6af9e522aa43"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("47301a77-3075-5339-bcc1-8d9b6c49c9f8"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("e250e0fb-1046-7535-963b-482f996cdccc"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("8abccf55-e8f8-2932-929f-37a37763c9e6"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("e2e0566b-242a-193a-9f8c-9e5c3b4de588"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("a0ca91a1-a3a9-6b3e-aa3c-957179eb60db"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("e337150c-fd59-fb37-8292-cde548499632"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("d044cb1e-09ee-6139-a901-7c1494c1609c"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("e46d0245-70f8-2f3c-961c-d9ef9671a845"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("99a56937-d4f8-cf3b-88c1-1bfd0440e27a"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("f42969af-c381-bb36-8d51-51bc7635f68d"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("ea2262eb-0428-a03c-9113-8a55574c1a26"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("df52522f-b2af-9933-8b14-d92799a7f11d"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("f10cf57d-51d5-b53f-adf5-0a43c1af71fc"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("63e5b0d0-9e00-b934-9c62-10f9e8e8eab0"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("fad150ff-0b97-5a3c-831c-0aca72777e13"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("1f67805b-1f9b-a03f-a247-461d7791f413"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("fb64a71c-5562-953d-9404-d310c5a1c3a0"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("481c2c84-7b43-8c34-8205-6dba1ca51bb6"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 },
                    { new Guid("ffa0cf9b-3ad7-2e39-b90f-8c037efda8d3"), null, null, new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), null, null, null, null, "draft", new Guid("af570500-75e8-853c-8b02-c094d2f7271a"), new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), 1 }
                });

            // Each component names its version through VersionId, so this insert must follow the
            // test_versions seed above. Within one version, codes are distinct and SortOrder rises
            // in tens. For example, one version lists WBC 10, RBC 20, HGB 30, HCT 40 and so on up
            // to MPV 100. The differential version separates percentage and absolute counts by
            // Section, "%" or "#". Only 'choice' rows fill Choices, and every row leaves Decimals
            // NULL, which satisfies ck_test_components_decimals.
            migrationBuilder.InsertData(
                table: "test_components",
                columns: new[] { "Id", "Choices", "Code", "Decimals", "Name", "ResultType", "Section", "SortOrder", "Unit", "VersionId" },
                columnTypes: new[] { "uuid", "character varying(2000)", "character varying(30)", "integer", "character varying(120)", "character varying(10)", "character varying(60)", "integer", "character varying(30)", "uuid" },
                values: new object[,]
                {
                    { new Guid("045860e7-4d4e-f93d-bbe7-4951b8a65a66"), null, "FOL", null, "Folate", "numeric", null, 10, "ng/mL", new Guid("8f511cd6-3610-bf34-82e2-d42a318817f2") },
                    { new Guid("0b7894ff-fafe-393d-9d09-3c0761446825"), null, "HGB", null, "Hemoglobin", "numeric", null, 30, "g/dL", new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f") },
                    { new Guid("0dc444b7-3bfb-9731-9465-d39f78490ea0"), null, "PLT", null, "Platelets", "numeric", null, 90, "×10³/µL", new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f") },
                    { new Guid("10034cd3-ea51-663a-b478-993f04c7f1b8"), null, "ORG", null, "Organism", "text", null, 10, null, new Guid("7e31c999-0075-1f35-a2b4-79717453957a") },
                    { new Guid("10515cb1-00ce-183b-8897-758e3bee957e"), null, "AST", null, "AST", "numeric", null, 10, "U/L", new Guid("7270f4a7-d81d-e733-a58d-73fecad5e536") },
                    { new Guid("10576082-4167-ec3a-b65d-3c06a6acc8cc"), null, "LYMPH#", null, "Lymphocytes", "numeric", "#", 70, "×10³/µL", new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d") },
                    { new Guid("105c9e74-cbb4-5f3a-a44a-8b341ea7f013"), null, "TP", null, "Total protein", "numeric", null, 10, "g/dL", new Guid("d8f3fa44-9823-f936-b59e-72d45fd2e6e8") },
                    { new Guid("10a30a2a-036d-7138-9a02-544ff6460223"), null, "EOS%", null, "Eosinophils", "numeric", "%", 40, "%", new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d") },
                    { new Guid("14b8ef4a-3c3a-5530-b4f0-738ecb25128e"), null, "NEUT#", null, "Neutrophils", "numeric", "#", 60, "×10³/µL", new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d") },
                    { new Guid("179f895d-9354-a53d-8dbc-f7621ea22d2f"), null, "LYMPH%", null, "Lymphocytes", "numeric", "%", 20, "%", new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d") },
                    { new Guid("17a0beef-f378-1e3e-8f61-73cd140e4f44"), null, "HCT", null, "Hematocrit (PCV)", "numeric", null, 10, "%", new Guid("6b2ea203-5eee-1b3e-8796-479055cf67eb") },
                    { new Guid("184bff4d-d8a3-1031-8cad-80fb3814d82b"), null, "CYSTS", null, "Cysts", "text", "Microscopic", 80, null, new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a") },
                    { new Guid("18604e5e-e414-e63e-a2bb-1c3132279d11"), null, "FAT", null, "Fat", "text", "Microscopic", 100, null, new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a") },
                    { new Guid("1b8dce56-6f4a-893a-b4e1-e74bc5d7e664"), null, "LH", null, "LH", "numeric", null, 10, "mIU/mL", new Guid("bc4458b9-3faf-c130-bd18-ca3c80e6c766") },
                    { new Guid("1ccd3f31-00db-913f-a756-32095835b23b"), null, "AMH", null, "AMH", "numeric", null, 10, "ng/mL", new Guid("15d834e1-c354-f631-a218-08ee23c246d1") },
                    { new Guid("1e56ec1e-3f63-1a3b-82b8-220abb673743"), null, "BASO#", null, "Basophils", "numeric", "#", 100, "×10³/µL", new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d") },
                    { new Guid("20c14092-ba48-7438-8809-fcc8f97352b9"), null, "NEUT%", null, "Neutrophils", "numeric", "%", 10, "%", new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d") },
                    { new Guid("20d14565-d757-2936-9b54-73de2b5ef75e"), null, "TG", null, "Triglycerides", "numeric", null, 10, "mg/dL", new Guid("d351bafa-1c13-2e30-973e-c535309b741f") },
                    { new Guid("243aea18-a9d1-983d-b3e7-6ea5e2d895c9"), null, "PROT", null, "Protein", "text", "Chemical", 50, null, new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c") },
                    { new Guid("28c86554-1361-3c3e-87cd-605eb5bfb8db"), null, "TROP", null, "Troponin", "numeric", null, 10, "ng/mL", new Guid("b39d495a-6386-0430-843d-fc811577fbdb") },
                    { new Guid("297fd122-274d-bf3e-bd4e-634851344002"), null, "UA", null, "Uric acid", "numeric", null, 10, "mg/dL", new Guid("20915375-a2d9-d73e-b267-44874d16ae32") },
                    { new Guid("2ad4b97e-ba68-9e39-a771-e5bd794fa2a0"), null, "GLU-F", null, "Glucose (fasting)", "numeric", null, 10, "mg/dL", new Guid("61362b59-aa9d-c830-a30f-e57576d546c5") },
                    { new Guid("31847d2b-66b2-4f3e-bcf4-925edbeaee21"), null, "MG", null, "Magnesium", "numeric", null, 10, "mg/dL", new Guid("d26590c1-d101-f135-bbc8-e8bb0df15004") },
                    { new Guid("33ec8c75-c546-da3d-82ba-91429d1f2876"), null, "PLT", null, "Platelets", "numeric", null, 10, "×10³/µL", new Guid("f10cf57d-51d5-b53f-adf5-0a43c1af71fc") },
                    { new Guid("36cd5d54-a863-ad3d-8577-a823b3c4f722"), null, "DBIL", null, "Direct bilirubin", "numeric", null, 10, "mg/dL", new Guid("e46d0245-70f8-2f3c-961c-d9ef9671a845") },
                    { new Guid("3820dea8-408e-b339-85ff-b922b4359e53"), null, "ALB", null, "Albumin", "numeric", null, 10, "g/dL", new Guid("a31d05ce-f130-ef3d-b5fd-1f1b0b5639c6") },
                    { new Guid("3845be79-afe4-0930-9aee-780a683b0edd"), null, "T4", null, "T4", "numeric", null, 10, "µg/dL", new Guid("c4f25e99-cee7-323b-8418-9a84e244d1f7") },
                    { new Guid("388fa436-6b6c-3b32-a5f1-1bb1d5f1a41e"), null, "PTH", null, "PTH", "numeric", null, 10, "pg/mL", new Guid("e1e2df33-7ebf-263c-8c22-6af9e522aa43") },
                    { new Guid("3a855441-93e2-5d38-b129-a72f1ed99ada"), null, "LDL", null, "LDL cholesterol", "numeric", null, 10, "mg/dL", new Guid("a0d84098-3d06-b93d-b365-61301bfe514d") },
                    { new Guid("3aa351ee-2289-1a3e-b0e0-3a7af046d758"), null, "NIT", null, "Nitrite", "text", "Chemical", 100, null, new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c") },
                    { new Guid("3b170c39-3bec-f535-b1b7-b0f8449624d7"), null, "EOS#", null, "Eosinophils", "numeric", "#", 90, "×10³/µL", new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d") },
                    { new Guid("3d3b7f02-284a-d631-81a1-c4c20219de3c"), null, "PUS", null, "Pus cells", "text", "Microscopic", 110, "/HPF", new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c") },
                    { new Guid("425e78b8-7d52-1033-aa3d-fad704640b79"), "Negative\nPositive", "RH", null, "Rh (D)", "choice", null, 20, null, new Guid("c4c359c5-d48f-5038-9f7f-d28732dbbb04") },
                    { new Guid("455088cc-8959-d33e-8e08-010b3d709469"), null, "RBC", null, "RBC", "text", "Microscopic", 120, "/HPF", new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c") },
                    { new Guid("493cbcb8-6b7b-a93d-98f4-49fe74b9dd11"), null, "GLU-R", null, "Glucose (random)", "numeric", null, 10, "mg/dL", new Guid("da72f120-e1d1-1e32-984a-bdf992391b0d") },
                    { new Guid("49613a30-2d80-ff33-b633-bd1e5b48ff2f"), "Negative\nPositive", "HPA", null, "H. pylori antigen", "choice", null, 10, null, new Guid("dcbb468c-bf40-cf31-ad98-ca1bfca8cda3") },
                    { new Guid("4e631bd5-ddeb-db35-9859-e3af8f3d07c0"), null, "WBC", null, "WBC", "numeric", null, 10, "×10³/µL", new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f") },
                    { new Guid("4f650a44-1915-e639-bc33-f494020225cc"), null, "SG", null, "Specific gravity", "numeric", "Physical", 30, null, new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c") },
                    { new Guid("50e3d49c-55b8-c432-a62b-0f69e7f45bf5"), "Negative\nPositive", "SICK", null, "Sickling test", "choice", null, 10, null, new Guid("a3e84370-8149-a738-9f9b-e0f0cb31befa") },
                    { new Guid("51791662-a1f2-d234-9f64-c23759393d00"), null, "LIP", null, "Lipase", "numeric", null, 10, "U/L", new Guid("e337150c-fd59-fb37-8292-cde548499632") },
                    { new Guid("546375f2-4f39-c231-8b8e-a46efbb6acf3"), null, "AMY", null, "Amylase", "numeric", null, 10, "U/L", new Guid("a71a0277-2eec-d431-8f8b-3d7e1978da13") },
                    { new Guid("550479ce-cbd7-243b-9c52-a33b6e61e90a"), null, "MONO#", null, "Monocytes", "numeric", "#", 80, "×10³/µL", new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d") },
                    { new Guid("5f2d1f22-49b0-6b31-afbd-8910817cbcf6"), null, "TROPH", null, "Trophozoites", "text", "Microscopic", 90, null, new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a") },
                    { new Guid("5fef9d6a-b9b5-3d38-9965-96236e8548ec"), null, "FT3", null, "Free T3", "numeric", null, 10, "pg/mL", new Guid("d60b1902-536d-9533-af7c-e842e9ee8ad2") },
                    { new Guid("6000db80-39ed-363e-afac-beb0a2075b5b"), null, "PSA", null, "PSA", "numeric", null, 10, "ng/mL", new Guid("20e7dacb-4eea-c036-80e9-23e808d96522") },
                    { new Guid("60159352-c6b1-6238-a22b-a5c8880db8ad"), null, "PROG", null, "Progesterone", "numeric", null, 10, "ng/mL", new Guid("53079185-9463-9534-ac95-d3ac43116fdb") },
                    { new Guid("6373cb92-7e1f-a930-924d-fb0a373a98b7"), null, "COUNT", null, "Count", "text", null, 30, null, new Guid("7e31c999-0075-1f35-a2b4-79717453957a") },
                    { new Guid("6517c23a-1852-293d-955d-9ba56bb8f145"), null, "MCV", null, "MCV", "numeric", null, 50, "fL", new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f") },
                    { new Guid("6583507d-a5e5-253a-bf9e-7d864986ecc6"), null, "GGT", null, "GGT", "numeric", null, 10, "U/L", new Guid("ffa0cf9b-3ad7-2e39-b90f-8c037efda8d3") },
                    { new Guid("66c598b9-b425-5a3f-9ef6-5c099d58f012"), null, "EPI", null, "Epithelial cells", "text", "Microscopic", 130, "/HPF", new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c") },
                    { new Guid("67a9aa81-3d57-493f-88b1-84b244c58a33"), null, "CASTS", null, "Casts", "text", "Microscopic", 140, null, new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c") },
                    { new Guid("68cffa3e-e8e6-7933-a584-c2d2da84d012"), "A\nB\nAB\nO", "ABO", null, "Blood group", "choice", null, 10, null, new Guid("c4c359c5-d48f-5038-9f7f-d28732dbbb04") },
                    { new Guid("6a6be23e-718a-7731-99c9-ad19eab98ebc"), null, "ALP", null, "Alkaline phosphatase", "numeric", null, 10, "U/L", new Guid("ea2262eb-0428-a03c-9113-8a55574c1a26") },
                    { new Guid("6d836e3a-42e9-1d31-a334-0da564ac612c"), null, "CREA", null, "Creatinine", "numeric", null, 10, "mg/dL", new Guid("193c2741-e28d-5633-927f-9b9622d0b64c") },
                    { new Guid("6f620dbe-8eae-e93e-bd7d-24728f523be3"), null, "PUS", null, "Pus cells", "text", "Microscopic", 50, "/HPF", new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a") },
                    { new Guid("6fe6fba7-5957-d538-aa6d-123e68ee3a24"), null, "B12", null, "Vitamin B12", "numeric", null, 10, "pg/mL", new Guid("9f247d17-9061-3432-8b10-c3e4af2f5188") },
                    { new Guid("729826b9-bd3e-dd3f-bf76-0f1556d403ac"), null, "CONSIST", null, "Consistency", "text", "Macroscopic", 20, null, new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a") },
                    { new Guid("72dce286-b6ea-f83d-a7bb-b8b5ab6a6867"), null, "HBA1C", null, "HbA1c", "numeric", null, 10, "%", new Guid("0c03771b-27d1-113d-8ae9-5af7ea8adfa7") },
                    { new Guid("774c0ad4-b205-2b33-98af-8c4353d5e339"), null, "T3", null, "T3", "numeric", null, 10, "ng/mL", new Guid("e2e0566b-242a-193a-9f8c-9e5c3b4de588") },
                    { new Guid("77ba2085-d70c-b930-81c9-ee4b6c5af5f8"), null, "K", null, "Potassium", "numeric", null, 10, "mmol/L", new Guid("46636a96-4a83-df31-97db-4aa73b96c78f") },
                    { new Guid("788b0180-0c69-f638-a9aa-6641236ae387"), null, "RBC", null, "RBC", "numeric", null, 20, "×10⁶/µL", new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f") },
                    { new Guid("79992c2c-35aa-a537-97a3-7f5c81a86241"), null, "GLU-PP", null, "Glucose (2 h after meal)", "numeric", null, 10, "mg/dL", new Guid("88271ee2-463a-da35-a5f7-0125fab6db51") },
                    { new Guid("7ace0f0a-5cf4-093c-a478-0664d333e64d"), null, "PHOS", null, "Phosphorus", "numeric", null, 10, "mg/dL", new Guid("4cd68111-f849-2430-8599-04284e0fa306") },
                    { new Guid("7bc96fea-213e-ee31-843b-f116d0f3f641"), null, "CKMB", null, "CK-MB", "numeric", null, 10, "U/L", new Guid("604f2758-3001-e43f-8640-b44473160c6a") },
                    { new Guid("7ce3b58f-32dc-3537-8d92-a9923f69dfe0"), null, "BF", null, "Blood film", "text", null, 10, null, new Guid("2579f6fe-83c0-1c3a-89c2-c68287115406") },
                    { new Guid("7fff20df-a4c0-3e36-ab13-5f4504456bcc"), null, "RBC", null, "RBC", "text", "Microscopic", 60, "/HPF", new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a") },
                    { new Guid("80a3ed2f-36db-e13a-8a77-586478a277b1"), null, "TSH", null, "TSH", "numeric", null, 10, "µIU/mL", new Guid("d36cc2ec-5ae1-e330-9ba3-3314beef2007") },
                    { new Guid("82d91ce4-3a63-be3a-a562-4537e2f4215d"), null, "CA", null, "Calcium", "numeric", null, 10, "mg/dL", new Guid("47771fc8-4944-0630-a579-1c8e4c832489") },
                    { new Guid("83ec2938-02bf-cf34-8c6b-7f8a3aaedc04"), null, "COLOR", null, "Color", "text", "Macroscopic", 10, null, new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a") },
                    { new Guid("88255879-5154-f03a-8119-11f91c3ee067"), null, "FE", null, "Iron", "numeric", null, 10, "µg/dL", new Guid("fad150ff-0b97-5a3c-831c-0aca72777e13") },
                    { new Guid("9137409a-9e1c-153c-9c07-b090de3e1c65"), null, "MONO%", null, "Monocytes", "numeric", "%", 30, "%", new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d") },
                    { new Guid("94525765-3de6-a33c-90c3-195320ed4c0f"), null, "STARCH", null, "Starch", "text", "Microscopic", 110, null, new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a") },
                    { new Guid("94ba2b86-6f85-db33-8f39-d6bbbcaaf09a"), null, "RDW-CV", null, "RDW-CV", "numeric", null, 80, "%", new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f") },
                    { new Guid("952448b5-d8d5-7936-a6f7-922ec0bcb719"), null, "ALT", null, "ALT", "numeric", null, 10, "U/L", new Guid("d8c8b5db-4df4-5e33-93c2-94779a27866d") },
                    { new Guid("96f6fdcb-aa91-593e-9b27-7db26e48b1a8"), null, "INS", null, "Insulin", "numeric", null, 10, "µIU/mL", new Guid("835c5b4f-78f7-863a-ade3-c857c93243c6") },
                    { new Guid("98ec21ce-54ac-de3d-ad1b-8490303cb056"), null, "BHCG", null, "Beta hCG", "numeric", null, 10, "mIU/mL", new Guid("17c7f760-2c3b-153a-806e-e88ee4881e1e") },
                    { new Guid("98f4a4c7-8af8-eb3d-bab5-45546bd51e6a"), null, "RETIC", null, "Reticulocytes", "numeric", null, 10, "%", new Guid("736e65d6-6230-7d31-a14c-7a99eb95c530") },
                    { new Guid("9bd7ad36-08a4-f53b-94bd-6f3ce52f2a25"), null, "BIL", null, "Bilirubin", "text", "Chemical", 90, null, new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c") },
                    { new Guid("9beb98bd-cc65-0c3e-857c-abe4d7965925"), null, "FSH", null, "FSH", "numeric", null, 10, "mIU/mL", new Guid("cbe99369-8b18-fb3c-a1a4-44ab8176cdf3") },
                    { new Guid("a0c0eb8b-be7e-143b-ae2e-b64c31a8aa9a"), null, "PRL", null, "Prolactin", "numeric", null, 10, "ng/mL", new Guid("215ddfa7-0b41-3b38-a6c7-d71f2d3215d9") },
                    { new Guid("a15a8d42-ad7b-e83e-868b-b0e258521738"), null, "LDH", null, "LDH", "numeric", null, 10, "U/L", new Guid("a4361561-1ad7-f830-a55e-3bfbadc9dacd") },
                    { new Guid("a2d70d08-a141-cb3a-bc7e-184ceb8eca33"), null, "OVA", null, "Ova", "text", "Microscopic", 70, null, new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a") },
                    { new Guid("a3643f48-7536-ff30-808b-3de6039775aa"), null, "MUCUS", null, "Mucus", "text", "Macroscopic", 30, null, new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a") },
                    { new Guid("aa1967c1-ed42-6334-a259-b0b42c40a499"), null, "GLU", null, "Glucose", "text", "Chemical", 60, null, new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c") },
                    { new Guid("ae7884a9-9f2e-0e3f-958e-451d0093808f"), null, "MCH", null, "MCH", "numeric", null, 60, "pg", new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f") },
                    { new Guid("af4b722a-e066-453c-b584-0b797ef6e8f4"), null, "BT", null, "Bleeding time", "numeric", null, 10, "min", new Guid("a3fe7d7e-9250-7136-97d9-36fcd8a9796d") },
                    { new Guid("b2cb82e2-2615-0030-a668-933e47062ebb"), "Negative\nPositive", "IGG", null, "Toxoplasma IgG", "choice", null, 10, null, new Guid("428d352b-a1c1-c13d-abf1-80b55e0358e1") },
                    { new Guid("b7e1ff1b-6871-0134-85c4-31caf8f77244"), null, "BLOOD", null, "Blood", "text", "Chemical", 80, null, new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c") },
                    { new Guid("bc19de4a-b1bf-693d-959d-40c09eab82ef"), "Negative\nPositive", "IGM", null, "Toxoplasma IgM", "choice", null, 20, null, new Guid("428d352b-a1c1-c13d-abf1-80b55e0358e1") },
                    { new Guid("bcf03cd0-d33e-8132-9bd2-68879987de5e"), null, "VITD", null, "Vitamin D", "numeric", null, 10, "ng/mL", new Guid("292ac652-9de3-443a-9502-44d1304e2fc9") },
                    { new Guid("bd4e94ef-7d97-9d38-861d-c322ff1fb7c3"), null, "PH", null, "pH", "numeric", "Chemical", 40, null, new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c") },
                    { new Guid("bdb8c042-766a-5a3f-8596-5715482e1c82"), null, "TIBC", null, "TIBC", "numeric", null, 10, "µg/dL", new Guid("1bce1bf0-d137-a435-b3a7-8a4f88d2d1a3") },
                    { new Guid("c0a8b734-8c9e-e330-b78a-f436151403a7"), null, "HCT", null, "Hematocrit (PCV)", "numeric", null, 40, "%", new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f") },
                    { new Guid("c3b06c26-37e1-e239-81ca-2a553babac25"), null, "TBIL", null, "Total bilirubin", "numeric", null, 10, "mg/dL", new Guid("dbf380c8-7b2f-463a-97f2-1a655ebc5077") },
                    { new Guid("c3d45b08-c85f-8c32-b549-9d9af55470f6"), null, "KET", null, "Ketones", "text", "Chemical", 70, null, new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c") },
                    { new Guid("ca2fa569-e4d1-9d32-bc96-9642c71e8341"), null, "MPV", null, "MPV", "numeric", null, 100, "fL", new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f") },
                    { new Guid("cc438f6f-4fe1-b83a-991e-8d30266113d1"), null, "FT4", null, "Free T4", "numeric", null, 10, "ng/dL", new Guid("4263d48c-40fd-293c-b0d1-ef2f5d654245") },
                    { new Guid("cd89fc69-e4d6-7a34-8af8-c98e96ab9089"), null, "CL", null, "Chloride", "numeric", null, 10, "mmol/L", new Guid("56c10adb-a482-7e35-84d0-2a3cd991b1a9") },
                    { new Guid("cfca354e-ad3b-7a3f-83ed-b1099c5a1339"), null, "HGB", null, "Hemoglobin", "numeric", null, 10, "g/dL", new Guid("7c927aa1-950d-c333-9e1f-6c27bf24ce06") },
                    { new Guid("d2b8a99e-8ba4-7431-832c-6135ff31c44a"), null, "UREA", null, "Urea", "numeric", null, 10, "mg/dL", new Guid("fb64a71c-5562-953d-9404-d310c5a1c3a0") },
                    { new Guid("d33dc177-3b35-3e3f-858a-55f9112c329c"), null, "VLDL", null, "VLDL cholesterol", "numeric", null, 10, "mg/dL", new Guid("e250e0fb-1046-7535-963b-482f996cdccc") },
                    { new Guid("d3b2bb38-4cd7-133d-9370-af1bc49377cb"), null, "BASO%", null, "Basophils", "numeric", "%", 50, "%", new Guid("0d1a4bce-abfd-2834-b422-5839d8a9340d") },
                    { new Guid("d5a51c6d-c88f-c231-a62d-fbfae04cf26b"), null, "COLOR", null, "Color", "text", "Physical", 10, null, new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c") },
                    { new Guid("da064a9d-1f10-5336-b374-1d9714dc9a0a"), null, "CT", null, "Clotting time", "numeric", null, 20, "min", new Guid("a3fe7d7e-9250-7136-97d9-36fcd8a9796d") },
                    { new Guid("da6a3e4a-8d41-7d30-9645-a6184096c2c8"), null, "CORT", null, "Cortisol", "numeric", null, 10, "µg/dL", new Guid("51800bbd-6a71-f132-bc75-876e3640a919") },
                    { new Guid("dd731514-ad07-a138-bc14-d1d5b45e8156"), null, "BACT", null, "Bacteria", "text", "Microscopic", 160, null, new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c") },
                    { new Guid("e0f6dea4-ef44-aa31-9e78-fcd0794420ae"), null, "APPEAR", null, "Appearance", "text", "Physical", 20, null, new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c") },
                    { new Guid("e1e3bb40-b861-793c-a08e-45b36e1725e3"), null, "ESR", null, "ESR", "numeric", null, 10, "mm/hr", new Guid("b555a04c-3ae0-2030-a52a-14c2cdc65c56") },
                    { new Guid("e56b91bf-4dd4-ae34-8790-0db673dbfed2"), null, "NA", null, "Sodium", "numeric", null, 10, "mmol/L", new Guid("469761b3-f253-cb3d-b067-dc574a23fc04") },
                    { new Guid("e6644e62-fd60-b736-ae3b-234b01dda7a2"), null, "CRP", null, "C-reactive protein", "numeric", null, 10, "mg/L", new Guid("484a9d83-450f-243a-a1b0-3c79ba5f91cb") },
                    { new Guid("e94c95c8-9d58-b831-932e-81dd73f62cb0"), null, "MCHC", null, "MCHC", "numeric", null, 70, "g/dL", new Guid("6cf5a7ec-2e13-8535-9768-5ce1b1f9e33f") },
                    { new Guid("ee3851fd-1b24-473d-8f30-9fbdd9b3ab1f"), null, "STAGE", null, "Stage", "text", null, 20, null, new Guid("7e31c999-0075-1f35-a2b4-79717453957a") },
                    { new Guid("ef35a09f-3be8-883c-b5f0-b2168c7c8bea"), null, "CK", null, "Creatine kinase", "numeric", null, 10, "U/L", new Guid("c9e9e984-504d-0b39-bd4a-ac839c43f4c9") },
                    { new Guid("f15f9a1f-46bf-db3a-92fa-b28cf19fa2ed"), null, "CHOL", null, "Cholesterol", "numeric", null, 10, "mg/dL", new Guid("8948a675-df52-5930-8744-10ceb4a1f7c3") },
                    { new Guid("f4dfb235-1f88-1238-94af-91da000afa8c"), null, "TESTO", null, "Testosterone", "numeric", null, 10, "ng/dL", new Guid("93d3c293-c5d6-cb33-a7e9-637d16605895") },
                    { new Guid("f91d6dba-e0de-d33c-94af-740e965067d9"), null, "BLOOD", null, "Blood", "text", "Macroscopic", 40, null, new Guid("8e1e8cb8-ddfd-9435-969f-50952c981b9a") },
                    { new Guid("fabdccdd-56dd-7830-864f-ad3000a2bb9f"), null, "E2", null, "Estradiol", "numeric", null, 10, "pg/mL", new Guid("af276070-f2ce-b537-ae4b-a12250dc92e9") },
                    { new Guid("fbe4e38f-70fc-8538-80b7-699cf97d791b"), "Negative\nPositive", "OB", null, "Occult blood", "choice", null, 10, null, new Guid("c718e3c4-3fc6-ef38-8296-e2b972539ef6") },
                    { new Guid("fd8d0eff-e4d8-8a31-b455-ab5a49606536"), null, "FERR", null, "Ferritin", "numeric", null, 10, "ng/mL", new Guid("2d96bbbd-7b6d-c03d-814a-e5130b2f82a6") },
                    { new Guid("fdc0a05a-c8e7-033e-a501-4d1269938e6d"), null, "CRYST", null, "Crystals", "text", "Microscopic", 150, null, new Guid("e7eb7a57-2a40-e838-8776-a867ae9c565c") },
                    { new Guid("ff04df73-fc8c-c132-953c-9833fc5a81fd"), null, "HDL", null, "HDL cholesterol", "numeric", null, 10, "mg/dL", new Guid("76dc2f8b-264c-4c39-a32d-ec964245f887") }
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // reference_rules and test_components are dropped before test_versions.
            migrationBuilder.DropTable(
                name: "reference_rules");

            // test_components is dropped after reference_rules, because the rules hold a foreign
            // key to it. Dropping the table also removes its seeded rows and its unique index.
            migrationBuilder.DropTable(
                name: "test_components");

            // Once nothing references it, test_versions is dropped together with its seeded drafts
            // and its filtered indexes. No separate DeleteData is needed for those seeded rows.
            migrationBuilder.DropTable(
                name: "test_versions");

            // The grant is removed before the permission row, so no role_permissions entry is left
            // naming a "tests.setup" code that no longer exists.
            migrationBuilder.DeleteData(
                table: "role_permissions",
                keyColumns: new[] { "PermissionCode", "RoleId" },
                keyValues: new object[] { "tests.setup", new Guid("39e51f48-2b77-ce3e-96cc-00b6cabe4ebb") });

            // This matches a single permission row by its Code and is the last step, undoing the
            // first insert of Up.
            migrationBuilder.DeleteData(
                table: "permissions",
                keyColumn: "Code",
                keyValue: "tests.setup");
        }
    }
}
