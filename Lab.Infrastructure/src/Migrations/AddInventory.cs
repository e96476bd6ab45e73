/*
 * Adds the PostgreSQL schema for stock keeping and supplier purchasing, and takes it away again.
 * Up creates ten tables in an order where every foreign key points at a table that already exists.
 * It then indexes them, widens two kind check constraints, and seeds a role, a permission, grants
 * and four accounts. Last, it installs PL/pgSQL triggers that tie each lot's remaining quantity
 * and value to its movement rows and stop decided rows from changing. Down drops those triggers
 * and functions and disables accounts_no_delete. It then drops the tables leaves first, deletes
 * the seed rows, and restores the narrower kind lists before it turns that trigger back on.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Lab.Infrastructure.Migrations;

[DbContext(typeof(LabDbContext))]
[Migration("20261207152047_AddInventory")]
public partial class AddInventory : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Suppliers have no foreign keys of their own, so this table comes first; purchase orders,
        // goods receipts and supplier payments all point at it. The xmin column is mapped as a row
        // version of PostgreSQL type xid. PostgreSQL gives each updated row version a new xmin, so
        // EF Core can use it as a concurrency token. The same mapping repeats on every table here
        // except stock_movements.
        migrationBuilder.CreateTable(
            name: "suppliers",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                Name = table.Column<string>(type: "character varying(150)", maxLength: 150, nullable: false),
                IsActive = table.Column<bool>(type: "boolean", nullable: false),
                Phone = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: true),
                Address = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                Note = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
            },
            constraints: table =>
            {
                // No unique index is declared on Name in this block. Case-insensitive uniqueness
                // comes from the lower("Name") index at the end of the trigger script, so "Alpha"
                // and "ALPHA" cannot both be stored.
                table.PrimaryKey("PK_suppliers", x => x.Id);
            });

        // Items reference departments, so that table must already exist when this runs.
        // DepartmentId is nullable, so an item may belong to no department. MinQuantity uses
        // numeric(18,3), which keeps three decimal places (for example 2.125 of a unit); every
        // quantity column in this migration does the same.
        migrationBuilder.CreateTable(
            name: "inventory_items",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                Code = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                Name = table.Column<string>(type: "character varying(150)", maxLength: 150, nullable: false),
                Unit = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                Kind = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                DepartmentId = table.Column<Guid>(type: "uuid", nullable: true),
                MinQuantity = table.Column<decimal>(type: "numeric(18,3)", nullable: false),
                TracksExpiry = table.Column<bool>(type: "boolean", nullable: false),
                IsActive = table.Column<bool>(type: "boolean", nullable: false),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_inventory_items", x => x.Id);
                // The comparison is case-sensitive, so 'Reagent' or 'REAGENT' is rejected; only
                // the three lowercase words pass. The 12-character column is long enough for the
                // longest of them, 'consumable'.
                table.CheckConstraint("ck_inventory_items_kind", "\"Kind\" IN ('reagent','consumable','other')");
                // Restrict means a department that still has items cannot be deleted. Every
                // foreign key in this migration uses Restrict, so no delete ever cascades into
                // inventory or purchasing rows.
                table.ForeignKey(
                    name: "FK_inventory_items_departments_DepartmentId",
                    column: x => x.DepartmentId,
                    principalTable: "departments",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Created after suppliers because SupplierId points there. Status has no check constraint.
        // The only value the triggers test is 'open': while a row's old Status is 'open' any
        // update passes, and once it holds anything else every update raises, even one that
        // changes nothing.
        migrationBuilder.CreateTable(
            name: "purchase_orders",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                OrderNo = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                SupplierId = table.Column<Guid>(type: "uuid", nullable: false),
                Status = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                Note = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                CreatedBy = table.Column<Guid>(type: "uuid", nullable: false),
                CancelledBy = table.Column<Guid>(type: "uuid", nullable: true),
                CancelledAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                CancelReason = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_purchase_orders", x => x.Id);
                // SupplierId is required and restricted, so a supplier with orders cannot be
                // deleted even apart from the suppliers_no_delete trigger.
                table.ForeignKey(
                    name: "FK_purchase_orders_suppliers_SupplierId",
                    column: x => x.SupplierId,
                    principalTable: "suppliers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                // CancelledBy is nullable and is filled together with CancelledAt and
                // CancelReason. All three are nullable columns, and nothing in the schema requires
                // them to be set as a group.
                table.ForeignKey(
                    name: "FK_purchase_orders_users_CancelledBy",
                    column: x => x.CancelledBy,
                    principalTable: "users",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                // CreatedBy is required, so every order must name an existing user row when it is
                // inserted.
                table.ForeignKey(
                    name: "FK_purchase_orders_users_CreatedBy",
                    column: x => x.CreatedBy,
                    principalTable: "users",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Lots are created after items because ItemId points there. Remaining and RemainingValue
        // must equal the sums of the lot's stock_movements Quantity and Value at every commit;
        // ReceivedQuantity and Cost are outside that check. Status values tested by the triggers
        // are 'available' (issues allowed) and 'rejected' (row frozen). A lot whose status is
        // neither 'available' nor 'rejected' can still be updated but cannot be issued from.
        migrationBuilder.CreateTable(
            name: "inventory_lots",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                LotNo = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: false),
                ItemId = table.Column<Guid>(type: "uuid", nullable: false),
                ExpiryDate = table.Column<DateOnly>(type: "date", nullable: true),
                Status = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                ReceivedQuantity = table.Column<decimal>(type: "numeric(18,3)", nullable: false),
                Cost = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                Remaining = table.Column<decimal>(type: "numeric(18,3)", nullable: false),
                RemainingValue = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                RejectReason = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                RejectedBy = table.Column<Guid>(type: "uuid", nullable: true),
                RejectedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_inventory_lots", x => x.Id);
                // Lots point at their item and are listed by the composite (ItemId, Status) index
                // rather than a plain ItemId index.
                table.ForeignKey(
                    name: "FK_inventory_lots_inventory_items_ItemId",
                    column: x => x.ItemId,
                    principalTable: "inventory_items",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                // RejectedBy is nullable and sits beside RejectReason and RejectedAt. The decided
                // trigger compares RejectedAt: once Status is 'rejected', an update must keep that
                // status and the same RejectedAt.
                table.ForeignKey(
                    name: "FK_inventory_lots_users_RejectedBy",
                    column: x => x.RejectedBy,
                    principalTable: "users",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Each issue records its item, receiving department, quantity and value once. The separate
        // Day date column, indexed below, supports lookups by calendar day without converting
        // CreatedAt.
        migrationBuilder.CreateTable(
            name: "stock_issues",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                IssueNo = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                ItemId = table.Column<Guid>(type: "uuid", nullable: false),
                DepartmentId = table.Column<Guid>(type: "uuid", nullable: false),
                Quantity = table.Column<decimal>(type: "numeric(18,3)", nullable: false),
                Value = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                Note = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                IssuedBy = table.Column<Guid>(type: "uuid", nullable: false),
                Day = table.Column<DateOnly>(type: "date", nullable: false),
                IdempotencyKey = table.Column<Guid>(type: "uuid", nullable: false),
                RequestHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
            },
            constraints: table =>
            {
                // Issue rows are never updated or deleted after insert once the
                // stock_issues_no_change trigger from the script below is in place, so their xmin
                // only marks the inserting transaction.
                table.PrimaryKey("PK_stock_issues", x => x.Id);
                table.ForeignKey(
                    name: "FK_stock_issues_departments_DepartmentId",
                    column: x => x.DepartmentId,
                    principalTable: "departments",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_stock_issues_inventory_items_ItemId",
                    column: x => x.ItemId,
                    principalTable: "inventory_items",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                // IssuedBy is required; together with the department and item keys, every issue
                // names three existing rows.
                table.ForeignKey(
                    name: "FK_stock_issues_users_IssuedBy",
                    column: x => x.IssuedBy,
                    principalTable: "users",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Payments carry the same IdempotencyKey and 64-character RequestHash pair as
        // stock_issues. Amount uses numeric(18,2). CashSessionId is nullable, so a payment may
        // carry no cash session; Source holds at most 10 characters and has no check constraint.
        migrationBuilder.CreateTable(
            name: "supplier_payments",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                IdempotencyKey = table.Column<Guid>(type: "uuid", nullable: false),
                RequestHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                PaymentNo = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                SupplierId = table.Column<Guid>(type: "uuid", nullable: false),
                Amount = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                Source = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                CashSessionId = table.Column<Guid>(type: "uuid", nullable: true),
                Note = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                PaidBy = table.Column<Guid>(type: "uuid", nullable: false),
                Day = table.Column<DateOnly>(type: "date", nullable: false),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_supplier_payments", x => x.Id);
                // This key points at cash_sessions, a table this migration neither creates nor
                // drops. Restrict keeps a session from being deleted while a payment refers to it.
                table.ForeignKey(
                    name: "FK_supplier_payments_cash_sessions_CashSessionId",
                    column: x => x.CashSessionId,
                    principalTable: "cash_sessions",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_supplier_payments_suppliers_SupplierId",
                    column: x => x.SupplierId,
                    principalTable: "suppliers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_supplier_payments_users_PaidBy",
                    column: x => x.PaidBy,
                    principalTable: "users",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Receipts are created after purchase_orders because PurchaseOrderId points there. A
        // receipt also stores its own SupplierId, and no constraint in this schema requires it to
        // equal the order's SupplierId. Total is numeric(18,2).
        migrationBuilder.CreateTable(
            name: "goods_receipts",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                ReceiptNo = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                PurchaseOrderId = table.Column<Guid>(type: "uuid", nullable: false),
                SupplierId = table.Column<Guid>(type: "uuid", nullable: false),
                SupplierInvoiceNo = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                Total = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                ReceivedBy = table.Column<Guid>(type: "uuid", nullable: false),
                Day = table.Column<DateOnly>(type: "date", nullable: false),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_goods_receipts", x => x.Id);
                table.ForeignKey(
                    name: "FK_goods_receipts_purchase_orders_PurchaseOrderId",
                    column: x => x.PurchaseOrderId,
                    principalTable: "purchase_orders",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_goods_receipts_suppliers_SupplierId",
                    column: x => x.SupplierId,
                    principalTable: "suppliers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_goods_receipts_users_ReceivedBy",
                    column: x => x.ReceivedBy,
                    principalTable: "users",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Order lines come after both orders and items. The decided trigger lets an update keep
        // ItemId and Quantity and only raise Received up to Quantity. For example, with Quantity
        // 10 and Received 4, a new Received of 4 to 10 passes, while 3 or 11 raises.
        migrationBuilder.CreateTable(
            name: "purchase_order_lines",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                PurchaseOrderId = table.Column<Guid>(type: "uuid", nullable: false),
                ItemId = table.Column<Guid>(type: "uuid", nullable: false),
                Quantity = table.Column<decimal>(type: "numeric(18,3)", nullable: false),
                Received = table.Column<decimal>(type: "numeric(18,3)", nullable: false),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_purchase_order_lines", x => x.Id);
                table.ForeignKey(
                    name: "FK_purchase_order_lines_inventory_items_ItemId",
                    column: x => x.ItemId,
                    principalTable: "inventory_items",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                // The unique index on (PurchaseOrderId, ItemId) below also serves lookups by
                // PurchaseOrderId alone, which is why no single-column index on it is created.
                table.ForeignKey(
                    name: "FK_purchase_order_lines_purchase_orders_PurchaseOrderId",
                    column: x => x.PurchaseOrderId,
                    principalTable: "purchase_orders",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Movements use a bigint identity key instead of a uuid. IdentityByDefaultColumn lets
        // PostgreSQL number rows unless a value is supplied. The table has no CreatedAt, UpdatedAt
        // or xmin: rows are only inserted, and the script attaches finance_locked before update or
        // delete. A lot's Remaining must equal the sum of its movements' Quantity, so a movement
        // that lowers stock carries a negative quantity.
        migrationBuilder.CreateTable(
            name: "stock_movements",
            columns: table => new
            {
                Id = table.Column<long>(type: "bigint", nullable: false)
                    .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                LotId = table.Column<Guid>(type: "uuid", nullable: false),
                ItemId = table.Column<Guid>(type: "uuid", nullable: false),
                Kind = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                Quantity = table.Column<decimal>(type: "numeric(18,3)", nullable: false),
                Value = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                DepartmentId = table.Column<Guid>(type: "uuid", nullable: true),
                Reference = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                Reason = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                By = table.Column<Guid>(type: "uuid", nullable: false),
                At = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false)
            },
            constraints: table =>
            {
                // The bigint primary key gives movements an insertion order, which the At index
                // can complement for time-range reads.
                table.PrimaryKey("PK_stock_movements", x => x.Id);
                table.ForeignKey(
                    name: "FK_stock_movements_departments_DepartmentId",
                    column: x => x.DepartmentId,
                    principalTable: "departments",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_stock_movements_inventory_items_ItemId",
                    column: x => x.ItemId,
                    principalTable: "inventory_items",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                // The deferred lot check sums Quantity and Value over rows with this LotId, so
                // every movement must name the lot it changes.
                table.ForeignKey(
                    name: "FK_stock_movements_inventory_lots_LotId",
                    column: x => x.LotId,
                    principalTable: "inventory_lots",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                // By is required, so each movement names the user who made it.
                table.ForeignKey(
                    name: "FK_stock_movements_users_By",
                    column: x => x.By,
                    principalTable: "users",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // Receipt lines are created last because they point at receipts, order lines, items and
        // lots, all of which now exist. Each line links one received quantity and cost to the lot
        // it created and to the order line whose Received it raises.
        migrationBuilder.CreateTable(
            name: "goods_receipt_lines",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                GoodsReceiptId = table.Column<Guid>(type: "uuid", nullable: false),
                PurchaseOrderLineId = table.Column<Guid>(type: "uuid", nullable: false),
                ItemId = table.Column<Guid>(type: "uuid", nullable: false),
                LotId = table.Column<Guid>(type: "uuid", nullable: false),
                Quantity = table.Column<decimal>(type: "numeric(18,3)", nullable: false),
                Cost = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_goods_receipt_lines", x => x.Id);
                // Restrict plus the goods_receipts_no_change trigger means a receipt with lines
                // can neither be deleted nor changed once the script has run.
                table.ForeignKey(
                    name: "FK_goods_receipt_lines_goods_receipts_GoodsReceiptId",
                    column: x => x.GoodsReceiptId,
                    principalTable: "goods_receipts",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_goods_receipt_lines_inventory_items_ItemId",
                    column: x => x.ItemId,
                    principalTable: "inventory_items",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_goods_receipt_lines_inventory_lots_LotId",
                    column: x => x.LotId,
                    principalTable: "inventory_lots",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                table.ForeignKey(
                    name: "FK_goods_receipt_lines_purchase_order_lines_PurchaseOrderLineId",
                    column: x => x.PurchaseOrderLineId,
                    principalTable: "purchase_order_lines",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
            });

        // PostgreSQL does not index foreign key columns by itself. These single-column indexes
        // back joins and the restrict checks run when a principal row is deleted.
        migrationBuilder.CreateIndex(
            name: "IX_goods_receipt_lines_GoodsReceiptId",
            table: "goods_receipt_lines",
            column: "GoodsReceiptId");

        migrationBuilder.CreateIndex(
            name: "IX_goods_receipt_lines_ItemId",
            table: "goods_receipt_lines",
            column: "ItemId");

        migrationBuilder.CreateIndex(
            name: "IX_goods_receipt_lines_LotId",
            table: "goods_receipt_lines",
            column: "LotId");

        migrationBuilder.CreateIndex(
            name: "IX_goods_receipt_lines_PurchaseOrderLineId",
            table: "goods_receipt_lines",
            column: "PurchaseOrderLineId");

        migrationBuilder.CreateIndex(
            name: "IX_goods_receipts_PurchaseOrderId",
            table: "goods_receipts",
            column: "PurchaseOrderId");

        // ReceiptNo is unique across all receipts, so a second receipt with the same number fails
        // on insert.
        migrationBuilder.CreateIndex(
            name: "IX_goods_receipts_ReceiptNo",
            table: "goods_receipts",
            column: "ReceiptNo",
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_goods_receipts_ReceivedBy",
            table: "goods_receipts",
            column: "ReceivedBy");

        migrationBuilder.CreateIndex(
            name: "IX_goods_receipts_SupplierId",
            table: "goods_receipts",
            column: "SupplierId");

        // Item Code is unique but case-sensitive, unlike supplier names: "AB1" and "ab1" are two
        // different codes here.
        migrationBuilder.CreateIndex(
            name: "IX_inventory_items_Code",
            table: "inventory_items",
            column: "Code",
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_inventory_items_DepartmentId",
            table: "inventory_items",
            column: "DepartmentId");

        // The composite key answers lookups such as an item's available lots. Because ItemId
        // leads, it also serves plain ItemId lookups, so no separate lots ItemId index exists.
        migrationBuilder.CreateIndex(
            name: "IX_inventory_lots_ItemId_Status",
            table: "inventory_lots",
            columns: new[] { "ItemId", "Status" });

        migrationBuilder.CreateIndex(
            name: "IX_inventory_lots_RejectedBy",
            table: "inventory_lots",
            column: "RejectedBy");

        migrationBuilder.CreateIndex(
            name: "IX_purchase_order_lines_ItemId",
            table: "purchase_order_lines",
            column: "ItemId");

        // Unique on the pair, so one order has at most one line per item; ordering more of the
        // same item means raising that line's Quantity while the line is still being set up.
        migrationBuilder.CreateIndex(
            name: "IX_purchase_order_lines_PurchaseOrderId_ItemId",
            table: "purchase_order_lines",
            columns: new[] { "PurchaseOrderId", "ItemId" },
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_purchase_orders_CancelledBy",
            table: "purchase_orders",
            column: "CancelledBy");

        migrationBuilder.CreateIndex(
            name: "IX_purchase_orders_CreatedBy",
            table: "purchase_orders",
            column: "CreatedBy");

        // OrderNo is unique across all orders, cancelled ones included, so a number is never
        // reused.
        migrationBuilder.CreateIndex(
            name: "IX_purchase_orders_OrderNo",
            table: "purchase_orders",
            column: "OrderNo",
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_purchase_orders_SupplierId",
            table: "purchase_orders",
            column: "SupplierId");

        // Day is indexed on its own for per-day listings of issues.
        migrationBuilder.CreateIndex(
            name: "IX_stock_issues_Day",
            table: "stock_issues",
            column: "Day");

        migrationBuilder.CreateIndex(
            name: "IX_stock_issues_DepartmentId",
            table: "stock_issues",
            column: "DepartmentId");

        // The unique key makes a retried issue request with the same IdempotencyKey fail with a
        // unique violation instead of inserting a second issue and taking stock twice.
        migrationBuilder.CreateIndex(
            name: "IX_stock_issues_IdempotencyKey",
            table: "stock_issues",
            column: "IdempotencyKey",
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_stock_issues_IssuedBy",
            table: "stock_issues",
            column: "IssuedBy");

        // IssueNo is unique in the same way as OrderNo and ReceiptNo.
        migrationBuilder.CreateIndex(
            name: "IX_stock_issues_IssueNo",
            table: "stock_issues",
            column: "IssueNo",
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_stock_issues_ItemId",
            table: "stock_issues",
            column: "ItemId");

        // At is indexed for time-range reads over the movement ledger.
        migrationBuilder.CreateIndex(
            name: "IX_stock_movements_At",
            table: "stock_movements",
            column: "At");

        migrationBuilder.CreateIndex(
            name: "IX_stock_movements_By",
            table: "stock_movements",
            column: "By");

        migrationBuilder.CreateIndex(
            name: "IX_stock_movements_DepartmentId",
            table: "stock_movements",
            column: "DepartmentId");

        migrationBuilder.CreateIndex(
            name: "IX_stock_movements_ItemId",
            table: "stock_movements",
            column: "ItemId");

        migrationBuilder.CreateIndex(
            name: "IX_stock_movements_LotId",
            table: "stock_movements",
            column: "LotId");

        // Reference is indexed but not unique, so many movements may carry the same reference
        // value.
        migrationBuilder.CreateIndex(
            name: "IX_stock_movements_Reference",
            table: "stock_movements",
            column: "Reference");

        migrationBuilder.CreateIndex(
            name: "IX_supplier_payments_CashSessionId",
            table: "supplier_payments",
            column: "CashSessionId");

        migrationBuilder.CreateIndex(
            name: "IX_supplier_payments_Day",
            table: "supplier_payments",
            column: "Day");

        // As on stock_issues, a repeated IdempotencyKey cannot create a second payment row.
        migrationBuilder.CreateIndex(
            name: "IX_supplier_payments_IdempotencyKey",
            table: "supplier_payments",
            column: "IdempotencyKey",
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_supplier_payments_PaidBy",
            table: "supplier_payments",
            column: "PaidBy");

        // PaymentNo is unique across all supplier payments.
        migrationBuilder.CreateIndex(
            name: "IX_supplier_payments_PaymentNo",
            table: "supplier_payments",
            column: "PaymentNo",
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_supplier_payments_SupplierId",
            table: "supplier_payments",
            column: "SupplierId");

        // PostgreSQL cannot change a check constraint's expression in place, so the old constraint
        // is dropped and re-added under the same name.
        migrationBuilder.DropCheckConstraint(
            name: "ck_journal_entries_kind",
            table: "journal_entries");

        // The new list is the six kinds that Down restores plus goods_receipt, stock_issue,
        // stock_adjustment and supplier_payment. Because it is a superset, every existing row
        // passes the validation PostgreSQL runs when the constraint is added.
        migrationBuilder.AddCheckConstraint(
            name: "ck_journal_entries_kind",
            table: "journal_entries",
            sql: "\"Kind\" IN ('charge','discount','payment','refund','expense','cash_difference','goods_receipt','stock_issue','stock_adjustment','supplier_payment')");

        migrationBuilder.DropCheckConstraint(
            name: "ck_cash_movements_kind",
            table: "cash_movements");

        // Adds 'supplier' to the three cash movement kinds Down restores; existing rows already
        // hold one of those three, so adding the constraint succeeds.
        migrationBuilder.AddCheckConstraint(
            name: "ck_cash_movements_kind",
            table: "cash_movements",
            sql: "\"Kind\" IN ('payment','refund','expense','supplier')");

        // The role gets a fixed Guid so the grant below can point at it. Its names are given in
        // Arabic, English and Kurdish, and its timestamps are constants, so every database this
        // runs on gets an identical row.
        migrationBuilder.InsertData(
            table: "roles",
            columns: new[] { "Id", "Code", "CreatedAt", "NameAr", "NameEn", "NameKu", "UpdatedAt" },
            columnTypes: new[] { "uuid", "character varying(40)", "timestamp with time zone", "character varying(120)", "character varying(120)", "character varying(120)", "timestamp with time zone" },
            values: new object[,]
            {
                { new Guid("90d900c5-0b59-4439-86d9-787c2e5ebb80"), "storekeeper", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)), "أمين المخزن", "Storekeeper", "کۆگاوان", new DateTimeOffset(new DateTime(2026, 12, 7, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)) }
            });

        // Only suppliers.pay is inserted as a new permission, filed under the finance area.
        migrationBuilder.InsertData(
            table: "permissions",
            columns: new[] { "Code", "Area" },
            columnTypes: new[] { "character varying(60)", "character varying(20)" },
            values: new object[,]
            {
                { "suppliers.pay", "finance" }
            });

        // The first row grants inventory.manage to the role seeded just above, by the same Guid.
        // The other two give suppliers.pay to two other roles. This insert runs after the role and
        // permission inserts, so the new role and the suppliers.pay permission exist before any
        // grant names them. inventory.manage is granted here without being inserted by this
        // migration.
        migrationBuilder.InsertData(
            table: "role_permissions",
            columns: new[] { "PermissionCode", "RoleId" },
            columnTypes: new[] { "text", "uuid" },
            values: new object[,]
            {
                { "inventory.manage", new Guid("90d900c5-0b59-4439-86d9-787c2e5ebb80") },
                { "suppliers.pay", new Guid("2cb40c23-5515-d830-8d5a-7a0e30f91849") },
                { "suppliers.pay", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") }
            });

        // Four accounts are seeded, keyed by Code, with a category and names in three languages.
        // The asset, liability and two expense codes are the ones Down deletes by Code.
        migrationBuilder.InsertData(
            table: "accounts",
            columns: new[] { "Code", "Category", "NameAr", "NameEn", "NameKu" },
            columnTypes: new[] { "character varying(10)", "character varying(20)", "character varying(120)", "character varying(120)", "character varying(120)" },
            values: new object[,]
            {
                { "1200", "asset", "مخزون المختبر", "Laboratory stock", "کۆگای تاقیگە" },
                { "2000", "liability", "ذمم الموردين", "Owed to suppliers", "قەرزی دابینکەران" },
                { "5100", "expense", "المستلزمات المستهلكة", "Supplies used", "کەرەستەی بەکارهاتوو" },
                { "5150", "expense", "المخزون المشطوب", "Stock written off", "کەرەستەی فڕێدراو" }
            });

        // The lot check is a deferred constraint trigger, so it runs at commit for every inserted
        // movement and every inserted or updated lot, and a lot and its movements may be written
        // in any order inside one transaction. Example: movements of 10 and -3 sum to 7, so the
        // lot must hold Remaining 7; a lot with no movements must hold 0. The issue check turns At
        // into a Baghdad calendar date, so 22:30 UTC already counts as the next day.
        // finance_locked must exist before these CREATE TRIGGER statements run.
        migrationBuilder.Sql(
            """
            -- A lot's Remaining and RemainingValue are the sums of its movements; checked at commit.
            CREATE FUNCTION inventory_lot_matches_movements() RETURNS trigger LANGUAGE plpgsql AS $$
            DECLARE
                lot uuid;
            BEGIN
                IF TG_TABLE_NAME = 'inventory_lots' THEN
                    lot := NEW."Id";
                ELSE
                    lot := NEW."LotId";
                END IF;
                IF EXISTS (SELECT 1 FROM inventory_lots l,
                           LATERAL (SELECT coalesce(sum(m."Quantity"), 0) AS q, coalesce(sum(m."Value"), 0) AS v
                                    FROM stock_movements m WHERE m."LotId" = l."Id") s
                           WHERE l."Id" = lot AND (l."Remaining" <> s.q OR l."RemainingValue" <> s.v)) THEN
                    RAISE EXCEPTION 'lot % does not match its stock movements', lot;
                END IF;
                RETURN NULL;
            END $$;
            -- An issue takes only from an available lot that has not expired on the day it is taken.
            CREATE FUNCTION stock_issue_lot_usable() RETURNS trigger LANGUAGE plpgsql AS $$
            BEGIN
                IF NEW."Kind" = 'issue' AND NOT EXISTS (
                    SELECT 1 FROM inventory_lots WHERE "Id" = NEW."LotId" AND "Status" = 'available'
                      AND ("ExpiryDate" IS NULL OR "ExpiryDate" >= (NEW."At" AT TIME ZONE 'Asia/Baghdad')::date)) THEN
                    RAISE EXCEPTION 'lot % is not usable', NEW."LotId";
                END IF;
                RETURN NEW;
            END $$;
            -- A closed purchase order stays closed; a line keeps what was ordered and only receives more,
            -- up to it; a rejection stands.
            CREATE FUNCTION inventory_decided_locked() RETURNS trigger LANGUAGE plpgsql AS $$
            BEGIN
                IF TG_TABLE_NAME = 'purchase_orders' THEN
                    IF OLD."Status" = 'open' THEN
                        RETURN NEW;
                    END IF;
                ELSIF TG_TABLE_NAME = 'purchase_order_lines' THEN
                    IF NEW."ItemId" = OLD."ItemId" AND NEW."Quantity" = OLD."Quantity"
                       AND NEW."Received" BETWEEN OLD."Received" AND NEW."Quantity" THEN
                        RETURN NEW;
                    END IF;
                ELSIF OLD."Status" <> 'rejected'
                      OR (NEW."Status" = 'rejected' AND NEW."RejectedAt" = OLD."RejectedAt") THEN
                    RETURN NEW;
                END IF;
                RAISE EXCEPTION '% row is decided and cannot change', TG_TABLE_NAME;
            END $$;
            CREATE CONSTRAINT TRIGGER stock_movements_match_lot AFTER INSERT ON stock_movements
                DEFERRABLE INITIALLY DEFERRED FOR EACH ROW EXECUTE FUNCTION inventory_lot_matches_movements();
            CREATE CONSTRAINT TRIGGER inventory_lots_match_movements AFTER INSERT OR UPDATE ON inventory_lots
                DEFERRABLE INITIALLY DEFERRED FOR EACH ROW EXECUTE FUNCTION inventory_lot_matches_movements();
            CREATE TRIGGER stock_movements_lot_usable BEFORE INSERT ON stock_movements
                FOR EACH ROW EXECUTE FUNCTION stock_issue_lot_usable();
            CREATE TRIGGER inventory_lots_decided BEFORE UPDATE ON inventory_lots FOR EACH ROW EXECUTE FUNCTION inventory_decided_locked();
            CREATE TRIGGER purchase_orders_decided BEFORE UPDATE ON purchase_orders FOR EACH ROW EXECUTE FUNCTION inventory_decided_locked();
            CREATE TRIGGER purchase_order_lines_decided BEFORE UPDATE ON purchase_order_lines FOR EACH ROW EXECUTE FUNCTION inventory_decided_locked();
            CREATE TRIGGER stock_movements_no_change BEFORE UPDATE OR DELETE ON stock_movements FOR EACH ROW EXECUTE FUNCTION finance_locked();
            CREATE TRIGGER goods_receipts_no_change BEFORE UPDATE OR DELETE ON goods_receipts FOR EACH ROW EXECUTE FUNCTION finance_locked();
            CREATE TRIGGER goods_receipt_lines_no_change BEFORE UPDATE OR DELETE ON goods_receipt_lines FOR EACH ROW EXECUTE FUNCTION finance_locked();
            CREATE TRIGGER stock_issues_no_change BEFORE UPDATE OR DELETE ON stock_issues FOR EACH ROW EXECUTE FUNCTION finance_locked();
            CREATE TRIGGER supplier_payments_no_change BEFORE UPDATE OR DELETE ON supplier_payments FOR EACH ROW EXECUTE FUNCTION finance_locked();
            CREATE TRIGGER inventory_lots_no_delete BEFORE DELETE ON inventory_lots FOR EACH ROW EXECUTE FUNCTION finance_locked();
            CREATE TRIGGER purchase_orders_no_delete BEFORE DELETE ON purchase_orders FOR EACH ROW EXECUTE FUNCTION finance_locked();
            CREATE TRIGGER purchase_order_lines_no_delete BEFORE DELETE ON purchase_order_lines FOR EACH ROW EXECUTE FUNCTION finance_locked();
            CREATE TRIGGER inventory_items_no_delete BEFORE DELETE ON inventory_items FOR EACH ROW EXECUTE FUNCTION finance_locked();
            CREATE TRIGGER suppliers_no_delete BEFORE DELETE ON suppliers FOR EACH ROW EXECUTE FUNCTION finance_locked();
            -- Supplier names are unique whatever their case.
            CREATE UNIQUE INDEX "IX_suppliers_lower_Name" ON suppliers (lower("Name"));
            """);
    }

    /// <summary>
    /// Order matters here: the accounts-no-delete trigger is disabled in the first SQL block and
    /// stays off until the last step, so every account deletion below runs while it is off.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Remove the inventory, vendor, AP and payout triggers and functions, and let the accounts
        // added by the up step be deleted.
        migrationBuilder.Sql(
            """
            DROP TRIGGER IF EXISTS stock_movements_match_lot ON stock_movements;
            DROP TRIGGER IF EXISTS inventory_lots_match_movements ON inventory_lots;
            DROP TRIGGER IF EXISTS stock_movements_no_change ON stock_movements;
            DROP TRIGGER IF EXISTS goods_receipts_no_change ON goods_receipts;
            DROP TRIGGER IF EXISTS goods_receipt_lines_no_change ON goods_receipt_lines;
            DROP TRIGGER IF EXISTS stock_issues_no_change ON stock_issues;
            DROP TRIGGER IF EXISTS supplier_payments_no_change ON supplier_payments;
            DROP TRIGGER IF EXISTS inventory_lots_no_delete ON inventory_lots;
            DROP TRIGGER IF EXISTS purchase_orders_no_delete ON purchase_orders;
            DROP TRIGGER IF EXISTS purchase_order_lines_no_delete ON purchase_order_lines;
            DROP TRIGGER IF EXISTS inventory_items_no_delete ON inventory_items;
            DROP TRIGGER IF EXISTS suppliers_no_delete ON suppliers;
            DROP TRIGGER IF EXISTS inventory_lots_decided ON inventory_lots;
            DROP TRIGGER IF EXISTS purchase_orders_decided ON purchase_orders;
            DROP TRIGGER IF EXISTS purchase_order_lines_decided ON purchase_order_lines;
            DROP TRIGGER IF EXISTS stock_movements_lot_usable ON stock_movements;
            DROP FUNCTION IF EXISTS stock_issue_lot_usable();
            DROP FUNCTION IF EXISTS inventory_decided_locked();
            DROP FUNCTION IF EXISTS inventory_lot_matches_movements();
            ALTER TABLE accounts DISABLE TRIGGER accounts_no_delete;
            """
        );

        // The dependent tables in reverse dependency order so each drop has nothing pointing at it.
        migrationBuilder.DropTable(name: "goods_receipt_lines");

        // Issues reference items, departments and users, and nothing references issues, so they
        // can go at any point before inventory_items. DROP TABLE removes the table's indexes and
        // triggers and does not fire row-level delete triggers.
        migrationBuilder.DropTable(name: "stock_issues");

        // Movements must go before inventory_lots because of LotId. Their triggers were already
        // removed by the SQL block above, and IF EXISTS there means that block still runs if one
        // of them is missing.
        migrationBuilder.DropTable(name: "stock_movements");

        // Payments must go before suppliers because of SupplierId. cash_sessions and users stay,
        // since this migration did not create them.
        migrationBuilder.DropTable(name: "supplier_payments");

        // Receipts can go only after goods_receipt_lines, which pointed at them, and must go
        // before purchase_orders and suppliers.
        migrationBuilder.DropTable(name: "goods_receipts");

        // Order lines were referenced by goods_receipt_lines, now dropped, and must go before
        // purchase_orders and inventory_items.
        migrationBuilder.DropTable(name: "purchase_order_lines");

        // Lots can go now that both stock_movements and goods_receipt_lines, which held LotId, are
        // gone.
        migrationBuilder.DropTable(name: "inventory_lots");

        // Orders follow their receipts and lines; only suppliers and users are still referenced by
        // them at this point.
        migrationBuilder.DropTable(name: "purchase_orders");

        // Items go after every table that held ItemId: lots, order lines, issues, movements and
        // receipt lines.
        migrationBuilder.DropTable(name: "inventory_items");

        // Suppliers go last of the tables, after orders, receipts and payments. Their
        // case-insensitive name index is dropped along with the table.
        migrationBuilder.DropTable(name: "suppliers");

        // The kind constraints are dropped here and re-added below with their earlier lists.
        migrationBuilder.DropCheckConstraint(name: "ck_journal_entries_kind", table: "journal_entries");

        // From here until the re-add near the end, cash_movements has no kind check at all.
        migrationBuilder.DropCheckConstraint(name: "ck_cash_movements_kind", table: "cash_movements");

        // The accounts added by the up step.
        migrationBuilder.DeleteData(
            table: "accounts",
            keyColumn: "Code",
            keyValue: "1200");

        // Each account is deleted by its Code. These deletions succeed only because
        // accounts_no_delete was disabled in the first SQL block and is not enabled again until
        // the final step.
        migrationBuilder.DeleteData(
            table: "accounts",
            keyColumn: "Code",
            keyValue: "2000");

        // Same as above, for the liability account seeded by Up.
        migrationBuilder.DeleteData(
            table: "accounts",
            keyColumn: "Code",
            keyValue: "5100");

        // Last of the four seeded accounts; after this, accounts holds only rows from earlier
        // migrations.
        migrationBuilder.DeleteData(
            table: "accounts",
            keyColumn: "Code",
            keyValue: "5150");

        // The inventory.manage and suppliers.pay grants, the suppliers.pay permission and the
        // inventory manager role this migration added.
        migrationBuilder.DeleteData(
            table: "role_permissions",
            keyColumns: new[] { "PermissionCode", "RoleId" },
            keyValues: new object[] { "inventory.manage", new Guid("4ae8d16d-0adc-3239-81e7-63c695679c14") });

        // DeleteData matches both key columns, so only the grant with exactly this permission code
        // and this role Guid is removed.
        migrationBuilder.DeleteData(
            table: "role_permissions",
            keyColumns: new[] { "PermissionCode", "RoleId" },
            keyValues: new object[] { "suppliers.pay", new Guid("cf85fbf1-dd2a-683f-ae66-92982ce8b815") });

        // This runs after the suppliers.pay grant is removed, so no role_permissions row still
        // names this permission. The inventory.manage permission is not deleted here.
        migrationBuilder.DeleteData(
            table: "permissions",
            keyColumn: "Code",
            keyValue: "suppliers.pay");

        // This runs after the role's inventory.manage grant is removed. Only this role is deleted;
        // the role that held suppliers.pay is kept.
        migrationBuilder.DeleteData(
            table: "roles",
            keyColumn: "Id",
            keyValue: new Guid("4ae8d16d-0adc-3239-81e7-63c695679c14"));

        // Back to the constraints the previous migration ended on, so reverting the schema leaves it
        // the same as reverting the code: each list without the value this migration added, and with
        // the accounts-no-delete trigger live again.
        migrationBuilder.AddCheckConstraint(
            name: "ck_journal_entries_kind",
            table: "journal_entries",
            sql: "\"Kind\" IN ('charge','discount','payment','refund','expense','cash_difference')");

        // PostgreSQL checks existing rows when it adds a check constraint. So this step, and the
        // journal one above, fail if any row still holds a kind outside the restored list.
        migrationBuilder.AddCheckConstraint(
            name: "ck_cash_movements_kind",
            table: "cash_movements",
            sql: "\"Kind\" IN ('payment','refund','expense')");

        // This must stay last. If the trigger is enabled before the account deletions above, those
        // deletions are blocked.
        migrationBuilder.Sql(
            """
            ALTER TABLE accounts ENABLE TRIGGER accounts_no_delete;
            """
        );
    }
}
