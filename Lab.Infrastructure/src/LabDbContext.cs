/*
 * Builds the Entity Framework Core model for the laboratory's PostgreSQL database. It exposes the
 * sets the application queries, and in OnModelCreating it gives each entity its table name, column
 * limits, indexes, foreign keys and CHECK constraints, so the database enforces the same rules
 * that the domain code keeps. Finance, inventory and quality mappings are delegated to
 * ConfigureFinance, ConfigureInventory and ConfigureQuality. Roles, permissions, departments and
 * the starter test catalog are seeded with HasData from shared catalogs, so their keys must stay
 * stable. Most foreign keys use Restrict so that referenced rows cannot be deleted. The final loop
 * marks row versions on every registered Entity type, so it must stay last in OnModelCreating.
 */
using System.Linq.Expressions;
using Lab.Domain;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure;

public sealed partial class LabDbContext : DbContext
{
    /// <summary>
    /// Clock supplied together with the options through the constructor and held for the lifetime
    /// of the context instance.
    /// </summary>
    private readonly Lab.Application.IClock _clock;

    /// <summary>
    /// Both arguments come from dependency injection; the options carry the provider and connection
    /// configuration to the DbContext base class.
    /// </summary>
    public LabDbContext(DbContextOptions<LabDbContext> options, Lab.Application.IClock clock) : base(options) => _clock = clock;

    /// <summary>
    /// Each property calls Set&lt;T&gt;(), so it has no backing field and returns the context's set
    /// for that type. Types configured in OnModelCreating without a property here, such as
    /// BackupRecord or ReferenceRule, are still mapped, because b.Entity registers them in the
    /// model.
    /// </summary>
    public DbSet<Department> Departments => Set<Department>();
    public DbSet<User> Users => Set<User>();
    public DbSet<Role> Roles => Set<Role>();
    public DbSet<RolePermission> RolePermissions => Set<RolePermission>();
    public DbSet<UserDepartment> UserDepartments => Set<UserDepartment>();
    public DbSet<Session> Sessions => Set<Session>();
    public DbSet<AuditEvent> AuditEvents => Set<AuditEvent>();
    public DbSet<IdempotentRequest> IdempotentRequests => Set<IdempotentRequest>();
    public DbSet<LicenseRecord> LicenseRecords => Set<LicenseRecord>();
    public DbSet<LaboratorySettings> LaboratorySettings => Set<LaboratorySettings>();
    public DbSet<LaboratoryImage> LaboratoryImages => Set<LaboratoryImage>();
    public DbSet<Patient> Patients => Set<Patient>();
    public DbSet<ReferringDoctor> ReferringDoctors => Set<ReferringDoctor>();
    public DbSet<TestDefinition> Tests => Set<TestDefinition>();
    public DbSet<TestPanel> Panels => Set<TestPanel>();
    public DbSet<TestPanelItem> CatalogTestPanelItems => Set<TestPanelItem>();
    public DbSet<TestVersion> TestVersions => Set<TestVersion>();
    public DbSet<TestComponent> TestComponents => Set<TestComponent>();
    public DbSet<Order> Orders => Set<Order>();
    public DbSet<OrderItem> OrderItems => Set<OrderItem>();
    public DbSet<Specimen> Specimens => Set<Specimen>();
    public DbSet<SpecimenItem> SpecimenItems => Set<SpecimenItem>();
    public DbSet<SpecimenEvent> SpecimenEvents => Set<SpecimenEvent>();
    public DbSet<LabResult> Results => Set<LabResult>();
    public DbSet<ResultVersion> ResultVersions => Set<ResultVersion>();
    public DbSet<ResultValue> ResultValues => Set<ResultValue>();
    public DbSet<CriticalCall> CriticalCalls => Set<CriticalCall>();
    public DbSet<Interpretation> Interpretations => Set<Interpretation>();
    public DbSet<ReportTemplate> ReportTemplates => Set<ReportTemplate>();
    public DbSet<ReportVersion> ReportVersions => Set<ReportVersion>();
    public DbSet<ReportFile> ReportFiles => Set<ReportFile>();
    public DbSet<ReportOutput> ReportOutputs => Set<ReportOutput>();
    public DbSet<Invoice> Invoices => Set<Invoice>();
    public DbSet<InvoiceLine> InvoiceLines => Set<InvoiceLine>();
    public DbSet<DiscountRequest> DiscountRequests => Set<DiscountRequest>();
    public DbSet<Payment> Payments => Set<Payment>();
    public DbSet<Refund> Refunds => Set<Refund>();
    public DbSet<CashSession> CashSessions => Set<CashSession>();
    public DbSet<CashMovement> CashMovements => Set<CashMovement>();
    public DbSet<ExpenseCategory> ExpenseCategories => Set<ExpenseCategory>();
    public DbSet<Expense> Expenses => Set<Expense>();
    public DbSet<JournalEntry> JournalEntries => Set<JournalEntry>();
    public DbSet<JournalLine> JournalLines => Set<JournalLine>();
    public DbSet<Account> Accounts => Set<Account>();
    public DbSet<FinancePeriodLock> FinancePeriodLocks => Set<FinancePeriodLock>();
    public DbSet<ReceiptPrint> ReceiptPrints => Set<ReceiptPrint>();
    public DbSet<InventoryItem> InventoryItems => Set<InventoryItem>();
    public DbSet<InventoryLot> InventoryLots => Set<InventoryLot>();
    public DbSet<Supplier> Suppliers => Set<Supplier>();
    public DbSet<SupplierPayment> SupplierPayments => Set<SupplierPayment>();
    public DbSet<PurchaseOrder> PurchaseOrders => Set<PurchaseOrder>();
    public DbSet<GoodsReceipt> GoodsReceipts => Set<GoodsReceipt>();
    public DbSet<StockMovement> StockMovements => Set<StockMovement>();
    public DbSet<StockIssue> StockIssues => Set<StockIssue>();
    public DbSet<Instrument> Instruments => Set<Instrument>();
    public DbSet<MaintenanceEvent> MaintenanceEvents => Set<MaintenanceEvent>();
    public DbSet<QcControl> QcControls => Set<QcControl>();
    public DbSet<QcRun> QcRuns => Set<QcRun>();
    public DbSet<InstrumentMessage> InstrumentMessages => Set<InstrumentMessage>();

