/*
 * Maps the quality, finance and inventory tables onto PostgreSQL and enforces the rules every save
 * must follow. Each Configure method takes the model builder and sets up table names and indexes,
 * some of them unique or filtered. It also sets string lengths, numeric precision, foreign keys
 * that all use Restrict, and CHECK constraints. The constraints quote columns in their C#
 * spelling, so only table names are snake_case. Some indexes carry fixed names because services
 * recognise a conflict by that name, so renaming one breaks that detection. SaveChangesAsync
 * stamps times on tracked entities and refuses any change to an audit event, and the synchronous
 * SaveChanges throws so every save goes through that path.
 */
namespace Lab.Infrastructure;

using System;
using System.Threading;
using System.Threading.Tasks;
using Lab.Application;
using Lab.Domain;

using Microsoft.EntityFrameworkCore;

/// <summary>
/// EF Core context on PostgreSQL. Conventions follow the schema contract:
/// snake_case tables, timestamps managed here, and an append-only audit log.
/// </summary>
public sealed partial class LabDbContext : DbContext
{
    private static readonly DateTimeOffset SeedTime = new(2026, 12, 7, 0, 0, 0, TimeSpan.Zero);

    // ------------------------------------------------------------------ quality

    /// <summary>
    /// Quality tables: instruments — their maintenance events — QC controls per
    /// test — QC runs — inbound instrument result messages.
    /// </summary>
    private static void ConfigureQuality(ModelBuilder b)
    {
        b.Entity<Instrument>(e =>
        {
            e.ToTable("instruments");
            // A second instrument with the same code fails on insert with a unique violation.
            e.HasIndex(x => x.Code).IsUnique();
            // Not unique: many instruments may share a department.
            e.HasIndex(x => x.DepartmentId);
            e.Property(x => x.Code).HasMaxLength(30).IsRequired();
            e.Property(x => x.Name).HasMaxLength(150).IsRequired();
            // Twelve characters hold both values the check below allows.
            e.Property(x => x.Kind).HasMaxLength(12).IsRequired();
            e.Property(x => x.Model).HasMaxLength(100);
            e.Property(x => x.SerialNo).HasMaxLength(60);
            // With Restrict, a parent row cannot be deleted while anything still refers to it.
            e.HasOne<Department>().WithMany().HasForeignKey(x => x.DepartmentId).OnDelete(DeleteBehavior.Restrict);
            // The quotes keep PostgreSQL from folding the name to lower case, so it must match the
            // column name exactly.
            e.ToTable(t => t.HasCheckConstraint("ck_instruments_kind", "\"Kind\" IN ('analyzer','simulator')"));
        });

        b.Entity<MaintenanceEvent>(e =>
        {
            e.ToTable("maintenance_events");
            // the expected filter: events of one instrument, newest first
            e.HasIndex(x => new { x.InstrumentId, x.At });
            // Twelve characters; 'maintenance' and 'calibration', the longest kinds allowed below,
            // need eleven.
            e.Property(x => x.Kind).HasMaxLength(12).IsRequired();
            e.Property(x => x.Description).HasMaxLength(1000).IsRequired();
            // Events refer to an instrument and to the user in By; neither can be deleted while an
            // event refers to it.
            e.HasOne<Instrument>().WithMany().HasForeignKey(x => x.InstrumentId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.By).OnDelete(DeleteBehavior.Restrict);
            // Only the four listed kinds are accepted; any other value fails in the database,
            // whatever the C# code allows.
            e.ToTable(t => t.HasCheckConstraint("ck_maintenance_events_kind",
                "\"Kind\" IN ('maintenance','calibration','repair','other')"));
        });

        b.Entity<QcControl>(e =>
        {
            e.ToTable("qc_controls");
            // Not unique; it serves lookups of a test's controls by active flag.
            e.HasIndex(x => new { x.TestId, x.IsActive });
            // A control is one row per test, component, material, level and lot, so a new lot
            // needs a new row.
            e.HasIndex(x => new { x.TestId, x.ComponentCode, x.Material, x.Level, x.LotNo }).IsUnique();
            // All four text parts of the unique key are required, since a NULL in any of them
            // would let PostgreSQL treat two otherwise equal rows as distinct.
            e.Property(x => x.ComponentCode).HasMaxLength(30).IsRequired();
            e.Property(x => x.Material).HasMaxLength(120).IsRequired();
            e.Property(x => x.Level).HasMaxLength(30).IsRequired();
            e.Property(x => x.LotNo).HasMaxLength(50).IsRequired();
            // Unit is the only optional text here.
            e.Property(x => x.Unit).HasMaxLength(30);
            // numeric(18,6) allows 12 digits before the point and 6 after; extra decimals are
            // rounded on save.
            e.Property(x => x.Low).HasColumnType("numeric(18,6)");
            e.Property(x => x.High).HasColumnType("numeric(18,6)");
            e.HasOne<TestDefinition>().WithMany().HasForeignKey(x => x.TestId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<Department>().WithMany().HasForeignKey(x => x.DepartmentId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<Instrument>().WithMany().HasForeignKey(x => x.InstrumentId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.CreatedBy).OnDelete(DeleteBehavior.Restrict);
            // The bounds must differ, so Low = High is rejected; a NULL bound still passes,
            // because a CHECK rejects only false.
            e.ToTable(t => t.HasCheckConstraint("ck_qc_controls_range", "\"Low\" < \"High\""));
        });

        b.Entity<QcRun>(e =>
        {
            e.ToTable("qc_runs");
            // The key is Id, filled by PostgreSQL from an identity, so its value is known only
            // after the insert.
            e.HasKey(x => x.Id);
            // The database always generates the id, and an explicit value on insert is refused.
            e.Property(x => x.Id).UseIdentityAlwaysColumn();
            // Two day-based lookups: the runs of one test on a day, and the runs of one control on
            // a day.
            e.HasIndex(x => new { x.TestId, x.Day });
            e.HasIndex(x => new { x.ControlId, x.Day });
            // Same precision as a control's Low and High, so a run's value is stored at the
            // precision its bounds use.
            e.Property(x => x.Value).HasColumnType("numeric(18,6)");
            e.Property(x => x.Note).HasMaxLength(300);
            e.Property(x => x.CorrectiveAction).HasMaxLength(1000);
            e.HasOne<QcControl>().WithMany().HasForeignKey(x => x.ControlId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<TestDefinition>().WithMany().HasForeignKey(x => x.TestId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.By).OnDelete(DeleteBehavior.Restrict);
            // Two separate user keys: one for who ran the control, one for who recorded the
            // action.
            e.HasOne<User>().WithMany().HasForeignKey(x => x.ActionBy).OnDelete(DeleteBehavior.Restrict);
            // Example: a failed run with CorrectiveAction and ActionBy set but ActionAt null
            // breaks the first check; a passing run with all three set breaks the second.
            e.ToTable(t =>
            {
                // the action is recorded whole or not at all, and only against a failure
                t.HasCheckConstraint("ck_qc_runs_action",
                    "(\"CorrectiveAction\" IS NULL) = (\"ActionBy\" IS NULL) AND (\"ActionBy\" IS NULL) = (\"ActionAt\" IS NULL)");
                // A passing run cannot carry a corrective action.
                t.HasCheckConstraint("ck_qc_runs_action_on_failure",
                    "\"CorrectiveAction\" IS NULL OR NOT \"Pass\"");
            });
        });

        // --------------------------------------------------- instrument messages

        // Inbound result messages: either matched to an order item, or
        // quarantined with the problem that kept them from being applied.
        b.Entity<InstrumentMessage>(e =>
        {
            e.ToTable("instrument_messages");
            e.HasKey(x => x.Id);
            // Same identity rule as qc_runs: the database assigns every id.
            e.Property(x => x.Id).UseIdentityAlwaysColumn();
            // the dedupe contract: one message id is one message, per instrument
            e.HasIndex(x => new { x.InstrumentId, x.MessageId }).IsUnique();
            // Serves listing the messages of one status by time of arrival.
            e.HasIndex(x => new { x.Status, x.ReceivedAt });
            e.Property(x => x.MessageId).HasMaxLength(64).IsRequired();
            // The column limit reuses SimulatorAdapter.MaxRaw, so the stored raw text and that
            // adapter's limit change together.
            e.Property(x => x.Raw).HasMaxLength(SimulatorAdapter.MaxRaw).IsRequired();
            e.Property(x => x.SpecimenNo).HasMaxLength(30);
            e.Property(x => x.TestCode).HasMaxLength(30);
            e.Property(x => x.ValueText).HasMaxLength(60);
            // Twelve characters hold 'quarantined', the longer of the two statuses allowed below.
            e.Property(x => x.Status).HasMaxLength(12).IsRequired();
            e.Property(x => x.Problem).HasMaxLength(40);
            e.HasOne<Instrument>().WithMany().HasForeignKey(x => x.InstrumentId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<OrderItem>().WithMany().HasForeignKey(x => x.OrderItemId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.ReceivedBy).OnDelete(DeleteBehavior.Restrict);
            e.ToTable(t =>
            {
                // Only these two statuses exist at the database level.
                t.HasCheckConstraint("ck_instrument_messages_status", "\"Status\" IN ('matched','quarantined')");
                // A matched message needs an order item and no problem; a quarantined one needs a
                // problem and no order item.
                t.HasCheckConstraint("ck_instrument_messages_match",
                    "(\"Status\" = 'matched' AND \"OrderItemId\" IS NOT NULL AND \"Problem\" IS NULL)"
                    + " OR (\"Status\" = 'quarantined' AND \"OrderItemId\" IS NULL AND \"Problem\" IS NOT NULL)");
            });
        });
    }

    // ------------------------------------------------------------------ finance

    /// <summary>
    /// Finance tables: invoices and their lines, the two-person waivers, payments and refunds,
    /// the cash drawer, expenses, the journal with its chart of accounts, period locks, the
    /// per-day number counters and receipt prints.
    /// </summary>
    private static void ConfigureFinance(ModelBuilder b)
    {
        b.Entity<Account>(e =>
        {
            e.ToTable("accounts");
            // The code itself is the key, so journal lines refer to an account by its code rather
            // than a generated id.
            e.HasKey(x => x.Code);
            e.Property(x => x.Code).HasMaxLength(10);
            e.Property(x => x.Category).HasMaxLength(20).IsRequired();
            e.Property(x => x.NameEn).HasMaxLength(120).IsRequired();
            e.Property(x => x.NameKu).HasMaxLength(120).IsRequired();
            e.Property(x => x.NameAr).HasMaxLength(120).IsRequired();
            // The chart is seed data taken from AccountCodes.All, so every database built from the
            // migrations starts with the same accounts; a change to that list reaches the database
            // only through a new migration.
            e.HasData(AccountCodes.All.Select(a => new Account
            {
                Code = a.Code, Category = a.Category, NameEn = a.NameEn, NameKu = a.NameKu, NameAr = a.NameAr
            }));
        });

        b.Entity<Invoice>(e =>
        {
            e.ToTable("invoices");
            e.HasIndex(x => x.InvoiceNo).IsUnique();
            // One invoice per order.
            e.HasIndex(x => x.OrderId).IsUnique();
            e.HasIndex(x => x.PatientId);
            // Invoice numbers are at most twenty characters and unique.
            e.Property(x => x.InvoiceNo).HasMaxLength(20).IsRequired();
            // numeric(18,2) keeps two decimals and up to sixteen digits before the point; every
            // money column below uses it.
            e.Property(x => x.Gross).HasColumnType("numeric(18,2)");
            e.Property(x => x.Discount).HasColumnType("numeric(18,2)");
            e.Property(x => x.Paid).HasColumnType("numeric(18,2)");
            e.Property(x => x.Refunded).HasColumnType("numeric(18,2)");
            e.HasOne<Order>().WithMany().HasForeignKey(x => x.OrderId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<Patient>().WithMany().HasForeignKey(x => x.PatientId).OnDelete(DeleteBehavior.Restrict);
            // Lines point back by InvoiceId; with Restrict an invoice that still has lines cannot
            // be deleted.
            e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.InvoiceId).OnDelete(DeleteBehavior.Restrict);
        });

        b.Entity<InvoiceLine>(e =>
        {
            e.ToTable("invoice_lines");
            // One line per analysis.
            e.HasIndex(x => x.OrderItemId).IsUnique();
            e.Property(x => x.TestCode).HasMaxLength(30).IsRequired();
            e.Property(x => x.TestName).HasMaxLength(150).IsRequired();
            e.Property(x => x.Price).HasColumnType("numeric(18,2)");
            // Status is limited to twelve characters, but no CHECK limits its values here.
            e.Property(x => x.Status).HasMaxLength(12).IsRequired();
            e.HasOne<OrderItem>().WithMany().HasForeignKey(x => x.OrderItemId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<Department>().WithMany().HasForeignKey(x => x.DepartmentId).OnDelete(DeleteBehavior.Restrict);
        });

        b.Entity<DiscountRequest>(e =>
        {
            e.ToTable("discount_requests");
            // At most one pending waiver per invoice; the service catches this index by name.
            e.HasIndex(x => x.InvoiceId, "IX_discount_requests_one_pending").IsUnique()
                .HasFilter("\"Status\" = 'pending'");
            // This plain index covers every request of an invoice, which the filtered one above
            // does not, since it holds only pending rows. Example: an invoice may have any number
            // of approved or rejected requests, but a second pending one fails the filtered index.
            e.HasIndex(x => x.InvoiceId);
            e.Property(x => x.Amount).HasColumnType("numeric(18,2)");
            e.Property(x => x.Reason).HasMaxLength(300).IsRequired();
            e.Property(x => x.Status).HasMaxLength(12).IsRequired();
            e.Property(x => x.DecisionNote).HasMaxLength(300);
            e.HasOne<Invoice>().WithMany().HasForeignKey(x => x.InvoiceId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.RequestedBy).OnDelete(DeleteBehavior.Restrict);
            // Separate user keys for who asked and who decided.
            e.HasOne<User>().WithMany().HasForeignKey(x => x.DecidedBy).OnDelete(DeleteBehavior.Restrict);
        });

        b.Entity<Payment>(e =>
        {
            e.ToTable("payments");
            // A retried payment that reuses its idempotency key collides here instead of being
            // stored twice.
            e.HasIndex(x => x.IdempotencyKey).IsUnique();
            e.HasIndex(x => x.ReceiptNo).IsUnique();
            e.Property(x => x.ReceiptNo).HasMaxLength(20).IsRequired();
            e.Property(x => x.Amount).HasColumnType("numeric(18,2)");
            e.Property(x => x.BalanceAfter).HasColumnType("numeric(18,2)");
            // RequestHash is required and at most 64 characters.
            e.Property(x => x.RequestHash).HasMaxLength(64).IsRequired();
            e.HasOne<Invoice>().WithMany().HasForeignKey(x => x.InvoiceId).OnDelete(DeleteBehavior.Restrict);
            // Every payment belongs to a cash session and records the user who received it.
            e.HasOne<CashSession>().WithMany().HasForeignKey(x => x.CashSessionId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.ReceivedBy).OnDelete(DeleteBehavior.Restrict);
        });

        b.Entity<Refund>(e =>
        {
            e.ToTable("refunds");
            // VoucherNo is unique but optional; PostgreSQL lets any number of rows hold NULL under
            // a unique index, so refunds without a voucher number do not collide.
            e.HasIndex(x => x.VoucherNo).IsUnique();
            e.Property(x => x.VoucherNo).HasMaxLength(20);
            e.Property(x => x.Amount).HasColumnType("numeric(18,2)");
            e.Property(x => x.Reason).HasMaxLength(300).IsRequired();
            e.Property(x => x.Status).HasMaxLength(12).IsRequired();
            e.Property(x => x.DecisionNote).HasMaxLength(300);
            e.HasOne<Invoice>().WithMany().HasForeignKey(x => x.InvoiceId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<CashSession>().WithMany().HasForeignKey(x => x.CashSessionId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.RequestedBy).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.DecidedBy).OnDelete(DeleteBehavior.Restrict);
            // Three separate user keys: who requested the refund, who decided it and who paid it
            // out.
            e.HasOne<User>().WithMany().HasForeignKey(x => x.PaidBy).OnDelete(DeleteBehavior.Restrict);
        });

        b.Entity<CashSession>(e =>
        {
            e.ToTable("cash_sessions");
            // One open drawer per cashier; the service catches this index by name.
            e.HasIndex(x => x.CashierId, "IX_cash_sessions_one_open").IsUnique()
                .HasFilter("\"Status\" = 'open'");
            e.HasIndex(x => x.OpenedAt);
            e.Property(x => x.OpeningBalance).HasColumnType("numeric(18,2)");
            e.Property(x => x.Expected).HasColumnType("numeric(18,2)");
            e.Property(x => x.Counted).HasColumnType("numeric(18,2)");
            e.Property(x => x.CloseNote).HasMaxLength(300);
            e.Property(x => x.Status).HasMaxLength(12).IsRequired();
            e.HasOne<User>().WithMany().HasForeignKey(x => x.CashierId).OnDelete(DeleteBehavior.Restrict);
        });

        b.Entity<CashMovement>(e =>
        {
            // Any kind outside the four listed is refused by the database.
            e.ToTable("cash_movements", t => t.HasCheckConstraint("ck_cash_movements_kind",
                "\"Kind\" IN ('payment','refund','expense','supplier')"));
            e.HasIndex(x => x.CashSessionId);
            // Twenty characters, though the longest listed kind, 'supplier', needs eight.
            e.Property(x => x.Kind).HasMaxLength(20).IsRequired();
            e.Property(x => x.Amount).HasColumnType("numeric(18,2)");
            e.HasOne<CashSession>().WithMany().HasForeignKey(x => x.CashSessionId).OnDelete(DeleteBehavior.Restrict);
        });

        b.Entity<ExpenseCategory>(e =>
        {
            e.ToTable("expense_categories");
            e.Property(x => x.Name).HasMaxLength(100).IsRequired();
        });

        b.Entity<Expense>(e =>
        {
            // The check text is built from ExpenseSource.All when the model is built, so it
            // follows that list; the database sees a new list only when a migration applies it,
            // and each source must also fit the ten characters set below.
            e.ToTable("expenses", t => t.HasCheckConstraint("ck_expenses_source",
                "\"Source\" IN ('" + string.Join("','", ExpenseSource.All) + "')"));
            e.HasIndex(x => x.ExpenseNo).IsUnique();
            e.HasIndex(x => x.Day);
            e.Property(x => x.ExpenseNo).HasMaxLength(20).IsRequired();
            e.Property(x => x.Amount).HasColumnType("numeric(18,2)");
            e.Property(x => x.Source).HasMaxLength(10).IsRequired();
            e.Property(x => x.Note).HasMaxLength(300);
            e.HasOne<ExpenseCategory>().WithMany().HasForeignKey(x => x.CategoryId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<CashSession>().WithMany().HasForeignKey(x => x.CashSessionId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.RecordedBy).OnDelete(DeleteBehavior.Restrict);
        });

        b.Entity<JournalEntry>(e =>
        {
            // Kind holds up to twenty characters; the longest listed kinds, 'stock_adjustment' and
            // 'supplier_payment', need sixteen.
            e.ToTable("journal_entries", t => t.HasCheckConstraint("ck_journal_entries_kind",
                "\"Kind\" IN ('charge','discount','payment','refund','expense','cash_difference',"
                + "'goods_receipt','stock_issue','stock_adjustment','supplier_payment')"));
            e.HasIndex(x => x.Day);
            // Entries are found by the reference they were posted from; a reference holds up to
            // forty characters.
            e.HasIndex(x => x.Reference);
            e.Property(x => x.Kind).HasMaxLength(20).IsRequired();
            e.Property(x => x.Reference).HasMaxLength(40).IsRequired();
            e.HasOne<User>().WithMany().HasForeignKey(x => x.CreatedBy).OnDelete(DeleteBehavior.Restrict);
            // Lines point back by EntryId, and an entry with lines cannot be deleted.
            e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.EntryId).OnDelete(DeleteBehavior.Restrict);
        });

        b.Entity<JournalLine>(e =>
        {
            e.ToTable("journal_lines");
            // Ten characters, the same limit as Account.Code, which this column refers to.
            e.Property(x => x.AccountCode).HasMaxLength(10).IsRequired();
            e.Property(x => x.Debit).HasColumnType("numeric(18,2)");
            e.Property(x => x.Credit).HasColumnType("numeric(18,2)");
            e.HasOne<Account>().WithMany().HasForeignKey(x => x.AccountCode).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<Department>().WithMany().HasForeignKey(x => x.DepartmentId).OnDelete(DeleteBehavior.Restrict);
        });

        b.Entity<FinancePeriodLock>(e =>
        {
            e.ToTable("finance_period_locks");
            // The month is the key, so a month can be locked once.
            e.HasKey(x => x.Month);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.LockedBy).OnDelete(DeleteBehavior.Restrict);
        });

        b.Entity<FinanceDayCounter>(e =>
        {
            e.ToTable("finance_day_counters");
            // The upsert in NextNumberAsync targets ON CONFLICT ("Kind", "Day").
            e.HasKey(x => new { x.Kind, x.Day });
            // Kind is at most two characters; together with Day it forms the key.
            e.Property(x => x.Kind).HasMaxLength(2);
        });

        b.Entity<ReceiptPrint>(e =>
        {
            e.ToTable("receipt_prints");
            // Not unique: one payment can be printed any number of times, each print its own row.
            e.HasIndex(x => x.PaymentId);
            e.HasOne<Payment>().WithMany().HasForeignKey(x => x.PaymentId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.By).OnDelete(DeleteBehavior.Restrict);
        });
    }

    // ---------------------------------------------------------------- inventory

    /// <summary>
    /// Inventory tables: items, suppliers and their payments, purchase orders with their lines,
    /// goods receipts with their lines, lots, the stock movement book and stock issues.
    /// </summary>
    private static void ConfigureInventory(ModelBuilder b)
    {
        b.Entity<InventoryItem>(e =>
        {
            // Same pattern as expenses: the allowed kinds are read from ItemKind.All.
            e.ToTable("inventory_items", t => t.HasCheckConstraint("ck_inventory_items_kind",
                "\"Kind\" IN ('" + string.Join("','", ItemKind.All) + "')"));
            e.HasIndex(x => x.Code).IsUnique();
            e.Property(x => x.Code).HasMaxLength(30).IsRequired();
            e.Property(x => x.Name).HasMaxLength(150).IsRequired();
            e.Property(x => x.Unit).HasMaxLength(20).IsRequired();
            e.Property(x => x.Kind).HasMaxLength(12).IsRequired();
            // Quantities here and in the tables below use numeric(18,3), three decimals, while
            // money stays at two.
            e.Property(x => x.MinQuantity).HasColumnType("numeric(18,3)");
            e.HasOne<Department>().WithMany().HasForeignKey(x => x.DepartmentId).OnDelete(DeleteBehavior.Restrict);
        });

        b.Entity<Supplier>(e =>
        {
            e.ToTable("suppliers");
            e.Property(x => x.Name).HasMaxLength(150).IsRequired();
            e.Property(x => x.Phone).HasMaxLength(30);
            e.Property(x => x.Address).HasMaxLength(200);
            e.Property(x => x.Note).HasMaxLength(300);
        });

        b.Entity<SupplierPayment>(e =>
        {
            e.ToTable("supplier_payments");
            // Same idempotency pattern as payments: a retried key collides on this unique index.
            e.HasIndex(x => x.IdempotencyKey).IsUnique();
            e.HasIndex(x => x.PaymentNo).IsUnique();
            e.HasIndex(x => x.SupplierId);
            e.HasIndex(x => x.Day);
            e.Property(x => x.RequestHash).HasMaxLength(64).IsRequired();
            e.Property(x => x.PaymentNo).HasMaxLength(20).IsRequired();
            e.Property(x => x.Amount).HasColumnType("numeric(18,2)");
            // Source holds up to ten characters, as on expenses.
            e.Property(x => x.Source).HasMaxLength(10).IsRequired();
            e.Property(x => x.Note).HasMaxLength(300);
            e.HasOne<Supplier>().WithMany().HasForeignKey(x => x.SupplierId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<CashSession>().WithMany().HasForeignKey(x => x.CashSessionId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.PaidBy).OnDelete(DeleteBehavior.Restrict);
        });

        b.Entity<PurchaseOrder>(e =>
        {
            e.ToTable("purchase_orders");
            e.HasIndex(x => x.OrderNo).IsUnique();
            e.HasIndex(x => x.SupplierId);
            e.Property(x => x.OrderNo).HasMaxLength(20).IsRequired();
            e.Property(x => x.Status).HasMaxLength(12).IsRequired();
            e.Property(x => x.Note).HasMaxLength(300);
            e.Property(x => x.CancelReason).HasMaxLength(300);
            e.HasOne<Supplier>().WithMany().HasForeignKey(x => x.SupplierId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.CreatedBy).OnDelete(DeleteBehavior.Restrict);
            // Separate user keys for who created the order and who cancelled it.
            e.HasOne<User>().WithMany().HasForeignKey(x => x.CancelledBy).OnDelete(DeleteBehavior.Restrict);
            e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.PurchaseOrderId).OnDelete(DeleteBehavior.Restrict);
        });

        b.Entity<PurchaseOrderLine>(e =>
        {
            e.ToTable("purchase_order_lines");
            // An item appears once per order.
            e.HasIndex(x => new { x.PurchaseOrderId, x.ItemId }).IsUnique();
            e.Property(x => x.Quantity).HasColumnType("numeric(18,3)");
            // Received sits beside Quantity at the same three decimals.
            e.Property(x => x.Received).HasColumnType("numeric(18,3)");
            e.HasOne<InventoryItem>().WithMany().HasForeignKey(x => x.ItemId).OnDelete(DeleteBehavior.Restrict);
        });

        b.Entity<GoodsReceipt>(e =>
        {
            e.ToTable("goods_receipts");
            e.HasIndex(x => x.ReceiptNo).IsUnique();
            e.Property(x => x.ReceiptNo).HasMaxLength(20).IsRequired();
            e.Property(x => x.SupplierInvoiceNo).HasMaxLength(50);
            e.Property(x => x.Total).HasColumnType("numeric(18,2)");
            // A receipt refers to a purchase order and to a supplier, and its lines point back by
            // GoodsReceiptId.
            e.HasOne<PurchaseOrder>().WithMany().HasForeignKey(x => x.PurchaseOrderId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<Supplier>().WithMany().HasForeignKey(x => x.SupplierId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.ReceivedBy).OnDelete(DeleteBehavior.Restrict);
            e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.GoodsReceiptId).OnDelete(DeleteBehavior.Restrict);
        });

        b.Entity<GoodsReceiptLine>(e =>
        {
            e.ToTable("goods_receipt_lines");
            e.Property(x => x.Quantity).HasColumnType("numeric(18,3)");
            e.Property(x => x.Cost).HasColumnType("numeric(18,2)");
            // Each receipt line refers to a purchase order line, an item and a lot.
            e.HasOne<PurchaseOrderLine>().WithMany().HasForeignKey(x => x.PurchaseOrderLineId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<InventoryItem>().WithMany().HasForeignKey(x => x.ItemId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<InventoryLot>().WithMany().HasForeignKey(x => x.LotId).OnDelete(DeleteBehavior.Restrict);
        });

        b.Entity<InventoryLot>(e =>
        {
            e.ToTable("inventory_lots");
            // Lots are looked up by item and status together.
            e.HasIndex(x => new { x.ItemId, x.Status });
            e.Property(x => x.LotNo).HasMaxLength(50).IsRequired();
            e.Property(x => x.Status).HasMaxLength(12).IsRequired();
            e.Property(x => x.ReceivedQuantity).HasColumnType("numeric(18,3)");
            e.Property(x => x.Remaining).HasColumnType("numeric(18,3)");
            e.Property(x => x.Cost).HasColumnType("numeric(18,2)");
            // Remaining quantity and remaining value are stored side by side, at three and two
            // decimals.
            e.Property(x => x.RemainingValue).HasColumnType("numeric(18,2)");
            e.Property(x => x.RejectReason).HasMaxLength(300);
            e.HasOne<InventoryItem>().WithMany().HasForeignKey(x => x.ItemId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.RejectedBy).OnDelete(DeleteBehavior.Restrict);
        });

        b.Entity<StockMovement>(e =>
        {
            e.ToTable("stock_movements");
            e.HasIndex(x => x.At);
            e.HasIndex(x => x.Reference);
            e.Property(x => x.Kind).HasMaxLength(12).IsRequired();
            e.Property(x => x.Quantity).HasColumnType("numeric(18,3)");
            e.Property(x => x.Value).HasColumnType("numeric(18,2)");
            // References here hold at most twenty characters, half the journal's forty.
            e.Property(x => x.Reference).HasMaxLength(20).IsRequired();
            e.Property(x => x.Reason).HasMaxLength(300);
            e.HasOne<InventoryLot>().WithMany().HasForeignKey(x => x.LotId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<InventoryItem>().WithMany().HasForeignKey(x => x.ItemId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<Department>().WithMany().HasForeignKey(x => x.DepartmentId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.By).OnDelete(DeleteBehavior.Restrict);
        });

        b.Entity<StockIssue>(e =>
        {
            e.ToTable("stock_issues");
            // A retried key is caught by this index by name.
            e.HasIndex(x => x.IdempotencyKey).IsUnique();
            e.HasIndex(x => x.IssueNo).IsUnique();
            e.HasIndex(x => x.Day);
            e.Property(x => x.IssueNo).HasMaxLength(20).IsRequired();
            e.Property(x => x.Quantity).HasColumnType("numeric(18,3)");
            e.Property(x => x.Value).HasColumnType("numeric(18,2)");
            e.Property(x => x.Note).HasMaxLength(300);
            // RequestHash is required and at most 64 characters, as on payments.
            e.Property(x => x.RequestHash).HasMaxLength(64).IsRequired();
            e.HasOne<InventoryItem>().WithMany().HasForeignKey(x => x.ItemId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<Department>().WithMany().HasForeignKey(x => x.DepartmentId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.IssuedBy).OnDelete(DeleteBehavior.Restrict);
        });
    }

    // ------------------------------------------------------------------ saving

    /// <summary>
    /// Stamps creation and update times, and rejects any change to or deletion
    /// of an audit event.
    /// </summary>
    public override Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        // One clock reading per save, so every row stamped in this save carries the same time.
        var now = _clock.UtcNow;
        // Only tracked entries whose type derives from Entity are stamped; TestPanelItem, for one,
        // does not and gets no times.
        foreach (var entry in ChangeTracker.Entries<Entity>())
        {
            if (entry.State == EntityState.Added)
            {
                // A new row starts with equal creation and update times.
                entry.Entity.CreatedAt = entry.Entity.UpdatedAt = now;
            }
            else if (entry.State == EntityState.Modified)
            {
                // Only UpdatedAt moves on an update; CreatedAt keeps the value it was loaded with,
                // and deleted or unchanged rows are left alone.
                entry.Entity.UpdatedAt = now;
            }
        }

        // The throw comes before the base save, so a rejected audit change writes nothing to the
        // database.
        foreach (var entry in ChangeTracker.Entries<AuditEvent>())
        {
            // Added audit events pass; a modified or deleted one stops the whole save, every other
            // pending change included.
            if (entry.State is EntityState.Deleted or EntityState.Modified)
            {
                throw new InvalidOperationException("Audit events can only be added, never changed or deleted.");
            }
        }

        // Reached only after both loops finish, so stamping and the audit guard always run first.
        return base.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// SaveChanges() with no arguments also ends here, so no synchronous path skips the stamping or
    /// the audit guard.
    /// </summary>
    public override int SaveChanges(bool acceptAllChangesOnSuccess) =>
        throw new NotSupportedException("Use SaveChangesAsync, which stamps times and guards the audit log.");
}
