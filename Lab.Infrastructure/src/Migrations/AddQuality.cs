/*
 * Adds quality control to the schema. It creates instruments per department, their maintenance
 * events, QC controls with an accepted Low to High range per test, the QC runs recorded against
 * those controls, and instrument messages that are either matched to an order item or quarantined.
 * It also adds QC state and override columns to result_versions, grants two new permissions to
 * roles, and moves qc.manage into the clinical area. Raw SQL then installs qc_state_of, which
 * works out a test's QC state for a day. It also adds a release trigger that uses that state, and
 * triggers that stop recorded rows from changing. Down removes the triggers and functions first,
 * then the tables, checks, seed rows and columns.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using NpgsqlTypes;
using System;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    [DbContext(typeof(LabDbContext))]
    [Migration("20261207162424_AddQuality")]
    public partial class AddQuality : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Instrument codes are unique across all departments, not per department (see
            // IX_instruments_Code).
            migrationBuilder.CreateTable(
                name: "instruments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    DepartmentId = table.Column<Guid>(type: "uuid", nullable: false),
                    Code = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                    Name = table.Column<string>(type: "character varying(150)", maxLength: 150, nullable: false),
                    Kind = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                    Model = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    SerialNo = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: true),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_instruments", x => x.Id);
                    // Kind accepts only these two lowercase values. Any other spelling, including
                    // a change of case, is rejected.
                    table.CheckConstraint("ck_instruments_kind", "\"Kind\" IN ('analyzer','simulator')");
                    table.ForeignKey(
                        name: "FK_instruments_departments_DepartmentId",
                        column: x => x.DepartmentId,
                        principalTable: "departments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Day is a separate date column beside the At timestamp. Nothing here derives one from
            // the other, so whoever writes the row must set both.
            migrationBuilder.CreateTable(
                name: "maintenance_events",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    InstrumentId = table.Column<Guid>(type: "uuid", nullable: false),
                    Kind = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                    Description = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: false),
                    By = table.Column<Guid>(type: "uuid", nullable: false),
                    At = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    Day = table.Column<DateOnly>(type: "date", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_maintenance_events", x => x.Id);
                    // Kind must be one of these four lowercase values.
                    table.CheckConstraint("ck_maintenance_events_kind", "\"Kind\" IN ('maintenance','calibration','repair','other')");
                    // Restrict on both keys stops an instrument or a user from being deleted while
                    // events refer to it.
                    table.ForeignKey(
                        name: "FK_maintenance_events_instruments_InstrumentId",
                        column: x => x.InstrumentId,
                        principalTable: "instruments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_maintenance_events_users_By",
                        column: x => x.By,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // InstrumentId is nullable, so a control can belong to a test and a department without
            // being tied to one instrument.
            migrationBuilder.CreateTable(
                name: "qc_controls",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    TestId = table.Column<Guid>(type: "uuid", nullable: false),
                    DepartmentId = table.Column<Guid>(type: "uuid", nullable: false),
                    InstrumentId = table.Column<Guid>(type: "uuid", nullable: true),
                    ComponentCode = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                    Material = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: false),
                    Level = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                    LotNo = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: false),
                    ExpiryDate = table.Column<DateOnly>(type: "date", nullable: false),
                    Low = table.Column<decimal>(type: "numeric(18,6)", nullable: false),
                    High = table.Column<decimal>(type: "numeric(18,6)", nullable: false),
                    Unit = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: true),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedBy = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_qc_controls", x => x.Id);
                    // The range is strict. Low 5 with High 5 is rejected, while Low 4.9 with High
                    // 5.1 passes. Both bounds are numeric(18,6), which allows up to 12 digits
                    // before the decimal point and 6 after it.
                    table.CheckConstraint("ck_qc_controls_range", "\"Low\" < \"High\"");
                    table.ForeignKey(
                        name: "FK_qc_controls_departments_DepartmentId",
                        column: x => x.DepartmentId,
                        principalTable: "departments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // A NULL InstrumentId is not checked against instruments. A non-null one must
                    // exist and keeps that instrument from being deleted.
                    table.ForeignKey(
                        name: "FK_qc_controls_instruments_InstrumentId",
                        column: x => x.InstrumentId,
                        principalTable: "instruments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_qc_controls_tests_TestId",
                        column: x => x.TestId,
                        principalTable: "tests",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_qc_controls_users_CreatedBy",
                        column: x => x.CreatedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Id is an identity column generated always, so each insert gets a higher value and an
            // explicit Id is refused. qc_state_of relies on the highest Id being the latest run of
            // the day. Pass is stored as its own column; nothing in this schema computes it from
            // Value and the control's range.
            migrationBuilder.CreateTable(
                name: "qc_runs",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityAlwaysColumn),
                    ControlId = table.Column<Guid>(type: "uuid", nullable: false),
                    TestId = table.Column<Guid>(type: "uuid", nullable: false),
                    Value = table.Column<decimal>(type: "numeric(18,6)", nullable: false),
                    Pass = table.Column<bool>(type: "boolean", nullable: false),
                    Note = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    By = table.Column<Guid>(type: "uuid", nullable: false),
                    At = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    Day = table.Column<DateOnly>(type: "date", nullable: false),
                    CorrectiveAction = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    ActionBy = table.Column<Guid>(type: "uuid", nullable: true),
                    ActionAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_qc_runs", x => x.Id);
                    // The three action columns change together. They are all NULL while no action
                    // is recorded, or all set. A CorrectiveAction without ActionBy or ActionAt is
                    // rejected.
                    table.CheckConstraint("ck_qc_runs_action", "(\"CorrectiveAction\" IS NULL) = (\"ActionBy\" IS NULL) AND (\"ActionBy\" IS NULL) = (\"ActionAt\" IS NULL)");
                    // A corrective action may only be recorded on a failed run. When Pass is true,
                    // CorrectiveAction must stay NULL.
                    table.CheckConstraint("ck_qc_runs_action_on_failure", "\"CorrectiveAction\" IS NULL OR NOT \"Pass\"");
                    table.ForeignKey(
                        name: "FK_qc_runs_qc_controls_ControlId",
                        column: x => x.ControlId,
                        principalTable: "qc_controls",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_qc_runs_tests_TestId",
                        column: x => x.TestId,
                        principalTable: "tests",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_qc_runs_users_ActionBy",
                        column: x => x.ActionBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // By and ActionBy both point at users, so a user who recorded a run or its
                    // corrective action cannot be deleted.
                    table.ForeignKey(
                        name: "FK_qc_runs_users_By",
                        column: x => x.By,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each received message is stored raw, up to 4000 characters. The fields taken from it
            // are kept as nullable text, and Id is generated always, as in qc_runs.
            migrationBuilder.CreateTable(
                name: "instrument_messages",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityAlwaysColumn),
                    InstrumentId = table.Column<Guid>(type: "uuid", nullable: false),
                    MessageId = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    Raw = table.Column<string>(type: "character varying(4000)", maxLength: 4000, nullable: false),
                    SpecimenNo = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: true),
                    TestCode = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: true),
                    ValueText = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: true),
                    Status = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                    Problem = table.Column<string>(type: "character varying(40)", maxLength: 40, nullable: true),
                    OrderItemId = table.Column<Guid>(type: "uuid", nullable: true),
                    ReceivedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    ReceivedBy = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_instrument_messages", x => x.Id);
                    // The status is tied to the other two columns. A matched row must name an
                    // order item and carry no problem, and a quarantined row must carry a problem
                    // and no order item. For example, Status 'matched' with Problem set fails both
                    // branches and is rejected.
                    table.CheckConstraint("ck_instrument_messages_match", "(\"Status\" = 'matched' AND \"OrderItemId\" IS NOT NULL AND \"Problem\" IS NULL) OR (\"Status\" = 'quarantined' AND \"OrderItemId\" IS NULL AND \"Problem\" IS NOT NULL)");
                    table.CheckConstraint("ck_instrument_messages_status", "\"Status\" IN ('matched','quarantined')");
                    table.ForeignKey(
                        name: "FK_instrument_messages_instruments_InstrumentId",
                        column: x => x.InstrumentId,
                        principalTable: "instruments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // A matched message points at its order item with Restrict, so that item
                    // cannot be deleted while the message exists.
                    table.ForeignKey(
                        name: "FK_instrument_messages_order_items_OrderItemId",
                        column: x => x.OrderItemId,
                        principalTable: "order_items",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_instrument_messages_users_ReceivedBy",
                        column: x => x.ReceivedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // The pair InstrumentId and MessageId is unique. If one instrument sends the same
            // message id twice, the second insert is rejected, while two different instruments may
            // use the same id.
            migrationBuilder.CreateIndex(
                name: "IX_instrument_messages_InstrumentId_MessageId",
                table: "instrument_messages",
                columns: new[] { "InstrumentId", "MessageId" },
                unique: true);

            // Plain indexes on the foreign key columns let PostgreSQL check for referencing rows,
            // when a referenced row is deleted, without scanning these tables.
            migrationBuilder.CreateIndex(
                name: "IX_instrument_messages_OrderItemId",
                table: "instrument_messages",
                column: "OrderItemId");

            migrationBuilder.CreateIndex(
                name: "IX_instrument_messages_ReceivedBy",
                table: "instrument_messages",
                column: "ReceivedBy");

            // Status leads this index, so listing messages with one status, such as quarantined,
            // ordered by ReceivedAt can use it.
            migrationBuilder.CreateIndex(
                name: "IX_instrument_messages_Status_ReceivedAt",
                table: "instrument_messages",
                columns: new[] { "Status", "ReceivedAt" });

            migrationBuilder.CreateIndex(
                name: "IX_instruments_Code",
                table: "instruments",
                column: "Code",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_instruments_DepartmentId",
                table: "instruments",
                column: "DepartmentId");

            migrationBuilder.CreateIndex(
                name: "IX_maintenance_events_By",
                table: "maintenance_events",
                column: "By");

            // Orders each instrument's events by time, so an instrument's history can be read
            // straight from the index.
            migrationBuilder.CreateIndex(
                name: "IX_maintenance_events_InstrumentId_At",
                table: "maintenance_events",
                columns: new[] { "InstrumentId", "At" });

            migrationBuilder.CreateIndex(
                name: "IX_qc_controls_CreatedBy",
                table: "qc_controls",
                column: "CreatedBy");

            migrationBuilder.CreateIndex(
                name: "IX_qc_controls_DepartmentId",
                table: "qc_controls",
                column: "DepartmentId");

            migrationBuilder.CreateIndex(
                name: "IX_qc_controls_InstrumentId",
                table: "qc_controls",
                column: "InstrumentId");

            // A control is unique per test, component, material, level and lot. Adding a second
            // control with all five values equal fails even when the first control is inactive.
            migrationBuilder.CreateIndex(
                name: "IX_qc_controls_TestId_ComponentCode_Material_Level_LotNo",
                table: "qc_controls",
                columns: new[] { "TestId", "ComponentCode", "Material", "Level", "LotNo" },
                unique: true);

            // Matches the filter in qc_state_of, which selects a test's active controls.
            migrationBuilder.CreateIndex(
                name: "IX_qc_controls_TestId_IsActive",
                table: "qc_controls",
                columns: new[] { "TestId", "IsActive" });

            migrationBuilder.CreateIndex(
                name: "IX_qc_runs_ActionBy",
                table: "qc_runs",
                column: "ActionBy");

            migrationBuilder.CreateIndex(
                name: "IX_qc_runs_By",
                table: "qc_runs",
                column: "By");

            // Matches the lateral subquery in qc_state_of, which looks up runs by ControlId and
            // Day.
            migrationBuilder.CreateIndex(
                name: "IX_qc_runs_ControlId_Day",
                table: "qc_runs",
                columns: new[] { "ControlId", "Day" });

            // Lets all runs for a test on one day be found without going through its controls.
            migrationBuilder.CreateIndex(
                name: "IX_qc_runs_TestId_Day",
                table: "qc_runs",
                columns: new[] { "TestId", "Day" });

            // Fourteen characters fits the longest allowed value, not_required, which has 12. All
            // three new columns are nullable, so existing versions get NULL.
            migrationBuilder.AddColumn<string>(
                name: "QcState",
                table: "result_versions",
                type: "character varying(14)",
                maxLength: 14,
                nullable: true);

            // QcOverrideReason and QcOverrideBy record why a version was let past missing or
            // failed QC and by which user. The checks below keep the two paired.
            migrationBuilder.AddColumn<string>(
                name: "QcOverrideReason",
                table: "result_versions",
                type: "character varying(300)",
                maxLength: 300,
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "QcOverrideBy",
                table: "result_versions",
                type: "uuid",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_result_versions_QcOverrideBy",
                table: "result_versions",
                column: "QcOverrideBy");

            // Restrict keeps a user who overrode QC from being deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_result_versions_users_QcOverrideBy",
                table: "result_versions",
                column: "QcOverrideBy",
                principalTable: "users",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // This check holds three rules. QcOverrideReason and QcOverrideBy are set together. A
            // state of missing or failed needs a reason. A reason is only allowed when the state
            // is missing or failed. For example, QcState 'failed' with no reason breaks the second
            // rule, and QcState 'valid' with a reason breaks the third.
            migrationBuilder.AddCheckConstraint(
                name: "ck_result_versions_qc_override",
                table: "result_versions",
                sql: "(\"QcOverrideReason\" IS NULL) = (\"QcOverrideBy\" IS NULL) AND (\"QcState\" IS NULL OR \"QcState\" IN ('not_required','valid') OR \"QcOverrideReason\" IS NOT NULL) AND (\"QcOverrideReason\" IS NULL OR \"QcState\" IN ('missing','failed'))");

            // QcState must be NULL or one of the four values; NULL is what versions that existed
            // before this migration hold.
            migrationBuilder.AddCheckConstraint(
                name: "ck_result_versions_qc_state",
                table: "result_versions",
                sql: "\"QcState\" IS NULL OR \"QcState\" IN ('not_required','valid','missing','failed')");

            // Seeds the two new permission codes ahead of the role grants that name them.
            migrationBuilder.InsertData(
                table: "permissions",
                columns: new[] { "Code", "Area" },
                columnTypes: new[] { "character varying(60)", "character varying(20)" },
                values: new object[,]
                {
                    { "instruments.manage", "system" },
                    { "qc.run", "clinical" }
                });

            // Grants instruments.manage to two roles and qc.run to three, each role given by a
            // fixed id.
            migrationBuilder.InsertData(
                table: "role_permissions",
                columns: new[] { "PermissionCode", "RoleId" },
                columnTypes: new[] { "text", "uuid" },
                values: new object[,]
                {
                    { "instruments.manage", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "instruments.manage", new Guid("e55d7525-e6af-d432-a18a-1b44247d0ac2") },
                    { "qc.run", new Guid("0ffcfee7-531a-a133-9a4a-60e5050abf8d") },
                    { "qc.run", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "qc.run", new Guid("31e4689f-d7de-b035-8ffc-2f57861b1276") }
                });

            // qc.manage is not inserted here. This only moves the existing row's Area to clinical.
            migrationBuilder.UpdateData(
                table: "permissions",
                keyColumns: new[] { "Code" },
                keyColumnTypes: new[] { "character varying(60)" },
                keyValues: new object[] { "qc.manage" },
                columns: new[] { "Area" },
                columnTypes: new[] { "character varying(20)" },
                values: new object[] { "clinical" });

            // qc_state_of reads each active control's run with the highest Id that day. A control
            // with no run that day yields Pass NULL, and failed outranks missing: one failed and
            // one unrun control give failed, and no active controls give not_required. The release
            // check runs only when Status changes to released with no override reason, and takes
            // the day from ReleasedAt in the Asia/Baghdad zone. quality_locked lets a run gain its
            // corrective action only while CorrectiveAction is NULL and nothing else changes, and
            // lets a control change only IsActive and UpdatedAt. The remaining triggers call
            // finance_locked(), which must already exist.
            migrationBuilder.Sql(
                """
                -- The QC state of a test on a lab day, as QualityGate.StateAsync reads it: the latest run of
                -- each active control.
                CREATE FUNCTION qc_state_of(uuid, date) RETURNS text LANGUAGE sql STABLE AS $$
                    SELECT CASE WHEN count(*) = 0 THEN 'not_required'
                                WHEN bool_or(r."Pass" = false) THEN 'failed'
                                WHEN bool_or(r."Pass" IS NULL) THEN 'missing'
                                ELSE 'valid' END
                    FROM qc_controls c
                    LEFT JOIN LATERAL (SELECT q."Pass" FROM qc_runs q WHERE q."ControlId" = c."Id" AND q."Day" = $2
                                       ORDER BY q."Id" DESC LIMIT 1) r ON true
                    WHERE c."TestId" = $1 AND c."IsActive"
                $$;
                -- A release with missing or failed QC needs its override reason.
                CREATE FUNCTION result_release_qc() RETURNS trigger LANGUAGE plpgsql AS $$
                BEGIN
                    IF NEW."Status" = 'released' AND OLD."Status" <> 'released' AND NEW."QcOverrideReason" IS NULL THEN
                        IF qc_state_of((SELECT i."TestId" FROM results r JOIN order_items i ON i."Id" = r."OrderItemId"
                                        WHERE r."Id" = NEW."ResultId"),
                                       (NEW."ReleasedAt" AT TIME ZONE 'Asia/Baghdad')::date) IN ('missing', 'failed') THEN
                            RAISE EXCEPTION 'result % needs valid QC or an override to be released', NEW."ResultId";
                        END IF;
                    END IF;
                    RETURN NEW;
                END $$;
                -- A run only gets its corrective action, once; a control only changes whether it is active.
                CREATE FUNCTION quality_locked() RETURNS trigger LANGUAGE plpgsql AS $$
                BEGIN
                    IF TG_TABLE_NAME = 'qc_runs' THEN
                        IF OLD."CorrectiveAction" IS NULL AND to_jsonb(NEW) - 'CorrectiveAction' - 'ActionBy' - 'ActionAt'
                           = to_jsonb(OLD) - 'CorrectiveAction' - 'ActionBy' - 'ActionAt' THEN
                            RETURN NEW;
                        END IF;
                    ELSIF to_jsonb(NEW) - 'IsActive' - 'UpdatedAt' = to_jsonb(OLD) - 'IsActive' - 'UpdatedAt' THEN
                        RETURN NEW;
                    END IF;
                    RAISE EXCEPTION '% row is recorded and cannot change', TG_TABLE_NAME;
                END $$;
                CREATE TRIGGER result_versions_release_qc BEFORE UPDATE ON result_versions
                    FOR EACH ROW EXECUTE FUNCTION result_release_qc();
                CREATE TRIGGER qc_runs_locked BEFORE UPDATE ON qc_runs FOR EACH ROW EXECUTE FUNCTION quality_locked();
                CREATE TRIGGER qc_controls_locked BEFORE UPDATE ON qc_controls FOR EACH ROW EXECUTE FUNCTION quality_locked();
                CREATE TRIGGER maintenance_events_no_change BEFORE UPDATE OR DELETE ON maintenance_events FOR EACH ROW EXECUTE FUNCTION finance_locked();
                CREATE TRIGGER instrument_messages_no_change BEFORE UPDATE OR DELETE ON instrument_messages FOR EACH ROW EXECUTE FUNCTION finance_locked();
                CREATE TRIGGER qc_runs_no_delete BEFORE DELETE ON qc_runs FOR EACH ROW EXECUTE FUNCTION finance_locked();
                CREATE TRIGGER qc_controls_no_delete BEFORE DELETE ON qc_controls FOR EACH ROW EXECUTE FUNCTION finance_locked();
                CREATE TRIGGER instruments_no_delete BEFORE DELETE ON instruments FOR EACH ROW EXECUTE FUNCTION finance_locked();
                """);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each trigger is dropped before the function it calls, because PostgreSQL will not
            // drop a function that a trigger still depends on. The result_versions trigger has to
            // be removed by name because that table is kept. IF EXISTS lets the script run again
            // after a partial rollback.
            migrationBuilder.Sql(@"DROP TRIGGER IF EXISTS result_versions_release_qc ON result_versions;
DROP FUNCTION IF EXISTS result_release_qc();
DROP FUNCTION IF EXISTS qc_state_of(uuid, date);
DROP TRIGGER IF EXISTS qc_runs_locked ON qc_runs;
DROP TRIGGER IF EXISTS qc_controls_locked ON qc_controls;
DROP FUNCTION IF EXISTS quality_locked();
DROP TRIGGER IF EXISTS maintenance_events_no_change ON maintenance_events;
DROP TRIGGER IF EXISTS instrument_messages_no_change ON instrument_messages;
DROP TRIGGER IF EXISTS qc_runs_no_delete ON qc_runs;
DROP TRIGGER IF EXISTS qc_controls_no_delete ON qc_controls;
DROP TRIGGER IF EXISTS instruments_no_delete ON instruments;", suppressTransaction: false);

            // The foreign key is dropped before its index and before the QcOverrideBy column it is
            // on.
            migrationBuilder.DropForeignKey(
                name: "FK_result_versions_users_QcOverrideBy",
                table: "result_versions");

            // Tables are dropped in reverse order of their foreign keys. instrument_messages,
            // maintenance_events and qc_runs refer to instruments or qc_controls, and qc_controls
            // refers to instruments, so instruments goes last. Dropping a table also drops its
            // triggers, indexes and checks.
            migrationBuilder.DropTable(
                name: "instrument_messages");

            migrationBuilder.DropTable(
                name: "maintenance_events");

            migrationBuilder.DropTable(
                name: "qc_runs");

            migrationBuilder.DropTable(
                name: "qc_controls");

            migrationBuilder.DropTable(
                name: "instruments");

            // result_versions is kept, so this index has to be dropped by name.
            migrationBuilder.DropIndex(
                name: "IX_result_versions_QcOverrideBy",
                table: "result_versions");

            // Both checks are removed before the QC columns are dropped further down.
            migrationBuilder.DropCheckConstraint(
                name: "ck_result_versions_qc_override",
                table: "result_versions");

            migrationBuilder.DropCheckConstraint(
                name: "ck_result_versions_qc_state",
                table: "result_versions");

            // Role grants are deleted before the permission rows they refer to.
            migrationBuilder.DeleteData(
                table: "role_permissions",
                keyColumns: new[] { "PermissionCode", "RoleId" },
                keyValues: new object[] { "qc.manage", new Guid("39e51f48-2b77-ce3e-96cc-00b6cabe4ebb") });

            migrationBuilder.DeleteData(
                table: "role_permissions",
                keyColumns: new[] { "PermissionCode", "RoleId" },
                keyValues: new object[] { "qc.run", new Guid("39e51f48-2b77-ce3e-96cc-00b6cabe4ebb") });

            migrationBuilder.DeleteData(
                table: "role_permissions",
                keyColumns: new[] { "PermissionCode", "RoleId" },
                keyValues: new object[] { "instruments.manage", new Guid("527ac4ff-8317-d039-b8be-b80d6d54b408") });

            migrationBuilder.DeleteData(
                table: "role_permissions",
                keyColumns: new[] { "PermissionCode", "RoleId" },
                keyValues: new object[] { "qc.run", new Guid("5585e145-de93-c639-9197-df0dc461d680") });

            migrationBuilder.DeleteData(
                table: "permissions",
                keyColumn: "Code",
                keyValue: "instruments.manage");

            migrationBuilder.DeleteData(
                table: "permissions",
                keyColumn: "Code",
                keyValue: "qc.run");

            // Dropping these columns deletes any stored QC state and override data. This is safe
            // only because the foreign key, the index and both checks that used the columns are
            // already gone.
            migrationBuilder.DropColumn(
                name: "QcOverrideBy",
                table: "result_versions");

            migrationBuilder.DropColumn(
                name: "QcOverrideReason",
                table: "result_versions");

            migrationBuilder.DropColumn(
                name: "QcState",
                table: "result_versions");

            // qc.manage is not deleted like the other two permissions. Only its Area is set back
            // to "stock".
            migrationBuilder.UpdateData(
                table: "permissions",
                keyColumn: "Code",
                keyValue: "qc.manage",
                column: "Area",
                value: "stock");
        }
    }
}
