namespace Lab.Domain;

// The choices, the plans and the special calculations a code expands into (decision §63).
public static class StarterSetup
{
    /// <summary>
    /// These strings must stay identical to the ResultType constants, because parts built here are
    /// stored and compared as result types.
    /// </summary>
    private const string N = "numeric", C = "choice", T = "text";
    /// <summary>
    /// Newline-separated to match ChoiceList, which splits on '\n'.
    /// </summary>
    private const string PosNeg = "Negative\nPositive";

    // The single-result codes: part type, unit (numeric only), choices (choice only).
    private static readonly Dictionary<string, (string Type, string? Unit, string? Choices)> Single = new()
    {
        ["CHEM-GLU-F"] = (N, "mg/dL", null), ["CHEM-GLU-R"] = (N, "mg/dL", null),
        ["CHEM-GLU-PP"] = (N, "mg/dL", null), ["CHEM-HBA1C"] = (N, "%", null),
        ["CHEM-UREA"] = (N, "mg/dL", null), ["CHEM-CREA"] = (N, "mg/dL", null),
        ["CHEM-UA"] = (N, "mg/dL", null), ["CHEM-NA"] = (N, "mmol/L", null),
        ["CHEM-K"] = (N, "mmol/L", null), ["CHEM-CL"] = (N, "mmol/L", null),
        ["CHEM-CA"] = (N, "mg/dL", null), ["CHEM-PHOS"] = (N, "mg/dL", null),
        ["CHEM-MG"] = (N, "mg/dL", null),
        ["CHEM-ALT"] = (N, "U/L", null), ["CHEM-AST"] = (N, "U/L", null),
        ["CHEM-ALP"] = (N, "U/L", null), ["CHEM-GGT"] = (N, "U/L", null),
        ["CHEM-TBIL"] = (N, "mg/dL", null), ["CHEM-DBIL"] = (N, "mg/dL", null),
        ["CHEM-TP"] = (N, "g/dL", null), ["CHEM-ALB"] = (N, "g/dL", null),
        ["CHEM-CHOL"] = (N, "mg/dL", null), ["CHEM-TG"] = (N, "mg/dL", null),
        ["CHEM-HDL"] = (N, "mg/dL", null), ["CHEM-LDL"] = (N, "mg/dL", null),
        ["CHEM-VLDL"] = (N, "mg/dL", null),
        ["CHEM-CRP"] = (N, "mg/L", null), ["CHEM-AMY"] = (N, "U/L", null),
        ["CHEM-LIP"] = (N, "U/L", null), ["CHEM-CK"] = (N, "U/L", null),
        ["CHEM-CKMB"] = (N, "U/L", null), ["CHEM-TROP"] = (N, "ng/mL", null),
        ["CHEM-LDH"] = (N, "U/L", null),
        ["CHEM-FE"] = (N, "µg/dL", null), ["CHEM-TIBC"] = (N, "µg/dL", null),
        ["CHEM-FERR"] = (N, "ng/mL", null),
        ["HORM-TSH"] = (N, "µIU/mL", null), ["HORM-T3"] = (N, "ng/mL", null),
        ["HORM-T4"] = (N, "µg/dL", null), ["HORM-FT3"] = (N, "pg/mL", null),
        ["HORM-FT4"] = (N, "ng/dL", null), ["HORM-FSH"] = (N, "mIU/mL", null),
        ["HORM-LH"] = (N, "mIU/mL", null), ["HORM-PRL"] = (N, "ng/mL", null),
        ["HORM-E2"] = (N, "pg/mL", null), ["HORM-PROG"] = (N, "ng/mL", null),
        ["HORM-TESTO"] = (N, "ng/dL", null), ["HORM-AMH"] = (N, "ng/mL", null),
        ["HORM-BHCG"] = (N, "mIU/mL", null), ["HORM-CORT"] = (N, "µg/dL", null),
        ["HORM-INS"] = (N, "µIU/mL", null), ["HORM-VITD"] = (N, "ng/mL", null),
        ["HORM-B12"] = (N, "pg/mL", null), ["HORM-FOL"] = (N, "ng/mL", null),
        ["HORM-PTH"] = (N, "pg/mL", null), ["HORM-PSA"] = (N, "ng/mL", null),
        ["PARA-OB"] = (C, null, PosNeg) , ["PARA-HPA"] = (C, null, PosNeg),
        ["HEMA-HGB"] = (N, "g/dL", null), ["HEMA-HCT"] = (N, "%", null),
        ["HEMA-PLT"] = (N, "×10³/µL", null),
        ["HEMA-ESR"] = (N, "mm/hr", null), ["HEMA-RETIC"] = (N, "%", null),
        ["HEMA-BF"] = (T, null, null),
        ["HEMA-SICK"] = (C, null, PosNeg),
    };

