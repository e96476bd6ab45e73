/*
 * Gathers what a lab report prints for an order and what the report screens list about orders,
 * scopes and templates. LinesAsync pairs each live ordered test with its released result version
 * and a state. BuildAsync narrows those lines to one scope, either the whole order or one
 * department, batch-loads the lookups they need and assembles a ReportDocument with counts.
 * OrderAsync reuses the same lines to summarize every scope and to compare the latest issued
 * version with what would print now. OrdersAsync searches active orders, and TemplatesAsync lists
 * each scope's newest template or its defaults.
 */
using Lab.Application.Reports;
using Lab.Domain;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Reports;

public sealed partial class ReportService
{
    /// <summary>One ordered test and the version a report shows of it: the released one, or none.</summary>
    private sealed record Line(OrderItem Item, ResultVersion? Released, string State);

    /// <summary>
    /// The order's live tests: released, pending (values entered, not released) or unreleased
    /// (nothing entered yet).
    /// </summary>
    private async Task<List<Line>> LinesAsync(Guid orderId, CancellationToken ct)
    {
        // Only items still in status "ordered" count. Sorting by test code fixes the order tests
        // appear in within each department section.
        var items = await db.OrderItems.AsNoTracking().Where(i => i.OrderId == orderId && i.Status == "ordered")
            .OrderBy(i => i.TestCode).ToListAsync(ct);
        // Keyed by order item, so ToDictionaryAsync throws if two results share one item. Versions
        // and their values are loaded eagerly because Test later reads the values.
        var results = await db.Results.AsNoTracking().Include(r => r.Versions).ThenInclude(v => v.Values)
            .Where(r => r.OrderId == orderId).ToDictionaryAsync(r => r.OrderItemId, ct);
        return items.Select(i =>
        {
            // SingleOrDefault throws if a result has more than one version with status "released",
            // so at most one released version per result is expected.
            var released = results.GetValueOrDefault(i.Id)?.Versions.SingleOrDefault(v => v.Status == "released");
            // A released version decides first. Otherwise any result row, even one never released,
            // makes the test pending, and no result row at all makes it unreleased.
            return new Line(i, released, released is not null ? ReportTestState.Released
                : results.ContainsKey(i.Id) ? ReportTestState.Pending : ReportTestState.Unreleased);
        }).ToList();
    }

    /// <summary>What is printed of one test, the same on every build until its results change.</summary>
    private static IEnumerable<string> TestVersionKeys(IEnumerable<Line> lines) => lines
        .Select(l => $"{l.Item.TestCode}:{l.Released?.VersionNo}").Order(StringComparer.Ordinal);

