/*
 * Creates the specimen tables: a counter table keyed by date, the specimens table with its status
 * checks and links to orders, users and an earlier specimen, an event table tied to each specimen,
 * and a join table linking specimens to order items. The rules live in the database as check
 * constraints, foreign keys and unique indexes, so a row that breaks them is refused on insert or
 * update, whichever code writes it. Down drops the four tables, dependents before specimens, and
 * removes one role_permissions row.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using System;
namespace Lab.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddSpecimens : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Day is the primary key, so each date has at most one row. Last is a plain integer
            // with no check. No foreign key links this table to specimens, so nothing in the
            // schema ties the stored value to the rows that exist there.
            migrationBuilder.CreateTable(
                name: "specimen_day_counters",
                columns: table => new
                {
                    Day = table.Column<DateOnly>(type: "date", nullable: false),
                    Last = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_specimen_day_counters", x => x.Day);
                });

            // Every foreign key on this table uses Restrict. An order or user that a specimen
            // names cannot be deleted while that reference exists, and neither can a specimen that
            // another row names as RecollectOfId. The reception, rejection and recollection
            // columns are nullable. The check constraints below decide when some of them must be
            // filled.
            migrationBuilder.CreateTable(
                name: "specimens",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrderId = table.Column<Guid>(type: "uuid", nullable: false),
                    SpecimenNo = table.Column<string>(type: "character varying(11)", maxLength: 11, nullable: false),
                    SpecimenType = table.Column<string>(type: "character varying(80)", maxLength: 80, nullable: false),
                    Notes = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    CollectedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CollectedBy = table.Column<Guid>(type: "uuid", nullable: false),
                    ReceivedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    ReceivedBy = table.Column<Guid>(type: "uuid", nullable: true),
                    Status = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                    Condition = table.Column<string>(type: "character varying(24)", maxLength: 24, nullable: true),
                    ConditionNote = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    RejectedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    RejectedBy = table.Column<Guid>(type: "uuid", nullable: true),
                    RejectReason = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    RecollectOfId = table.Column<Guid>(type: "uuid", nullable: true),
                    RequestHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    IdempotencyKey = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_specimens", x => x.Id);
                    // NULL is allowed, otherwise the value must be one of the seven listed words.
                    // The comparison is exact text, so 'hemolyzed' passes and 'Hemolyzed' or
                    // 'haemolyzed' is refused.
                    table.CheckConstraint("ck_specimens_condition", "\"Condition\" IS NULL OR \"Condition\" IN ('acceptable','hemolyzed','lipemic','icteric','clotted','insufficient_volume','other')");
                    // The PostgreSQL ~ operator applies the regular expression, which is anchored
                    // at both ends. Together with the varchar(11) type, a specimen number is
                    // exactly eleven ASCII digits. For example, '01234567890' passes, while
                    // '0123456789' (ten digits) and '0123-456789' are refused.
                    table.CheckConstraint("ck_specimens_no", "\"SpecimenNo\" ~ '^[0-9]{11}$'");
                    // This is written as an implication. It only bites when Status is 'received',
                    // and then ReceivedAt and Condition must both be set. ReceivedBy is not
                    // required by this check. Rows in 'collected' or 'rejected' may hold reception
                    // values or leave them null.
                    table.CheckConstraint("ck_specimens_received", "\"Status\" <> 'received' OR (\"ReceivedAt\" IS NOT NULL AND \"Condition\" IS NOT NULL)");
                    // A row may be 'rejected' only with a RejectReason. RejectedAt and RejectedBy
                    // are not required here, and other statuses may still carry a reason.
                    table.CheckConstraint("ck_specimens_reject_reason", "\"Status\" <> 'rejected' OR \"RejectReason\" IS NOT NULL");
                    // Status allows only these three exact lowercase values. The varchar(12)
                    // length fits all of them.
                    table.CheckConstraint("ck_specimens_status", "\"Status\" IN ('collected','received','rejected')");
                    // Restrict means the referenced orders row must exist when a specimen is
                    // inserted, and it cannot be deleted while any specimen points at it.
                    table.ForeignKey(
                        name: "FK_specimens_orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // This self-reference links a specimen to the one it replaces. Combined with
                    // the filtered unique index IX_specimens_RecollectOfId, a specimen can be
                    // named as the original by at most one other row. Because of Restrict, the
                    // original cannot be deleted while its replacement exists.
                    table.ForeignKey(
                        name: "FK_specimens_specimens_RecollectOfId",
                        column: x => x.RecollectOfId,
                        principalTable: "specimens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_specimens_users_CollectedBy",
                        column: x => x.CollectedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_specimens_users_ReceivedBy",
                        column: x => x.ReceivedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_specimens_users_RejectedBy",
                        column: x => x.RejectedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each event row is bound to one specimen and one user through Restrict keys. Action
            // holds free text of up to 24 characters with no check constraint, so the schema does
            // not limit it to a fixed set of words.
            migrationBuilder.CreateTable(
                name: "specimen_events",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    SpecimenId = table.Column<Guid>(type: "uuid", nullable: false),
                    Action = table.Column<string>(type: "character varying(24)", maxLength: 24, nullable: false),
                    At = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    By = table.Column<Guid>(type: "uuid", nullable: false),
                    Detail = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_specimen_events", x => x.Id);
                    table.ForeignKey(
                        name: "FK_specimen_events_specimens_SpecimenId",
                        column: x => x.SpecimenId,
                        principalTable: "specimens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_specimen_events_users_By",
                        column: x => x.By,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // This is a join table between specimens and order_items, with an Active flag on each
            // link. Both foreign keys use Restrict, so neither side can be deleted while a link
            // row names it.
            migrationBuilder.CreateTable(
                name: "specimen_items",
                columns: table => new
                {
                    SpecimenId = table.Column<Guid>(type: "uuid", nullable: false),
                    OrderItemId = table.Column<Guid>(type: "uuid", nullable: false),
                    Active = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows a given specimen and item pair to appear only once.
                    // A link that has been set inactive therefore cannot be inserted again as a
                    // new row for the same pair.
                    table.PrimaryKey("PK_specimen_items", x => new { x.SpecimenId, x.OrderItemId });
                    table.ForeignKey(
                        name: "FK_specimen_items_order_items_OrderItemId",
                        column: x => x.OrderItemId,
                        principalTable: "order_items",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_specimen_items_specimens_SpecimenId",
                        column: x => x.SpecimenId,
                        principalTable: "specimens",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateIndex(
                name: "IX_specimen_events_By",
                table: "specimen_events",
                column: "By");

            migrationBuilder.CreateIndex(
                name: "IX_specimen_events_SpecimenId_At",
                table: "specimen_events",
                columns: new[] { "SpecimenId", "At" });

            // This partial unique index covers only rows where Active is true. As a result, an
            // order item can have at most one active specimen link and any number of inactive
            // ones. For example, item X may have rows for specimens A (inactive) and B (active),
            // but activating A while B is still active is refused.
            migrationBuilder.CreateIndex(
                name: "IX_specimen_items_active_item",
                table: "specimen_items",
                column: "OrderItemId",
                unique: true,
                filter: "\"Active\"");

            migrationBuilder.CreateIndex(
                name: "IX_specimens_CollectedAt",
                table: "specimens",
                column: "CollectedAt");

            migrationBuilder.CreateIndex(
                name: "IX_specimens_CollectedBy",
                table: "specimens",
                column: "CollectedBy");

            // The key is unique across the whole table, so a second insert that reuses an
            // IdempotencyKey fails with a unique violation instead of creating a duplicate
            // specimen. RequestHash is not part of this index.
            migrationBuilder.CreateIndex(
                name: "IX_specimens_IdempotencyKey",
                table: "specimens",
                column: "IdempotencyKey",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_specimens_OrderId",
                table: "specimens",
                column: "OrderId");

            migrationBuilder.CreateIndex(
                name: "IX_specimens_ReceivedBy",
                table: "specimens",
                column: "ReceivedBy");

            // PostgreSQL unique indexes already allow many NULLs. The filter only keeps rows
            // without an original out of the index, while two rows naming the same original are
            // still refused.
            migrationBuilder.CreateIndex(
                name: "IX_specimens_RecollectOfId",
                table: "specimens",
                column: "RecollectOfId",
                unique: true,
                filter: "\"RecollectOfId\" IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_specimens_RejectedBy",
                table: "specimens",
                column: "RejectedBy");

            // Specimen numbers are unique across all rows and all days, not only within one day.
            migrationBuilder.CreateIndex(
                name: "IX_specimens_SpecimenNo",
                table: "specimens",
                column: "SpecimenNo",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The counter table has no foreign keys in either direction, so dropping it first does
            // not depend on the other tables.
            migrationBuilder.DropTable(
                name: "specimen_day_counters");

            // specimen_events references both specimens and users, so it must be gone before
            // specimens is dropped.
            migrationBuilder.DropTable(
                name: "specimen_events");

            migrationBuilder.DropTable(
                name: "specimen_items");

            // Dropped last, after its item, event and counter tables, so no foreign key from them
            // can block the drop.
            migrationBuilder.DropTable(
                name: "specimens");

            // Matches both key columns, so only this role loses the permission.
            migrationBuilder.DeleteData(
                table: "role_permissions",
                keyColumns: new[] { "PermissionCode", "RoleId" },
                keyValues: new object[] { "specimens.write", new Guid("5585e145-de93-c639-9197-df0dc461d680") });
        }
    }
}
