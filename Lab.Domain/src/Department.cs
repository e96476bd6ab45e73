/*
 * Models the lab's sections and the fixed list they are built from. A Department carries a code,
 * names in three languages, a sort position, an active flag and an optional specialist approval;
 * activation is refused until an approver is named when approval is required. DepartmentCatalog
 * turns each entry of All into a Department, deriving the id from the code, so rebuilding the list
 * always gives the same ids.
 */
namespace Lab.Domain;

/// The functional lab sections - functional, not medical: hospitals run a lab around these sections, not around specialties. The names are the seed; list once a lab shows how it splits up.
public sealed class Department : Entity
{
    public string Code { get; private set; } = "";
    public string NameEn { get; private set; } = "";
    public string NameKu { get; private set; } = "";
    public string NameAr { get; private set; } = "";
    /// <summary>
    /// Private, so outside code must use the checked constructor below; only code with reflection
    /// access gets a Department without a code.
    /// </summary>
    private Department() { }
    public Department(Guid id, string code, string nameEn, string nameKu, string nameAr,
        int sortOrder, bool isActive, bool requiresSpecialistApproval)
    {
        // Only the code is checked here; the names are stored as passed, unlike Rename, which
        // trims them and requires all three.
        if (string.IsNullOrWhiteSpace(code)) throw new DomainException("Department code is required.");
        Id = id; Code = code; NameEn = nameEn; NameKu = nameKu; NameAr = nameAr;
        SortOrder = sortOrder; IsActive = isActive; RequiresSpecialistApproval = requiresSpecialistApproval;
    }
    public int SortOrder { get; private set; }
    public bool IsActive { get; private set; }
    public bool RequiresSpecialistApproval { get; private set; }
    public string? ApprovedBy { get; private set; }
    public DateTimeOffset? ApprovedAt { get; private set; }
    /// <summary>
    /// Matching is exact: "ku" and "ar" pick their name, while anything else, including "KU" or an
    /// unknown language, falls back to English.
    /// </summary>
    public string Name(string language) => language switch { "ku" => NameKu, "ar" => NameAr, _ => NameEn };
    public void Activate(string? approvedBy, DateTimeOffset now)
    {
        // An already active department returns here, so a second Activate neither asks for nor
        // overwrites the recorded approval.
        if (IsActive) return;
        if (RequiresSpecialistApproval && string.IsNullOrWhiteSpace(approvedBy))
            throw new DomainException("This department must be approved by a laboratory specialist before it is activated.");
        // An approver given for a department that needs none is still recorded, trimmed, with the
        // time passed in.
        if (!string.IsNullOrWhiteSpace(approvedBy)) { ApprovedBy = approvedBy.Trim(); ApprovedAt = now; }
        IsActive = true;
    }
    /// <summary>
    /// Keeps ApprovedBy and ApprovedAt; reactivating a department that requires approval still
    /// needs an approver and replaces them.
    /// </summary>
    public void Deactivate() => IsActive = false;
    public void Rename(string nameEn, string nameKu, string nameAr)
    {
        if (string.IsNullOrWhiteSpace(nameEn) || string.IsNullOrWhiteSpace(nameKu) || string.IsNullOrWhiteSpace(nameAr))
            throw new DomainException("A department needs its name in every language.");
        NameEn = nameEn.Trim(); NameKu = nameKu.Trim(); NameAr = nameAr.Trim();
    }
}
/// The catalog itself, in one place - the installer asserts the built-in sections, and the tests count them. Ids are derived from the code, so both agree without storing them.
public static class DepartmentCatalog
{
    /// <summary>
    /// The same code always yields the same Guid, and the match is case-sensitive, so "chem" and
    /// "CHEM" get different ids.
    /// </summary>
    public static Guid IdFor(string code)
    {
        var hash = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes("elravan-lab:department:" + code));
        // Marked as a name-based (version 3) id.
        hash[6] = (byte)((hash[6] & 0x0F) | 0x30);
        // Keeps the low six bits of byte 8 and sets its top two to 10, the RFC 4122 variant.
        hash[8] = (byte)((hash[8] & 0x3F) | 0x80);
        return new Guid(hash);
    }
    /// <summary>
    /// Sort order steps by ten from position: CHEM is 10, HEMA 40, BFLD, the twentieth, 200.
    /// Entries marked inactive are created needing specialist approval, so those sixteen can only
    /// be activated with an approver named.
    /// </summary>
    public static IEnumerable<Department> Create() =>
        All.Select((d, i) => new Department(IdFor(d.Code), d.Code, d.NameEn, d.NameKu, d.NameAr, (i + 1) * 10, d.Active, requiresSpecialistApproval: !d.Active));
    /// <summary>
    /// Position sets SortOrder, so inserting an entry shifts every later sort value while ids stay
    /// put.
    /// </summary>
    public static readonly IReadOnlyList<Entry> All =
    [
        new("CHEM", "Clinical Chemistry", "بایۆکیمیا", "الكيمياء السريرية", true),
        new("HORM", "Hormones / Endocrinology", "هۆرمۆنەکان", "الهرمونات والغدد الصماء", true),
        new("PARA", "Parasitology", "مشەخۆرناسی", "علم الطفيليات", true),
        new("HEMA", "Hematology", "خوێنناسی", "أمراض الدم", true),
        new("IMMU", "Immunology", "بەرگریناسی", "علم المناعة", false),
        new("SERO", "Serology", "سیرۆلۆجی", "الأمصال", false),
        new("MICR", "Microbiology", "مایکرۆبایۆلۆجی", "الأحياء المجهرية", false),
        new("BACT", "Bacteriology", "بەکتریاناسی", "علم البكتيريا", false),
        new("VIRO", "Virology", "ڤایرۆسناسی", "علم الفيروسات", false),
        new("MYCO", "Mycology", "کەڕووناسی", "علم الفطريات", false),
        new("URIN", "Urinalysis", "پشکنینی میز", "تحليل البول", false),
        new("COAG", "Coagulation", "مەیینی خوێن", "تخثر الدم", false),
        new("MOLE", "Molecular Diagnostics", "دەستنیشانکردنی گەردیلەیی", "التشخيص الجزيئي", false),
        new("GENE", "Genetics", "بۆماوەناسی", "علم الوراثة", false),
        new("HIST", "Histopathology", "نەخۆشیناسی شانە", "علم الأنسجة المرضية", false),
        new("CYTO", "Cytology", "خانەناسی", "علم الخلايا", false),
        new("TOXI", "Toxicology", "ژەهرناسی", "علم السموم", false),
        new("BBNK", "Blood Bank", "بانکی خوێن", "بنك الدم", false),
        new("ANDR", "Andrology", "پیاوناسی", "أمراض الذكورة", false),
        new("BFLD", "Body Fluid Analysis", "شلەکانی جەستە", "تحليل سوائل الجسم", false),
    ];
    public sealed record Entry(string Code, string NameEn, string NameKu, string NameAr, bool Active);
}
