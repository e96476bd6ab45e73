using Lab.Domain;

namespace Lab.Infrastructure.Backup;

/// <summary>
/// When the automatic copy is due. A copy is taken once a day, at a set time
/// of day on the lab's calendar. If a copy fails, it is tried again a few times.
/// </summary>
public static class BackupSchedule
{
    public const int MaxRetries = 3;
    public static readonly TimeSpan RetryAfter = TimeSpan.FromMinutes(30);

    /// <summary>The last time the set time of day has come round, at or before now.</summary>
    public static DateTimeOffset LastSlot(DateTimeOffset now, TimeOnly at)
    {
        var slot = LabCalendar.Start(LabCalendar.Day(now)) + at.ToTimeSpan();
        return slot > now ? slot.AddDays(-1) : slot;
    }

    public static DateTimeOffset NextSlot(DateTimeOffset now, TimeOnly at) =>
        LastSlot(now, at).AddDays(1);

    /// <summary>
    /// Whether to make a copy now. <paramref name="configuredAt"/> is when the
    /// copy and its time were set, so switching it on takes no copy for a time
    /// before then. A failed copy is tried again while fewer than
    /// <see cref="MaxRetries"/> have failed, <see cref="RetryAfter"/> apart.
    /// </summary>
    public static bool Due(DateTimeOffset now, TimeOnly at, DateTimeOffset configuredAt,
        DateTimeOffset? lastOk, DateTimeOffset? lastTry, int failedSinceSlot)
    {
        var slot = LastSlot(now, at);
        // A null lastOk compares false, so the copy is still due.
        if (slot < configuredAt || lastOk >= slot) return false;
        if (lastTry is null || lastTry < slot) return true;
        // With a 02:00 slot and failures at 02:00, 02:30 and 03:00, nothing more is tried until
        // the next slot. failedSinceSlot is ignored on a slot's first try.
        return failedSinceSlot < MaxRetries && now - lastTry >= RetryAfter;
    }
}
