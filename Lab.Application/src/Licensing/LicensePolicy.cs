namespace Lab.Application.Licensing;

public static class LicensePolicy
{
    /// <summary>An unlicensed laboratory runs this many days from the first administrator's setup.</summary>
    private const int TrialDays = 30;

    /// <summary>
    /// A licence decides alone: without an end it never expires, with one it expires the day after.
    /// Without a licence the trial runs from start (today before setup) to start + TrialDays.
    /// </summary>
    public static LicenseStatusDto Evaluate(string machine, LicenseKey? license, DateOnly today, DateOnly? start)
    {
        if (license is not null)
            return license.Until is { } until
                ? new(until < today ? "expired" : "licensed", machine, license.Customer, until, Left(until, today))
                : new("licensed", machine, license.Customer, null, 0);
        var end = (start ?? today).AddDays(TrialDays);
        return new(end < today ? "expired" : "trial", machine, null, end, Left(end, today));
    }

    private static int Left(DateOnly until, DateOnly today) => Math.Max(0, until.DayNumber - today.DayNumber);
}
