/*
 * Reads and edits the lab catalog of tests and panels through the EF Core context. GetAsync loads
 * departments and the non-archived tests and panels without tracking, then shapes them into DTOs.
 * The two save methods validate and normalise input, load or create the entity, check that its
 * code is unique, stage an audit entry and write everything in one SaveChangesAsync call. Code and
 * Text normalise input, and bad data ends in an AuthException carrying an HTTP-style status.
 */
using Lab.Application;
using Lab.Application.Orders;
using Lab.Domain;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Orders;

// Каталог лабораторних послуг — аналізи та панелі, — з якого касир збирає наряд.
// Заархівоване лишається за нарядами, що вже посилаються на нього, але зі списку зникає.
public sealed partial class CatalogService
{
    private readonly LabDbContext _db;
    private readonly IClock _clock;

    public CatalogService(LabDbContext db, IClock clock) => (_db, _clock) = (db, clock);

    public async Task<CatalogDto> GetAsync(CancellationToken ct)
    {
        // Departments are not filtered, so a test in an archived or inactive department still
        // resolves its department code below.
        var departments = await _db.Departments.AsNoTracking().ToDictionaryAsync(d => d.Id, ct);
        var tests = await _db.Tests.AsNoTracking().Where(t => t.ArchivedAt == null).OrderBy(t => t.SortOrder).ThenBy(t => t.Code).ToListAsync(ct);
        var panels = await _db.Panels.AsNoTracking().Where(p => p.ArchivedAt == null)
            .Include(p => p.Items).OrderBy(p => p.SortOrder).ThenBy(p => p.Code).ToListAsync(ct);

        // Склад панелі віддається в порядку аналізів у каталозі.
        var order = tests.Select((t, i) => (t.Id, i)).ToDictionary(x => x.Id, x => x.i);

        // GetValueOrDefault gives 0 to a member test missing from the list, such as an archived
        // one, so it sorts with the first catalog test.
        return new CatalogDto(
            tests.Select(t => ToDto(t, departments[t.DepartmentId])).ToArray(),
            panels.Select(p => new PanelDto(p.Id, p.Code, p.Name, p.IsActive,
                p.Items.Select(i => i.TestId).OrderBy(id => order.GetValueOrDefault(id)).ToArray(), p.Version)).ToArray());
    }

    public async Task<TestDto> SaveTestAsync(Guid actor, Guid? id, SaveTestRequest r, CancellationToken ct)
    {
        // Text returns null for blank input and throws text_too_long past the limit, so the length
        // check below only sees trimmed text.
        var code = Code(r.Code) ?? throw new AuthException("test_code_invalid", 400);
        var name = Text(r.Name, 150);
        if (name is null || name.Length < 2) throw new AuthException("test_name_required", 400);
        if (!Price.IsValid(r.Price)) throw new AuthException("price_invalid", 400);

        var department = await _db.Departments.SingleOrDefaultAsync(d => d.Id == r.DepartmentId, ct)
            ?? throw new AuthException("unknown_department", 400);
        // Blank specimen becomes null and is stored as null at the assignment below.
        var specimen = Text(r.SpecimenType, 80);

        TestDefinition? test = null;
        if (id is { } existing)
        {
            test = await _db.Tests.SingleOrDefaultAsync(t => t.Id == existing, ct) ?? throw new AuthException("test_not_found", 404);
            // EF Core's original Version is replaced with the request's, so the save works against
            // the version the caller last read.
            _db.Entry(test).Property(t => t.Version).OriginalValue = r.Version;
        }

        // For a new test the comparison uses Guid.Empty, so any row with this code counts as a
        // conflict.
        if (await _db.Tests.AnyAsync(t => t.Code == code && t.Id != (test == null ? Guid.Empty : test.Id), ct))
            throw new AuthException("test_code_taken", 409);

        // Captured before the fields are overwritten, so the audit entry holds old and new values
        // side by side.
        var before = test is null ? null : new { test.Code, test.Name, test.Price, test.IsActive };
        if (test is null)
        {
            // Останнім за порядком, щоб новий аналіз потрапляв у кінець таблиці.
            var last = await _db.Tests.MaxAsync(t => (int?)t.SortOrder, ct) ?? 0;
            // With a maximum SortOrder of 40 the new test gets 50; on an empty table it gets 10.
            test = _db.Tests.Add(new TestDefinition { SortOrder = last + 10 }).Entity;
        }

        test.Code = code;
        test.Name = name;
        test.DepartmentId = department.Id;
        test.SpecimenType = specimen!;
        test.Price = r.Price;
        test.IsActive = r.IsActive;

        // The audit row is staged on the same context and saved together with the test.
        Audit.Add(_db, _clock.UtcNow, actor, before is null ? "catalog.test_created" : "catalog.test_updated", entity: "Test", entityId: code, changes: new
        {
            before,
            after = new { code, name, price = r.Price, active = r.IsActive }
        });
        await _db.SaveChangesAsync(ct);
        return ToDto(test, department);
    }

