/*
 * Holds the catalog's domain types and rules: catalog rows with archiving, the instrument adapter
 * contract, a fixed starter list, the price rule, worklist states and the checks a test setup must
 * pass. Starter ids are pure functions of the codes, so seeding the same list on any install
 * yields the same keys. TestSetupCheck.Check collects every problem it finds instead of stopping
 * at the first. Each problem carries a message key and the part code, and a rule problem also
 * carries the rule's index.
 */
using System.Globalization;

namespace Lab.Domain;

/// <summary>A record that is hidden rather than deleted once something refers to it.</summary>
public interface IArchivable
{
    DateTimeOffset? ArchivedAt { get; set; }
    Guid? ArchivedBy { get; set; }
}

/// <summary>One instrument dialect turned into the parsed shape; a new dialect is a new
/// adapter, never a branch in the result flow.</summary>
public interface IInstrumentAdapter
{
    string Kind { get; }
    ParsedInstrumentMessage Parse(string raw);
}

/// <summary>A test the lab offers: the catalog row an order line copies.</summary>
public sealed class TestDefinition : Entity, IArchivable
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public Guid DepartmentId { get; set; }
    public string? SpecimenType { get; set; }
    /// <summary>Null while the test has no price yet.</summary>
    public decimal? Price { get; set; }
    public bool IsActive { get; set; } = true;
    public int SortOrder { get; set; }
    public DateTimeOffset? ArchivedAt { get; set; }
    public Guid? ArchivedBy { get; set; }
}

/// <summary>A named group of tests ordered together.</summary>
public sealed class TestPanel : Entity, IArchivable
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public bool IsActive { get; set; } = true;
    public int SortOrder { get; set; }
    /// <summary>
    /// Get-only, so items are added to this list rather than the list being replaced.
    /// </summary>
    public List<TestPanelItem> Items { get; } = [];
    public DateTimeOffset? ArchivedAt { get; set; }
    public Guid? ArchivedBy { get; set; }
}

public sealed class TestPanelItem
{
    /// <summary>Left empty until saved, so an item added to a loaded panel is inserted.</summary>
    public Guid Id { get; set; }
    public Guid PanelId { get; set; }
    public Guid TestId { get; set; }
    public string TestCode { get; set; } = "";
    public string TestName { get; set; } = "";
}

/// <summary>The fixed starter catalog; ids come from the codes, so every install agrees.</summary>
public static class StarterCatalog
{
    /// <summary>
    /// The department is cut at the first dash, so "HEMA-BT-CT" gives HEMA; a code with no dash
    /// makes IndexOf return -1 and the range throw.
    /// </summary>
    public sealed record Test(string Code, string Name, string Specimen)
    {
        /// <summary>The department code is the code's prefix: "CHEM-GLU-F" is in CHEM.</summary>
        public string Department => Code[..Code.IndexOf('-')];
    }
    public sealed record Panel(string Code, string Name);

