/*
 * Maps instants to laboratory days on Baghdad time. It also builds order numbers of the form
 * yyMMdd-count and normalises typed variants of them.
 */
using System.Globalization;

namespace Lab.Domain;

/// <summary>
/// ڕۆژەکە بە کاتی هەرێمی عێراق وەردەگرین نەک UTC.
/// </summary>
public static class LabCalendar
{
    /// <summary>
    /// Resolved once, when the class is first used. If the system has no Baghdad zone data, it
    /// falls back to a fixed UTC+3 zone.
    /// </summary>
    private static readonly TimeZoneInfo Baghdad = Find();
    /// <summary>
    /// For example, 2024-05-01T22:30Z is 01:30 local time, so the day is 2024-05-02.
    /// </summary>
    public static DateOnly Day(DateTimeOffset at) =>
        DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(at, Baghdad).DateTime);
    public static DateTime Local(DateTimeOffset at) =>
        TimeZoneInfo.ConvertTime(at, Baghdad).DateTime;
    public static DateTimeOffset Start(DateOnly day)
    {
        // Local midnight of the day, returned in UTC: at offset +3, 2024-05-02 gives
        // 2024-05-01T21:00Z.
        var local = day.ToDateTime(TimeOnly.MinValue);
        return new DateTimeOffset(local, Baghdad.GetUtcOffset(local)).ToUniversalTime();
    }

    private static TimeZoneInfo Find()
    {
        try { return TimeZoneInfo.FindSystemTimeZoneById("Asia/Baghdad"); }
        catch (Exception e) when (e is TimeZoneNotFoundException or InvalidTimeZoneException)
        {
            return TimeZoneInfo.CreateCustomTimeZone("Asia/Baghdad",
                TimeSpan.FromHours(3), "Baghdad", "Baghdad");
        }
    }
}

public static class OrderNumber
{
    public static string Format(DateOnly day, int count) =>
        day.ToString("yyMMdd", CultureInfo.InvariantCulture) + "-" +
        count.ToString("0000", CultureInfo.InvariantCulture);

    /// <summary>
    /// هەردوو شێوەی 230723-1624 و 2307231624 وەردەگرێت.
    /// </summary>
    public static string? Parse(string query)
    {
        var q = query.Trim();
        int dash = q.IndexOf('-');
        string date; string n;
        // With a dash, the dash must sit right after the six date digits. Without one, a 10 to 12
        // character string splits into six date digits and a 4 to 6 digit count.
        if (dash == 6) { date = q[..6]; n = q[7..]; }
        else if (dash < 0 && q.Length is >= 10 and <= 12)
        { date = q[..6]; n = q[6..]; }
        else return null;
        if (date.Length != 6 || !date.All(char.IsAsciiDigit) || n.Length is > 6 or 0 || !n.All(char.IsAsciiDigit))
            return null;
        if (!DateOnly.TryParseExact(date, "yyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
            return null;
        var count = int.Parse(n, CultureInfo.InvariantCulture);
        // Zero is rejected and the count is re-padded, so 230723-7 gives 230723-0007; an
        // impossible date such as 230231 already returned null.
        return count == 0 ? null : Format(day, count);
    }
}