    /// <summary>
    /// The document for one scope of an order, the template it takes and the counts it carries.
    /// Only released values are printed; a final report needs at least one.
    /// </summary>
    private async Task<(ReportDocument? Doc, ReportTemplate? Template, int Released, int Pending, bool Amended)>
        BuildAsync(CurrentUser user, Guid orderId, Guid? departmentId, string kind, CancellationToken ct)
    {
        // A missing order is a 404.
        var order = await db.Orders.AsNoTracking().SingleOrDefaultAsync(o => o.Id == orderId, ct)
                    ?? throw new AuthException(ReportErrors.OrderNotFound, 404);
        // An order that exists but is not active is a 409.
        if (order.Status != "active") throw new AuthException(ReportErrors.OrderCancelled, 409);
        // With no department id every line is kept; otherwise only that department's tests are.
        var lines = (await LinesAsync(orderId, ct))
            .Where(l => departmentId == null || l.Item.DepartmentId == departmentId).ToList();
        // An empty scope, such as a department with no tests on this order, is reported as not in
        // the order.
        if (lines.Count == 0) throw new AuthException(ReportErrors.NotInOrder, 404);
        var released = lines.Count(l => l.Released is not null);
        // Only a final report needs a released test. Other kinds can build with none and then
        // carry only placeholders.
        if (kind == ReportKind.Final && released == 0) throw new AuthException(ReportErrors.NothingReleased, 409);

        // The template may be null; every use below falls back to a default.
        var template = await CurrentTemplateAsync(departmentId, ct);
        // With no settings row, a new LaboratorySettings supplies its own defaults.
        var settings = await db.LaboratorySettings.AsNoTracking().SingleOrDefaultAsync(s => s.Id == LaboratorySettings.SingletonId, ct)
            ?? new LaboratorySettings();
        // The template's language wins over the laboratory default, and it also picks the
        // interpretation text and section names.
        var language = template?.Language ?? settings.DefaultLanguage;
        // SingleAsync throws if the order's patient row is absent.
        var patient = await db.Patients.AsNoTracking().SingleAsync(p => p.Id == order.PatientId, ct);
        var doctor = order.DoctorId is { } doctorId
            ? await db.ReferringDoctors.AsNoTracking().Where(d => d.Id == doctorId).Select(d => d.Name).SingleOrDefaultAsync(ct)
            : null;
        // Sections follow department SortOrder, not the test-code order of the lines.
        var departmentIds = lines.Select(l => l.Item.DepartmentId).Distinct().ToArray();
        var departments = await db.Departments.AsNoTracking().Where(d => departmentIds.Contains(d.Id))
            .OrderBy(d => d.SortOrder).ToListAsync(ct);

        // Only released versions are shown. All the lookups below are keyed from these, so
        // unreleased tests need none of them.
        var shown = lines.Where(l => l.Released is not null).Select(l => l.Released!).ToList();
        var setupIds = shown.Select(v => v.TestVersionId).Distinct().ToArray();
        var methods = await db.TestVersions.AsNoTracking().Where(v => setupIds.Contains(v.Id))
            .ToDictionaryAsync(v => v.Id, v => v.Method, ct);
        var decimals = await db.TestComponents.AsNoTracking().Where(c => setupIds.Contains(c.VersionId))
            .ToDictionaryAsync(c => c.Id, c => c.Decimals, ct);
        var specimenIds = shown.Select(v => v.SpecimenId).Distinct().ToArray();
        var specimens = await db.Specimens.AsNoTracking().Where(s => specimenIds.Contains(s.Id))
            .ToDictionaryAsync(s => s.Id, ct);
        // OfType<Guid> drops versions with no releaser recorded.
        var releaserIds = shown.Select(v => v.ReleasedBy).OfType<Guid>().Distinct().ToArray();
        var names = await db.Users.AsNoTracking().Where(u => releaserIds.Contains(u.Id))
            .ToDictionaryAsync(u => u.Id, u => u.DisplayName, ct);

        // An unreleased test becomes a placeholder with no version, an empty method and no rows. A
        // released one counts as amended when its version number is above 1; for example, version
        // 2 is amended and version 1 is not. Its rows keep only values that have one, in
        // SortOrder. The specimen indexer throws if the specimen was not found.
        ReportTest Test(Line l)
        {
            if (l.Released is not { } v)
                return new ReportTest(l.Item.TestCode, l.Item.TestName, l.State, null, false, null, null, null, "", null!, []);
            var s = specimens[v.SpecimenId];
            return new ReportTest(l.Item.TestCode, l.Item.TestName, l.State, v.VersionNo, v.VersionNo > 1,
                v.AmendReason, v.ReleasedBy is { } by ? names.GetValueOrDefault(by) : null, v.ReleasedAt,
                methods.GetValueOrDefault(v.TestVersionId) ?? "",
                new ReportSpecimen(s.SpecimenNo, s.SpecimenType, s.CollectedAt, s.ReceivedAt, s.Condition),
                v.Values.Where(x => x.HasValue).OrderBy(x => x.SortOrder).Select(x => new ReportRow(x.Name, x.Section,
                    ValueText(x, decimals.GetValueOrDefault(x.ComponentId)), x.Unit,
                    ResultValues.RangeText(x.NormalLow, x.NormalHigh, x.NormalText), x.Flag)).ToArray(),
                InterpretationIn(v, language));
        }

        // Each section takes its department's lines in their test-code order, and unreleased tests
        // are included as placeholders.
        var sections = departments.Select(d => new ReportSection(d.Code, d.Name(language),
            lines.Where(l => l.Item.DepartmentId == d.Id).Select(Test).ToArray())).ToArray();
        // A non-blank template title wins. Otherwise the whole-order scope gets the "Combined"
        // text, and a department scope gets the report text plus that department's name.
        // departments[0] is the only department here because the lines were filtered to it.
        var title = string.IsNullOrWhiteSpace(template?.Title) ? departmentId == null
            ? ReportText.Get("Combined", language) : ReportText.Get("LabReport", language) + " — " + departments[0].Name(language)
            : template!.Title;
        // Age is taken on the day the order was created, so a later rebuild prints the same age.
        var age = patient.AgeOn(LabCalendar.Day(order.CreatedAt));

        // Signers are the distinct releasers of shown versions, and a releaser without a user row
        // prints as an empty name.
        var doc = new ReportDocument(ReportDocument.CurrentSchema, kind, language, template?.Paper ?? ReportPaper.A4, title,
            template?.Footer!, template?.ShowLogo ?? true, template?.ShowStamp ?? true, template?.ShowSignature ?? true,
            LabFor(settings, language),
            new ReportPatient(patient.PatientNo, patient.FullName, patient.Sex, age?.Value, age?.Unit!, patient.BirthDate),
            new ReportOrder(order.OrderNo, order.CreatedAt, doctor!, order.Priority), sections,
            shown.Select(v => v.ReleasedBy).OfType<Guid>().Distinct().Select(id => names.GetValueOrDefault(id, "")).ToArray(),
            0, null, default, "", "");
        var tests = sections.SelectMany(s => s.Tests).ToList();
        // Everything not released counts as pending here, so this figure includes tests in the
        // unreleased state too. For example, 5 tests with 3 released gives 3 and 2.
        return (doc, template, released, tests.Count - released, tests.Any(t => t.Amended));
    }

