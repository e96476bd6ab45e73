/*
 * Turns the values typed for a test's parts into result rows carrying reference ranges and flags,
 * and gathers problems as codes. Build first checks every typed entry against the parts, refusing
 * unknown codes and repeats. It then walks the parts in SortOrder, attaches the normal and
 * critical rules from RulesFor, and reads each raw value by result type: numbers through TryNumber
 * and DecimalsOf, choices against ChoiceList, text up to MaxText. Any problem makes Build return
 * no rows, so callers get either a full set or the problems. Missing and RangeText serve later
 * checks and display.
 */
using System.Globalization;

namespace Lab.Domain;

/// <summary>Results are numbers, choices from a list, or short text.</summary>
public static class ResultValues
{
    public const string UnknownPart = "result_unknown_part";
    public const string PartTwice = "result_part_twice";
    public const string NumberInvalid = "result_number_invalid";
    public const string TooManyDecimals = "result_too_many_decimals";
    public const string NotAChoice = "result_not_a_choice";
    public const string TextTooLong = "result_text_too_long";
    public const int MaxText = 2000;

    /// <summary>The rules that apply to a result. Text results have no range, and an
    /// answer without a date of birth has no range - guessing a child's range for an
    /// adult result is exactly what this must not do.</summary>
    public static (ReferenceRule? Normal, ReferenceRule? Critical) RulesFor(
        TestComponent part, string? sex, DateOnly? birth, DateOnly on)
    {
        // Both checks come before any rule lookup, so ReferenceRules.Match is never called without
        // a birth date.
        if (birth is null || part.ResultType == ResultType.Text)
            return (null, null);
        return (
            ReferenceRules.Match(part.Rules, RuleKind.Normal, sex, birth.Value, on),
            ReferenceRules.Match(part.Rules, RuleKind.Critical, sex, birth.Value, on));
    }

    /// <summary>Reads a decimal the way it was typed. Arabic-Indic digits and the Arabic
    /// decimal separator are accepted; anything but digits, a dash and a dot is refused.</summary>
    public static bool TryNumber(string? text, out decimal? value)
    {
        value = null;
        // Blank input is "nothing entered", not an error: it succeeds with a null value, and
        // callers must tell that apart from a parsed number.
        if (string.IsNullOrWhiteSpace(text)) return true;
        var chars = new System.Text.StringBuilder();
        foreach (var raw in text.Trim())
        {
            // Each folded digit is its offset from the range start, so U+0663 minus U+0660 is 3
            // and becomes '3'.
            if (raw is >= '\u0660' and <= '\u0669') chars.Append((char)('0' + (raw - '\u0660')));
            else if (raw is >= '\u06F0' and <= '\u06F9') chars.Append((char)('0' + (raw - '\u06F0')));
            else if (raw == '\u066B') chars.Append('.');
            else if ((raw is >= '0' and <= '9') || raw is '-' or '.') chars.Append(raw);
            else return false;
        }
        var cleaned = chars.ToString();
        // A decimal with two dots, or a dash anywhere but the front, is not a number.
        if (cleaned.Count(c => c == '.') > 1 || cleaned.LastIndexOf('-') > 0
            || cleaned is "-" or "." or "-.") return false;
        // Only a leading sign and a decimal point are allowed, in the invariant culture, so "1,5"
        // and "1e3" already fail the character loop or here. The parsed decimal keeps the typed
        // scale, so "12.50" stays 12.50.
        if (!decimal.TryParse(cleaned, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign,
                CultureInfo.InvariantCulture, out var number)) return false;
        // A value this large is a typo, never a result.
        if (Math.Abs(number) >= 1_000_000_000_000m) return false;
        value = number;
        return true;
    }

    /// <summary>
    /// Element 3 of decimal.GetBits holds the scale in bits 16 to 23, so 12.50m gives 2 and typed
    /// trailing zeros count toward the limit.
    /// </summary>
    public static int DecimalsOf(decimal value) => (decimal.GetBits(value)[3] >> 16) & 0xFF;

