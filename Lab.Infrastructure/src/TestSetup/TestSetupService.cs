/*
 * Manages the versioned setup of catalog tests and the departments they belong to, over an EF Core
 * context on PostgreSQL. Each test's versions carry a Status of "draft", "approved" or "retired",
 * and only one draft per test is accepted. A draft starts as a copy of the approved version's
 * components and rules, is replaced wholesale on each save, and on approval takes the place of the
 * approved version, which is retired. Save and approve run inside the execution strategy with
 * their own transaction, validate with TestSetupCheck, and use the caller's row version through
 * DraftAsync. Every write adds an audit entry before SaveChangesAsync, so it commits with the
 * change.
 */
using System.Text.RegularExpressions;
using Lab.Application;
using Lab.Application.TestSetup;
using Lab.Domain;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace Lab.Infrastructure.TestSetup;

public sealed class TestSetupService(LabDbContext db, IClock clock)
{
    /// <summary>
    /// Copies of the primary constructor parameters; clock supplies every timestamp written for
    /// audits, approval and retirement.
    /// </summary>
    private LabDbContext db = db;
    private IClock clock = clock;

    // One row per catalog test, with the state of its live or draft version.
    public async Task<TestSetupRowDto[]> ListAsync(CancellationToken ct)
    {
        // One query summarises every non-retired version, counting components and normal and
        // critical rules in the database; tests are matched to these rows in memory below.
        var versions = await db.TestVersions.AsNoTracking()
            .Where(v => v.Status != "retired")
            .Select(v => new
            {
                v.TestId,
                v.VersionNo,
                v.Status,
                Components = v.Components.Count,
                Normal = v.Components.SelectMany(c => c.Rules).Count(r => r.Kind == "normal"),
                Critical = v.Components.SelectMany(c => c.Rules).Count(r => r.Kind == "critical"),
            })
            .ToListAsync(ct);
        // Code by department id; a test whose department id has no entry shows "?".
        var departments = await db.Departments.AsNoTracking()
            .ToDictionaryAsync(d => d.Id, d => d.Code, ct);
        // Archived tests are left out here, though GetAsync still returns them.
        var tests = await db.Tests.AsNoTracking()
            .Where(t => t.ArchivedAt == null)
            .OrderBy(t => t.SortOrder)
            .ThenBy(t => t.Code)
            .ToListAsync(ct);
        return [.. tests.Select(t =>
        {
            // Each test scans the whole version list, so the cost grows with tests times versions.
            var live = versions.FirstOrDefault(v => v.TestId == t.Id && v.Status == "approved");
            var draft = versions.FirstOrDefault(v => v.TestId == t.Id && v.Status == "draft");
            // Counts come from the approved version if there is one, else from the draft: a test
            // with approved v2 of 3 components and a draft v3 of 4 shows 3, with the draft flag
            // set.
            var shown = live ?? draft;
            return new TestSetupRowDto(t.Id, t.Code, t.Name,
                departments.GetValueOrDefault(t.DepartmentId, "?"),
                t.IsActive, live?.VersionNo, draft is not null,
                shown?.Components ?? 0, shown?.Normal ?? 0, shown?.Critical ?? 0);
        })];
    }

    public async Task<TestSetupDto> GetAsync(Guid testId, CancellationToken ct)
    {
        // Throws 404 when the id is unknown.
        var test = await db.Tests.AsNoTracking().SingleOrDefaultAsync(t => t.Id == testId, ct)
                   ?? throw new AuthException("test_not_found", 404);
        // SingleAsync throws if the test's department row does not exist.
        var department = await db.Departments.AsNoTracking()
            .Where(d => d.Id == test.DepartmentId).Select(d => d.Code).SingleAsync(ct);
        // Newest first, so the history in the result is descending by version number.
        var versions = await db.TestVersions.AsNoTracking().Where(v => v.TestId == testId)
            .OrderByDescending(v => v.VersionNo).ToListAsync(ct);
        // Creator and approver ids of all versions go into one user lookup; absent approvers are
        // dropped in NamesAsync.
        var names = await NamesAsync(versions.SelectMany(v => new[] { v.CreatedBy, v.ApprovedBy }), ct);
        var live = versions.FirstOrDefault(v => v.Status == "approved");
        var draft = versions.FirstOrDefault(v => v.Status == "draft");
        // The live and draft versions each load their components and rules in a separate query
        // through FullAsync.
        return new TestSetupDto(test.Id, test.Code, test.Name, department, test.IsActive,
            live is null ? null : await FullAsync(live, names, ct),
            draft is null ? null : await FullAsync(draft, names, ct),
            [.. versions.Select(v => new VersionSummaryDto(v.Id, v.VersionNo, v.Status,
                Name(names, v.ApprovedBy), v.ApprovedAt, v.RetiredAt))]);
    }

