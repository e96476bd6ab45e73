/*
 * Holds patient and referring doctor records, sex and age unit codes, and helpers that
 * canonicalise patient numbers and fold names and phones into search keys. Birth resolves a single
 * birth date, either from BirthDate or from an age recorded on a given day. AgeOn turns that date
 * into an age in years, months or days.
 */
using System.Globalization;
using System.Text;

namespace Lab.Domain;

public static class Sex
{
    public const string Male = "male";
    public const string Female = "female";
    public const string Unknown = "unknown";
    public static readonly IReadOnlySet<string> All = new HashSet<string> { Male, Female, Unknown };
}

public static class AgeUnit
{
    public const string Years = "y";
    public const string Months = "m";
    public const string Days = "d";
    /// <summary>
    /// Upper bounds per unit, each equal to 130 years in that unit: 130, 1560 and 47580.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, int> Max = new Dictionary<string, int>
    { [Years] = 130, [Months] = 12 * 130, [Days] = 366 * 130 };
}

public sealed class Patient : Entity, IArchivable
{
    /// <summary>ژمارەی نەخۆش: "P" + ژمارە، هەر بانک بۆخۆی.</summary>
    public string PatientNo { get; set; } = "";
    public string FullName { get; set; } = "";
    /// <summary>کلیلی ئاساییکراوی ناو بۆ گەڕان (PersonKey.Name).</summary>
    public string NameKey { get; set; } = "";
    public string Sex { get; set; } = Lab.Domain.Sex.Unknown;
    public DateOnly? BirthDate { get; set; }
    public int? AgeValue { get; set; }
    public string? AgeUnit { get; set; }
    public DateOnly? AgeRecordedOn { get; set; }

    /// <summary>
    /// تەمەن لە ڕۆژی <paramref name="day"/>دا: لە بەرواری لەدایکبوون یان
    /// تەمەنی تۆمارکراو لەگەڵ ڕۆژی تۆمارکردنەکەی.
    /// </summary>
    public (int Value, string Unit)? AgeOn(DateOnly day)
    {
        if (Birth() is not { } birth) return null;
        if (day < birth) return (0, Lab.Domain.AgeUnit.Days);
        var years = day.Year - birth.Year;
        // Counts a year only once the birthday has passed. Birth 2023-03-20 on 2024-03-10 gives 0
        // years, then 12 months minus one for the day of the month, so 11 months.
        if (day.Month < birth.Month || day.Month == birth.Month && day.Day < birth.Day) years--;
        if (years >= 2) return (years, Lab.Domain.AgeUnit.Years);
        var months = (day.Year - birth.Year) * 12 + (day.Month - birth.Month);
        if (day.Day < birth.Day) months--;
        // Below one month the exact day count is used: birth 2024-01-15 on 2024-02-10 gives 26
        // days.
        return months >= 1 ? (months, Lab.Domain.AgeUnit.Months) : (day.DayNumber - birth.DayNumber, Lab.Domain.AgeUnit.Days);
    }
    public DateOnly? Birth()
    {
        if (BirthDate is { } b) return b;
        // Without BirthDate, all three recorded-age fields are needed, and any unit other than
        // days or months counts as years. AddYears clamps to the month's end, so one year back
        // from 2024-02-29 is 2023-02-28.
        if (AgeValue is not { } v || AgeUnit is not { } unit || AgeRecordedOn is not { } at) return null;
        return unit switch
        {
            Lab.Domain.AgeUnit.Days => at.AddDays(-v),
            Lab.Domain.AgeUnit.Months => at.AddMonths(-v),
            _ => at.AddYears(-v),
        };
    }
    public string? Phone { get; set; }
    public string? PhoneKey { get; set; }
    public string? Address { get; set; }
    public string? Notes { get; set; }
    public Guid? CreatedBy { get; set; }
    public DateTimeOffset? ArchivedAt { get; set; }
    public Guid? ArchivedBy { get; set; }
}