    /// <summary>
    /// Runs once per model build, and the result is cached by EF Core. Table names are set
    /// explicitly in snake_case, but the CHECK constraint SQL quotes the PascalCase column names,
    /// because EF keeps property names as column names. Renaming a property therefore also means
    /// editing every constraint string that mentions it.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder b)
    {
        // Activation history for the product licence. The CreatedAt index serves reads that order
        // by activation time to find the latest one.
        b.Entity<LicenseRecord>(e =>
        {
            e.ToTable("license_records");
            // Key holds up to 2000 characters and Machine at most 19. Both are required, so a
            // record cannot be saved without them.
            e.Property(x => x.Key).IsRequired().HasMaxLength(2000);
            e.Property(x => x.Machine).IsRequired().HasMaxLength(19);
            // عودة عملية للدليل تقرأ أحدث تفعيل مرة واحدة.
            e.HasIndex(x => x.CreatedAt);
            // No navigation on either side, only the ActivatedBy foreign key. Restrict makes
            // deleting a user fail while any licence record names that user.
            e.HasOne<User>().WithMany()
                .HasForeignKey(x => x.ActivatedBy).OnDelete(DeleteBehavior.Restrict);
        });

        b.Entity<Interpretation>(e =>
        {
            // All three text columns are required and therefore never null, so the sum of lengths
            // never turns null. With TextKu '', TextAr '' and TextEn 'Normal', the sum is 0+0+6 =
            // 6 > 0 and the row passes. If all three are empty the sum is 0 and PostgreSQL rejects
            // the row.
            e.ToTable("interpretations", t => t.HasCheckConstraint(
                "ck_interpretations_text",
                "length(\"TextKu\") + length(\"TextAr\") + length(\"TextEn\") > 0"));
            e.Property(x => x.Name).IsRequired().HasMaxLength(200);
            e.Property(x => x.TextKu).IsRequired().HasMaxLength(4000);
            e.Property(x => x.TextAr).IsRequired().HasMaxLength(4000);
            e.Property(x => x.TextEn).IsRequired().HasMaxLength(4000);
            // Scan الفقرات المحدّثة في دفتر النتائج. الاسم المكرّر مسموح.
            e.HasIndex(x => x.Name);
            // Audit: who touched the paragraph — never a cascade.
            // Restrict — never a cascade — since the attribution is
            // audit and a paragraph is never hard-deleted.
            e.HasOne<User>().WithMany()
                .HasForeignKey(x => x.CreatedBy).OnDelete(DeleteBehavior.Restrict);
            // A second relationship to User on UpdatedBy. EF tells it apart from the CreatedBy
            // relationship by its foreign key property, since neither has a navigation.
            e.HasOne<User>().WithMany()
                .HasForeignKey(x => x.UpdatedBy).OnDelete(DeleteBehavior.Restrict);
        });

        // ── المالية: ربط أصناف ومصروفات بالحسابات ───────────────────────
        ConfigureFinance(b);

        // ── المخزون: الأصناف والمشتريات والضبطات والحركة ─────────────────
        ConfigureInventory(b);
        // ── الجودة: المواد المشتركة والقيود على المختبر ──────────────────
        ConfigureQuality(b);

        // Stored replay records for requests that carry an idempotency key. The client's key, up
        // to 80 characters, is the primary key, so a second insert with the same key fails at the
        // database. The completion constraint ties CompletedAt to Status. Both null means the
        // request is in flight, both set means it is done, and a row with a Status but no
        // CompletedAt is rejected. The second ToTable call adds that constraint to the same
        // idempotent_requests table without renaming it.
        b.Entity<IdempotentRequest>(e =>
        {
            e.ToTable("idempotent_requests");
            e.HasKey(x => x.Key);
            e.Property(x => x.Key).HasMaxLength(80);
            // التنظيف يمسح السنتة القديمة منها.
            e.HasIndex(x => x.CreatedAt);
            // Method is the HTTP verb (10 characters) and Path the request path (500 characters).
            // Together with BodyHash they describe the request the key was first used with.
            e.Property(x => x.Method).IsRequired().HasMaxLength(10);
            e.Property(x => x.Path).IsRequired().HasMaxLength(500);
            // Lower-case hex digits — `ToHexString(ComputeHash)` and the
            // test that constructs the same digest both emit lower-case.
            e.Property(x => x.BodyHash).IsRequired().IsFixedLength().HasMaxLength(64);
            // Optional, since in-flight rows and responses without a body may have no content
            // type.
            e.Property(x => x.ContentType).HasMaxLength(200);
            // Audit user — never cascades.
            e.HasOne<User>().WithMany()
                .HasForeignKey(x => x.UserId).OnDelete(DeleteBehavior.Restrict);

            // Either the row is still in flight (no status, no body)
            // or it is finished (status + body). Never halfway.
            e.ToTable(t => t.HasCheckConstraint("ck_idempotent_requests_done",
                "(\"CompletedAt\" IS NULL) = (\"Status\" IS NULL)"));
        });

        // ── نسخة نظيفة — ما عدا مفتاحها ─────────────────────────────────
        // قسم النسخ الاحتياطي يحمل إعداده نفسه: تشغيل `backup create` دون
        // تهيئة مفتاح مختوم يفشل بفعل تجاري واضح بدل خنق اختبارات أخرى تملك
        // DbContext جزئياً.
        b.Entity<BackupSettings>(e =>
        {
            // Backup configuration. KeepDaily of 0 is rejected while KeepMonthly of 0 is allowed,
            // so at least one daily backup is always kept. Both key columns must hold at least one
            // byte, and octet_length counts bytes, not characters.
            e.ToTable("backup_settings", t =>
            {
                t.HasCheckConstraint("ck_backup_settings_keep",
                    "\"KeepDaily\" >= 1 AND \"KeepMonthly\" >= 0");
                t.HasCheckConstraint("ck_backup_settings_key",
                    "octet_length(\"PublicKey\") > 0 AND octet_length(\"SealedPrivateKey\") > 0");
            });
            e.Property(x => x.PublicKey).IsRequired();
            e.Property(x => x.SealedPrivateKey).IsRequired();
            // A fixed-length column of 16 characters, padded by PostgreSQL if a shorter value is
            // stored.
            e.Property(x => x.KeyId).IsRequired().IsFixedLength().HasMaxLength(16);
            // The optional second folder is capped at 260 characters.
            e.Property(x => x.SecondFolder).HasMaxLength(260);
            // من لمس الإعداد آخر مرة — سجل لا حذف معه: RESTRICT.
            e.HasOne<User>().WithMany()
                .HasForeignKey(x => x.UpdatedBy).OnDelete(DeleteBehavior.Restrict);
        });

        // One row per backup attempt. Kind and Status are stored as short strings limited by the
        // CHECK lists below, so a new value needs both a code change and a constraint change.
        b.Entity<BackupRecord>(e =>
        {
            e.ToTable("backup_records", t =>
            {
                t.HasCheckConstraint("ck_backup_records_kind",
                    "\"Kind\" IN ('scheduled', 'manual')");
                t.HasCheckConstraint("ck_backup_records_status",
                    "\"Status\" IN ('ok', 'failed')");
                // A successful row needs a file name, a checksum, a positive byte count and no
                // problem text, and a failed row needs problem text. For example, Status 'ok' with
                // Bytes 0 fails the first branch, and it cannot match the second branch either, so
                // the insert is rejected.
                t.HasCheckConstraint("ck_backup_records_ok",
                    "(\"Status\" = 'ok' AND \"FileName\" IS NOT NULL AND "
                    + "\"Sha256\" IS NOT NULL AND \"Bytes\" > 0 AND \"Problem\" IS NULL) "
                    + "OR (\"Status\" = 'failed' AND \"Problem\" IS NOT NULL)");
                // المرآة الثانية: لا تموّه فشلاً — المرآة غير النظيفة تُحدَّد
                // ملفاً ناقصاً/تالفاً.
                t.HasCheckConstraint("ck_backup_records_second",
                    "\"SecondCopy\" IN ('none', 'copied', 'failed')");
            });
            // GENERATED ALWAYS identity: PostgreSQL assigns Id and refuses an explicit value in a
            // plain INSERT, so Id is read back after SaveChanges.
            e.Property(x => x.Id).UseIdentityAlwaysColumn();
            e.HasIndex(x => x.StartedAt);
            e.Property(x => x.Kind).IsRequired().HasMaxLength(10);
            e.Property(x => x.Status).IsRequired().HasMaxLength(10);
            // Problem, SecondProblem and RestoreTestProblem are each capped at 60 characters,
            // which suits short codes rather than free text.
            e.Property(x => x.Problem).HasMaxLength(60);
            // بلا أسماء المسارات — قواعد «شبهان بشريان» ما زالت قائمة.
            e.Property(x => x.FileName).HasMaxLength(100);
            e.Property(x => x.Sha256).IsFixedLength().HasMaxLength(64);
            e.Property(x => x.KeyId).IsFixedLength().HasMaxLength(16);
            // Required, so even a backup without a mirror records 'none' instead of null.
            e.Property(x => x.SecondCopy).IsRequired().HasMaxLength(10);
            e.Property(x => x.SecondProblem).HasMaxLength(60);
            e.Property(x => x.RestoreTestProblem).HasMaxLength(60);
            // من شغّل نسخة يدوية، ومن قرر الإنذار، ومن قضى في تعافيها — سجل لا
            // حذف معه: RESTRICT لا CASCADE.
            e.HasOne<User>().WithMany()
                .HasForeignKey(x => x.StartedBy).OnDelete(DeleteBehavior.Restrict);
            // A second nullable link to User for whoever ran the restore test. It is independent
            // of StartedBy.
            e.HasOne<User>().WithMany()
                .HasForeignKey(x => x.RestoreTestedBy).OnDelete(DeleteBehavior.Restrict);
        });

        // ── هوية النتيجة الطبية ──────────────────────────────────────────
        b.Entity<ReportTemplate>(e =>
        {
            e.ToTable("report_templates");
            // AreNullsDistinct(false) makes PostgreSQL treat nulls as equal in this unique index.
            // Two templates with DepartmentId null and VersionNo 1 therefore collide, whereas a
            // plain unique index would accept both.
            e.HasIndex(x => new { x.DepartmentId, x.VersionNo })
                .IsUnique().AreNullsDistinct(false);
            // Paper and Language are two-letter codes whose allowed values are fixed by the CHECK
            // constraints below.
            e.Property(x => x.Paper).IsRequired().HasMaxLength(2);
            e.Property(x => x.Language).IsRequired().HasMaxLength(2);
            e.Property(x => x.Title).HasMaxLength(120);
            e.Property(x => x.Footer).HasMaxLength(300);
            e.HasOne<Department>().WithMany().HasForeignKey(x => x.DepartmentId)
                .OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.SavedBy)
                .OnDelete(DeleteBehavior.Restrict);
            e.ToTable(t =>
            {
                // Only 'A4' and 'A5' pass, compared case-sensitively, so 'a4' is rejected.
                t.HasCheckConstraint("ck_report_templates_paper", "\"Paper\" IN ('A4','A5')");
                t.HasCheckConstraint("ck_report_templates_language", "\"Language\" IN ('ku','ar','en')");
                t.HasCheckConstraint("ck_report_templates_version", "\"VersionNo\" >= 1");
            });
        });
        b.Entity<ReportVersion>(e =>
        {
            e.ToTable("report_versions");
            // One version number per order and department, with a null department counted as a
            // single value. (order 7, null, 2) can exist only once.
            e.HasIndex(x => new { x.OrderId, x.DepartmentId, x.VersionNo })
                .IsUnique().AreNullsDistinct(false);
            e.HasIndex(x => x.IssuedAt);
            // The full snapshot goes in an unbounded text column. ContentSha256 and PdfSha256 are
            // 64-character fixed-length digests.
            e.Property(x => x.Snapshot).HasColumnType("text").IsRequired();
            e.Property(x => x.ContentSha256).IsRequired().IsFixedLength().HasMaxLength(64);
            e.Property(x => x.PdfSha256).IsRequired().IsFixedLength().HasMaxLength(64);
            e.Property(x => x.Paper).IsRequired().HasMaxLength(2);
            e.Property(x => x.Language).IsRequired().HasMaxLength(2);
            e.HasOne<Order>().WithMany().HasForeignKey(x => x.OrderId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<Department>().WithMany().HasForeignKey(x => x.DepartmentId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<ReportTemplate>().WithMany().HasForeignKey(x => x.TemplateId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.IssuedBy).OnDelete(DeleteBehavior.Restrict);
            // A self-reference: each later version points at the version it replaces. Restrict
            // stops an older version being deleted while a newer one references it.
            e.HasOne<ReportVersion>().WithMany().HasForeignKey(x => x.SupersedesId)
                .OnDelete(DeleteBehavior.Restrict);
            e.ToTable(t =>
            {
                // VersionNo and PageCount start at 1, and PrintCount may be 0 for a version that
                // has never been printed.
                t.HasCheckConstraint("ck_report_versions_version", "\"VersionNo\" >= 1 AND \"PrintCount\" >= 0 AND \"PageCount\" >= 1");
                // The two sides must agree. VersionNo 1 with SupersedesId null passes (true =
                // true), VersionNo 2 with a SupersedesId passes (false = false), and VersionNo 1
                // with a SupersedesId fails (true = false).
                t.HasCheckConstraint("ck_report_versions_supersedes", "(\"VersionNo\" = 1) = (\"SupersedesId\" IS NULL)");
                // A report version must cover at least one released test, and PendingTests counts
                // tests still outstanding.
                t.HasCheckConstraint("ck_report_versions_released", "\"ReleasedTests\" >= 1 AND \"PendingTests\" >= 0");
            });
        });
        b.Entity<ReportFile>(e =>
        {
            e.ToTable("report_files");
            // The primary key is also the foreign key to ReportVersion, so each version has at
            // most one stored PDF, and the file row cannot exist without its version.
            e.HasKey(x => x.ReportVersionId);
            e.Property(x => x.Pdf).IsRequired();
            e.HasOne<ReportVersion>().WithOne().HasForeignKey<ReportFile>(x => x.ReportVersionId)
                .OnDelete(DeleteBehavior.Restrict);
        });
        b.Entity<ReportOutput>(e =>
        {
            e.ToTable("report_outputs");
            e.HasIndex(x => x.ReportVersionId);
            e.Property(x => x.Kind).IsRequired().HasMaxLength(10);
            e.Property(x => x.Reason).HasMaxLength(300);
            // Print and export events are logged per report version. The index on ReportVersionId
            // serves listing the outputs of one version.
            e.HasOne<ReportVersion>().WithMany().HasForeignKey(x => x.ReportVersionId)
                .OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.By).OnDelete(DeleteBehavior.Restrict);
            e.ToTable(t => t.HasCheckConstraint("ck_report_outputs_kind", "\"Kind\" IN ('print','export')"));
        });

        b.Entity<LabResult>(e =>
        {
            e.ToTable("results");
            // The unique OrderItemId index means a second result row for the same order line fails
            // at insert. Later edits go into new ResultVersion rows instead.
            e.HasIndex(x => x.OrderItemId).IsUnique();   // one result per requested test
            e.HasIndex(x => new { x.DepartmentId, x.Status }); // department worklist
            e.HasIndex(x => x.OrderId);                  // order page
            e.Property(x => x.Status).IsRequired().HasMaxLength(12);
            e.HasOne<OrderItem>().WithMany().HasForeignKey(x => x.OrderItemId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<Order>().WithMany().HasForeignKey(x => x.OrderId).OnDelete(DeleteBehavior.Restrict);
            // قسم الطلبية في لحظة الإدخال — لا يتغير إن غُيّر القسم بالإبطال.
            e.HasOne<Department>().WithMany().HasForeignKey(x => x.DepartmentId).OnDelete(DeleteBehavior.Restrict);
            // Versions are loaded through the Versions collection. Restrict keeps a result from
            // being deleted while versions exist.
            e.HasMany(x => x.Versions)
                .WithOne()
                .HasForeignKey(v => v.ResultId)
                .OnDelete(DeleteBehavior.Restrict);
            e.ToTable(t =>
            {
                t.HasCheckConstraint("ck_results_status", "\"Status\" IN ('entered','returned','released')");
                // LatestVersionNo counts versions from 1, and ReleasedVersionNo, when set, must
                // lie within that range. With LatestVersionNo 3, ReleasedVersionNo 2 passes and 4
                // is rejected. Null means nothing has been released yet.
                t.HasCheckConstraint("ck_results_versions", "\"LatestVersionNo\" >= 1 AND (\"ReleasedVersionNo\" IS NULL OR \"ReleasedVersionNo\" BETWEEN 1 AND \"LatestVersionNo\")");
            });
        });

        b.Entity<ResultVersion>(e =>
        {
            e.ToTable("result_versions");
            // Version numbers are unique within a result, so a concurrent insert of the same
            // number loses at save time.
            e.HasIndex(x => new { x.ResultId, x.VersionNo }).IsUnique();
            // One open and one released version per line; historical returned/superseded rows remain.
            e.HasIndex(x => x.ResultId, "IX_result_versions_one_open").IsUnique()
                .HasFilter("\"Status\" IN ('entered','returned')");
            // Two partial unique indexes: per ResultId at most one row may be in 'entered' or
            // 'returned', and at most one may be 'released'. A result can hold one open draft and
            // one released version at once, while 'superseded' rows are unlimited. Releasing a new
            // version means moving the old released row to 'superseded' first, within the same
            // save, or the index rejects the second 'released' row.
            e.HasIndex(x => x.ResultId, "IX_result_versions_one_released").IsUnique()
                .HasFilter("\"Status\" = 'released'");
            e.Property(x => x.Status).IsRequired().HasMaxLength(12);
            e.Property(x => x.ReturnReason).HasMaxLength(300);
            e.Property(x => x.AmendReason).HasMaxLength(300);
            // QcState holds up to 14 characters, and the CHECK constraints below limit it to the
            // listed states or null.
            e.Property(x => x.QcState).HasMaxLength(14);
            e.Property(x => x.QcOverrideReason).HasMaxLength(300);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.QcOverrideBy).OnDelete(DeleteBehavior.Restrict);
            // نص التفسير منقول حرفاً بحرف في الأصل. الأعمدة آمنة دورياً:
            // الجداول كانت وقت تشغيلها لا تعرف هذه الحقول.
            e.Property(x => x.InterpretationKu).HasMaxLength(4000);
            e.Property(x => x.InterpretationAr).HasMaxLength(4000);
            e.Property(x => x.InterpretationEn).HasMaxLength(4000);
            // الفقرة داخل النص فقط — لا قيد يربط النص بالهوية. التقرير
            // المطبوع مجمّد على النص وحده.
            e.HasOne<Interpretation>().WithMany().HasForeignKey(x => x.InterpretationId)
                .OnDelete(DeleteBehavior.Restrict);
            // Each version records which TestVersion it was entered against, so later catalog
            // changes do not alter what was measured.
            e.HasOne<TestVersion>().WithMany().HasForeignKey(x => x.TestVersionId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<Specimen>().WithMany().HasForeignKey(x => x.SpecimenId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.EnteredBy).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.ReturnedBy).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.ReleasedBy).OnDelete(DeleteBehavior.Restrict);
            // The only cascade on result data: deleting a version removes its values. The versions
            // themselves are Restrict on their result.
            e.HasMany(x => x.Values).WithOne().HasForeignKey(x => x.ResultVersionId).OnDelete(DeleteBehavior.Cascade);
            e.ToTable(t =>
            {
                t.HasCheckConstraint("ck_result_versions_status", "\"Status\" IN ('entered','returned','released','superseded')");
                // Released and superseded rows must both name who released them and when, so a
                // superseded row keeps its release attribution.
                t.HasCheckConstraint("ck_result_versions_released", "\"Status\" NOT IN ('released','superseded') OR (\"ReleasedBy\" IS NOT NULL AND \"ReleasedAt\" IS NOT NULL)");
                // EditedBy is an array column. A release is rejected when the releaser appears
                // among the editors, unless SelfApproved is true. For example, ReleasedBy u1 with
                // EditedBy {u1, u2} and SelfApproved false gives NOT true = false, and the row
                // fails.
                t.HasCheckConstraint("ck_result_versions_two_people", "\"ReleasedBy\" IS NULL OR \"SelfApproved\" OR NOT (\"ReleasedBy\" = ANY (\"EditedBy\"))");
                t.HasCheckConstraint("ck_result_versions_returned", "\"Status\" <> 'returned' OR \"ReturnReason\" IS NOT NULL");
                // Every version after the first must give a reason for the amendment, and version
                // 1 may leave AmendReason null.
                t.HasCheckConstraint("ck_result_versions_amend", "\"VersionNo\" = 1 OR \"AmendReason\" IS NOT NULL");
                t.HasCheckConstraint("ck_result_versions_qc_state", "\"QcState\" IS NULL OR \"QcState\" IN ('not_required','valid','missing','failed')");
                // Three rules joined by AND. Reason and overrider are set together or not at all.
                // A 'missing' or 'failed' QC state requires a reason. A reason is allowed only for
                // 'missing' or 'failed'. Tracing QcState 'valid' with a reason: the first rule
                // passes, the second passes, and the third fails because the reason is not null
                // and the state is not missing or failed.
                t.HasCheckConstraint("ck_result_versions_qc_override", "(\"QcOverrideReason\" IS NULL) = (\"QcOverrideBy\" IS NULL) AND (\"QcState\" IS NULL OR \"QcState\" IN ('not_required','valid') OR \"QcOverrideReason\" IS NOT NULL) AND (\"QcOverrideReason\" IS NULL OR \"QcState\" IN ('missing','failed'))");
            });
        });

