/*
 * Backs the desktop test-setup screens by holding a test's measurements and their reference rules
 * as typed text, and turning them into the service's records only when Build is called.
 * RangeNumber does every text-to-number conversion, so a blank box becomes null and an unreadable
 * one blocks the save. A PartEditor owns its RuleEditors, and each rule reads its part's type and
 * its own position in the part's Rules list. PartEditor.Build checks decimals first, then stops at
 * the first failing rule and reports that rule's number. SetupChoices holds the fixed value lists
 * that all editors share, while TestSetupRow and VersionRow format service summaries and re-raise
 * their texts when the language changes.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Lab.Application.TestSetup;

namespace Lab.Desktop;

/// <summary>
/// Turns what is typed in a number box into what the service sends.
/// Empty means nothing — never a zero the doctor did not write.
/// </summary>
public static class RangeNumber
{
    /// <summary>
    /// Returns true with null for blank input, true with the number when every check passes, and
    /// false otherwise; value is still null whenever false is returned. Example: "  ۱۲٫۵ " is
    /// trimmed, mapped to "12.5" and accepted as 12.5.
    /// </summary>
    public static bool TryParse(string? text, out decimal? value)
    {
        value = null;

        // The same number can come back as Persian or Arabic digits, Arabic decimal
        // separators or a typographic minus; all of it is read as plain digits.
        var raw = (text ?? "").Trim();
        if (raw.Length == 0)
        {
            return true;
        }
        // Each character is mapped on its own, so mixed scripts such as "1۲" still give "12".
        var normal = new string(raw.Select(c => c switch
            {
                >= '۰' and <= '۹' => (char)('0' + (c - '۰')),
                >= '٠' and <= '٩' => (char)('0' + (c - '٠')),
                '٫' => '.',
                '−' => '-',
                _ => c,
            }).ToArray());

        // Only a leading sign and a decimal point are allowed under the invariant culture, so
        // thousands separators and exponents fail; "1,000" is rejected rather than read as a
        // thousand.
        if (!decimal.TryParse(normal, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                CultureInfo.InvariantCulture, out var number))
        {
            return false;
        }
        // At most six decimal places, and below a trillion either way.
        if (decimal.Round(number, 6) != number || Math.Abs(number) >= 1_000_000_000_000m)
        {
            return false;
        }
        value = number;
        return true;
    }

    /// <summary>
    /// The largest whole number accepted, whatever its unit.
    /// </summary>
    private const int MaxWholeNumber = 100_000;

    /// <summary>
    /// Uses TryParse, so the same digit mapping and blank-means-null apply, then requires a whole
    /// number from 0 to MaxWholeNumber. "3.0" gives 3, while "2.5" and "-1" fail.
    /// </summary>
    public static bool TryParseInt(string? text, out int? value)
    {
        value = null;
        if (!TryParse(text, out var number))
        {
            return false;
        }
        if (number is null)
        {
            return true;
        }
        if (number != decimal.Truncate(number.Value) || number < 0 || number > MaxWholeNumber)
        {
            return false;
        }
        // The range check above keeps the value between 0 and 100000, so this cast cannot
        // overflow.
        value = (int)number.Value;
        return true;
    }

    /// <summary>
    /// Prints at most six decimals with no trailing zeros, so 2.50 shows as "2.5"; a value with six
    /// places or fewer parses back to the same number.
    /// </summary>
    public static string Text(decimal? value) => value is null ? "" : value.Value.ToString("0.######", CultureInfo.InvariantCulture);
}

/// <summary>
/// The words a doctor can pick. The values are fixed — the API accepts nothing else — and the
/// titles follow the currently chosen language, exactly as the rest of the screens do.
/// </summary>
public static class SetupChoices
{
    /// <summary>
    /// Editors expose these same static collections instead of copies, so this one call updates the
    /// choice titles in every open editor.
    /// </summary>
    public static void Retitle()
    {
        foreach (var choice in Types.Concat(Kinds).Concat(Sexes).Concat(AgeUnits))
        {
            choice.Retitle();
        }
    }

    /// <summary>
    /// These values must match the strings PartEditor compares: "numeric", "choice" and "text"
    /// drive IsNumeric, IsChoice and TakesRules.
    /// </summary>
    public static readonly ObservableCollection<NamedChoice> Types = new()
    {
        new("numeric", "ResultType_numeric"),
        new("choice", "ResultType_choice"),
        new("text", "ResultType_text"),
    };

    /// <summary>
    /// "critical" is the value that RuleEditor.IsCritical tests.
    /// </summary>
    public static readonly ObservableCollection<NamedChoice> Kinds = new()
    {
        new("normal", "RuleKind_normal"),
        new("critical", "RuleKind_critical"),
    };

    public static readonly ObservableCollection<NamedChoice> Sexes = new()
    {
        new("any", "RuleSex_any"),
        new("male", "RuleSex_male"),
        new("female", "RuleSex_female"),
    };

    public static readonly ObservableCollection<NamedChoice> AgeUnits = new()
    {
        new("d", "AgeDays"),
        new("m", "AgeMonths"),
        new("y", "AgeYears"),
    };
}

/// <summary>
/// One rule in the ranges' own words. Years are the default;
/// days and months are for newborns and infants, where a year is far too coarse a step.
/// </summary>
public sealed class RuleEditor : Observable
{
    /// <summary>
    /// Loads a saved rule or, when r is null, a new one: normal, any sex, from age 0 years, with no
    /// upper age. Numbers become text for the boxes, and nothing is checked until Build.
    /// </summary>
    public RuleEditor(PartEditor part, RuleDto? r = null)
    {
        Part = part;
        kind = r?.Kind ?? "normal";
        sex = r?.Sex ?? "any";
        ageFrom = (r?.AgeFrom ?? 0).ToString(CultureInfo.InvariantCulture);
        ageFromUnit = r?.AgeFromUnit ?? "y";
        // A missing upper age stays blank rather than 0; Build sends a blank one as null with no
        // unit.
        ageTo = r?.AgeTo?.ToString(CultureInfo.InvariantCulture) ?? "";
        ageToUnit = r?.AgeToUnit ?? "y";
        low = RangeNumber.Text(r?.Low);
        high = RangeNumber.Text(r?.High);
        text = r?.Text ?? "";
    }

    public PartEditor Part { get; }

    public ObservableCollection<NamedChoice> Kinds => SetupChoices.Kinds;
    public ObservableCollection<NamedChoice> Sexes => SetupChoices.Sexes;
    public ObservableCollection<NamedChoice> AgeUnits => SetupChoices.AgeUnits;

    private string kind;
    public string Kind
    {
        get => kind;
        // IsCritical is derived from kind, so it is re-announced only when Set reports a change.
        set { if (Set(ref kind, value ?? "normal")) OnPropertyChanged(nameof(IsCritical)); }
    }

    public bool IsCritical => kind == "critical";

    private string sex;
    public string Sex
    {
        get => sex;
        set => Set(ref sex, value ?? "any");
    }

    private string ageFrom;
    public string AgeFrom { get => ageFrom; set => Set(ref ageFrom, value ?? ""); }

    private string ageFromUnit;
    public string AgeFromUnit { get => ageFromUnit; set => Set(ref ageFromUnit, value ?? "y"); }

    private string ageTo;
    public string AgeTo { get => ageTo; set => Set(ref ageTo, value ?? ""); }

    private string ageToUnit;
    public string AgeToUnit { get => ageToUnit; set => Set(ref ageToUnit, value ?? "y"); }

    private string low;
    public string Low { get => low; set => Set(ref low, value ?? ""); }

    private string high;
    public string High { get => high; set => Set(ref high, value ?? ""); }

    private string text;
    public string Text { get => text; set => Set(ref text, value ?? ""); }

    /// <summary>
    /// A new command is made on each read. Removing the rule fires the part's CollectionChanged
    /// handler, which renumbers the remaining rules.
    /// </summary>
    public System.Windows.Input.ICommand Remove
        => new Command(_ => Part.Rules.Remove(this));

    /// <summary>
    /// One-based and recomputed on every read; once the rule is removed, IndexOf gives -1, so the
    /// number becomes 0.
    /// </summary>
    public int Number => Part.Rules.IndexOf(this) + 1;

    public void Renumber() => OnPropertyChanged(nameof(Number));

    /// <summary>
    /// What the service receives, or the key of the message for what blocks the save.
    /// </summary>
    public (RuleDto? Dto, string? Problem) Build()
    {
        // A blank AgeFrom is accepted as null and sent as 0 below, the same default the
        // constructor shows.
        if (!RangeNumber.TryParseInt(AgeFrom, out var ageFrom))
        {
            return (null, "setup_rule_age_invalid");
        }
        if (!RangeNumber.TryParseInt(AgeTo, out var ageTo))
        {
            return (null, "setup_rule_age_invalid");
        }
        // Low and High are parsed for every part type, so an unreadable number left in a
        // non-numeric part still blocks the save even though it is not sent.
        if (!RangeNumber.TryParse(Low, out var low) || !RangeNumber.TryParse(High, out var high))
        {
            return (null, "setup_number_invalid");
        }
        // The part's type picks the fields: a numeric part sends Low and High and drops Text,
        // while other types drop the numbers and send trimmed Text, or null when it is blank.
        var numeric = Part.Type == "numeric";
        return (new RuleDto(
            Kind,
            Sex,
            ageFrom ?? 0,
            AgeFromUnit,
            ageTo,
            ageTo is null ? null : AgeToUnit,
            numeric ? low : null,
            numeric ? high : null,
            numeric || string.IsNullOrWhiteSpace(Text) ? null : Text.Trim()), null);
    }
}

/// <summary>
/// One measurement, carrying the words into the saved version.
/// <para/>
/// Code and name are what a doctor reads.
/// </summary>
public sealed class PartEditor : Observable
{
    public PartEditor(ComponentDto? c = null)
    {
        code = c?.Code ?? "";
        name = c?.Name ?? "";
        section = c?.Section ?? "";
        type = c?.ResultType ?? "numeric";
        unit = c?.Unit ?? "";
        decimals = c?.Decimals?.ToString(CultureInfo.InvariantCulture) ?? "";
        choices = string.Join(Environment.NewLine, c?.Choices ?? Array.Empty<string>());
        foreach (var r in c?.Rules ?? Array.Empty<RuleDto>())
        {
            Rules.Add(new RuleEditor(this, r));
        }
        // Any add or remove shifts positions, so every rule re-announces its Number and HasRules
        // is refreshed. The handler is attached after loading, so the initial adds do not trigger
        // it.
        Rules.CollectionChanged += (_, _) =>
        {
            foreach (var rule in Rules)
            {
                rule.Renumber();
            }
            OnPropertyChanged(nameof(HasRules));
        };
    }

    public ObservableCollection<NamedChoice> Types => SetupChoices.Types;

    public ObservableCollection<RuleEditor> Rules { get; } = new();

    public bool HasRules => Rules.Count > 0;

    public System.Windows.Input.ICommand AddRule
        => new Command(_ => Rules.Add(new RuleEditor(this)));

    private string code;
    public string Code { get => code; set => Set(ref code, value ?? ""); }

    private string name;
    public string Name { get => name; set => Set(ref name, value ?? ""); }

    private string section;
    public string Section { get => section; set => Set(ref section, value ?? ""); }

    private string type;
    public string Type
    {
        get => type;
        set
        {
            // When nothing changed, the derived flags are not re-announced. Changing the type
            // keeps existing rules, choices and unit; Build decides what is sent.
            if (!Set(ref type, value ?? "numeric")) return;
            OnPropertyChanged(nameof(IsNumeric));
            OnPropertyChanged(nameof(IsChoice));
            OnPropertyChanged(nameof(TakesRules));
        }
    }

    public bool IsNumeric => type == "numeric";
    public bool IsChoice => type == "choice";
    public bool TakesRules => type != "text";

    private string unit;
    public string Unit { get => unit; set => Set(ref unit, value ?? ""); }

    private string decimals;
    public string Decimals { get => decimals; set => Set(ref decimals, value ?? ""); }

    private string choices;
    public string Choices { get => choices; set => Set(ref choices, value ?? ""); }

    /// <summary>
    /// Problems name the part by its code, or by its name when the code is blank.
    /// </summary>
    public string Label => string.IsNullOrWhiteSpace(Code) ? Name : Code;

    /// <summary>
    /// The part as the service writes it, or the first entry that cannot be read,
    /// named by the part's label and, for a rule, its number.
    /// </summary>
    public (ComponentDto? Dto, SetupProblemDto? Problem) Build()
    {
        // Decimals is checked for every type, although it is sent only for numeric parts.
        if (!RangeNumber.TryParseInt(Decimals, out var decimals))
        {
            return (null, new SetupProblemDto("setup_decimals_invalid", Label));
        }
        var rules = new List<RuleDto>();
        // Rules of a text part are neither checked nor sent, even when some remain in the list.
        if (TakesRules)
        {
            foreach (var rule in Rules)
            {
                var (dto, problem) = rule.Build();
                if (dto is null)
                {
                    return (null, new SetupProblemDto(problem!, Label, rule.Number));
                }
                rules.Add(dto);
            }
        }
        // Each line of the Choices box is one option, with blank lines dropped and entries
        // trimmed, so "a\r\n\r\n b " gives ["a", "b"]; only choice parts send them.
        var chosen = Choices.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return (new ComponentDto(
            Code.Trim(),
            Name.Trim(),
            string.IsNullOrWhiteSpace(Section) ? null : Section.Trim(),
            Type,
            IsNumeric && !string.IsNullOrWhiteSpace(Unit) ? Unit.Trim() : null,
            IsNumeric ? decimals : null,
            IsChoice ? chosen : Array.Empty<string>(),
            rules.ToArray()), null);
    }
}

/// <summary>
/// One test in the list.
/// </summary>
public sealed class TestSetupRow : Observable
{
    public TestSetupRow(TestSetupRowDto dto)
    {
        Dto = dto;
    }

    public TestSetupRowDto Dto { get; }

    public string Code => Dto.Code;
    public string Name => Dto.Name;
    public string Department => Dto.DepartmentCode;

    public bool HasDraft => Dto.HasDraft;

    public string StatusText
    {
        get
        {
            // Example: approved version 3 with a draft gives the SetupInUse text for 3, then " · "
            // and the SetupDraftWaiting text.
            if (Dto.ApprovedVersionNo is { } approved)
            {
                return string.Format(Localization.Loc.Instance["SetupInUse"], approved)
                    + (Dto.HasDraft ? " · " + Localization.Loc.Instance["SetupDraftWaiting"] : "");
            }
            return Dto.HasDraft ? Localization.Loc.Instance["SetupDraftOnly"] : Localization.Loc.Instance["SetupNone"];
        }
    }

    public string RulesText => string.Format(Localization.Loc.Instance["SetupCounts"],
        Dto.Components, Dto.NormalRules, Dto.CriticalRules);

    /// <summary>
    /// Both texts are read in the current language on each get, so re-announcing them is enough to
    /// relabel the row.
    /// </summary>
    public void Retitle()
    {
        OnPropertyChanged(nameof(StatusText));
        OnPropertyChanged(nameof(RulesText));
    }
}

/// <summary>One saved version of the rules.</summary>
public sealed class VersionRow : Observable
{
    public VersionRow(VersionSummaryDto dto)
    {
        Dto = dto;
    }

    public VersionSummaryDto Dto { get; }

    /// <summary>
    /// The status title is looked up by prefixing the service's status with "SetupStatus_".
    /// </summary>
    public string Title => $"v{Dto.VersionNo} — {Localization.Loc.Instance["SetupStatus_" + Dto.Status]}";

    public string Detail
    {
        get
        {
            // A version with no approval time shows no detail line.
            if (Dto.ApprovedAt is not { } at)
            {
                return "";
            }
            var text = $"{Dto.ApprovedBy} · {at.ToLocalTime():yyyy-MM-dd HH:mm}";
            // A retirement adds an arrow and the retirement date; both times are shown in local
            // time.
            return Dto.RetiredAt is { } ended ? text + $" → {ended.ToLocalTime():yyyy-MM-dd}" : text;
        }
    }

    /// <summary>
    /// Detail holds no localized text, so only Title needs re-announcing.
    /// </summary>
    public void Retitle() => OnPropertyChanged(nameof(Title));
}