    public async Task<PanelDto> SavePanelAsync(Guid actor, Guid? id, SavePanelRequest r, CancellationToken ct)
    {
        var code = Code(r.Code) ?? throw new AuthException("panel_code_invalid", 400);
        var name = Text(r.Name, 150);
        if (name is null || name.Length < 2) throw new AuthException("panel_name_required", 400);
        // The count check runs on distinct ids: [a, a, b] needs exactly two matching tests.
        // Archived tests are not excluded here.
        if (r.TestIds.Length == 0) throw new AuthException("panel_empty", 400);

        var testIds = r.TestIds.Distinct().ToArray();
        if (await _db.Tests.CountAsync(t => testIds.Contains(t.Id), ct) != testIds.Length) throw new AuthException("unknown_test", 400);

        TestPanel panel;
        var existing = id;
        if (existing is { } panelId)
        {
            panel = await _db.Panels.Include(p => p.Items)
                .SingleOrDefaultAsync(p => p.Id == panelId, ct) ?? throw new AuthException("panel_not_found", 404);
            _db.Entry(panel).Property(p => p.Version).OriginalValue = r.Version;

            // Only the difference is applied: rows for dropped tests are deleted, rows for kept
            // tests stay, and new tests get new rows.
            _db.CatalogTestPanelItems.RemoveRange(panel.Items.Where(i => !testIds.Contains(i.TestId)));
            foreach (var test in testIds.Where(t => panel.Items.All(i => i.TestId != t)))
                panel.Items.Add(new TestPanelItem { TestId = test });
        }
        else
        {
            panel = _db.Panels.Add(new TestPanel()).Entity;
            foreach (var test in testIds) panel.Items.Add(new TestPanelItem { TestId = test });
        }

        // Uses the requested id, or Guid.Empty for a new panel, so a new panel conflicts with
        // every existing code.
        if (await _db.Panels.AnyAsync(p => p.Code == code && p.Id != (existing ?? Guid.Empty), ct))
            throw new AuthException("panel_code_taken", 409);

        panel.Code = code;
        panel.Name = name;
        panel.IsActive = r.IsActive;
        // A SortOrder of 0 counts as unset, so both new panels and existing ones still at 0 are
        // placed after the current maximum.
        if (panel.SortOrder == 0) panel.SortOrder = (await _db.Panels.MaxAsync(p => (int?)p.SortOrder, ct) ?? 0) + 10;

        // Only the number of distinct tests is audited, not their ids.
        Audit.Add(_db, _clock.UtcNow, actor, existing is null ? "catalog.panel_created" : "catalog.panel_updated", entity: "Panel", entityId: code,
            changes: new { panel.Code, panel.Name, panel.IsActive, testIds.Length });
        await _db.SaveChangesAsync(ct);

        // Items are returned in the order of the deduplicated request.
        return new PanelDto(panel.Id, panel.Code, panel.Name, panel.IsActive,
            panel.Items.Select(i => i.TestId).OrderBy(id => Array.IndexOf(testIds, id)).ToArray(), panel.Version);
    }

    private static TestDto ToDto(TestDefinition t, Department d) => new(t.Id, t.Code, t.Name, t.DepartmentId, d.Code, d.IsActive,
        t.SpecimenType, t.Price, t.IsActive, t.SortOrder, t.Version);

    // Код приводиться до верхнього регістру, а сувора форма закриває від введення сміття.
    private static string? Code(string? value)
    {
        var code = value?.Trim().ToUpperInvariant();
        return code is null || !CodePattern().IsMatch(code) ? null : code;
    }

    /// <summary>
    /// Input is trimmed before the length check: 151 characters against a limit of 150 throws.
    /// </summary>
    private static string? Text(string? value, int max) => string.IsNullOrWhiteSpace(value) ? null : value.Trim() is { Length: var len } v && len <= max ? v : throw new AuthException("text_too_long", 400);

    /// <summary>
    /// Accepts 2 to 30 characters, starting with a letter or digit. For example " cbc-1" becomes
    /// "CBC-1", while "A" is rejected.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex("^[A-Z0-9][A-Z0-9-]{1,29}$")]
    private static partial System.Text.RegularExpressions.Regex CodePattern();
}