        b.Entity<ResultValue>(e =>
        {
            e.ToTable("result_values");
            // A component code appears once per version, so each version holds at most one value
            // for each component.
            e.HasIndex(x => new { x.ResultVersionId, x.Code }).IsUnique();
            e.Property(x => x.Code).IsRequired().HasMaxLength(30);
            e.Property(x => x.Name).IsRequired().HasMaxLength(120);
            e.Property(x => x.Section).HasMaxLength(60);
            e.Property(x => x.ResultType).IsRequired().HasMaxLength(10);
            e.Property(x => x.Unit).HasMaxLength(30);
            // Entered numbers use numeric(24,6) while the reference limits below use
            // numeric(18,6). That gives 18 integer digits for the value and 12 for the limits,
            // each with 6 decimal places.
            e.Property(x => x.Number).HasColumnType("numeric(24,6)");
            // The Text length comes from ResultValues.MaxText, so the column and the domain check
            // share one constant. Changing it requires a migration.
            e.Property(x => x.Text).HasMaxLength(Lab.Domain.ResultValues.MaxText);
            e.Property(x => x.Flag).HasMaxLength(12);
            e.Property(x => x.NormalLow).HasColumnType("numeric(18,6)");
            e.Property(x => x.NormalHigh).HasColumnType("numeric(18,6)");
            e.Property(x => x.NormalText).HasMaxLength(60);
            e.Property(x => x.CriticalLow).HasColumnType("numeric(18,6)");
            e.Property(x => x.CriticalHigh).HasColumnType("numeric(18,6)");
            e.Property(x => x.CriticalText).HasMaxLength(60);
            // IsCritical is likewise excluded from the table.
            e.Ignore(x => x.HasValue); // derived expression property, not a CLR database column.
            e.Ignore(x => x.IsCritical);
            // Each value also links to the catalog component it was entered for, with Restrict so
            // that component rows cannot be deleted while values reference them.
            e.HasOne<TestComponent>().WithMany().HasForeignKey(x => x.ComponentId).OnDelete(DeleteBehavior.Restrict);
            e.ToTable(t =>
            {
                t.HasCheckConstraint("ck_result_values_type", "\"ResultType\" IN ('numeric','choice','text')");
                // The allowed flags are N, L, H, LL, HH, A and 'unconfigured', or null for no
                // flag.
                t.HasCheckConstraint("ck_result_values_flag", "\"Flag\" IS NULL OR \"Flag\" IN ('N','L','H','LL','HH','A','unconfigured')");
                // Only the type's own column may be filled. A numeric row must leave Text null and
                // a choice or text row must leave Number null. A numeric row with Number null is
                // still accepted by this constraint.
                t.HasCheckConstraint("ck_result_values_shape", "(\"ResultType\" = 'numeric' AND \"Text\" IS NULL) OR (\"ResultType\" <> 'numeric' AND \"Number\" IS NULL)");
            });
        });

