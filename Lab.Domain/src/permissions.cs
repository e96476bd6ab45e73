/*
 * Central catalogue of permission codes: the group each code belongs to, the codes scoped to
 * departments, and the built-in roles with their grants. RoleId turns a role code into a Guid that
 * comes out the same on every run, so seeded roles keep fixed ids. Roles builds the Owner role
 * from every key of All, so a code added to All reaches Owner without further edits.
 */
using System.Security.Cryptography;
using System.Text;

namespace Lab.Domain;

/// <summary>
/// هەموو مافەکانی بەرنامە لەیەک شوێن. کۆدەکان هەرگیز ناگۆڕدرێن.
/// </summary>
public static class Permissions
{
    public const string UsersManage = "users.manage";
    public const string SettingsManage = "settings.manage";
    public const string DepartmentsManage = "departments.manage";
    public const string BackupManage = "backup.manage";
    public const string AuditRead = "audit.read";
    public const string CatalogManage = "catalog.manage";
    public const string InstrumentsManage = "instruments.manage";
    public const string PatientsRead = "patients.read";
    public const string PatientsWrite = "patients.write";
    public const string OrdersWrite = "orders.write";
    public const string SpecimensWrite = "specimens.write";
    public const string TestSetupManage = "tests.setup";
    public const string ResultsEnter = "results.enter";
    public const string ResultsReview = "results.review";
    public const string ResultsRelease = "results.release";
    public const string ResultsAmend = "results.amend";
    public const string CriticalNotify = "critical.notify";
    public const string ReportsPrint = "reports.print";
    public const string InvoicesWrite = "invoices.write";
    public const string PaymentsWrite = "payments.write";
    public const string RefundsWrite = "refunds.write";
    public const string DiscountsApprove = "discounts.approve";
    public const string RefundsApprove = "refunds.approve";
    public const string CashManage = "cash.manage";
    public const string ExpensesWrite = "expenses.write";
    public const string FinanceReports = "finance.reports";
    public const string PeriodsClose = "periods.close";
    public const string SuppliersPay = "suppliers.pay";
    public const string InventoryManage = "inventory.manage";
    public const string QcRun = "qc.run";
    public const string QcManage = "qc.manage";
    public const string Owner = "owner";

    /// <summary>
    /// Hashes a fixed prefix plus the code with MD5 and uses the 16 bytes as the Guid, so renaming
    /// a role code yields a different id.
    /// </summary>
    public static Guid RoleId(string code)
    {
        var h = MD5.HashData(Encoding.UTF8.GetBytes("elravan-lab:role:" + code));
        // Overwrites the high nibble of byte 6 with 3 and the top two bits of byte 8 with binary
        // 10. Every other bit comes straight from the hash.
        h[6] = (byte)((h[6] & 0x0F) | 0x30);
        h[8] = (byte)((h[8] & 0x3F) | 0x80);
        return new Guid(h);
    }

    /// <summary>
    /// Maps each permission code to its group: system, clinical, finance or stock. Every constant
    /// above except Owner appears here, 31 in all. The indexer initializer lets a repeated key
    /// silently overwrite the earlier entry instead of throwing.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> All = new Dictionary<string, string>
    {
        [UsersManage] = "system", [SettingsManage] = "system", [DepartmentsManage] = "system",
        [BackupManage] = "system", [AuditRead] = "system", [CatalogManage] = "system",
        [InstrumentsManage] = "system",
        [PatientsRead] = "clinical", [PatientsWrite] = "clinical", [OrdersWrite] = "clinical",
        [SpecimensWrite] = "clinical", [TestSetupManage] = "clinical", [ResultsEnter] = "clinical",
        [ResultsReview] = "clinical", [ResultsRelease] = "clinical", [ResultsAmend] = "clinical",
        [CriticalNotify] = "clinical", [ReportsPrint] = "clinical", [QcRun] = "clinical",
        [QcManage] = "clinical",
        [InvoicesWrite] = "finance", [PaymentsWrite] = "finance", [RefundsWrite] = "finance",
        [DiscountsApprove] = "finance", [RefundsApprove] = "finance", [CashManage] = "finance",
        [ExpensesWrite] = "finance", [FinanceReports] = "finance", [PeriodsClose] = "finance",
        [SuppliersPay] = "finance",
        [InventoryManage] = "stock",
    };

    /// <summary>
    /// Every code in this set is also a key of All, in the clinical group.
    /// </summary>
    public static readonly IReadOnlySet<string> DepartmentScoped = new HashSet<string>
    {
        ResultsEnter, ResultsReview, ResultsRelease, ResultsAmend, CriticalNotify, QcRun, QcManage,
    };

    /// <summary>
    /// Static fields initialise in textual order, so All must stay declared above Roles. Owner
    /// reads All.Keys here, and with All declared below it would still be null at this point and
    /// the type initializer would fail. Owner therefore holds every grouped permission but not the
    /// owner code itself.
    /// </summary>
    public static readonly IReadOnlyList<RoleSeed> Roles = new[]
    {
        new RoleSeed(Owner, "Owner (CEO)", "خاوەن (CEO)", "المالك (المدير التنفيذي)", All.Keys.ToArray()),
        new RoleSeed("admin", "Administrator", "بەڕێوەبەری سیستەم", "مدير النظام",
            UsersManage, SettingsManage, DepartmentsManage, BackupManage, AuditRead, CatalogManage, InstrumentsManage),
        new RoleSeed("receptionist", "Receptionist", "پێشوازی", "الاستقبال",
            PatientsRead, PatientsWrite, OrdersWrite),
        new RoleSeed("cashier", "Cashier", "قاسە", "أمين الصندوق", InvoicesWrite, PaymentsWrite, RefundsWrite, CashManage),
        new RoleSeed("collector", "Sample collector", "وەرگری نموونە", "سحب العينات", PatientsRead, SpecimensWrite),
        new RoleSeed("technician", "Technician", "تەکنیکار", "فني مختبر", PatientsRead, SpecimensWrite, ResultsEnter, QcRun),
        new RoleSeed("reviewer", "Authorized reviewer", "پێداچووەری دەسەڵاتدار", "المراجع المخوّل", PatientsRead,
            ResultsEnter, ResultsReview, ResultsRelease, ResultsAmend, CriticalNotify, ReportsPrint,
            TestSetupManage, QcRun, QcManage),
        new RoleSeed("accountant", "Accountant", "ژمێریار", "المحاسب", FinanceReports, ExpensesWrite, DiscountsApprove,
                     RefundsApprove, PeriodsClose, SuppliersPay),
        new RoleSeed("auditor", "Auditor", "وردبین", "المدقق", AuditRead),
        new RoleSeed("storekeeper", "Storekeeper", "کۆگاوان", "أمين المخزن", InventoryManage),
    };

    /// <summary>
    /// Permissions is a params array, so most roles list their codes inline while Owner passes an
    /// array.
    /// </summary>
    public sealed record RoleSeed(string Code, string NameEn, string NameKu, string NameAr, params string[] Permissions);
}