    public async Task<TestVersionDto> VersionAsync(Guid versionId, CancellationToken ct)
    {
        // Any status is accepted here, including retired versions.
        var version = await db.TestVersions.AsNoTracking().SingleOrDefaultAsync(v => v.Id == versionId, ct)
                      ?? throw new AuthException("setup_version_not_found", 404);
        var names = await NamesAsync([version.CreatedBy, version.ApprovedBy], ct);
        return await FullAsync(version, names, ct);
    }

    public async Task<TestSetupDto> CreateDraftAsync(Guid actor, Guid testId, CancellationToken ct)
    {
        var test = await db.Tests.AsNoTracking().SingleOrDefaultAsync(t => t.Id == testId, ct)
                   ?? throw new AuthException("test_not_found", 404);
        // Early check for a clear error; two concurrent callers can both pass it, which the catch
        // below handles.
        if (await db.TestVersions.AnyAsync(v => v.TestId == testId && v.Status == "draft", ct))
            throw new AuthException("setup_draft_exists", 409);
        // Components and rules are loaded with the approved version so the draft can copy them.
        var current = await db.TestVersions.AsNoTracking()
            .Include(v => v.Components).ThenInclude(c => c.Rules)
            .SingleOrDefaultAsync(v => v.TestId == testId && v.Status == "approved", ct);
        // Next number is one past the highest of all versions, retired ones included; with v1
        // retired and v2 approved the draft is v3, and a test with no versions gets 1.
        var next = (await db.TestVersions.AsNoTracking().Where(v => v.TestId == testId)
            .MaxAsync(v => (int?)v.VersionNo, ct) ?? 0) + 1;
        var draft = new TestVersion(Guid.NewGuid())
        {
            TestId = testId,
            VersionNo = next,
            Status = "draft",
            CreatedBy = actor,
            Method = current?.Method,
            Note = current?.Note,
        };
        // A draft over nothing still needs one empty analyte so it can be
        // saved and filled in. Its code is the part of the test's code after
        // the first hyphen.
        var parts = current is null
            ? [new ComponentDto(
                test.Code.Contains('-') ? test.Code[(test.Code.IndexOf('-') + 1)..] : test.Code,
                test.Name, null, "numeric", null, null, [], [])]
            : current.Components.OrderBy(c => c.SortOrder).Select(Copy).ToList();
        // Build gives each component the draft's id, so the version and its components insert
        // together in the one save below.
        db.TestVersions.Add(draft);
        foreach (var component in Build(draft.Id, parts)) db.TestComponents.Add(component);
        // from is null when the draft was started without an approved version.
        Audit.Add(db, clock.UtcNow, actor, "test_setup.draft_created", "Test", test.Code, null,
            new { version = next, from = current?.VersionNo });
        try
        {
            await db.SaveChangesAsync(ct);
        }
        // The unique index is the authority against two writers racing.
        catch (DbUpdateException e) when (e.InnerException is PostgresException { SqlState: PostgresErrorCodes.UniqueViolation })
        {
            throw new AuthException("setup_draft_exists", 409);
        }
        // Returns the refreshed setup so the caller sees the new draft.
        return await GetAsync(testId, ct);
    }