        b.Entity<CriticalCall>(e =>
        {
            e.ToTable("critical_calls");
            // Critical-value notifications are tied to the result version whose values were called
            // in. The index serves listing calls per version.
            e.HasIndex(x => x.ResultVersionId);
            e.Property(x => x.Person).IsRequired().HasMaxLength(120);
            e.Property(x => x.Method).IsRequired().HasMaxLength(12);
            e.Property(x => x.Note).HasMaxLength(300);
            e.HasOne<ResultVersion>().WithMany().HasForeignKey(x => x.ResultVersionId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.RecordedBy).OnDelete(DeleteBehavior.Restrict);
            e.ToTable(t =>
            {
                // Method is limited to phone, in person or other.
                t.HasCheckConstraint("ck_critical_calls_method", "\"Method\" IN ('phone','in_person','other')");
                // The boolean ReadBack must be true, so a call saved with ReadBack false is
                // rejected by the database.
                t.HasCheckConstraint("ck_critical_calls_read_back", "\"ReadBack\"");
            });
        });

        // ── The test catalog: definitions, panels, history, references ────
        b.Entity<TestDefinition>(e =>
        {
            // Test codes are unique across the catalog and limited to 30 characters, the same
            // limit used by TestCode in order and panel rows.
            e.ToTable("tests");
            e.HasIndex(x => x.Code).IsUnique();
            e.Property(x => x.Code).IsRequired().HasMaxLength(30);
            e.Property(x => x.Name).IsRequired().HasMaxLength(150);
            e.Property(x => x.SpecimenType).HasMaxLength(80);
            e.Property(x => x.Price).HasColumnType("numeric(18,2)");
            // The company department a test belongs to.
            e.HasOne<Department>().WithMany().HasForeignKey(x => x.DepartmentId)
                .OnDelete(DeleteBehavior.Restrict);
            // A null price means no price is set, and 0 is allowed. The seed rows below use
            // anonymous objects, with deterministic Ids from StarterCatalog.TestId and SortOrder
            // spaced by ten (10, 20, 30 for the first three tests), which leaves gaps for
            // insertion. Any change to a seeded value makes the next migration update those rows.
            e.ToTable(t => t.HasCheckConstraint("ck_tests_price", "\"Price\" IS NULL OR \"Price\" >= 0"));
            // Fixed starter catalog.
            e.HasData(StarterCatalog.Tests.Select((t, i) => new
            {
                Id = StarterCatalog.TestId(t.Code), t.Code, t.Name,
                DepartmentId = DepartmentCatalog.IdFor(t.Department), SpecimenType = t.Specimen,
                Price = (decimal?)null, IsActive = true, SortOrder = (i + 1) * 10, CreatedAt = SeedTime, UpdatedAt = SeedTime
            }));
        });