    // The multi-result codes and their parts, in panel order.
    private static readonly Dictionary<string, Part[]> Multi = new()
    {
        ["HEMA-CBC"] =
        [
            new("WBC", "WBC", N, "×10³/µL"),
            new("RBC", "RBC", N, "×10⁶/µL"),
            new("HGB", "Hemoglobin", N, "g/dL"),
            new("HCT", "Hematocrit (PCV)", N, "%"),
            new("MCV", "MCV", N, "fL"),
            new("MCH", "MCH", N, "pg"),
            new("MCHC", "MCHC", N, "g/dL"),
            new("RDW-CV", "RDW-CV", N, "%"),
            new("PLT", "Platelets", N, "×10³/µL"),
            new("MPV", "MPV", N, "fL"),
        ],
        ["HEMA-DIFF"] =
        [
            new("NEUT%", "Neutrophils", N, "%", Section: "%"),
            new("LYMPH%", "Lymphocytes", N, "%", Section: "%"),
            new("MONO%", "Monocytes", N, "%", Section: "%"),
            new("EOS%", "Eosinophils", N, "%", Section: "%"),
            new("BASO%", "Basophils", N, "%", Section: "%"),
            new("NEUT#", "Neutrophils", N, "×10³/µL", Section: "#"),
            new("LYMPH#", "Lymphocytes", N, "×10³/µL", Section: "#"),
            new("MONO#", "Monocytes", N, "×10³/µL", Section: "#"),
            new("EOS#", "Eosinophils", N, "×10³/µL", Section: "#"),
            new("BASO#", "Basophils", N, "×10³/µL", Section: "#"),
        ],
        ["HEMA-ABO"] =
        [
            new("ABO", "Blood group", C, Choices: "A\nB\nAB\nO"),
            new("RH", "Rh (D)", C, Choices: PosNeg),
        ],
        // The two bleeding tests share one code; each time is its own part.
        ["HEMA-BT-CT"] =
        [
            new("BT", "Bleeding time", N, "min"),
            new("CT", "Clotting time", N, "min"),
        ],
        ["PARA-TOXO"] =
        [
            new("IGG", "Toxoplasma IgG", C, Choices: PosNeg),
            new("IGM", "Toxoplasma IgM", C, Choices: PosNeg),
        ],
        // Microscopy: organism, stage and count as free text.
        ["PARA-OP"] =
        [
            new("ORG", "Organism", T), new("STAGE", "Stage", T), new("COUNT", "Count", T),
        ],
        ["PARA-GSE"] =
        // Stool: a routine exam, grouped into macroscopic and microscopic sections.
        [
            new("COLOR", "Color", T, Section: "Macroscopic"),
            new("CONSIST", "Consistency", T, Section: "Macroscopic"),
            new("MUCUS", "Mucus", T, Section: "Macroscopic"),
            new("BLOOD", "Blood", T, Section: "Macroscopic"),
            new("PUS", "Pus cells", T, Unit: "/HPF", Section: "Microscopic"),
            new("RBC", "RBC", T, Unit: "/HPF", Section: "Microscopic"),
            new("OVA", "Ova", T, Section: "Microscopic"),
            new("CYSTS", "Cysts", T, Section: "Microscopic"),
            new("TROPH", "Trophozoites", T, Section: "Microscopic"),
            new("FAT", "Fat", T, Section: "Microscopic"),
            new("STARCH", "Starch", T, Section: "Microscopic"),
        ],
        ["PARA-GUE"] =
        [
            new("COLOR", "Color", T, Section: "Physical"),
            new("APPEAR", "Appearance", T, Section: "Physical"),
            new("SG", "Specific gravity", N, Section: "Physical"),
            new("PH", "pH", N, Section: "Chemical"),
            new("PROT", "Protein", T, Section: "Chemical"),
            new("GLU", "Glucose", T, Section: "Chemical"),
            new("KET", "Ketones", T, Section: "Chemical"),
            new("BLOOD", "Blood", T, Section: "Chemical"),
            new("BIL", "Bilirubin", T, Section: "Chemical"),
            new("NIT", "Nitrite", T, Section: "Chemical"),
            new("PUS", "Pus cells", T, Unit: "/HPF", Section: "Microscopic"),
            new("RBC", "RBC", T, Unit: "/HPF", Section: "Microscopic"),
            new("EPI", "Epithelial cells", T, Unit: "/HPF", Section: "Microscopic"),
            new("CASTS", "Casts", T, Section: "Microscopic"),
            new("CRYST", "Crystals", T, Section: "Microscopic"),
            new("BACT", "Bacteria", T, Section: "Microscopic"),
        ],
    };