    /// <summary>Orders to print a report for, newest first, by order or patient number or name.</summary>
    public async Task<List<ReportOrderRowDto>> OrdersAsync(string? q, int? take, CancellationToken ct)
    {
        // A missing take means 50, bounded to 1..200.
        var n = Math.Clamp(take ?? 50, 1, 200);
        // Only active orders are searchable.
        var orders = db.Orders.AsNoTracking().Where(o => o.Status == "active");
        var text = q?.Trim() ?? "";
        if (SpecimenNumber.Parse(text) is { } specimenNo)
            // A tube number also reads as an order number (26121500002 as 261215-0002): it finds its own order only.
            orders = orders.Where(o => db.Specimens.Any(s => s.OrderId == o.Id && s.SpecimenNo == specimenNo));
        else if (text.Length > 0)
        {
            // Each parse may yield null, so one text can match an order number, a patient number
            // and a name at once.
            var orderNo = OrderNumber.Parse(text);
            var patientNo = PatientNumber.Parse(text);
            var key = PersonKey.Name(text);
            // A name key "ali hassan" becomes "%ali%hassan%". This matches names holding both
            // words in that order with anything between them; each word is escaped first.
            var like = key.Length == 0 ? null : "%" + string.Join("%", key.Split(' ').Select(EscapeLike)) + "%";
            // This stays a query and is composed into the order filter below as a subquery.
            var patients = db.Patients.Where(p => patientNo != null && p.PatientNo == patientNo
                || like != null && EF.Functions.Like(p.NameKey, like)).Select(p => p.Id);
            orders = orders.Where(o => orderNo != null && o.OrderNo == orderNo || patients.Contains(o.PatientId));
        }
        // Take runs before the join, so the limit applies to orders. Released counts results with
        // a released version on items still ordered. Last stays null when no version was issued.
        var rows = await orders.OrderByDescending(o => o.CreatedAt).Take(n)
            .Join(db.Patients, o => o.PatientId, p => p.Id, (o, p) => new
            {
                o.Id, o.OrderNo, p.PatientNo, p.FullName, o.CreatedAt,
                Released = db.Results.Count(r => r.OrderId == o.Id && r.ReleasedVersionNo != null
                    && db.OrderItems.Any(i => i.Id == r.OrderItemId && i.Status == "ordered")),
                Total = db.OrderItems.Count(i => i.OrderId == o.Id && i.Status == "ordered"),
                Issued = db.ReportVersions.Count(v => v.OrderId == o.Id),
                Last = db.ReportVersions.Where(v => v.OrderId == o.Id).Max(v => (DateTimeOffset?)v.IssuedAt),
            }).ToListAsync(ct);
        // Sorting again in memory keeps the returned list newest first, whatever order the joined
        // query yields.
        return rows.OrderByDescending(r => r.CreatedAt).Select(r => new ReportOrderRowDto(r.Id, r.OrderNo,
            r.PatientNo, r.FullName, r.CreatedAt, r.Released, r.Total, r.Issued, r.Last)).ToList();
    }