        // Versioned definitions of a test. The two partial unique indexes allow at most one
        // approved and one draft version per test at a time, while 'retired' rows are unlimited.
        b.Entity<TestVersion>(e =>
        {
            e.ToTable("test_versions");
            e.HasIndex(x => new { x.TestId, x.VersionNo }).IsUnique();
            e.HasIndex(x => x.TestId, "IX_test_versions_one_approved").IsUnique()
                .HasFilter("\"Status\" = 'approved'");
            e.HasIndex(x => x.TestId, "IX_test_versions_one_draft").IsUnique()
                .HasFilter("\"Status\" = 'draft'");
            e.Property(x => x.Status).IsRequired().HasMaxLength(10);
            e.Property(x => x.Method).HasMaxLength(150);
            e.Property(x => x.Note).HasMaxLength(500);
            // CreatedBy and ApprovedBy on the following lines both point to User with Restrict, as
            // elsewhere.
            e.HasOne<TestDefinition>().WithMany().HasForeignKey(x => x.TestId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.CreatedBy).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.ApprovedBy).OnDelete(DeleteBehavior.Restrict);
            // Components belong to one version and are deleted with it, and their reference rules
            // cascade in turn from the component.
            e.HasMany(x => x.Components).WithOne().HasForeignKey(x => x.VersionId).OnDelete(DeleteBehavior.Cascade);
            e.ToTable(t =>
            {
                t.HasCheckConstraint("ck_test_versions_status", "\"Status\" IN ('draft','approved','retired')");
                // Any status other than 'draft' must record approver and time. Retired versions
                // therefore keep their approval details. Each starter test is seeded as version 1
                // in 'draft', so it needs no approver. Its Id comes from StarterSetup.VersionId,
                // which must match the VersionId used by the seeded components.
                t.HasCheckConstraint("ck_test_versions_approved", "\"Status\" = 'draft' OR (\"ApprovedBy\" IS NOT NULL AND \"ApprovedAt\" IS NOT NULL)");
            });
            // Every starter test ships as one draft version.
            e.HasData(StarterCatalog.Tests.Select(t => new
            {
                Id = StarterSetup.VersionId(t.Code), TestId = StarterCatalog.TestId(t.Code),
                VersionNo = 1, Status = "draft", CreatedAt = SeedTime, UpdatedAt = SeedTime
            }));
        });

        b.Entity<TestComponent>(e =>
        {
            e.ToTable("test_components");
            // Component codes are unique within a version but may repeat across versions of the
            // same test.
            e.HasIndex(x => new { x.VersionId, x.Code }).IsUnique();
            e.Property(x => x.Code).IsRequired().HasMaxLength(30);
            e.Property(x => x.Name).IsRequired().HasMaxLength(120);
            e.Property(x => x.Section).HasMaxLength(60);
            e.Property(x => x.ResultType).IsRequired().HasMaxLength(10);
            e.Property(x => x.Unit).HasMaxLength(30);
            e.Property(x => x.Choices).HasMaxLength(2000);
            // ChoiceList is not mapped, so queries cannot filter on it. They must use the Choices
            // column.
            e.Ignore(x => x.ChoiceList); // computed from Choices, not a column
            e.HasMany(x => x.Rules).WithOne().HasForeignKey(x => x.ComponentId).OnDelete(DeleteBehavior.Cascade);
            // Decimals may be null or 0 to 6, which matches the six decimal places of the numeric
            // columns. Starter components use SelectMany, so the index restarts for each test: the
            // first part of every test gets SortOrder 10. Their Ids come from
            // StarterSetup.ComponentId(test code, part code).
            e.ToTable(t =>
            {
                t.HasCheckConstraint("ck_test_components_type", "\"ResultType\" IN ('numeric','choice','text')");
                t.HasCheckConstraint("ck_test_components_decimals", "\"Decimals\" IS NULL OR \"Decimals\" BETWEEN 0 AND 6");
            });
            // Starter components, numbered within each test.
            e.HasData(StarterCatalog.Tests.SelectMany(test => StarterSetup.PartsFor(test.Code, test.Name)
                .Select((part, i) => new TestComponent
                {
                    Id = StarterSetup.ComponentId(test.Code, part.Code), VersionId = StarterSetup.VersionId(test.Code),
                    Code = part.Code, Name = part.Name, Section = part.Section,
                    ResultType = part.Type, Unit = part.Unit, Choices = part.Choices,
                    SortOrder = (i + 1) * 10
                })));
        });

        b.Entity<ReferenceRule>(e =>
        {
            e.ToTable("reference_rules");
            e.HasIndex(x => x.ComponentId);
            e.Property(x => x.Kind).IsRequired().HasMaxLength(10);
            e.Property(x => x.Sex).IsRequired().HasMaxLength(10);
            // AgeFromUnit is required and AgeToUnit optional, and each is one letter whose allowed
            // values are set by the age constraint below.
            e.Property(x => x.AgeFromUnit).IsRequired().HasMaxLength(1);
            e.Property(x => x.AgeToUnit).HasMaxLength(1); // null only with AgeTo
            e.Property(x => x.Low).HasColumnType("numeric(18,6)");
            e.Property(x => x.High).HasColumnType("numeric(18,6)");
            e.Property(x => x.Text).HasMaxLength(60);
            e.ToTable(t =>
            {
                t.HasCheckConstraint("ck_reference_rules_kind", "\"Kind\" IN ('normal','critical')");
                t.HasCheckConstraint("ck_reference_rules_sex", "\"Sex\" IN ('any','male','female')");
                // A lower age bound is always required. The upper bound is either absent in both
                // columns or present in both. AgeFrom 0 'd' with AgeTo null and AgeToUnit null
                // gives an open-ended rule from birth. AgeTo 5 with AgeToUnit null fails both
                // branches.
                t.HasCheckConstraint("ck_reference_rules_age", "\"AgeFrom\" >= 0 AND \"AgeFromUnit\" IN ('d','m','y') AND ((\"AgeTo\" IS NULL AND \"AgeToUnit\" IS NULL) OR (\"AgeTo\" >= 0 AND \"AgeToUnit\" IN ('d','m','y')))");
                // The comparison is strict, so Low 4 with High 4 is rejected, while a rule with
                // only one bound passes.
                t.HasCheckConstraint("ck_reference_rules_limits", "\"Low\" IS NULL OR \"High\" IS NULL OR \"Low\" < \"High\"");
            });
        });

        b.Entity<TestPanel>(e =>
        {
            e.ToTable("test_panels");
            e.HasIndex(x => x.Code).IsUnique();
            e.Property(x => x.Code).IsRequired().HasMaxLength(30);
            e.Property(x => x.Name).IsRequired().HasMaxLength(150);
            // Panel items are deleted with their panel, but each item's link to its test is
            // Restrict, so a test used by a panel cannot be deleted.
            e.HasMany(x => x.Items).WithOne().HasForeignKey(x => x.PanelId).OnDelete(DeleteBehavior.Cascade);
            // Seeded panels take deterministic Ids from StarterCatalog.PanelId and the same
            // ten-step SortOrder as tests.
            e.HasData(StarterCatalog.Panels.Select((p, i) => new
            {
                Id = StarterCatalog.PanelId(p.Code), p.Code, p.Name, IsActive = true,
                SortOrder = (i + 1) * 10, CreatedAt = SeedTime, UpdatedAt = SeedTime
            }));
        });

        b.Entity<TestPanelItem>(e =>
        {
            e.ToTable("test_panel_items");
            // A test appears once per panel. The separate TestId index serves finding the panels
            // that contain a test.
            e.HasIndex(x => new { x.PanelId, x.TestId }).IsUnique();
            e.HasIndex(x => x.TestId);
            e.Property(x => x.TestCode).IsRequired().HasMaxLength(30);
            e.Property(x => x.TestName).IsRequired().HasMaxLength(150);
            e.HasOne<TestDefinition>().WithMany().HasForeignKey(x => x.TestId).OnDelete(DeleteBehavior.Restrict);
        });

        // ── Orders: immutable capture of requested and priced tests ───────
        b.Entity<Order>(e =>
        {
            e.ToTable("orders");
            e.HasIndex(x => x.OrderNo).IsUnique();
            // A repeated creation request with the same IdempotencyKey fails at the unique index
            // instead of making a second order. The stored RequestHash of up to 64 characters
            // records the request content that first used the key.
            e.HasIndex(x => x.IdempotencyKey).IsUnique();
            e.HasIndex(x => new { x.PatientId, x.CreatedAt });
            e.HasIndex(x => x.CreatedAt);
            e.Property(x => x.OrderNo).IsRequired().HasMaxLength(20);
            e.Property(x => x.Priority).IsRequired().HasMaxLength(10);
            e.Property(x => x.Notes).HasMaxLength(500);
            e.Property(x => x.Status).IsRequired().HasMaxLength(12);
            e.Property(x => x.CancelReason).HasMaxLength(300);
            e.Property(x => x.RequestHash).IsRequired().HasMaxLength(64);
            e.HasOne<Patient>().WithMany().HasForeignKey(x => x.PatientId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<ReferringDoctor>().WithMany().HasForeignKey(x => x.DoctorId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.CreatedBy).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.CancelledBy).OnDelete(DeleteBehavior.Restrict);
            // Order lines are not deleted with the order. Restrict rejects deleting an order that
            // still has items.
            e.HasMany(x => x.Items).WithOne().HasForeignKey(x => x.OrderId).OnDelete(DeleteBehavior.Restrict);
            e.ToTable(t =>
            {
                t.HasCheckConstraint("ck_orders_priority", "\"Priority\" IN ('routine','urgent')");
                t.HasCheckConstraint("ck_orders_status", "\"Status\" IN ('active','cancelled')");
                // A cancelled order must carry a reason, while an active one may leave
                // CancelReason null.
                t.HasCheckConstraint("ck_orders_cancel_reason", "\"Status\" <> 'cancelled' OR \"CancelReason\" IS NOT NULL");
            });
        });

        b.Entity<OrderItem>(e =>
        {
            e.ToTable("order_items");
            e.Property(x => x.TestCode).IsRequired().HasMaxLength(30);
            e.Property(x => x.TestName).IsRequired().HasMaxLength(150);
            e.Property(x => x.PanelName).HasMaxLength(150);
            e.Property(x => x.Price).HasColumnType("numeric(18,2)");
            e.Property(x => x.Status).IsRequired().HasMaxLength(12);
            e.Property(x => x.CancelReason).HasMaxLength(300);
            e.HasOne<TestDefinition>().WithMany().HasForeignKey(x => x.TestId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<Department>().WithMany().HasForeignKey(x => x.DepartmentId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<TestPanel>().WithMany().HasForeignKey(x => x.PanelId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.CancelledBy).OnDelete(DeleteBehavior.Restrict);
            // An active line may not repeat the same test on one order.
            e.HasIndex(x => new { x.OrderId, x.TestId }).IsUnique()
                .HasFilter("\"Status\" = 'ordered'");
            // The filtered unique index above applies only to 'ordered' lines. After a line for
            // test T is cancelled, T may be added again to the same order, but two 'ordered' lines
            // for T are rejected.
            e.ToTable(t =>
            {
                t.HasCheckConstraint("ck_order_items_status", "\"Status\" IN ('ordered','cancelled')");
                t.HasCheckConstraint("ck_order_items_price", "\"Price\" IS NULL OR \"Price\" >= 0");
                t.HasCheckConstraint("ck_order_items_cancel_reason", "\"Status\" <> 'cancelled' OR \"CancelReason\" IS NOT NULL");
            });
        });

        b.Entity<OrderDayCounter>(e =>
        {
            e.ToTable("order_day_counters");
            // One row per day, keyed by the day itself, so there is at most one counter row per
            // date.
            e.HasKey(x => x.Day);
        });

        // ── Specimens: lab-generated barcodes, receipt, and collection
        b.Entity<Specimen>(e =>
        {
            e.ToTable("specimens");
            e.HasIndex(x => x.SpecimenNo).IsUnique();
            e.HasIndex(x => x.IdempotencyKey).IsUnique();
            e.HasIndex(x => x.OrderId);
            e.HasIndex(x => x.CollectedAt);
            // A specimen can be recollected at most once. The filter keeps the many null
            // RecollectOfId rows out of the unique index.
            e.HasIndex(x => x.RecollectOfId).IsUnique().HasFilter("\"RecollectOfId\" IS NOT NULL");
            e.Property(x => x.SpecimenNo).IsRequired().HasMaxLength(11);
            e.Property(x => x.SpecimenType).IsRequired().HasMaxLength(80);
            e.Property(x => x.Status).IsRequired().HasMaxLength(12);
            e.Property(x => x.Notes).HasMaxLength(300);
            e.Property(x => x.Condition).HasMaxLength(24);
            e.Property(x => x.ConditionNote).HasMaxLength(300);
            e.Property(x => x.RejectReason).HasMaxLength(300);
            e.Property(x => x.RequestHash).IsRequired().HasMaxLength(64);
            e.HasOne<Order>().WithMany().HasForeignKey(x => x.OrderId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<Specimen>().WithMany().HasForeignKey(x => x.RecollectOfId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.CollectedBy).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.ReceivedBy).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.RejectedBy).OnDelete(DeleteBehavior.Restrict);
            e.ToTable(t =>
            {
                // A PostgreSQL regular expression that allows exactly eleven digits. It matches
                // the 11-character column limit, so letters or shorter numbers are rejected.
                t.HasCheckConstraint("ck_specimens_no", "\"SpecimenNo\" ~ '^[0-9]{11}$'");
                t.HasCheckConstraint("ck_specimens_status", "\"Status\" IN ('collected','received','rejected')");
                // The allowed list is built from SpecimenCondition.All when the model is built.
                // Values are joined as 'a','b' inside IN (...), so changing that list alters the
                // model and needs a migration to update the constraint.
                t.HasCheckConstraint("ck_specimens_condition", "\"Condition\" IS NULL OR \"Condition\" IN ('"
                    + string.Join("','", SpecimenCondition.All) + "')");
                // A received specimen must have a receipt time and a recorded condition, and a
                // rejected one must have a reason.
                t.HasCheckConstraint("ck_specimens_received", "\"Status\" <> 'received' OR (\"ReceivedAt\" IS NOT NULL AND \"Condition\" IS NOT NULL)");
                t.HasCheckConstraint("ck_specimens_reject_reason", "\"Status\" <> 'rejected' OR \"RejectReason\" IS NOT NULL");
            });
        });

        b.Entity<SpecimenItem>(e =>
        {
            e.ToTable("specimen_items");
            // The composite key lets a specimen hold many order items and an item appear in many
            // specimens over time.
            e.HasKey(x => new { x.SpecimenId, x.OrderItemId });
            e.HasOne<Specimen>().WithMany().HasForeignKey(x => x.SpecimenId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<OrderItem>().WithMany().HasForeignKey(x => x.OrderItemId).OnDelete(DeleteBehavior.Restrict);
            // The partial unique index allows each order item in only one specimen whose link has
            // Active true. Inactive history rows are not limited.
            e.HasIndex(x => x.OrderItemId).IsUnique().HasFilter("\"Active\"")
             .HasDatabaseName("IX_specimen_items_active_item");
        });

        b.Entity<SpecimenEvent>(e =>
        {
            e.ToTable("specimen_events");
            e.HasIndex(x => new { x.SpecimenId, x.At });
            e.Property(x => x.Action).IsRequired().HasMaxLength(24);
            e.Property(x => x.Detail).HasMaxLength(300);
            e.HasOne<Specimen>().WithMany().HasForeignKey(x => x.SpecimenId).OnDelete(DeleteBehavior.Restrict);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.By).OnDelete(DeleteBehavior.Restrict);
        });

        // Same per-day counter shape as order_day_counters, kept as a separate table for specimen
        // numbering.
        b.Entity<SpecimenDayCounter>(e =>
        {
            e.ToTable("specimen_day_counters");
            e.HasKey(x => x.Day);
        });

        // Patient numbers are server-generated and never reused.
        b.HasSequence<long>("patient_numbers").StartsAt(1).IncrementsBy(1);

        // PatientNo is unique and at most 20 characters. NameKey and PhoneKey are indexed for
        // searching, and the CreatedAt index serves the register listing.
        b.Entity<Patient>(e =>
        {
            e.ToTable("patients");
            e.HasIndex(x => x.PatientNo).IsUnique();
            e.Property(x => x.PatientNo).IsRequired().HasMaxLength(20);
            e.Property(x => x.FullName).IsRequired().HasMaxLength(200);
            e.Property(x => x.NameKey).IsRequired().HasMaxLength(200);
            e.Property(x => x.AgeUnit).HasMaxLength(1);
            e.Property(x => x.Sex).IsRequired().HasMaxLength(10);
            e.Property(x => x.Phone).HasMaxLength(60);
            e.Property(x => x.PhoneKey).HasMaxLength(60);
            e.Property(x => x.Address).HasMaxLength(400);
            e.Property(x => x.Notes).HasMaxLength(1000);
            e.HasIndex(x => x.NameKey);
            e.HasIndex(x => x.PhoneKey);
            e.HasIndex(x => x.CreatedAt); // patient-register order
            e.HasOne<User>().WithMany().HasForeignKey(x => x.CreatedBy).OnDelete(DeleteBehavior.Restrict);
            // A patient has either a birth date, or an age with its unit and the date it was
            // recorded, never both and never neither. BirthDate set with AgeValue 30 fails the
            // first branch and also the second, so the row is rejected.
            e.ToTable(t => t.HasCheckConstraint("ck_patients_birth_or_age",
                "(\"BirthDate\" IS NOT NULL AND \"AgeValue\" IS NULL AND \"AgeUnit\" IS NULL AND \"AgeRecordedOn\" IS NULL) " +
                "OR (\"BirthDate\" IS NULL AND \"AgeValue\" IS NOT NULL AND \"AgeValue\" >= 0 AND \"AgeUnit\" IN ('y','m','d') AND \"AgeRecordedOn\" IS NOT NULL)"));
            // Sex also allows 'unknown' besides 'male' and 'female'.
            e.ToTable(t => t.HasCheckConstraint("ck_patients_sex",
                "\"Sex\" IN ('male','female','unknown')"));
        });

        b.Entity<ReferringDoctor>(e =>
        {
            e.ToTable("referring_doctors");
            e.Property(x => x.Name).IsRequired().HasMaxLength(150);
            e.Property(x => x.NameKey).IsRequired().HasMaxLength(150);
            e.Property(x => x.Specialty).HasMaxLength(120);
            e.Property(x => x.Phone).HasMaxLength(60);
            e.Property(x => x.Workplace).HasMaxLength(200);
            e.HasIndex(x => x.NameKey);
        });

        b.Entity<User>(e =>
        {
            e.ToTable("users");
            e.HasIndex(x => x.Username).IsUnique();
            e.Property(x => x.Username).IsRequired().HasMaxLength(60);
            e.Property(x => x.DisplayName).IsRequired().HasMaxLength(120);
            // The hash is the one place this string may be large enough for a
            // PHC-format Argon2id encoding (~101 chars): VARCHAR(200) is ample.
            e.Property(x => x.PasswordHash).IsRequired().HasMaxLength(200);
            // Role and department links cascade, so deleting a user removes those link rows, while
            // Restrict on the many audit foreign keys elsewhere can still block the delete.
            e.HasMany(x => x.Roles).WithOne().HasForeignKey(r => r.UserId).OnDelete(DeleteBehavior.Cascade);
            e.HasMany(x => x.Departments).WithOne().HasForeignKey(d => d.UserId).OnDelete(DeleteBehavior.Cascade);
        });

        b.Entity<Role>(e =>
        {
            e.ToTable("roles");
            e.HasIndex(x => x.Code).IsUnique();
            e.Property(x => x.Code).IsRequired().HasMaxLength(40);
            e.Property(x => x.NameEn).IsRequired().HasMaxLength(120);
            e.Property(x => x.NameKu).IsRequired().HasMaxLength(120);
            e.Property(x => x.NameAr).IsRequired().HasMaxLength(120);
            // Grants are deleted with their role. Seeded role Ids come from Permissions.RoleId,
            // the same function used for the RolePermission seed below, so the two seeds agree.
            e.HasMany(x => x.Permissions).WithOne().HasForeignKey(p => p.RoleId).OnDelete(DeleteBehavior.Cascade);
            // IDs come from the one place the API and the seed agree on.
            e.HasData(Permissions.Roles.Select(r => new
            {
                Id = Permissions.RoleId(r.Code), r.Code, r.NameEn, r.NameKu, r.NameAr,
                CreatedAt = SeedTime, UpdatedAt = SeedTime
            }));
        });

        b.Entity<Permission>(e =>
        {
            e.ToTable("permissions");
            // Permissions are keyed by their code string, and each seeded entry comes from a
            // key/value pair whose value is stored as Area.
            e.HasKey(x => x.Code);
            e.Property(x => x.Code).HasMaxLength(60);
            e.Property(x => x.Area).IsRequired().HasMaxLength(20);
            e.HasData(Permissions.All.Select(p => new Permission { Code = p.Key, Area = p.Value }));
        });

        b.Entity<RolePermission>(e =>
        {
            e.ToTable("role_permissions");
            // The composite key starts with PermissionCode, so its index serves lookups by
            // permission. Lookups by role alone use the RoleId foreign key.
            e.HasKey(x => new { x.PermissionCode, x.RoleId });
            // Each seeded role gets its grants from the same list.
            e.HasData(Permissions.Roles.SelectMany(r => r.Permissions.Select(p => new RolePermission
            {
                RoleId = Permissions.RoleId(r.Code), PermissionCode = p
            })));
        });
        // Link tables keyed by both ids, so a user holds each role and each department at most
        // once.
        b.Entity<UserRole>(e => { e.ToTable("user_roles"); e.HasKey(x => new { x.UserId, x.RoleId }); });
        b.Entity<UserDepartment>(e => { e.ToTable("user_departments"); e.HasKey(x => new { x.UserId, x.DepartmentId }); });

        b.Entity<Session>(e =>
        {
            e.ToTable("sessions");
            // Only the 64-character token hash is stored, and it is unique, so looking up a
            // session by presented token means hashing first and then matching this index.
            e.HasIndex(x => x.TokenHash).IsUnique();
            e.Property(x => x.TokenHash).IsRequired().HasMaxLength(64);
            e.Property(x => x.ClientName).HasMaxLength(120);
            // The only relationship here with a navigation property (Session.User). Sessions
            // cascade away when their user is deleted.
            e.HasOne(x => x.User).WithMany().HasForeignKey(x => x.UserId).OnDelete(DeleteBehavior.Cascade);
            // The index on UserId and RevokedAt serves finding a user's sessions by revocation
            // state.
            e.HasIndex(x => new { x.UserId, x.RevokedAt });
        });

        // Company departments.
        b.Entity<Department>(e =>
        {
            e.ToTable("departments");
            e.HasIndex(x => x.Code).IsUnique();
            e.Property(x => x.Code).IsRequired().HasMaxLength(16);
            e.Property(x => x.NameEn).IsRequired().HasMaxLength(120);
            e.Property(x => x.NameKu).IsRequired().HasMaxLength(120);
            e.Property(x => x.NameAr).IsRequired().HasMaxLength(120);
            e.Property(x => x.ApprovedBy).HasMaxLength(120);
            // Department rows, including their Ids, come from DepartmentCatalog.Create(). The test
            // seed resolves DepartmentId through DepartmentCatalog.IdFor, so both must produce the
            // same Ids.
            e.HasData(DepartmentCatalog.Create().Select(d => new
            {
                d.Id, d.Code, d.NameEn, d.NameKu, d.NameAr,
                d.SortOrder, d.IsActive, d.RequiresSpecialistApproval,
                CreatedAt = SeedTime, UpdatedAt = SeedTime
            }));
        });

        // ── Branding: one laboratory-settings row, the letterhead, the logo ──
        b.Entity<LaboratorySettings>(e =>
        {
            // No key or seed is configured here. Only column limits are set, and Currency is three
            // characters long.
            e.ToTable("laboratory_settings");
            e.Property(x => x.Name).IsRequired().HasMaxLength(200);
            e.Property(x => x.NameEn).HasMaxLength(200);
            e.Property(x => x.NameAr).HasMaxLength(200);
            e.Property(x => x.Address).HasMaxLength(400);
            e.Property(x => x.Phone).HasMaxLength(60);
            e.Property(x => x.Email).HasMaxLength(120);
            e.Property(x => x.DefaultLanguage).HasMaxLength(2);
            e.Property(x => x.Currency).HasMaxLength(3);
            e.Property(x => x.TimeZone).HasMaxLength(64);
        });

        b.Entity<LaboratoryImage>(e =>
        {
            e.ToTable("laboratory_images");
            // The image kind is the primary key, so there is at most one stored image per kind.
            // The size constraint below interpolates LaboratoryImage.MaxBytes into the SQL when
            // the model is built.
            e.HasKey(x => x.Kind);
            e.Property(x => x.Kind).HasMaxLength(20);
            e.Property(x => x.ContentType).IsRequired().HasMaxLength(40);
            // The cap lives in the database too.
            e.ToTable(t => t.HasCheckConstraint("ck_laboratory_images_size",
                $"octet_length(\"Data\") <= {LaboratoryImage.MaxBytes}"));
        });

        // Precise attribution for sensitive editorial actions, with the changes kept as JSONB.
        b.Entity<AuditEvent>(e =>
        {
            e.ToTable("audit_events");
            e.Property(x => x.Action).IsRequired().HasMaxLength(80);
            e.Property(x => x.Entity).IsRequired().HasMaxLength(80);
            e.Property(x => x.EntityId).HasMaxLength(80);
            e.Property(x => x.Reason).HasMaxLength(500);
            // Changes are stored as PostgreSQL jsonb, which is parsed on write, so invalid JSON is
            // rejected.
            e.Property(x => x.Changes).HasColumnType("jsonb");
            // Indexed by OccurredAt for time-ordered reads.
            e.HasIndex(x => x.OccurredAt);
            e.HasOne<User>().WithMany().HasForeignKey(x => x.ActorUserId)
                .OnDelete(DeleteBehavior.Restrict);
        });

        // Optimistic concurrency: every versioned row catches a
        // conflicting write at save time instead of silently overwriting it.
        foreach (var e in b.Model.GetEntityTypes().Where(t => typeof(Entity).IsAssignableFrom(t.ClrType)))
            b.Entity(e.ClrType).Property(nameof(Entity.Version)).IsRowVersion();
    }
}