    // The parts a test code expands into; unknown codes get one numeric part named after the test.
    public static Part[] PartsFor(string testCode, string testName)
    {
        // The stored array itself is returned, so writing into it changes what every later call
        // returns for that code.
        if (Multi.TryGetValue(testCode, out var parts)) return parts;
        // The part code is everything after the first hyphen: "CHEM-GLU-F" gives "GLU-F" and
        // "HEMA-BF" gives "BF". A code with no hyphen is used whole.
        var partCode = testCode.Contains('-') ? testCode[(testCode.IndexOf('-') + 1)..] : testCode;
        // A code in neither table becomes one numeric part with no unit.
        return Single.TryGetValue(testCode, out var single)
            ? [new Part(partCode, testName, single.Type, single.Unit, Choices: single.Choices)]
            : [new Part(partCode, testName, N)];
    }

    public sealed record Part(
        string Code,
        string Name,
        string Type,
        string? Unit = null,
        string? Section = null,
        string? Choices = null);

    // The seed ids for one test's approved version and its components (StarterCatalog.SeedId format).
    public static Guid VersionId(string testCode) => StarterCatalog.SeedId($"version:{testCode}:1");

    /// <summary>
    /// The id depends only on the test code and part code, so renaming a part code yields a
    /// different component id.
    /// </summary>
    public static Guid ComponentId(string testCode, string part) =>
        StarterCatalog.SeedId($"component:{testCode}:{part}");
}

// Vocabularies (decision §59). A test version and a result's resolved reference.
public static class ResultType
{
    public const string Numeric = "numeric";
    public const string Choice = "choice";
    public const string Text = "text";

    public static readonly IReadOnlyList<string> All = [Numeric, Choice, Text];
}

public static class TestVersionStatus
{
    public const string Draft = "draft";
    public const string Approved = "approved";
    public const string Retired = "retired";

    public static readonly IReadOnlyList<string> All = [Draft, Approved, Retired];
}

public static class RuleKind
{
    public const string Normal = "normal";
    public const string Critical = "critical";

    public static readonly IReadOnlyList<string> All = [Normal, Critical];
}

public static class RuleSex
{
    public const string Any = "any";
    public const string Male = "male";
    public const string Female = "female";

    public static readonly IReadOnlyList<string> All = [Any, Male, Female];
}

// Ages are stored exactly as typed (decision §59): days, months or years. The unit is exactly the
// boundary; there is no rounding, so a 30-day boundary is AgeFrom 30 "d" whatever the average.
public static class AgeSpan
{
    /// <summary>
    /// Any unit other than "d" or "m", including an unknown string, is read as years by Reached and
    /// ApproxDays. AddMonths clamps to the month's end, so a birth on 31 January plus 1 "m" is
    /// reached on the last day of February. In ApproxDays, 12 "m" and 1 "y" both come to 365.25 and
    /// compare equal.
    /// </summary>
    private const string Days = "d", Months = "m";
    public const int MaxYears = 150;

    public static readonly IReadOnlyList<string> All = [Days, Months, "y"];

    // The (exclusive) birthday the span reaches; the row covers [reached, next reached).
    public static DateOnly Reached(DateOnly birth, int value, string unit) => unit switch
    {
        Days => birth.AddDays(value),
        Months => birth.AddMonths(value),
        _ => birth.AddYears(value),
    };

    // Approximate days, for ordering only ("is this band narrower"); never for matching people.
    public static double ApproxDays(int value, string unit) => unit switch
    {
        Days => value,
        Months => value * 30.4375,
        _ => value * 365.25,
    };
}

// A recipe for one test as the lab collects it: what fields the result sheet has.
public sealed class TestVersion : Entity
{
    public TestVersion() { }

    // Pinned client ids (decision §42.5).
    public TestVersion(Guid id) { Id = id; }

    public Guid TestId { get; set; }
    public int VersionNo { get; set; }
    /// <summary>
    /// New versions start as drafts.
    /// </summary>
    public string Status { get; set; } = TestVersionStatus.Draft;
    public string? Method { get; set; }
    public string? Note { get; set; }
    public Guid? CreatedBy { get; set; }
    public Guid? ApprovedBy { get; set; }
    public DateTimeOffset? ApprovedAt { get; set; }
    public DateTimeOffset? RetiredAt { get; set; }
    public List<TestComponent> Components { get; set; } = [];
}

// One field of a collection sheet.
public sealed class TestComponent
{
    public Guid Id { get; set; }
    public Guid VersionId { get; set; }
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    /// <summary>
    /// Parts start numeric unless set otherwise.
    /// </summary>
    public string ResultType { get; set; } = Lab.Domain.ResultType.Numeric;
    public string? Unit { get; set; }

    // Decimals are numeric formatting. Section groups sheet rows; null means no section.
    public int? Decimals { get; set; }
    public string? Section { get; set; }

    // Choice parts only: the valid answers, one per line.
    public string? Choices { get; set; }