public sealed class ReferringDoctor : Entity
{
    public string Name { get; set; } = "";
    public string NameKey { get; set; } = "";
    public string? Specialty { get; set; }
    public string? Phone { get; set; }
    public string? Workplace { get; set; }
    public bool IsActive { get; set; } = true;
}

public static class PatientNumber
{
    /// <summary>
    /// Pads to six digits without truncating: 42 gives P000042 and 1234567 gives P1234567.
    /// </summary>
    public static string Format(long n) => "P" + n.ToString("000000", CultureInfo.InvariantCulture);
    public static string? Parse(string query)
    {
        var q = query.Trim();
        // Accepts an optional P or p followed by 1 to 12 ASCII digits, so p42 and 000042 both give
        // P000042. A bare P, a sign or any other character gives null.
        if (q.StartsWith('P') || q.StartsWith('p')) q = q[1..];
        return q.Length is <= 0 or > 12
               || !q.All(char.IsAsciiDigit)
               || !long.TryParse(q, NumberStyles.None, CultureInfo.InvariantCulture, out var n)
            ? null : Format(n);
    }
}

public static class PersonKey
{
    /// <summary>
    /// After decomposition, drops diacritic marks, tatweel and zero-width or direction marks. Folds
    /// the listed Arabic letter variants to one form, lowercases other letters and turns
    /// Arabic-Indic and Persian digits into ASCII.
    /// </summary>
    public static string Name(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return "";
        var sb = new StringBuilder(name.Length);
        bool space = false;
        foreach (var raw in name.Normalize(NormalizationForm.FormD))
        {
            if (CharUnicodeInfo.GetUnicodeCategory(raw) is UnicodeCategory.NonSpacingMark or UnicodeCategory.EnclosingMark) continue;
            if (raw is '\u0640' or '\u200C' or '\u200D' or '\u200E' or '\u200F') continue;
            char c = raw switch
            {
                'ئ' or 'ى' or 'ي' => 'ی',
                'ك' => 'ک',
                'ة' or 'ە' => 'ه',
                'آ' or 'أ' or 'إ' or 'ٱ' => 'ا',
                'ؤ' => 'و',
                'ڕ' => 'ر', 'ڵ' => 'ل', 'ێ' => 'ی', 'ۆ' => 'و',
                _ => char.ToLowerInvariant(raw),
            };
            if (c is >= '\u0660' and <= '\u0669') c = (char)('0' + (c - '\u0660'));
            else if (c is >= '\u06F0' and <= '\u06F9') c = (char)('0' + (c - '\u06F0'));
            // Separators only set a pending space, which is written before the next kept
            // character, so runs collapse and nothing leads or trails: "  Ali - Ahmed " gives "ali
            // ahmed".
            if (char.IsWhiteSpace(c) || c is ',' or '-' or '.' or '_' or '،')
            { space = sb.Length > 0; continue; }
            if (space) { sb.Append(' '); space = false; }
            sb.Append(c);
        }
        return sb.ToString();
    }

    public static string? Phone(string? phone)
    {
        if (string.IsNullOrWhiteSpace(phone)) return null;
        // ژمارە عەرەبی و فارسییەکان دەکرێنە لاتینی.
        var sb = new StringBuilder();
        // Every character that is not a digit, including + and spaces, is dropped.
        foreach (var c in phone)
            if (c is >= '0' and <= '9') sb.Append(c);
            else if (c is >= '٠' and <= '٩') sb.Append((char)('0' + (c - '٠')));
            else if (c is >= '۰' and <= '۹') sb.Append((char)('0' + (c - '۰')));
        string n = sb.ToString();
        // A country prefix of 00964 or 964 becomes a leading 0, so +964 770 123 4567 gives
        // 07701234567. The length check leaves a number of ten digits or fewer that merely starts
        // with 964 unchanged.
        if (n.StartsWith("00964")) n = "0" + n[5..];
        else if (n.StartsWith("964") && n.Length > 10) n = "0" + n[3..];
        return n.Length == 0 ? null : n;
    }
}
