namespace Lab.Domain;

/// <summary>The condition of a received specimen, chosen from this list.</summary>
public static class SpecimenCondition
{
    public const string Acceptable = "acceptable";
    public const string Hemolyzed = "hemolyzed";
    public const string Lipemic = "lipemic";
    public const string Icteric = "icteric";
    public const string Clotted = "clotted";
    public const string InsufficientVolume = "insufficient_volume";
    public const string Other = "other";
    public static readonly IReadOnlyList<string> All =
        [Acceptable, Hemolyzed, Lipemic, Icteric, Clotted, InsufficientVolume, Other];
}

public sealed class Specimen : Entity
{
    public Guid OrderId { get; set; }
    /// <summary>The tube number.</summary>
    public string SpecimenNo { get; set; } = "";
    public string SpecimenType { get; set; } = "";
    public string? Notes { get; set; }
    public DateTimeOffset CollectedAt { get; set; }
    public Guid CollectedBy { get; set; }
    public DateTimeOffset? ReceivedAt { get; set; }
    public Guid? ReceivedBy { get; set; }
    public string Status { get; set; } = "collected";
    public string? Condition { get; set; }
    public string? ConditionNote { get; set; }
    public DateTimeOffset? RejectedAt { get; set; }
    public Guid? RejectedBy { get; set; }
    /// <summary>Why the sample is unsuitable.</summary>
    public string? RejectReason { get; set; }
    public Guid? RecollectOfId { get; set; }
    /// <summary>The fingerprint of the body the key was first used with.</summary>
    public string RequestHash { get; set; } = "";
    public Guid IdempotencyKey { get; set; }
}

/// <summary>Which order item a tube covers, and whether it is still on it.</summary>
public sealed class SpecimenItem
{
    public Guid SpecimenId { get; set; }
    public Guid OrderItemId { get; set; }
    public bool Active { get; set; } = true;
}

public sealed class SpecimenEvent : Entity
{
    public Guid SpecimenId { get; set; }
    public string Action { get; set; } = "";
    public DateTimeOffset At { get; set; }
    public Guid By { get; set; }
    public string? Detail { get; set; }
}

/// <summary>The last tube count handed out on a day.</summary>
public sealed class SpecimenDayCounter
{
    public DateOnly Day { get; set; }
    public int Last { get; set; }
}

/// <summary>A tube's number: the day as yyMMdd, then a five-digit count, eleven digits
/// in all.</summary>
public static class SpecimenNumber
{
    /// <summary>
    /// Five digits cap a day at 99,999 tubes.
    /// </summary>
    public const int MaxPerDay = 99_999;

    public static string Format(DateOnly day, int count)
    {
        // Zero would format as "00000", which Parse refuses. 100,000 would need six digits and
        // make a twelve-digit number.
        if (count is < 1 or > MaxPerDay)
            throw new ArgumentOutOfRangeException(nameof(count));
        // Invariant culture keeps the digits western whatever the server locale. A count of 42
        // gives the last five digits "00042".
        return day.ToString("yyMMdd", System.Globalization.CultureInfo.InvariantCulture)
            + count.ToString("00000", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>Reads a tube number as typed. Arabic-Indic digits are folded to western
    /// digits and spaces and dashes are skipped; null when the text is not a tube number
    /// at all.</summary>
    public static string? Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        // Each input character yields at most one digit, so the text's length is always enough
        // room.
        var digits = new char[text.Length];
        var n = 0;
        foreach (var raw in text.Trim())
        {
            if (raw is >= '0' and <= '9') digits[n++] = raw;
            else if (raw is >= '\u0660' and <= '\u0669') digits[n++] = (char)('0' + (raw - '\u0660'));
            else if (raw is >= '\u06F0' and <= '\u06F9') digits[n++] = (char)('0' + (raw - '\u06F0'));
            else if (raw is ' ' or '-') continue;
            else return null;
        }
        // Exactly eleven digits must remain once spaces and dashes are dropped.
        if (n != 11) return null;
        var candidate = new string(digits, 0, n);
        // A day that is not a day and a counter that is not a count make nothing the
        // counter can find.
        if (!DateOnly.TryParseExact(candidate[..6], "yyMMdd",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out _)) return null;
        // A count of zero is never handed out, because Format starts at 1.
        return candidate[6..] == "00000" ? null : candidate;
    }
}