    public int SortOrder { get; set; }
    public List<ReferenceRule> Rules { get; set; } = [];

    // The saved choices, one per line → the list shown under the field.
    public IReadOnlyList<string> ChoiceList =>
        (Choices ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
}

// One normal or critical range (or absolute choice value) for a part.
public sealed class ReferenceRule
{
    public Guid Id { get; set; }
    public Guid ComponentId { get; set; }
    public string Kind { get; set; } = RuleKind.Normal;
    /// <summary>
    /// AppliesTo compares sex exactly and with case, so "Male" does not match "male". Any covers
    /// every sex.
    /// </summary>
    public string Sex { get; set; } = RuleSex.Any;

    // The band, exactly as typed. AgeFromUnit is "d" (days from birth), "m" (months) or "y" years.
    public int AgeFrom { get; set; }
    /// <summary>
    /// With the defaults, AgeFrom 0 "y", the band starts at birth. A result dated before the birth
    /// date matches no row.
    /// </summary>
    public string AgeFromUnit { get; set; } = "y";

    // A missing ceiling means no upper bound; a ceiling without a unit counts in years. The ceiling is exclusive:
    // [AgeFrom, AgeTo). Adjacent rows therefore tile ages without double counting or any phantom gap.
    public int? AgeTo { get; set; }
    public string? AgeToUnit { get; set; }
    /// <summary>
    /// A null Low or High leaves that side unbounded in Flag. A value equal to a bound counts as
    /// inside.
    /// </summary>
    public decimal? Low { get; set; }
    public decimal? High { get; set; }
    /// <summary>
    /// Used only by FlagChoice for choice parts. It holds a single answer, compared ignoring case.
    /// </summary>
    public string? Text { get; set; }
    public int SortOrder { get; set; }

    // Whether this row covers the person, on the date the result is recorded (decision §18.14).
    public bool AppliesTo(string sex, DateOnly birth, DateOnly on) =>
        (Sex == RuleSex.Any || Sex == sex)
        && AgeSpan.Reached(birth, AgeFrom, AgeFromUnit) <= on
        && (AgeTo is not { } to || AgeSpan.Reached(birth, to, AgeToUnit ?? "y") > on);
}

// Resolving a stored component against what the version says now.
public static class ReferenceRules
{
    // The single row of one kind that covers the person; none or more than one gives null.
    public static ReferenceRule? Match(IEnumerable<ReferenceRule> rules, string kind, string sex, DateOnly birth, DateOnly on)
    {
        // Take(2) is enough to tell one covering row from several. Overlapping rows of the same
        // kind give null rather than the first row, so two bands that both cover a person leave
        // the result unmatched.
        var covering = rules.Where(r => r.Kind == kind && r.AppliesTo(sex, birth, on)).Take(2).ToList();
        return covering.Count == 1 ? covering[0] : null;
    }

    // A numeric part against its critical (HH/LL) and normal (H/L) ranges. Nulls mean "no range".
    // No band at all is not the same as "in range".
    public static string Flag(decimal value, ReferenceRule? normal, ReferenceRule? critical)
    {
        // Critical bounds are checked before normal ones, so a value past a critical bound is
        // flagged LL or HH even when it is also outside the normal band. A value inside the
        // critical band falls through to the normal check.
        if (critical is not null)
        {
            if (critical.Low is { } criticalLow && value < criticalLow) return "LL";
            if (critical.High is { } criticalHigh && value > criticalHigh) return "HH";
        }
        // A missing normal row gives "unconfigured" even when a critical row exists and the value
        // sits inside it.
        if (normal is null) return "unconfigured";
        // Bounds are inclusive because the comparisons are strict. With normal Low 70 and High
        // 110, a value of 70 or 110 is "N", 69.9 is "L" and 110.1 is "H".
        if (normal.Low is { } normalLow && value < normalLow) return "L";
        if (normal.High is { } normalHigh && value > normalHigh) return "H";
        return "N";
    }

    // A choice part against its critical answer (HH) and normal answer (matched, or A).
    public static string FlagChoice(string value, ReferenceRule? normal, ReferenceRule? critical)
    {
        // Comparison ignores case, so "positive" matches a critical text of "Positive". The
        // critical answer wins over the normal one.
        if (critical?.Text is { } criticalText && string.Equals(criticalText, value, StringComparison.OrdinalIgnoreCase)) return "HH";
        if (normal?.Text is not { } normalText) return "unconfigured";
        // Any answer that is not the normal text is "A", including an answer that appears in
        // neither row.
        return string.Equals(normalText, value, StringComparison.OrdinalIgnoreCase) ? "N" : "A";
    }
}

// A reason approval is refused (decision §59.8); the client shows each under its part.
public sealed record SetupProblem(string Code, string? Component = null, int? Rule = null);
