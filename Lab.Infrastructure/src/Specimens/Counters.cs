using Lab.Domain;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Specimens;

/// <summary>Day counters handed out inside the caller's transaction.</summary>
internal static class Counters
{
    /// <summary>
    /// The next tube number of the lab day: the upsert creates the day's row at 1 or increments it,
    /// and keeps it locked until commit, so concurrent collections get distinct numbers.
    /// </summary>
    public static async Task<string> NextSpecimenNoAsync(LabDbContext db, DateTimeOffset now, CancellationToken ct)
    {
        var day = LabCalendar.Day(now);
        var sequence = await db.Database.SqlQuery<int>(
                $"INSERT INTO specimen_day_counters (\"Day\", \"Last\") VALUES ({day}, 1) ON CONFLICT (\"Day\") DO UPDATE SET \"Last\" = specimen_day_counters.\"Last\" + 1 RETURNING \"Last\" AS \"Value\"")
            .ToListAsync(ct);
        return SpecimenNumber.Format(day, sequence.Single());
    }
}
