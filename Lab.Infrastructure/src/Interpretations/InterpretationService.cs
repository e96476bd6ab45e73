using Lab.Application;
using Lab.Application.Interpretations;
using Lab.Domain;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Interpretations;

/// <summary>
/// The finding catalogue. Editing is <c>tests.setup</c> work — clinical wording, same
/// bar as the tests themselves; reading is what letting a technologist write a result
/// at all already grants, because a non-native speaker cannot write the comment the
/// machine asked for without it. Filtering to one analysis is left to the caller: the
/// rows are stored once and offered for as many analyses as carry the flag, which is
/// what saves a hundred copies of "normal range is up to 20".
/// </summary>
public sealed class InterpretationService(LabDbContext db, IClock clock)
{
    private static readonly string[] Readers =
        ["tests.setup", "results.enter", "results.review", "results.release", "results.amend"];

    public async Task<InterpretationDto[]> ListAsync(CurrentUser user, Guid? testId, bool all, CancellationToken ct)
    {
        // Holding any one of the reader permissions is enough to list the catalogue.
        if (!Readers.Any(user.Can)) throw new AuthException("interpretation_not_allowed", 403);

        var query = db.Interpretations.AsNoTracking();
        // Inactive entries are listed only when the caller asks for all of them and also holds
        // tests.setup. Every other reader sees active entries only.
        if (!all || !user.Can("tests.setup")) query = query.Where(i => i.Active);

        var rows = await query.OrderBy(i => i.Name).ToListAsync(ct);
        // An entry with no analyses is offered for every analysis. This filter runs in memory,
        // after the rows are loaded.
        if (testId is { } test) rows = [.. rows.Where(i => i.TestIds.Count == 0 || i.TestIds.Contains(test))];

        var codes = await db.Tests.AsNoTracking().ToDictionaryAsync(t => t.Id, t => t.Code, ct);
        return [.. rows.Select(i => ToDto(i, codes))];
    }

    public async Task<InterpretationDto> SaveAsync(CurrentUser user, SaveInterpretationRequest r, CancellationToken ct)
    {
        var name = (r.Name ?? "").Trim();
        if (name.Length == 0) throw new AuthException("interpretation_name_required", 400);

        string ku = Clean(r.TextKu), ar = Clean(r.TextAr), en = Clean(r.TextEn);
        // A catalogue entry that says nothing is a mistake to refuse, not a blank to
        // store: the form on the bench is this comment, and a blank in it shows as a
        // gap in the printed report.
        if (ku.Length + ar.Length + en.Length == 0) throw new AuthException("interpretation_text_required", 400);
        // The limits are checked after cleaning: 200 characters for the name and 4000 for each
        // language's text.
        if (name.Length > 200 || new[] { ku, ar, en }.Any(t => t.Length > 4000)) throw new AuthException("interpretation_too_long", 400);

        var tests = (r.TestIds ?? Array.Empty<Guid>()).Distinct().ToList();
        // Duplicates were removed first, so a request listing the same analysis twice still
        // matches the count. Any id the database lacks makes the counts differ.
        if (tests.Count > 0 && await db.Tests.CountAsync(t => tests.Contains(t.Id), ct) != tests.Count)
            throw new AuthException("interpretation_unknown_test", 400);

        var now = clock.UtcNow;
        Interpretation entry;
        if (r.Id is { } id)
        {
            var found = await db.Interpretations.SingleOrDefaultAsync(i => i.Id == id, ct)
                        ?? throw new AuthException("interpretation_not_found", 404);
            // The client's version becomes the expected one. If someone saved in between,
            // SaveChangesAsync raises a concurrency exception, which is reported as 409.
            db.Entry(found).Property(x => x.Version).OriginalValue = r.Version;
            entry = found;
        }
        else
        {
            entry = new Interpretation { CreatedBy = user.Id, CreatedAt = now };
            db.Interpretations.Add(entry);
        }

        // This is captured before the fields are overwritten. It is null for a new entry.
        var before = r.Id is null ? null : new { entry.Name, entry.Active, tests = entry.TestIds.Count };

        entry.Name = name;
        entry.TextKu = ku;
        entry.TextAr = ar;
        entry.TextEn = en;
        entry.TestIds = tests;
        entry.Active = r.Active;
        entry.UpdatedBy = user.Id;
        entry.UpdatedAt = now;

        Audit.Add(db, now, user.Id, r.Id is null ? "interpretation.created" : "interpretation.changed",
            nameof(Interpretation), name, null,
            new { before, name, active = r.Active, tests = tests.Count });

        try
        {
            await db.SaveChangesAsync(ct);
        }
        catch (DbUpdateConcurrencyException)
        {
            throw new AuthException("changed_by_someone_else", 409);
        }

        var codes = await db.Tests.AsNoTracking().ToDictionaryAsync(t => t.Id, t => t.Code, ct);
        return ToDto(entry, codes);
    }

    /// <summary>
    /// Line endings are normalised to "\n", so the length limits count a line break as one
    /// character.
    /// </summary>
    private static string Clean(string? text) =>
        (text ?? "").Trim().ReplaceLineEndings("\n");

    private static InterpretationDto ToDto(Interpretation i, IReadOnlyDictionary<Guid, string> codes) =>
        new(i.Id, i.Name, i.TextKu, i.TextAr, i.TextEn, i.TestIds.ToArray(),
            [.. i.TestIds.Select(t => codes.GetValueOrDefault(t, "?")).Order(StringComparer.Ordinal)],
            i.Active, i.UpdatedAt, i.Version);
}