    public static (List<ResultValue> Values, List<ValueProblem> Problems) Build(
        IReadOnlyList<TestComponent> parts, IEnumerable<TypedValue> typed,
        string? sex, DateOnly? birth, DateOnly on)
    {
        var problems = new List<ValueProblem>();
        // Codes compare case-insensitively here and in the part lookup, so "hgb" after "HGB" is
        // reported as PartTwice.
        var byCode = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in typed)
        {
            // The unknown-code check comes first, so a repeated unknown code is reported as
            // UnknownPart each time and never as PartTwice.
            if (!parts.Any(p => string.Equals(p.Code, entry.Code, StringComparison.OrdinalIgnoreCase)))
                problems.Add(new ValueProblem(UnknownPart, entry.Code));
            else if (!byCode.TryAdd(entry.Code, entry.Value))
                problems.Add(new ValueProblem(PartTwice, entry.Code));
        }

        var values = new List<ResultValue>();
        foreach (var part in parts.OrderBy(p => p.SortOrder))
        {
            // A part with no typed entry still gets a row with its ranges but no value; Missing
            // later picks these up.
            byCode.TryGetValue(part.Code, out var raw);
            raw = raw?.Trim();
            var (normal, critical) = RulesFor(part, sex, birth, on);
            var row = new ResultValue
            {
                ComponentId = part.Id, Code = part.Code, Name = part.Name, Section = part.Section,
                ResultType = part.ResultType,
                Unit = part.ResultType == ResultType.Numeric ? part.Unit : null,
                SortOrder = part.SortOrder,
                NormalLow = normal?.Low, NormalHigh = normal?.High, NormalText = normal?.Text,
                CriticalLow = critical?.Low, CriticalHigh = critical?.High, CriticalText = critical?.Text,
            };
            if (!string.IsNullOrEmpty(raw))
            {
                switch (part.ResultType)
                {
                    case ResultType.Numeric:
                        // Raw is already non-empty here, so the null check only guards the blank
                        // case of TryNumber.
                        if (!TryNumber(raw, out var number) || number is null)
                        { problems.Add(new ValueProblem(NumberInvalid, part.Code)); break; }
                        // A null Decimals means no limit. With Decimals 1, "4.25" has scale 2 and
                        // is refused.
                        if (part.Decimals is { } max && DecimalsOf(number.Value) > max)
                        { problems.Add(new ValueProblem(TooManyDecimals, part.Code)); break; }
                        row.Number = number;
                        row.Flag = ReferenceRules.Flag(number.Value, normal, critical);
                        break;
                    case ResultType.Choice:
                        // The stored text uses the list's own spelling, not the typed casing.
                        var choice = part.ChoiceList.FirstOrDefault(x =>
                            string.Equals(x, raw, StringComparison.OrdinalIgnoreCase));
                        if (choice is null) { problems.Add(new ValueProblem(NotAChoice, part.Code)); break; }
                        row.Text = choice;
                        row.Flag = ReferenceRules.FlagChoice(choice, normal, critical);
                        break;
                    default:
                        // The length is measured after trimming, so surrounding spaces do not
                        // count toward MaxText.
                        if (raw.Length > MaxText)
                        { problems.Add(new ValueProblem(TextTooLong, part.Code)); break; }
                        row.Text = raw;
                        break;
                }
            }
            values.Add(row);
        }
        // Problems never come back with rows, so a partly valid entry saves nothing.
        return problems.Count > 0 ? ([], problems) : (values, problems);
    }

    /// <summary>
    /// Text parts never count as missing; every other part without a value is named by its code.
    /// </summary>
    public static IEnumerable<string> Missing(IEnumerable<ResultValue> values) =>
        values.Where(v => v.ResultType != ResultType.Text && !v.HasValue).Select(v => v.Code);

    /// <summary>The written form of a range: its text if it has one, else its bounds.</summary>
    public static string RangeText(decimal? low, decimal? high, string? text) =>
        text ?? (low is not null && high is not null ? $"{TestSetupCheck.Describe(low)} – {TestSetupCheck.Describe(high)}"
               : low is not null ? $"≥ {TestSetupCheck.Describe(low)}"
               : high is not null ? $"≤ {TestSetupCheck.Describe(high)}"
               : "");
}
