/*
 * Builds the lab's finance schema in PostgreSQL and has the database itself enforce the
 * bookkeeping rules. Up creates the ledger, cash, invoice, discount, refund and payment tables
 * with foreign keys into users, departments, orders, order_items and patients. It then adds
 * indexes and seed rows, and last installs PL/pgSQL triggers. Those triggers reject edits and
 * deletes on posted rows and freeze rows once their Status leaves an allowed set. They also make
 * each journal entry balance and hold two or more lines by commit, and refuse entries dated in
 * locked months. Down drops the triggers and functions, then the tables in dependency order, then
 * the seeded permission rows.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    /// <summary>
    /// The finance module — the lab's own books.
    /// </summary>
    [DbContext(typeof(LabDbContext))]
    [Migration("20261207143725_AddFinance")]
    public partial class AddFinance : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The books are append-only: triggers below keep posted rows, decided requests and balanced
            // journals as they are.
            migrationBuilder.CreateTable(
                name: "accounts",
                columns: table => new
                {
                    Code = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    Category = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    NameEn = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: false),
                    NameKu = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: false),
                    NameAr = table.Column<string>(type: "character varying(120)", maxLength: 120, nullable: false)
                },
                constraints: table =>
                {
                    // Accounts are keyed by their short code string, so journal_lines.AccountCode
                    // stores the code itself, such as '1000', and an insert that reuses an
                    // existing code fails. A trigger at the end of Up rejects every delete on this
                    // table, while names and category can still be updated.
                    table.PrimaryKey("PK_accounts", x => x.Code);
                });

            // xmin is PostgreSQL's hidden row-version system column, mapped here as a concurrency
            // token. EF adds the xmin value it last read to the WHERE clause of each UPDATE. If
            // another transaction changed the row in the meantime, the update matches no row and
            // EF throws a concurrency exception instead of overwriting. The other tables with an
            // xmin column work the same way.
            migrationBuilder.CreateTable(
                name: "expense_categories",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // Deletes on categories are rejected by a trigger, so a category stays
                    // available to the expenses that point at it; updates such as switching
                    // IsActive still go through. Case-insensitive name uniqueness comes from the
                    // raw SQL at the end of Up: lower() makes 'Rent' and 'rent' collide but leaves
                    // names that differ only in spaces distinct.
                    table.PrimaryKey("PK_expense_categories", x => x.Id);
                });

            // Holds one integer, Last, per counter kind and calendar day. The table has no xmin
            // column and no trigger guards it, so its rows can be updated and deleted freely.
            migrationBuilder.CreateTable(
                name: "finance_day_counters",
                columns: table => new
                {
                    Day = table.Column<DateOnly>(type: "date", nullable: false),
                    Kind = table.Column<string>(type: "character varying(2)", maxLength: 2, nullable: false),
                    Last = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // Because the key is the pair, each kind and day holds only one row. The first
                    // use of a pair needs an insert and every later use an update, and a second
                    // insert of the same pair fails with a unique violation. With Kind leading,
                    // the key index suits lookups by Kind, or by Kind and Day, better than lookups
                    // by Day alone.
                    table.PrimaryKey("PK_finance_day_counters", x => new { x.Kind, x.Day });
                });

            // Expected, Counted, CloseNote and ClosedAt are nullable so a session can exist before
            // those values are known. The cash_sessions_decided trigger allows an update only
            // while the stored Status is 'open'. Because the check reads the old value, the update
            // that moves a session to any other status still passes, but every later update fails.
            // Deletes are always rejected.
            migrationBuilder.CreateTable(
                name: "cash_sessions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CashierId = table.Column<Guid>(type: "uuid", nullable: false),
                    OpeningBalance = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    OpenedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    ClosedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    Expected = table.Column<decimal>(type: "numeric(18,2)", nullable: true),
                    Counted = table.Column<decimal>(type: "numeric(18,2)", nullable: true),
                    CloseNote = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    Status = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_cash_sessions", x => x.Id);
                    // ReferentialAction.Restrict becomes ON DELETE RESTRICT, which PostgreSQL
                    // checks at once, not deferred to the end of the statement as NO ACTION
                    // allows. Every foreign key in Up uses it, so no row here is ever removed by
                    // cascade, and a user with a cash session cannot be deleted.
                    table.ForeignKey(
                        name: "FK_cash_sessions_users_CashierId",
                        column: x => x.CashierId,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each row locks one month. journal_entry_period_open compares Month with
            // date_trunc('month', Day)::date, which is always the first day of a month. A lock
            // therefore takes effect only when Month is stored as that first day; a row stored as
            // the 15th matches no entry. finance_period_locks_no_change rejects every update and
            // delete, so once a lock row is inserted it stays.
            migrationBuilder.CreateTable(
                name: "finance_period_locks",
                columns: table => new
                {
                    Month = table.Column<DateOnly>(type: "date", nullable: false),
                    LockedBy = table.Column<Guid>(type: "uuid", nullable: false),
                    LockedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    // Month is the key, so locking a month that is already locked fails with a
                    // unique violation rather than adding a second row.
                    table.PrimaryKey("PK_finance_period_locks", x => x.Month);
                    // LockedBy must name an existing user, and Restrict keeps that user from being
                    // deleted while a lock refers to them.
                    table.ForeignKey(
                        name: "FK_finance_period_locks_users_LockedBy",
                        column: x => x.LockedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Journal entries are headers; their amounts live in journal_lines.
            // IdentityByDefaultColumn makes Id a GENERATED BY DEFAULT identity: the database
            // assigns the next number when none is given but still accepts an explicit Id.
            // journal_entries_period_open rejects an entry dated in a locked month at insert time,
            // not at commit. At commit, journal_entries_have_lines rejects an entry that by then
            // has fewer than two lines. Entries can never be updated or deleted.
            migrationBuilder.CreateTable(
                name: "journal_entries",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Kind = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    Reference = table.Column<string>(type: "character varying(40)", maxLength: 40, nullable: false),
                    Day = table.Column<DateOnly>(type: "date", nullable: false),
                    At = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CreatedBy = table.Column<Guid>(type: "uuid", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_journal_entries", x => x.Id);
                    // The check compares case-sensitively against exactly six values, so 'Payment'
                    // or any unlisted kind is rejected. Posting a new kind of entry means
                    // replacing this constraint.
                    table.CheckConstraint("ck_journal_entries_kind", "\"Kind\" IN ('charge','discount','payment','refund','expense','cash_difference')");
                    // CreatedBy is nullable, so an entry may carry no user. PostgreSQL checks the
                    // foreign key only when a value is present.
                    table.ForeignKey(
                        name: "FK_journal_entries_users_CreatedBy",
                        column: x => x.CreatedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each row records an amount of cash tied to one cash session. SourceId has no foreign
            // key, so the database checks neither which row it names nor that such a row exists.
            // Rows cannot be updated or deleted once inserted.
            migrationBuilder.CreateTable(
                name: "cash_movements",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    CashSessionId = table.Column<Guid>(type: "uuid", nullable: false),
                    Kind = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    SourceId = table.Column<Guid>(type: "uuid", nullable: false),
                    Amount = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    At = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_cash_movements", x => x.Id);
                    // Only three of the journal kinds are allowed here; charge, discount and
                    // cash_difference cannot be stored as cash movements.
                    table.CheckConstraint("ck_cash_movements_kind", "\"Kind\" IN ('payment','refund','expense')");
                    table.ForeignKey(
                        name: "FK_cash_movements_cash_sessions_CashSessionId",
                        column: x => x.CashSessionId,
                        principalTable: "cash_sessions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Expenses are insert-only: expenses_no_change rejects every update and delete, so the
            // amount, category, source, note and day written at insert are final at the database
            // level. CashSessionId is nullable and, when set, must name an existing session.
            migrationBuilder.CreateTable(
                name: "expenses",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CategoryId = table.Column<Guid>(type: "uuid", nullable: false),
                    Amount = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    Source = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    CashSessionId = table.Column<Guid>(type: "uuid", nullable: true),
                    Note = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    RecordedBy = table.Column<Guid>(type: "uuid", nullable: false),
                    Day = table.Column<DateOnly>(type: "date", nullable: false),
                    ExpenseNo = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_expenses", x => x.Id);
                    // The check is case-sensitive, so only the exact lowercase 'cash' or 'bank'
                    // passes.
                    table.CheckConstraint("ck_expenses_source", "\"Source\" IN ('cash','bank')");
                    // When CashSessionId is null PostgreSQL skips this key check, so an expense
                    // may belong to no session.
                    table.ForeignKey(
                        name: "FK_expenses_cash_sessions_CashSessionId",
                        column: x => x.CashSessionId,
                        principalTable: "cash_sessions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // A delete on a category meets the BEFORE DELETE trigger before this foreign
                    // key is checked. The trigger, not Restrict, is what stops it, whether or not
                    // expenses refer to the category.
                    table.ForeignKey(
                        name: "FK_expenses_expense_categories_CategoryId",
                        column: x => x.CategoryId,
                        principalTable: "expense_categories",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_expenses_users_RecordedBy",
                        column: x => x.RecordedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each line posts to one account and carries both a Debit and a Credit, neither
            // nullable. journal_lines_balanced runs at commit once per inserted line and requires
            // sum(Debit) - sum(Credit) over all lines of that entry to be zero. Example: lines of
            // 50.00 debit on 1100 and 50.00 credit on 4000 give 50.00 - 50.00 = 0, and the
            // transaction commits. If the credit is 49.99, the difference is 0.01 and the whole
            // transaction fails.
            migrationBuilder.CreateTable(
                name: "journal_lines",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    EntryId = table.Column<long>(type: "bigint", nullable: false),
                    AccountCode = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    Debit = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    Credit = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    DepartmentId = table.Column<Guid>(type: "uuid", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_journal_lines", x => x.Id);
                    // Lines can only post to codes present in accounts. Since accounts cannot be
                    // deleted and this key restricts, a code once used stays valid.
                    table.ForeignKey(
                        name: "FK_journal_lines_accounts_AccountCode",
                        column: x => x.AccountCode,
                        principalTable: "accounts",
                        principalColumn: "Code",
                        onDelete: ReferentialAction.Restrict);
                    // DepartmentId is optional on a journal line, unlike on invoice_lines where it
                    // is required.
                    table.ForeignKey(
                        name: "FK_journal_lines_departments_DepartmentId",
                        column: x => x.DepartmentId,
                        principalTable: "departments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict, together with the no-change triggers on both tables, means an
                    // entry and its existing lines can never be altered or removed once committed.
                    table.ForeignKey(
                        name: "FK_journal_lines_journal_entries_EntryId",
                        column: x => x.EntryId,
                        principalTable: "journal_entries",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Gross, Discount, Paid and Refunded are stored on the invoice row itself. Only
            // deletes are blocked here, so these columns can be updated, and xmin guards them. If
            // two writers both read an invoice and then update it, the second UPDATE finds xmin
            // changed, matches no row, and EF raises a concurrency exception instead of losing the
            // first write.
            migrationBuilder.CreateTable(
                name: "invoices",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    InvoiceNo = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    OrderId = table.Column<Guid>(type: "uuid", nullable: false),
                    PatientId = table.Column<Guid>(type: "uuid", nullable: false),
                    Gross = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    Discount = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    Paid = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    Refunded = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_invoices", x => x.Id);
                    // OrderId and PatientId must exist in orders and patients, and Restrict blocks
                    // deleting an order or patient that has an invoice.
                    table.ForeignKey(
                        name: "FK_invoices_orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_invoices_patients_PatientId",
                        column: x => x.PatientId,
                        principalTable: "patients",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // A discount request can be edited only while its stored Status is 'pending'.
            // discount_requests_decided rejects any update to a row whose old Status is anything
            // else, so the decision can be written once and not changed. A partial unique index
            // further down allows at most one pending request per invoice, and deletes are always
            // rejected.
            migrationBuilder.CreateTable(
                name: "discount_requests",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    InvoiceId = table.Column<Guid>(type: "uuid", nullable: false),
                    Amount = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    Reason = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: false),
                    RequestedBy = table.Column<Guid>(type: "uuid", nullable: false),
                    Status = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                    DecidedBy = table.Column<Guid>(type: "uuid", nullable: true),
                    DecidedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    DecisionNote = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_discount_requests", x => x.Id);
                    table.ForeignKey(
                        name: "FK_discount_requests_invoices_InvoiceId",
                        column: x => x.InvoiceId,
                        principalTable: "invoices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // DecidedBy is nullable, and its key is checked only when a value is set.
                    table.ForeignKey(
                        name: "FK_discount_requests_users_DecidedBy",
                        column: x => x.DecidedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_discount_requests_users_RequestedBy",
                        column: x => x.RequestedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Payments are insert-only. IdempotencyKey has a unique index, so a second insert
            // carrying a key already used fails with a unique violation instead of creating a
            // duplicate payment. CashSessionId and ReceivedBy are required, so every payment
            // belongs to a session and a user. BalanceAfter is stored on the row and, like every
            // other column, cannot change later.
            migrationBuilder.CreateTable(
                name: "payments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ReceiptNo = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    InvoiceId = table.Column<Guid>(type: "uuid", nullable: false),
                    CashSessionId = table.Column<Guid>(type: "uuid", nullable: false),
                    Amount = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    BalanceAfter = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    ReceivedBy = table.Column<Guid>(type: "uuid", nullable: false),
                    IdempotencyKey = table.Column<Guid>(type: "uuid", nullable: false),
                    RequestHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_payments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_payments_cash_sessions_CashSessionId",
                        column: x => x.CashSessionId,
                        principalTable: "cash_sessions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_payments_invoices_InvoiceId",
                        column: x => x.InvoiceId,
                        principalTable: "invoices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_payments_users_ReceivedBy",
                        column: x => x.ReceivedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Refunds stay editable while their stored Status is 'pending' or 'approved'.
            // refunds_decided checks the old value against both trigger arguments, so a move from
            // 'pending' to 'approved' passes, and so does a move from 'approved' to any other
            // status. Any update after that fails. VoucherNo, PaidBy, PaidAt and CashSessionId are
            // nullable, so a refund row can exist before they are set.
            migrationBuilder.CreateTable(
                name: "refunds",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    VoucherNo = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: true),
                    InvoiceId = table.Column<Guid>(type: "uuid", nullable: false),
                    Amount = table.Column<decimal>(type: "numeric(18,2)", nullable: false),
                    Reason = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: false),
                    RequestedBy = table.Column<Guid>(type: "uuid", nullable: false),
                    Status = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                    DecidedBy = table.Column<Guid>(type: "uuid", nullable: true),
                    DecidedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    DecisionNote = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    PaidBy = table.Column<Guid>(type: "uuid", nullable: true),
                    PaidAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CashSessionId = table.Column<Guid>(type: "uuid", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_refunds", x => x.Id);
                    table.ForeignKey(
                        name: "FK_refunds_cash_sessions_CashSessionId",
                        column: x => x.CashSessionId,
                        principalTable: "cash_sessions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_refunds_invoices_InvoiceId",
                        column: x => x.InvoiceId,
                        principalTable: "invoices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_refunds_users_DecidedBy",
                        column: x => x.DecidedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_refunds_users_PaidBy",
                        column: x => x.PaidBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_refunds_users_RequestedBy",
                        column: x => x.RequestedBy,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each invoice line is tied to one order item, and the unique index on OrderItemId
            // means that item can appear on only one line across all invoices. Price is nullable.
            // invoice_lines_decided allows updates only while the old Status is 'active', and
            // deletes are always rejected.
            migrationBuilder.CreateTable(
                name: "invoice_lines",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    InvoiceId = table.Column<Guid>(type: "uuid", nullable: false),
                    OrderItemId = table.Column<Guid>(type: "uuid", nullable: false),
                    DepartmentId = table.Column<Guid>(type: "uuid", nullable: false),
                    TestCode = table.Column<string>(type: "character varying(30)", maxLength: 30, nullable: false),
                    TestName = table.Column<string>(type: "character varying(150)", maxLength: 150, nullable: false),
                    Price = table.Column<decimal>(type: "numeric(18,2)", nullable: true),
                    Status = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_invoice_lines", x => x.Id);
                    table.ForeignKey(
                        name: "FK_invoice_lines_departments_DepartmentId",
                        column: x => x.DepartmentId,
                        principalTable: "departments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_invoice_lines_invoices_InvoiceId",
                        column: x => x.InvoiceId,
                        principalTable: "invoices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_invoice_lines_order_items_OrderItemId",
                        column: x => x.OrderItemId,
                        principalTable: "order_items",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each row records one print of a payment's receipt. PaymentId is not unique, so every
            // reprint adds a row. Rows cannot be updated or deleted.
            migrationBuilder.CreateTable(
                name: "receipt_prints",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    PaymentId = table.Column<Guid>(type: "uuid", nullable: false),
                    By = table.Column<Guid>(type: "uuid", nullable: false),
                    At = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_receipt_prints", x => x.Id);
                    table.ForeignKey(
                        name: "FK_receipt_prints_payments_PaymentId",
                        column: x => x.PaymentId,
                        principalTable: "payments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_receipt_prints_users_By",
                        column: x => x.By,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // PostgreSQL does not create indexes on foreign key columns by itself, so Up adds one
            // per key column. They serve joins and filters, such as all movements of a session.
            // They also let the Restrict check on a parent delete find child rows without scanning
            // the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_cash_movements_CashSessionId",
                table: "cash_movements",
                column: "CashSessionId");

            // A partial unique index that covers only rows whose Status is exactly 'open'. Each
            // cashier can therefore have at most one open session but any number in other
            // statuses. Example: while session A is open for a cashier, inserting session B as
            // 'open' fails; once A's Status changes, B can be opened.
            migrationBuilder.CreateIndex(
                name: "IX_cash_sessions_one_open",
                table: "cash_sessions",
                column: "CashierId",
                unique: true,
                filter: "\"Status\" = 'open'");

            // Indexes OpenedAt so sessions can be ordered and filtered by opening time without a
            // full scan.
            migrationBuilder.CreateIndex(
                name: "IX_cash_sessions_OpenedAt",
                table: "cash_sessions",
                column: "OpenedAt");

            migrationBuilder.CreateIndex(
                name: "IX_discount_requests_DecidedBy",
                table: "discount_requests",
                column: "DecidedBy");

            migrationBuilder.CreateIndex(
                name: "IX_discount_requests_InvoiceId",
                table: "discount_requests",
                column: "InvoiceId");

            // IX_discount_requests_InvoiceId above indexes every request of an invoice. This
            // second index on the same column holds only rows with Status 'pending' and is unique,
            // so an invoice can have many decided requests but only one pending at a time. A
            // second pending insert fails with a unique violation.
            migrationBuilder.CreateIndex(
                name: "IX_discount_requests_one_pending",
                table: "discount_requests",
                column: "InvoiceId",
                unique: true,
                filter: "\"Status\" = 'pending'");

            migrationBuilder.CreateIndex(
                name: "IX_discount_requests_RequestedBy",
                table: "discount_requests",
                column: "RequestedBy");

            migrationBuilder.CreateIndex(
                name: "IX_expenses_CashSessionId",
                table: "expenses",
                column: "CashSessionId");

            migrationBuilder.CreateIndex(
                name: "IX_expenses_CategoryId",
                table: "expenses",
                column: "CategoryId");

            // Expenses, like journal entries, are indexed on Day for lookups by calendar day.
            migrationBuilder.CreateIndex(
                name: "IX_expenses_Day",
                table: "expenses",
                column: "Day");

            // ExpenseNo must be unique across all expenses, and an insert that reuses a number
            // fails.
            migrationBuilder.CreateIndex(
                name: "IX_expenses_ExpenseNo",
                table: "expenses",
                column: "ExpenseNo",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_expenses_RecordedBy",
                table: "expenses",
                column: "RecordedBy");

            migrationBuilder.CreateIndex(
                name: "IX_finance_period_locks_LockedBy",
                table: "finance_period_locks",
                column: "LockedBy");

            migrationBuilder.CreateIndex(
                name: "IX_invoice_lines_DepartmentId",
                table: "invoice_lines",
                column: "DepartmentId");

            migrationBuilder.CreateIndex(
                name: "IX_invoice_lines_InvoiceId",
                table: "invoice_lines",
                column: "InvoiceId");

            // Unique, so the same order item cannot be billed on two invoice lines.
            migrationBuilder.CreateIndex(
                name: "IX_invoice_lines_OrderItemId",
                table: "invoice_lines",
                column: "OrderItemId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_invoices_InvoiceNo",
                table: "invoices",
                column: "InvoiceNo",
                unique: true);

            // Unique, so an order has at most one invoice; InvoiceNo below is likewise one row per
            // number.
            migrationBuilder.CreateIndex(
                name: "IX_invoices_OrderId",
                table: "invoices",
                column: "OrderId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_invoices_PatientId",
                table: "invoices",
                column: "PatientId");

            migrationBuilder.CreateIndex(
                name: "IX_journal_entries_CreatedBy",
                table: "journal_entries",
                column: "CreatedBy");

            migrationBuilder.CreateIndex(
                name: "IX_journal_entries_Day",
                table: "journal_entries",
                column: "Day");

            // Reference is indexed but not unique, so several entries may carry the same reference
            // and a lookup returns all of them.
            migrationBuilder.CreateIndex(
                name: "IX_journal_entries_Reference",
                table: "journal_entries",
                column: "Reference");

            migrationBuilder.CreateIndex(
                name: "IX_journal_lines_AccountCode",
                table: "journal_lines",
                column: "AccountCode");

            migrationBuilder.CreateIndex(
                name: "IX_journal_lines_DepartmentId",
                table: "journal_lines",
                column: "DepartmentId");

            migrationBuilder.CreateIndex(
                name: "IX_journal_lines_EntryId",
                table: "journal_lines",
                column: "EntryId");

            migrationBuilder.CreateIndex(
                name: "IX_payments_CashSessionId",
                table: "payments",
                column: "CashSessionId");

            migrationBuilder.CreateIndex(
                name: "IX_payments_IdempotencyKey",
                table: "payments",
                column: "IdempotencyKey",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_payments_InvoiceId",
                table: "payments",
                column: "InvoiceId");

            migrationBuilder.CreateIndex(
                name: "IX_payments_ReceiptNo",
                table: "payments",
                column: "ReceiptNo",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_payments_ReceivedBy",
                table: "payments",
                column: "ReceivedBy");

            migrationBuilder.CreateIndex(
                name: "IX_receipt_prints_By",
                table: "receipt_prints",
                column: "By");

            migrationBuilder.CreateIndex(
                name: "IX_receipt_prints_PaymentId",
                table: "receipt_prints",
                column: "PaymentId");

            migrationBuilder.CreateIndex(
                name: "IX_refunds_CashSessionId",
                table: "refunds",
                column: "CashSessionId");

            migrationBuilder.CreateIndex(
                name: "IX_refunds_DecidedBy",
                table: "refunds",
                column: "DecidedBy");

            migrationBuilder.CreateIndex(
                name: "IX_refunds_InvoiceId",
                table: "refunds",
                column: "InvoiceId");

            migrationBuilder.CreateIndex(
                name: "IX_refunds_PaidBy",
                table: "refunds",
                column: "PaidBy");

            migrationBuilder.CreateIndex(
                name: "IX_refunds_RequestedBy",
                table: "refunds",
                column: "RequestedBy");

            // PostgreSQL treats NULLs as distinct in a unique index. Any number of refunds may
            // have no VoucherNo, while every non-null voucher number appears at most once.
            migrationBuilder.CreateIndex(
                name: "IX_refunds_VoucherNo",
                table: "refunds",
                column: "VoucherNo",
                unique: true);

            // Seeds two permission codes into the permissions table. That table survives Down, so
            // Down deletes these rows by code rather than by dropping a table.
            migrationBuilder.InsertData(
                table: "permissions",
                columns: new[] { "Code", "Area" },
                columnTypes: new[] { "character varying(60)", "character varying(20)" },
                values: new object[,]
                {
                    { "periods.close", "finance" },
                    { "refunds.approve", "finance" }
                });

            // Grants each new permission to two roles given by fixed ids, four rows in all.
            // Because each RoleId is a literal Guid, the same rows are written wherever the
            // migration runs.
            migrationBuilder.InsertData(
                table: "role_permissions",
                columns: new[] { "PermissionCode", "RoleId" },
                columnTypes: new[] { "text", "uuid" },
                values: new object[,]
                {
                    { "periods.close", new Guid("2cb40c23-5515-d830-8d5a-7a0e30f91849") },
                    { "periods.close", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") },
                    { "refunds.approve", new Guid("2cb40c23-5515-d830-8d5a-7a0e30f91849") },
                    { "refunds.approve", new Guid("2f02995d-5144-e93b-b545-4fea4181c37b") }
                });

            // Seeds the chart of accounts with names in the NameEn, NameKu and NameAr columns. In
            // the seeded rows, codes group by leading digit: 1xxx are assets, 4xxx revenue and
            // contra-revenue, and 5xxx expenses. Category has no check constraint, so nothing in
            // the database holds other rows to these values.
            migrationBuilder.InsertData(
                table: "accounts",
                columns: new[] { "Code", "Category", "NameAr", "NameEn", "NameKu" },
                columnTypes: new[] { "character varying(10)", "character varying(20)", "character varying(120)", "character varying(120)", "character varying(120)" },
                values: new object[,]
                {
                    { "1000", "asset", "الصندوق", "Cash box", "قاسە" },
                    { "1010", "asset", "المصرف ومدفوعات أخرى", "Bank and other payments", "بانک و پارەدانی تر" },
                    { "1100", "asset", "ذمم المرضى", "Patients owe (receivable)", "قەرزی نەخۆشەکان" },
                    { "4000", "revenue", "إيرادات التحاليل", "Test revenue", "داهاتی پشکنین" },
                    { "4900", "contra_revenue", "الخصومات الممنوحة", "Discounts given", "داشکاندن" },
                    { "5000", "expense", "المصروفات", "Expenses", "خەرجییەکان" },
                    { "5900", "expense", "زيادة ونقص الصندوق", "Cash over / short", "زیادە و کەمی قاسە" }
                });

            // finance_locked raises for every row it sees and names the table through
            // TG_TABLE_NAME. Attached BEFORE UPDATE OR DELETE, it makes a table insert-only;
            // attached BEFORE DELETE alone, it forbids deletes but allows updates.
            // finance_decided_locked reads each trigger's allowed statuses from TG_ARGV and raises
            // when OLD.Status equals none of them. A raised exception aborts the statement and its
            // transaction. The two constraint triggers are DEFERRABLE INITIALLY DEFERRED, so they
            // run at commit unless a transaction sets them IMMEDIATE.
            migrationBuilder.Sql(
                """
                CREATE FUNCTION finance_locked() RETURNS trigger LANGUAGE plpgsql AS $$
                BEGIN
                    RAISE EXCEPTION '% rows cannot be changed or deleted', TG_TABLE_NAME;
                END $$;
                -- The trigger arguments are the statuses in which a row may still change.
                CREATE FUNCTION finance_decided_locked() RETURNS trigger LANGUAGE plpgsql AS $$
                BEGIN
                    IF OLD."Status" <> ALL (TG_ARGV) THEN
                        RAISE EXCEPTION '% row is decided and cannot change', TG_TABLE_NAME;
                    END IF;
                    RETURN NEW;
                END $$;
                -- Checked at commit, because an entry's lines are inserted one by one after it.
                CREATE FUNCTION journal_entry_balanced() RETURNS trigger LANGUAGE plpgsql AS $$
                BEGIN
                    IF (SELECT sum("Debit") - sum("Credit") FROM journal_lines WHERE "EntryId" = NEW."EntryId") <> 0 THEN
                        RAISE EXCEPTION 'journal entry % does not balance', NEW."EntryId";
                    END IF;
                    RETURN NULL;
                END $$;
                CREATE FUNCTION journal_entry_has_lines() RETURNS trigger LANGUAGE plpgsql AS $$
                BEGIN
                    IF (SELECT count(*) FROM journal_lines WHERE "EntryId" = NEW."Id") < 2 THEN
                        RAISE EXCEPTION 'journal entry % needs two or more lines', NEW."Id";
                    END IF;
                    RETURN NULL;
                END $$;
                CREATE FUNCTION journal_entry_period_open() RETURNS trigger LANGUAGE plpgsql AS $$
                BEGIN
                    IF EXISTS (SELECT 1 FROM finance_period_locks WHERE "Month" = date_trunc('month', NEW."Day")::date) THEN
                        RAISE EXCEPTION 'the period of % is locked', NEW."Day";
                    END IF;
                    RETURN NEW;
                END $$;
                CREATE CONSTRAINT TRIGGER journal_lines_balanced AFTER INSERT ON journal_lines
                    DEFERRABLE INITIALLY DEFERRED FOR EACH ROW EXECUTE FUNCTION journal_entry_balanced();
                CREATE CONSTRAINT TRIGGER journal_entries_have_lines AFTER INSERT ON journal_entries
                    DEFERRABLE INITIALLY DEFERRED FOR EACH ROW EXECUTE FUNCTION journal_entry_has_lines();
                CREATE TRIGGER journal_entries_period_open BEFORE INSERT ON journal_entries
                    FOR EACH ROW EXECUTE FUNCTION journal_entry_period_open();
                CREATE TRIGGER invoice_lines_decided BEFORE UPDATE ON invoice_lines
                    FOR EACH ROW EXECUTE FUNCTION finance_decided_locked('active');
                CREATE TRIGGER discount_requests_decided BEFORE UPDATE ON discount_requests
                    FOR EACH ROW EXECUTE FUNCTION finance_decided_locked('pending');
                CREATE TRIGGER refunds_decided BEFORE UPDATE ON refunds
                    FOR EACH ROW EXECUTE FUNCTION finance_decided_locked('pending', 'approved');
                CREATE TRIGGER cash_sessions_decided BEFORE UPDATE ON cash_sessions
                    FOR EACH ROW EXECUTE FUNCTION finance_decided_locked('open');
                CREATE TRIGGER journal_entries_no_change BEFORE UPDATE OR DELETE ON journal_entries FOR EACH ROW EXECUTE FUNCTION finance_locked();
                CREATE TRIGGER journal_lines_no_change BEFORE UPDATE OR DELETE ON journal_lines FOR EACH ROW EXECUTE FUNCTION finance_locked();
                CREATE TRIGGER payments_no_change BEFORE UPDATE OR DELETE ON payments FOR EACH ROW EXECUTE FUNCTION finance_locked();
                CREATE TRIGGER cash_movements_no_change BEFORE UPDATE OR DELETE ON cash_movements FOR EACH ROW EXECUTE FUNCTION finance_locked();
                CREATE TRIGGER expenses_no_change BEFORE UPDATE OR DELETE ON expenses FOR EACH ROW EXECUTE FUNCTION finance_locked();
                CREATE TRIGGER receipt_prints_no_change BEFORE UPDATE OR DELETE ON receipt_prints FOR EACH ROW EXECUTE FUNCTION finance_locked();
                CREATE TRIGGER finance_period_locks_no_change BEFORE UPDATE OR DELETE ON finance_period_locks FOR EACH ROW EXECUTE FUNCTION finance_locked();
                CREATE TRIGGER invoices_no_delete BEFORE DELETE ON invoices FOR EACH ROW EXECUTE FUNCTION finance_locked();
                CREATE TRIGGER invoice_lines_no_delete BEFORE DELETE ON invoice_lines FOR EACH ROW EXECUTE FUNCTION finance_locked();
                CREATE TRIGGER discount_requests_no_delete BEFORE DELETE ON discount_requests FOR EACH ROW EXECUTE FUNCTION finance_locked();
                CREATE TRIGGER refunds_no_delete BEFORE DELETE ON refunds FOR EACH ROW EXECUTE FUNCTION finance_locked();
                CREATE TRIGGER cash_sessions_no_delete BEFORE DELETE ON cash_sessions FOR EACH ROW EXECUTE FUNCTION finance_locked();
                CREATE TRIGGER accounts_no_delete BEFORE DELETE ON accounts FOR EACH ROW EXECUTE FUNCTION finance_locked();
                CREATE TRIGGER expense_categories_no_delete BEFORE DELETE ON expense_categories FOR EACH ROW EXECUTE FUNCTION finance_locked();
                -- Category names are unique whatever their case.
                CREATE UNIQUE INDEX "IX_expense_categories_lower_Name" ON expense_categories (lower("Name"));
                """);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The triggers and their functions are not EF configuration, so EF's own
            // Down cannot reach them.
            migrationBuilder.Sql(
                "DROP TRIGGER IF EXISTS invoice_lines_decided ON invoice_lines;\r\n"
                + "DROP TRIGGER IF EXISTS discount_requests_decided ON discount_requests;\r\n"
                + "DROP TRIGGER IF EXISTS refunds_decided ON refunds;\r\n"
                + "DROP TRIGGER IF EXISTS cash_sessions_decided ON cash_sessions;\r\n"
                + "DROP TRIGGER IF EXISTS journal_lines_balanced ON journal_lines;\r\n"
                + "DROP TRIGGER IF EXISTS journal_entries_have_lines ON journal_entries;\r\n"
                + "DROP TRIGGER IF EXISTS journal_entries_period_open ON journal_entries;\r\n"
                + "DROP TRIGGER IF EXISTS journal_entries_no_change ON journal_entries;\r\n"
                + "DROP TRIGGER IF EXISTS journal_lines_no_change ON journal_lines;\r\n"
                + "DROP TRIGGER IF EXISTS payments_no_change ON payments;\r\n"
                + "DROP TRIGGER IF EXISTS cash_movements_no_change ON cash_movements;\r\n"
                + "DROP TRIGGER IF EXISTS expenses_no_change ON expenses;\r\n"
                + "DROP TRIGGER IF EXISTS receipt_prints_no_change ON receipt_prints;\r\n"
                + "DROP TRIGGER IF EXISTS finance_period_locks_no_change ON finance_period_locks;\r\n"
                + "DROP TRIGGER IF EXISTS invoices_no_delete ON invoices;\r\n"
                + "DROP TRIGGER IF EXISTS invoice_lines_no_delete ON invoice_lines;\r\n"
                + "DROP TRIGGER IF EXISTS discount_requests_no_delete ON discount_requests;\r\n"
                + "DROP TRIGGER IF EXISTS refunds_no_delete ON refunds;\r\n"
                + "DROP TRIGGER IF EXISTS cash_sessions_no_delete ON cash_sessions;\r\n"
                + "DROP TRIGGER IF EXISTS accounts_no_delete ON accounts;\r\n"
                + "DROP TRIGGER IF EXISTS expense_categories_no_delete ON expense_categories;\r\n"
                + "DROP FUNCTION IF EXISTS finance_decided_locked();\r\n"
                + "DROP FUNCTION IF EXISTS finance_locked();\r\n"
                + "DROP FUNCTION IF EXISTS journal_entry_period_open();\r\n"
                + "DROP FUNCTION IF EXISTS journal_entry_has_lines();\r\n"
                + "DROP FUNCTION IF EXISTS journal_entry_balanced();");

            // Tables are dropped in an order where a table goes before any table it may reference.
            // PostgreSQL refuses to drop a table that a foreign key still points at unless CASCADE
            // is used, and DropTable does not add it. Dropping a table also drops any trigger
            // still on it, but the SQL block above already removed the triggers so their functions
            // could go too.
            migrationBuilder.DropTable(
                name: "cash_movements");

            // discount_requests refers to invoices and users, so it must go before invoices.
            migrationBuilder.DropTable(
                name: "discount_requests");

            // expenses refers to cash_sessions and expense_categories, both dropped further down.
            migrationBuilder.DropTable(
                name: "expenses");

            // finance_day_counters has no foreign keys in either direction, so its place in the
            // order does not matter.
            migrationBuilder.DropTable(
                name: "finance_day_counters");

            // finance_period_locks refers only to users, which Down leaves in place.
            migrationBuilder.DropTable(
                name: "finance_period_locks");

            // invoice_lines refers to invoices, departments and order_items; of these, only
            // invoices is dropped, and later.
            migrationBuilder.DropTable(
                name: "invoice_lines");

            // journal_lines must go before journal_entries and accounts, the two tables its keys
            // point at.
            migrationBuilder.DropTable(
                name: "journal_lines");

            // receipt_prints must go before payments, which it references.
            migrationBuilder.DropTable(
                name: "receipt_prints");

            // refunds refers to cash_sessions and invoices, both dropped below.
            migrationBuilder.DropTable(
                name: "refunds");

            // The lookup tables expense_categories and accounts come only after expenses and
            // journal_lines, the tables that may point at them, are gone.
            migrationBuilder.DropTable(
                name: "expense_categories");

            // Dropping accounts removes its seeded rows with it, so unlike the permission rows
            // they need no DeleteData.
            migrationBuilder.DropTable(
                name: "accounts");

            // journal_entries can be dropped now that journal_lines, the only table pointing at
            // it, is gone.
            migrationBuilder.DropTable(
                name: "journal_entries");

            // payments refers to cash_sessions and invoices, so it goes before both and after
            // receipt_prints.
            migrationBuilder.DropTable(
                name: "payments");

            // cash_sessions goes only after cash_movements, expenses, payments and refunds, the
            // tables that point at it.
            migrationBuilder.DropTable(
                name: "cash_sessions");

            // Invoices go last, after invoice_lines, discount_requests, refunds and payments have
            // all been dropped.
            migrationBuilder.DropTable(
                name: "invoices");

            // The role grants are removed before the permission rows they name. Otherwise
            // role_permissions would be left holding a code that no longer exists, or the
            // permission delete would be blocked.
            migrationBuilder.DeleteData(
                table: "role_permissions",
                keyColumns: new[] { "PermissionCode", "RoleId" },
                keyValues: new object[] { "periods.close", new Guid("cf85fbf1-dd2a-683f-ae66-92982ce8b815") });

            // Deletes the role_permissions row whose PermissionCode and RoleId both match the
            // given values.
            migrationBuilder.DeleteData(
                table: "role_permissions",
                keyColumns: new[] { "PermissionCode", "RoleId" },
                keyValues: new object[] { "refunds.approve", new Guid("cf85fbf1-dd2a-683f-ae66-92982ce8b815") });

            // The permission rows are removed only once no grant refers to them.
            migrationBuilder.DeleteData(
                table: "permissions",
                keyColumn: "Code",
                keyValue: "periods.close");

            // The permissions table itself survives Down, so each seeded code is deleted by its
            // Code key.
            migrationBuilder.DeleteData(
                table: "permissions",
                keyColumn: "Code",
                keyValue: "refunds.approve");
        }
    }
}