    /// <summary>One order: what each scope would print now, and every version issued.</summary>
    public async Task<ReportOrderDto> OrderAsync(Guid id, CancellationToken ct)
    {
        // Unlike BuildAsync, a cancelled order is still shown; it just cannot be printed.
        var order = await db.Orders.AsNoTracking().SingleOrDefaultAsync(o => o.Id == id, ct)
                    ?? throw new AuthException(ReportErrors.OrderNotFound, 404);
        var patient = await db.Patients.AsNoTracking().SingleAsync(p => p.Id == order.PatientId, ct);
        var doctor = order.DoctorId is { } doctorId
            ? await db.ReferringDoctors.AsNoTracking().Where(d => d.Id == doctorId).Select(d => d.Name).SingleOrDefaultAsync(ct)
            : null;
        var lines = await LinesAsync(id, ct);
        var departments = await db.Departments.AsNoTracking().ToDictionaryAsync(d => d.Id, ct);
        // Newest first, with version number breaking ties between versions issued at the same
        // moment.
        var versions = await db.ReportVersions.AsNoTracking().Where(v => v.OrderId == id)
            .OrderByDescending(v => v.IssuedAt).ThenByDescending(v => v.VersionNo).ToListAsync(ct);
        // Whole-order versions have no department and are grouped under Guid.Empty, so each scope
        // maps to its highest version number.
        var current = versions.GroupBy(v => v.DepartmentId ?? Guid.Empty)
            .ToDictionary(g => g.Key, g => g.MaxBy(v => v.VersionNo)!);
        var issuers = versions.Select(v => v.IssuedBy).Distinct().ToArray();
        var names = await db.Users.AsNoTracking().Where(u => issuers.Contains(u.Id))
            .ToDictionaryAsync(u => u.Id, u => u.DisplayName, ct);

        // The all-departments scope first, then each department on the order.
        var scopes = new Guid?[] { null }.Concat(lines.Select(l => (Guid?)l.Item.DepartmentId).Distinct()
                .OrderBy(d => departments[d!.Value].SortOrder))
            .Select(d =>
            {
                // The null scope takes every line, and a department scope takes only its own.
                var mine = lines.Where(l => d == null || l.Item.DepartmentId == d).ToList();
                var latest = current.GetValueOrDefault(d ?? Guid.Empty);
                var released = mine.Count(l => l.State == ReportTestState.Released);
                // A scope is printable only on an active order with a released test. It is up to
                // date when the latest issued snapshot yields the same sorted keys as now. A
                // snapshot holding "CBC:1" against a current "CBC:2" is out of date. A test moving
                // from unreleased to pending keys as "CBC:" both times, so that change leaves it
                // up to date.
                return new ReportScopeDto(d, d is { } x ? departments[x].Code : null, released,
                    mine.Count(l => l.State == ReportTestState.Pending), mine.Count(l => l.State == ReportTestState.Unreleased),
                    order.Status == "active" && released > 0,
                    latest is not null && TestVersionKeys(latest.Snapshot).SequenceEqual(TestVersionKeys(mine)),
                    latest?.VersionNo);
            }).ToArray();

        // Age is computed the same way as in BuildAsync, so the screen and the printed report
        // agree.
        var age = patient.AgeOn(LabCalendar.Day(order.CreatedAt));
        return new ReportOrderDto(order.Id, order.OrderNo, patient.PatientNo, patient.FullName, patient.Sex,
            age?.Value, age?.Unit ?? "", doctor, order.CreatedAt, scopes,
            versions.Select(v => ToDto(v, departments, names, current)).ToArray());
    }

    /// <summary>The current template of every scope: the laboratory-wide one, then each department.</summary>
    public async Task<List<ReportTemplateDto>> TemplatesAsync(CancellationToken ct)
    {
        // Every saved version of every template is loaded; the newest per scope is picked below by
        // highest VersionNo.
        var templates = await db.ReportTemplates.AsNoTracking().ToListAsync(ct);
        var departments = await db.Departments.AsNoTracking().OrderBy(d => d.SortOrder).ToListAsync(ct);
        var savers = templates.Select(t => t.SavedBy).Distinct().ToArray();
        var names = await db.Users.AsNoTracking().Where(u => savers.Contains(u.Id))
            .ToDictionaryAsync(u => u.Id, u => u.DisplayName, ct);
        // Without a settings row the default language falls back to "ku". A scope listed below
        // without templates shows this language with A4 paper and all marks shown.
        var language = await db.LaboratorySettings.AsNoTracking().Where(s => s.Id == LaboratorySettings.SingletonId)
            .Select(s => s.DefaultLanguage).SingleOrDefaultAsync(ct) ?? "ku";

        // A scope never saved shows the defaults at version 0, the base its first save names.
        return new (Guid? Id, string Code)[] { (null, "") }.Concat(departments.Select(d => (Id: (Guid?)d.Id, d.Code)))
            .Select(scope => templates.Where(t => t.DepartmentId == scope.Id).MaxBy(t => t.VersionNo) is { } t
                ? new ReportTemplateDto(scope.Id, scope.Code, t.VersionNo, t.Paper, t.Language, t.Title ?? "", t.Footer,
                    t.ShowLogo, t.ShowStamp, t.ShowSignature, names.GetValueOrDefault(t.SavedBy), t.CreatedAt)
                : new ReportTemplateDto(scope.Id, scope.Code, 0, ReportPaper.A4, language, "", null,
                    true, true, true, null, null))
            .ToList();
    }
}