    /// <summary>
    /// The id is the MD5 hash of a fixed prefix plus the key, read as a Guid, so one key always
    /// gives one id on every machine. Byte 6 keeps its low four bits and gets 0011 above them, and
    /// byte 8 keeps its low six bits and gets 10 above them. The other fourteen bytes are the hash
    /// as it is.
    /// </summary>
    public static Guid SeedId(string key)
    {
        var hash = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes("elravan-lab:" + key));
        hash[6] = (byte)((hash[6] & 0x0F) | 0x30);
        hash[8] = (byte)((hash[8] & 0x3F) | 0x80);
        return new Guid(hash);
    }
    /// <summary>
    /// The "test:" and "panel:" prefixes keep a test and a panel with the same code from sharing an
    /// id.
    /// </summary>
    public static Guid TestId(string code) => SeedId("test:" + code);
    public static Guid PanelId(string code) => SeedId("panel:" + code);

    private const string Serum = "Serum", Blood = "Whole blood (EDTA)", Stool = "Stool", Urine = "Urine";

    /// <summary>
    /// Each row's id is TestId(Code), so changing a code here gives that test a different id.
    /// </summary>
    public static readonly IReadOnlyList<Test> Tests =
    [
        new("CHEM-GLU-F", "Glucose (fasting)", Serum), new("CHEM-GLU-R", "Glucose (random)", Serum),
        new("CHEM-GLU-PP", "Glucose (2 h after meal)", Serum), new("CHEM-HBA1C", "HbA1c", Blood),
        new("CHEM-UREA", "Urea", Serum), new("CHEM-CREA", "Creatinine", Serum),
        new("CHEM-UA", "Uric acid", Serum), new("CHEM-NA", "Sodium", Serum),
        new("CHEM-K", "Potassium", Serum), new("CHEM-CL", "Chloride", Serum),
        new("CHEM-CA", "Calcium", Serum), new("CHEM-PHOS", "Phosphorus", Serum),
        new("CHEM-MG", "Magnesium", Serum), new("CHEM-ALT", "ALT", Serum),
        new("CHEM-AST", "AST", Serum), new("CHEM-ALP", "Alkaline phosphatase", Serum),
        new("CHEM-GGT", "GGT", Serum), new("CHEM-TBIL", "Total bilirubin", Serum),
        new("CHEM-DBIL", "Direct bilirubin", Serum), new("CHEM-TP", "Total protein", Serum),
        new("CHEM-ALB", "Albumin", Serum), new("CHEM-CHOL", "Cholesterol", Serum),
        new("CHEM-TG", "Triglycerides", Serum), new("CHEM-HDL", "HDL cholesterol", Serum),
        new("CHEM-LDL", "LDL cholesterol", Serum), new("CHEM-VLDL", "VLDL cholesterol", Serum),
        new("CHEM-CRP", "C-reactive protein", Serum), new("CHEM-AMY", "Amylase", Serum),
        new("CHEM-LIP", "Lipase", Serum), new("CHEM-CK", "Creatine kinase", Serum),
        new("CHEM-CKMB", "CK-MB", Serum), new("CHEM-TROP", "Troponin", Serum),
        new("CHEM-LDH", "LDH", Serum), new("CHEM-FE", "Iron", Serum),
        new("CHEM-TIBC", "TIBC", Serum), new("CHEM-FERR", "Ferritin", Serum),
        new("HORM-TSH", "TSH", Serum), new("HORM-T3", "T3", Serum), new("HORM-T4", "T4", Serum),
        new("HORM-FT3", "Free T3", Serum), new("HORM-FT4", "Free T4", Serum),
        new("HORM-FSH", "FSH", Serum), new("HORM-LH", "LH", Serum), new("HORM-PRL", "Prolactin", Serum),
        new("HORM-E2", "Estradiol", Serum), new("HORM-PROG", "Progesterone", Serum),
        new("HORM-TESTO", "Testosterone", Serum), new("HORM-AMH", "AMH", Serum),
        new("HORM-BHCG", "Beta hCG", Serum), new("HORM-CORT", "Cortisol", Serum),
        new("HORM-INS", "Insulin", Serum), new("HORM-VITD", "Vitamin D", Serum),
        new("HORM-B12", "Vitamin B12", Serum), new("HORM-FOL", "Folate", Serum),
        new("HORM-PTH", "PTH", Serum), new("HORM-PSA", "PSA", Serum),
        new("PARA-GSE", "Stool examination", Stool), new("PARA-GUE", "Urine examination", Urine),
        new("PARA-OB", "Occult blood", Stool), new("PARA-HPA", "H. pylori antigen", Stool),
        new("PARA-TOXO", "Toxoplasma antibodies", Serum), new("PARA-OP", "Ova and parasites", Stool),
        new("HEMA-CBC", "Complete blood count", Blood), new("HEMA-DIFF", "Differential count", Blood),
        new("HEMA-HGB", "Hemoglobin", Blood), new("HEMA-HCT", "Hematocrit (PCV)", Blood),
        new("HEMA-PLT", "Platelets", Blood), new("HEMA-ESR", "ESR", Blood),
        new("HEMA-RETIC", "Reticulocytes", Blood), new("HEMA-BF", "Blood film", Blood),
        new("HEMA-ABO", "Blood group", Blood), new("HEMA-BT-CT", "Bleeding and clotting time", Blood),
        new("HEMA-SICK", "Sickling test", Blood),
    ];

    /// <summary>No panel ships; a lab builds its own from the tests.</summary>
    public static readonly IReadOnlyList<Panel> Panels = [];
}