    public async Task<TestSetupDto> SaveDraftAsync(Guid actor, Guid versionId, SaveDraftRequest r,
        CancellationToken ct)
    {
        // Mapping and the draft-mode check happen before any database work, so invalid input is
        // refused without opening a transaction.
        var components = Build(versionId, r.Components ?? []);
        // Trimmed, blank becomes null, and over 150 characters throws text_too_long.
        var method = Text(r.Method, 150);
        var note = Text(r.Note, 500);
        var problems = TestSetupCheck.Check(components, approving: false);
        if (problems.Count > 0) throw new SetupInvalidException(problems);
        // The execution strategy requires the transaction to begin inside this delegate so a retry
        // can rerun it whole.
        var testId = await db.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
        {
            // A strategy retry repeats the whole body, so the rows tracked by
            // a previous attempt are dropped first.
            db.ChangeTracker.Clear();
            await using var transaction = await db.Database.BeginTransactionAsync(ct);
            // Loads the tracked draft and pins the row version the caller sent; a non-draft throws
            // 409.
            var version = await DraftAsync(versionId, r.Version, ct);
            version.Method = method;
            version.Note = note;
            // Forcing UpdatedAt modified makes SaveChanges issue an UPDATE, so the row-version
            // check runs even when method and note are unchanged.
            db.Entry(version).Property(v => v.UpdatedAt).IsModified = true;
            // Saved before the delete, so a stale version fails with a concurrency error before
            // any component is removed.
            await db.SaveChangesAsync(ct);
            // ExecuteDeleteAsync runs at once in the database, outside the change tracker, but
            // inside the open transaction.
            await db.TestComponents.Where(c => c.VersionId == versionId).ExecuteDeleteAsync(ct);
            foreach (var component in components) db.TestComponents.Add(component);
            var code = await db.Tests.Where(t => t.Id == version.TestId).Select(t => t.Code).SingleAsync(ct);
            Audit.Add(db, clock.UtcNow, actor, "test_setup.draft_saved", "Test", code, null,
                Summary(version.VersionNo, components));
            // New components and the audit entry go in one save; the commit makes the delete,
            // insert and audit one unit.
            await db.SaveChangesAsync(ct);
            await transaction.CommitAsync(ct);
            return version.TestId;
        });
        // Drops entities left tracked by the delegate before the fresh read.
        db.ChangeTracker.Clear();
        return await GetAsync(testId, ct);
    }

    public async Task<TestSetupDto> ApproveAsync(Guid actor, Guid versionId, ApproveRequest r,
        CancellationToken ct)
    {
        var testId = await db.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
        {
            // A strategy retry repeats the whole body, so the rows tracked by
            // a previous attempt are dropped first.
            db.ChangeTracker.Clear();
            await using var transaction = await db.Database.BeginTransactionAsync(ct);
            var version = await DraftAsync(versionId, r.Version, ct);
            // Components are read from the database, not from a request, so approval checks
            // exactly what was last saved.
            var components = await db.TestComponents.AsNoTracking()
                .Include(c => c.Rules).Where(c => c.VersionId == versionId)
                .OrderBy(c => c.SortOrder).ToListAsync(ct);
            // Rules are put in SortOrder because Include does not order them; the check and the
            // audit summary depend on that order.
            foreach (var component in components) component.Rules = [.. component.Rules.OrderBy(x => x.SortOrder)];
            // Validation in approval mode; any problem aborts before anything is changed.
            var problems = TestSetupCheck.Check(components, approving: true);
            if (problems.Count > 0) throw new SetupInvalidException(problems);
            var now = clock.UtcNow;
            // The version approved so far is retired before the new one takes its place.
            var live = await db.TestVersions
                .SingleOrDefaultAsync(v => v.TestId == version.TestId && v.Status == "approved", ct);
            // The retirement is written before the draft's status changes, so at no point in the
            // transaction does the test have two approved rows.
            if (live is not null)
            {
                live.Status = "retired";
                live.RetiredAt = now;
                await db.SaveChangesAsync(ct);
            }
            // The draft's row version, pinned in DraftAsync, is checked when this change is saved
            // below.
            version.Status = "approved";
            version.ApprovedBy = actor;
            version.ApprovedAt = now;
            var code = await db.Tests.Where(t => t.Id == version.TestId).Select(t => t.Code).SingleAsync(ct);
            Audit.Add(db, now, actor, "test_setup.approved", "Test", code, null, new
            {
                version = version.VersionNo,
                replaces = live?.VersionNo,
                // The catalog history is what answers which rules a past
                // result was judged against.
                content = Summary(version.VersionNo, components),
            });
            // Approval and audit entry are saved together, then committed with the retirement.
            await db.SaveChangesAsync(ct);
            await transaction.CommitAsync(ct);
            return version.TestId;
        });
        db.ChangeTracker.Clear();
        return await GetAsync(testId, ct);
    }

    // Throw the draft away entirely.
    public async Task<TestSetupDto> DiscardDraftAsync(Guid actor, Guid versionId,
        ApproveRequest r, CancellationToken ct)
    {
        // Same status and row-version checks as save and approve; the removal's DELETE is checked
        // against the pinned version.
        var version = await DraftAsync(versionId, r.Version, ct);
        var code = await db.Tests.Where(t => t.Id == version.TestId).Select(t => t.Code).SingleAsync(ct);
        // The removed draft's number becomes reusable, since the next number is taken from the
        // rows that remain.
        db.TestVersions.Remove(version);
        Audit.Add(db, clock.UtcNow, actor, "test_setup.draft_discarded", "Test", code, null,
            new { version = version.VersionNo });
        await db.SaveChangesAsync(ct);
        // The id is read from the already loaded entity, which stays valid after deletion.
        return await GetAsync(version.TestId, ct);
    }

    // ----- departments

    public async Task<Department> CreateDepartmentAsync(Guid actor,
        CreateDepartmentRequest r, CancellationToken ct)
    {
        // Trimmed and upper-cased; null becomes empty and fails the pattern. The pattern takes a
        // letter then 1 to 15 letters or digits, so " hem " becomes "HEM" and passes, while "1AB"
        // or "H" fail.
        var code = r.Code?.Trim().ToUpperInvariant() ?? "";
        if (!Regex.IsMatch(code, "^[A-Z][A-Z0-9]{1,15}$"))
            throw new AuthException("department_code_invalid", 400);
        // Each name is trimmed and capped at 120 characters; all three languages are required.
        var en = Text(r.NameEn, 120);
        var ku = Text(r.NameKu, 120);
        var ar = Text(r.NameAr, 120);
        if (en is null || ku is null || ar is null)
            throw new AuthException("department_name_required", 400);
        if (await db.Departments.AnyAsync(d => d.Code == code, ct))
            throw new AuthException("department_code_taken", 409);
        // New departments go ten past the highest sort order; the first one gets 10.
        var order = (await db.Departments
            .MaxAsync(d => (int?)d.SortOrder, ct) ?? 0) + 10;
        // Created departments never require specialist approval and start active.
        var department = new Department(Guid.NewGuid(), code,
            en, ku, ar, order, requiresSpecialistApproval: false, isActive: true);
        db.Departments.Add(department);
        Audit.Add(db, clock.UtcNow, actor, "department.created", "Department", code,
            null, new { en, ku, ar });
        try
        {
            await db.SaveChangesAsync(ct);
        }
        // The unique constraint is the authority here; the check above only
        // reads well, and two writers can both pass it.
        catch (DbUpdateException e) when (e.InnerException is PostgresException { SqlState: PostgresErrorCodes.UniqueViolation })
        {
            throw new AuthException("department_code_taken", 409);
        }
        return department;
    }

    public async Task<Department> RenameDepartmentAsync(Guid actor, Guid id,
        RenameDepartmentRequest r, CancellationToken ct)
    {
        var en = Text(r.NameEn, 120);
        var ku = Text(r.NameKu, 120);
        var ar = Text(r.NameAr, 120);
        if (en is null || ku is null || ar is null)
            throw new AuthException("department_name_required", 400);
        var department = await db.Departments.SingleOrDefaultAsync(d => d.Id == id, ct)
                         ?? throw new AuthException("department_not_found", 404);
        // Old names are kept for the audit entry before Rename overwrites them.
        var before = new { en = department.NameEn, ku = department.NameKu, ar = department.NameAr };
        department.Rename(en, ku, ar);
        Audit.Add(db, clock.UtcNow, actor, "department.renamed", "Department",
            department.Code, null, new { before, en, ku, ar });
        await db.SaveChangesAsync(ct);
        return department;
    }

    public async Task DeleteDepartmentAsync(Guid actor, Guid id, CancellationToken ct)
    {
        var department = await db.Departments.SingleOrDefaultAsync(d => d.Id == id, ct)
            ?? throw new AuthException("department_not_found", 404);
        // Departments that need specialist approval are never deleted, whatever refers to them.
        if (department.RequiresSpecialistApproval)
            throw new AuthException("department_in_use", 409);
        // Six separate counts are summed; a single reference in any of these tables blocks
        // deletion.
        var attached =
            await db.Tests.CountAsync(t => t.DepartmentId == id, ct) +
            await db.UserDepartments.CountAsync(d => d.DepartmentId == id, ct) +
            await db.Instruments.CountAsync(s => s.DepartmentId == id, ct) +
            await db.OrderItems.CountAsync(p => p.DepartmentId == id, ct) +
            await db.QcControls.CountAsync(s => s.DepartmentId == id, ct) +
            await db.Results.CountAsync(r => r.DepartmentId == id, ct);
        if (attached > 0) throw new AuthException("department_in_use", 409);
        db.Departments.Remove(department);
        Audit.Add(db, clock.UtcNow, actor, "department.deleted", "Department",
            department.Code, null, new { department.NameEn });
        await db.SaveChangesAsync(ct);
    }

    // ----- helpers

    private async Task<TestVersion> DraftAsync(Guid versionId, uint expected, CancellationToken ct)
    {
        // Loaded tracked, since callers change or remove it.
        var version = await db.TestVersions.SingleOrDefaultAsync(v => v.Id == versionId, ct)
                      ?? throw new AuthException("setup_version_not_found", 404);
        if (version.Status != "draft") throw new AuthException("setup_not_draft", 409);
        // Optimistic concurrency against the version the caller last saw.
        db.Entry(version).Property(v => v.Version).OriginalValue = expected;
        return version;
    }

    /// <summary>
    /// Mapping from request parts to entities is left to TestSetupMapping.
    /// </summary>
    private static List<TestComponent> Build(Guid versionId, IReadOnlyList<ComponentDto> parts) =>
        TestSetupMapping.Build(versionId, parts);

    /// <summary>
    /// Turns a stored component into its request shape, with rules in SortOrder; drafts are created
    /// from this same shape.
    /// </summary>
    private static ComponentDto Copy(TestComponent c) => new(c.Code, c.Name, c.Section, c.ResultType, c.Unit,
        c.Decimals, [.. c.ChoiceList],
        [.. c.Rules.OrderBy(r => r.SortOrder).Select(r => new RuleDto(r.Kind, r.Sex,
            r.AgeFrom, r.AgeFromUnit, r.AgeTo, r.AgeToUnit, r.Low, r.High, r.Text))]);

    /// <summary>
    /// Loads one version's components and rules without tracking; Copy orders the rules.
    /// </summary>
    private async Task<TestVersionDto> FullAsync(TestVersion v,
        Dictionary<Guid, string> names, CancellationToken ct)
    {
        var components = await db.TestComponents.AsNoTracking()
            .Include(c => c.Rules).Where(c => c.VersionId == v.Id)
            .OrderBy(c => c.SortOrder).ToListAsync(ct);
        return new TestVersionDto(v.Id, v.TestId, v.VersionNo, v.Status, v.Method, v.Note,
            Name(names, v.CreatedBy), v.CreatedAt, Name(names, v.ApprovedBy), v.ApprovedAt, v.RetiredAt,
            [.. components.Select(Copy)], v.Version);
    }

    private async Task<Dictionary<Guid, string>> NamesAsync(IEnumerable<Guid?> ids, CancellationToken ct)
    {
        // Null ids are dropped and duplicates merged before the single user query.
        var wanted = ids.OfType<Guid>().Distinct().ToList();
        return await db.Users.AsNoTracking().Where(u => wanted.Contains(u.Id))
            .ToDictionaryAsync(u => u.Id, u => u.DisplayName, ct);
    }

    /// <summary>
    /// Null ids and ids without a user both give null.
    /// </summary>
    private static string? Name(Dictionary<Guid, string> names, Guid? id) =>
        id is { } known ? names.GetValueOrDefault(known) : null;

    // Enough structure to show what a version contained, without hauling the
    // whole catalog into the audit table.
    private static object Summary(int version, IReadOnlyList<TestComponent> components) => new
    {
        version,
        parts = components.Select(c => new
        {
            c.Code,
            c.ResultType,
            c.Unit,
            rules = c.Rules.Select(r => $"{r.Kind} {r.Sex} {r.AgeFrom}{r.AgeFromUnit}-{(r.AgeTo is null ? "" : r.AgeTo + r.AgeToUnit)} " +
                $"{TestSetupCheck.Describe(r.Low)}..{TestSetupCheck.Describe(r.High)} {r.Text}".Trim()).ToArray(),
        }).ToArray(),
    };

    /// <summary>
    /// Whitespace-only or null input becomes null; anything else is trimmed.
    /// </summary>
    private static string? Blank(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private static string? Text(string? value, int max)
    {
        var v = Blank(value);
        // Length is checked after trimming, so padding does not count; a null value passes.
        return v?.Length > max ? throw new AuthException("text_too_long", 400) : v;
    }
}