/// <summary>The price rule: none yet, free, or a whole amount that payments can clear (Money.IsAmount).</summary>
public static class Price
{
    /// <summary>
    /// Null (no price yet) always passes; a value passes only when Money.IsCount accepts it.
    /// </summary>
    public static bool IsValid(decimal? price) => price is null || Money.IsCount(price.Value);
}

/// <summary>What a worklist row waits for (ResultService.Work).</summary>
public static class WorkStatus
{
    public static readonly IReadOnlyList<string> All =
        ["not_received", "waiting", ResultStatus.Entered, ResultStatus.Returned, "amending", ResultStatus.Released];
}

/// <summary>The checks a test version's parts pass before they are saved, and more before approval.</summary>
public static class TestSetupCheck
{
    /// <summary>
    /// Example: 1.500000 gives "1.5", 2 gives "2" and null gives ""; the invariant culture keeps
    /// '.' as the point, and at most six decimals show, the same limit the Decimals check sets.
    /// </summary>
    public static string Describe(decimal? value) =>
        value?.ToString("0.######", CultureInfo.InvariantCulture) ?? "";

    public static IReadOnlyList<SetupProblem> Check(IReadOnlyList<TestComponent> parts, bool approving)
    {
        var problems = new List<SetupProblem>();
        // An empty list is reported once, and the loop below then adds nothing.
        if (parts.Count == 0) problems.Add(new("setup_no_parts"));
        foreach (var part in parts)
        {
            // Every part that shares a code is reported, so two parts coded "A" give two problems;
            // a blank code is reported on its own.
            if (string.IsNullOrWhiteSpace(part.Code) || parts.Count(p => p.Code == part.Code) > 1)
                problems.Add(new("setup_part_code_invalid", part.Code));
            if (string.IsNullOrWhiteSpace(part.Name)) problems.Add(new("setup_part_name_required", part.Code));
            if (!ResultType.All.Contains(part.ResultType)) problems.Add(new("setup_type_invalid", part.Code));
            // Decimals may be 0 to 6.
            if (part.Decimals is < 0 or > 6) problems.Add(new("setup_decimals_invalid", part.Code));
            // A choice part needs at least two choices before any rule can name one.
            if (part.ResultType == ResultType.Choice && part.ChoiceList.Count < 2)
                problems.Add(new("setup_choices_required", part.Code));
            for (var i = 0; i < part.Rules.Count; i++)
            {
                var r = part.Rules[i];
                // The rule index i goes with each rule problem, so the message can point at that
                // rule.
                if (!RuleSex.All.Contains(r.Sex) || r.Kind is not (RuleKind.Normal or RuleKind.Critical))
                    problems.Add(new("setup_rule_invalid", part.Code, i));
                // Ages are compared in days, so the units may differ: from 1 year (366) to 12
                // months (372) passes, to 11 months (341) fails. A null AgeTo leaves the upper end
                // open and skips the order check. An AgeTo without a unit always fails.
                if (r.AgeFrom < 0 || r.AgeTo is { } to && (to < 0 || r.AgeToUnit is null || Days(to, r.AgeToUnit) <= Days(r.AgeFrom, r.AgeFromUnit)))
                    problems.Add(new("setup_rule_age_invalid", part.Code, i));
                // One bound may be missing: Low 5 with no High passes, since a lifted comparison
                // with null is false; both missing fails, and so does Low 5 with High 5.
                if (part.ResultType == ResultType.Numeric && (r.Low is null && r.High is null || r.Low >= r.High))
                    problems.Add(new("setup_rule_range_invalid", part.Code, i));
                // A choice rule's text must be one of the part's choices; a null text is compared
                // as "".
                if (part.ResultType == ResultType.Choice && !part.ChoiceList.Contains(r.Text ?? ""))
                    problems.Add(new("setup_rule_choice_invalid", part.Code, i));
            }
            // An approved numeric part flags against a normal range, so approval needs one.
            if (approving && part.ResultType == ResultType.Numeric && part.Rules.All(r => r.Kind != RuleKind.Normal))
                problems.Add(new("setup_normal_range_required", part.Code));
        }
        return problems;
    }

    /// <summary>
    /// Any unit other than "d" or "m", null included, counts as years.
    /// </summary>
    private static int Days(int value, string? unit) => unit switch { "d" => value, "m" => value * 31, _ => value * 366 };
}
