/*
 * Turns an order's results into printed PDF reports and keeps a numbered series of issued versions
 * per order and department scope, where a null department means the whole order. IssueAsync builds
 * a "final" document, compares it with the latest stored snapshot, and either re-serves that
 * version or writes a new one with its JSON snapshot, hashes and PDF bytes. DraftAsync and
 * SampleAsync render through the same Draw path but store no version. OutputAsync records prints
 * and exports against a version under an optimistic check, and SaveTemplateAsync adds template
 * versions the same way. Audit entries are added to the shared context first and committed by the
 * same SaveChangesAsync as the data they describe.
 */
using System.Text.Json;
using Lab.Application;
using Lab.Application.Reports;
using Lab.Domain;
using Lab.Infrastructure.Security;

using Microsoft.EntityFrameworkCore;

using static System.Text.Json.JsonSerializer;

namespace Lab.Infrastructure.Reports;

/// <summary>
/// Composes the printed document and owns its versions.
///
/// What was issued never changes: a new issue is a new version, and the
/// stored PDF is what is served afterwards. A version issued from two
/// sessions cannot both take the same number (a unique key).
/// </summary>
public sealed partial class ReportService(LabDbContext db, IClock clock,
    Licensing.ILicenseProvider license, ReportOptions options)
{
    private readonly LabDbContext db = db;
    private readonly IClock clock = clock;
    private readonly Licensing.ILicenseProvider license = license;
    private readonly ReportOptions options = options;

    /// <summary>The tests a stored version printed, with the result version of each released one.</summary>
    private static IEnumerable<string> TestVersionKeys(string snapshot) =>
        (Deserialize<ReportDocument>(snapshot, Json)?.Sections ?? Array.Empty<ReportSection>())
            .SelectMany(s => s.Tests)
            .Select(t => $"{t.Code}:{(t.State == "released" ? t.ResultVersionNo : null)}")
            .Order(StringComparer.Ordinal);

    /// <summary>
    /// The department code is empty when the version has no department or the department is not in
    /// the map, and the issuer name is empty when absent. The current flag looks up the latest
    /// version by DepartmentId, with Guid.Empty standing for the whole-order scope, and holds only
    /// when its id equals this one.
    /// </summary>
    private static ReportVersionDto ToDto(ReportVersion v, IReadOnlyDictionary<Guid, Department> departments,
        IReadOnlyDictionary<Guid, string> names, IReadOnlyDictionary<Guid, ReportVersion> current) => new(
            v.Id, v.DepartmentId,
            v.DepartmentId is { } d && departments.TryGetValue(d, out var x) ? x.Code : "",
            v.VersionNo, v.Paper, v.Language, v.PageCount, v.ReleasedTests, v.PendingTests,
            v.HasAmendment, names.GetValueOrDefault(v.IssuedBy, ""), v.IssuedAt, v.PrintCount,
            current.TryGetValue(v.DepartmentId ?? Guid.Empty, out var c) && c.Id == v.Id,
            Fingerprint(v.ContentSha256),
            v.Version);

    /// <summary>What a reader sees — the same code, without the hash behind it.</summary>
    private static string Fingerprint(string sha) => sha.Length >= 8 ? sha[..8] : sha;

    /// <summary>
    /// The interpretation a document carries, in its own language, falling
    /// back to the first other language that has one.
    /// </summary>
    private static string? InterpretationIn(ResultVersion v, string language)
    {
        // Ku is chosen for every language that is neither "ar" nor "en", so an unknown code reads
        // as Kurdish.
        var own = language switch
        {
            "ar" => v.InterpretationAr,
            "en" => v.InterpretationEn,
            _ => v.InterpretationKu,
        };
        // The document's own language wins, then Ku, Ar and En in that order; blank or whitespace
        // texts are skipped. For example, with language "en", a blank English text and Kurdish
        // text "x", the result is "x". Null is returned when all four are blank.
        return new[] { own, v.InterpretationKu, v.InterpretationAr, v.InterpretationEn }
            .FirstOrDefault(t => !string.IsNullOrWhiteSpace(t));
    }

    /// <summary>The letterhead belongs to the document that prints it. The name follows the
    /// document's language, with the main name where no translation exists.</summary>
    private static ReportLab LabFor(LaboratorySettings settings, string language) => new(
        language == "ar" ? settings.NameAr ?? settings.Name
            : language == "en" ? settings.NameEn ?? settings.Name : settings.Name,
        settings.Address, settings.Phone, settings.Email, settings.IsDemo);

    /// <summary>
    /// With a decimals setting, a number is formatted with invariant culture, so 5 with 2 decimals
    /// gives "5.00" whatever the server locale. Without one, TestSetupCheck.Describe decides the
    /// text. A value with no number falls back to its text, or to an empty string.
    /// </summary>
    private static string ValueText(ResultValue v, int? decimals) => v.Number is { } n
        ? decimals is { } d ? n.ToString("F" + d, System.Globalization.CultureInfo.InvariantCulture)
            : TestSetupCheck.Describe(n)
        : v.Text ?? "";

    private async Task<ReportImages> ImagesAsync(CancellationToken ct)
    {
        // Images are keyed by Kind, so two rows of the same kind make ToDictionaryAsync throw.
        // Kinds that are not stored come back as null images.
        var kinds = await db.LaboratoryImages.AsNoTracking()
            .ToDictionaryAsync(i => i.Kind, i => i.Data, ct);
        return new(kinds.GetValueOrDefault("logo"), kinds.GetValueOrDefault("stamp"),
            kinds.GetValueOrDefault("signature"));
    }

    /// <summary>The one place a document is rendered, with the configured font:
    /// a missing font is a configuration fault.</summary>
    private RenderedReport Draw(ReportDocument doc, ReportImages images, string fingerprint)
    {
        // Open returning null becomes a 500 error. The using disposes the fonts when Draw returns,
        // so rendering must finish inside this method.
        using var fonts = ReportFonts.Open(options.Font) ?? throw new AuthException("report_font_missing", 500);
        return ReportRenderer.Render(doc, images, fonts, fingerprint);
    }

    /// <summary>What issuing one would draw, as a PDF — never stored, with
    /// nothing of the series changed.</summary>
    public async Task<byte[]> DraftAsync(CurrentUser user, Guid orderId, Guid? departmentId, CancellationToken ct)
    {
        // The "draft" build needs only the document; the template and the test counts are
        // discarded.
        var (built, _, _, _, _) = await BuildAsync(user, orderId, departmentId, "draft", ct);
        var now = clock.UtcNow;
        // Only the time and issuer are stamped, so a draft carries no number, replacement or code
        // of its own.
        var doc = built! with { IssuedAt = now, IssuedBy = user.DisplayName };
        // An empty fingerprint is printed because no snapshot is hashed for a draft.
        var pdf = Draw(doc, await ImagesAsync(ct), "").Pdf;
        // Only the audit entry is saved; the PDF itself is returned and kept nowhere.
        Audit.Add(db, now, user.Id, "report.draft_viewed", "Report", Label(doc), null, new { department = Scope(doc, departmentId) });
        await db.SaveChangesAsync(ct);
        return pdf;
    }

    /// <summary>
    /// Issues — or, with nothing changed since the last version, re-serves.
    /// </summary>
    public async Task<IssueReportDto> IssueAsync(CurrentUser user, Guid orderId, Guid? departmentId, CancellationToken ct)
    {
        var (built, template, released, pending, amended) = await BuildAsync(user, orderId, departmentId, "final", ct);
        var doc = built!;

        // The latest version in the same scope; a null departmentId matches only whole-order
        // versions.
        var previous = await db.ReportVersions.AsNoTracking()
            .Where(v => v.OrderId == orderId && v.DepartmentId == departmentId)
            .OrderByDescending(v => v.VersionNo).FirstOrDefaultAsync(ct);

        // An unchanged document returns the stored version with the false flag, and writes
        // nothing: no licence check, no audit, no new row.
        if (previous is { } last && SameContent(last.Snapshot, doc))
            return new(await VersionDtoAsync(last.Id, ct), false);

        // The licence is checked only when a new version is about to be written.
        await license.EnsureCanRecordAsync(ct);

        var now = clock.UtcNow;
        // Numbering continues the scope's series: no previous version gives 1, a previous version
        // 3 gives 4.
        var versionNo = (previous?.VersionNo ?? 0) + 1;
        var scope = Scope(built, departmentId);
        var signed = doc with
        {
            VersionNo = versionNo,
            Replaces = previous?.VersionNo,
            IssuedAt = now,
            IssuedBy = user.DisplayName,
            Code = $"SDLR:{built.Order.OrderNo}:{scope}:{versionNo}",
        };

        // The snapshot is taken after signing, so the content hash covers the number, time, issuer
        // and code as well.
        var snapshot = Serialize(signed, Json);
        var sha = Hash(System.Text.Encoding.UTF8.GetBytes(snapshot));

        // The first eight hex characters of the content hash are printed on the page.
        var rendered = Draw(signed, await ImagesAsync(ct), Fingerprint(sha));

        // ContentSha256 hashes the snapshot JSON and PdfSha256 the rendered bytes; the two are
        // stored separately.
        var version = new ReportVersion
        {
            OrderId = orderId, DepartmentId = departmentId, VersionNo = versionNo,
            TemplateId = template?.Id, TemplateVersionNo = template?.VersionNo ?? 0,
            Paper = signed.Paper, Language = signed.Language, Snapshot = snapshot,
            ContentSha256 = sha, PdfSha256 = Hash(rendered.Pdf), PageCount = rendered.Pages,
            ReleasedTests = released, PendingTests = pending, HasAmendment = amended,
            IssuedBy = user.Id, IssuedAt = now, SupersedesId = previous?.Id,
        };

        db.ReportVersions.Add(version);
        db.ReportFiles.Add(new ReportFile { ReportVersionId = version.Id, Pdf = rendered.Pdf });
        // The first version in a scope is logged as issued, and any later one as reissued.
        Audit.Add(db, now, user.Id, previous == null ? "report.issued" : "report.reissued",
            "Report", Label(signed), null, new { department = scope, version = versionNo,
                pages = rendered.Pages, released, pending, amended, fingerprint = Fingerprint(sha) });

        // If another session stored the same number first, the unique violation becomes a 409, and
        // nothing in this save is written.
        try { await db.SaveChangesAsync(ct); }
        catch (DbUpdateException ex) when (ex.InnerException is Npgsql.PostgresException { SqlState: Npgsql.PostgresErrorCodes.UniqueViolation })
        { throw new AuthException("changed_by_someone_else", 409); }

        return new(await VersionDtoAsync(version.Id, ct), true);
    }

    /// <summary>
    /// Whether the current build would reissue exactly what a version holds.
    /// The number, the time, the name and the code are left out of the
    /// comparison; everything else counts.
    /// </summary>
    private static bool SameContent(string snapshot, ReportDocument now)
    {
        // These fields differ on every issue, so they are blanked on both sides before comparing.
        static ReportDocument Neutral(ReportDocument d) => d with
        {
            VersionNo = 0, Replaces = null, IssuedAt = default, IssuedBy = "", Code = "",
        };

        // The comparison is of serialized JSON strings under the same options. A snapshot that
        // deserializes to null never matches, so the next issue writes a new version.
        return Deserialize<ReportDocument>(snapshot, Json) is { } doc
            && Serialize(Neutral(doc), Json) == Serialize(Neutral(now), Json);
    }

    /// <summary>
    /// A department scope expects exactly one section; Single throws if the build produced none or
    /// several.
    /// </summary>
    private static string Scope(ReportDocument doc, Guid? departmentId) => departmentId == null
        ? "ALL" : doc.Sections.Single().DepartmentCode;

    private static string Label(ReportDocument doc) => doc.Order.OrderNo;

    /// <summary>
    /// Gives 64 uppercase hex characters for the 32-byte SHA-256 digest.
    /// </summary>
    private static string Hash(byte[] data) => Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(data));

    private async Task<ReportVersionDto> VersionDtoAsync(Guid id, CancellationToken ct)
    {
        var v = await db.ReportVersions.AsNoTracking().SingleAsync(x => x.Id == id, ct);
        var departments = await db.Departments.AsNoTracking().ToDictionaryAsync(x => x.Id, ct);
        var names = await db.Users.AsNoTracking().Where(u => u.Id == v.IssuedBy)
            .ToDictionaryAsync(u => u.Id, u => u.DisplayName, ct);
        // The current version is the highest number in the same order and scope, which may be the
        // one just loaded.
        var current = await db.ReportVersions.AsNoTracking()
            .Where(x => x.OrderId == v.OrderId && x.DepartmentId == v.DepartmentId)
            .OrderByDescending(x => x.VersionNo).FirstAsync(ct);
        return ToDto(v, departments, names, new Dictionary<Guid, ReportVersion> { [v.DepartmentId ?? Guid.Empty] = current });
    }

    /// <summary>The stored bytes of an issued version.</summary>
    public async Task<byte[]> PdfAsync(CurrentUser user, Guid versionId, CancellationToken ct)
    {
        // An unknown id is a 404, while a version without its file row makes SingleAsync throw.
        var v = await db.ReportVersions.AsNoTracking().SingleOrDefaultAsync(x => x.Id == versionId, ct)
            ?? throw new AuthException("report_not_found", 404);
        var file = await db.ReportFiles.AsNoTracking().SingleAsync(f => f.ReportVersionId == versionId, ct);
        var orderNo = await db.Orders.AsNoTracking().Where(o => o.Id == v.OrderId).Select(o => o.OrderNo).SingleAsync(ct);
        // Every opening of the stored PDF is audited and saved before the bytes are returned.
        Audit.Add(db, clock.UtcNow, user.Id, "report.opened", "Report", orderNo,
            null, new { version = v.VersionNo, department = v.DepartmentId });
        await db.SaveChangesAsync(ct);
        return file.Pdf;
    }

    /// <summary>
    /// The record of one leaving, not an instruction to print. A reprint says why.
    /// </summary>
    public async Task<ReportVersionDto> OutputAsync(CurrentUser user, Guid versionId,
        ReportOutputRequest r, CancellationToken ct)
    {
        // A null kind is checked as an empty string, so it fails the same way as an unknown one.
        if (!ReportOutputKind.All.Contains(r.Kind ?? "")) throw new AuthException("report_output_kind_invalid", 400);

        // The reason is trimmed, and a blank one is stored as null; more than 300 characters is
        // refused.
        var reason = r.Reason?.Trim();
        if (string.IsNullOrEmpty(reason)) reason = null;
        if (reason?.Length > 300) throw new AuthException("text_too_long", 400);

        // Tracked, unlike the other reads, because the print count and concurrency value are
        // written back.
        var v = await db.ReportVersions.SingleOrDefaultAsync(x => x.Id == versionId, ct)
            ?? throw new AuthException("report_not_found", 404);
        // The version the caller saw, for the optimistic check.
        db.Entry(v).Property(x => x.Version).OriginalValue = r.Version;

        // Only a print after at least one earlier print is a reprint, so a first print or an
        // export needs no reason.
        var reprint = r.Kind == "print" && v.PrintCount > 0;
        // A reprint reason must have at least 3 characters after trimming.
        if (reprint && (reason == null || reason.Length < 3))
            throw new AuthException("report_reprint_reason_required", 400);

        var now = clock.UtcNow;
        // For exports nothing else on the row changes, so UpdatedAt is marked modified to force an
        // update of the row, which lets the caller's version set above take part in the save.
        if (r.Kind == "print") v.PrintCount++; else db.Entry(v).Property(x => x.UpdatedAt).IsModified = true;
        db.ReportOutputs.Add(new ReportOutput
        {
            ReportVersionId = v.Id, Kind = r.Kind!, By = user.Id, At = now, Reason = reason,
        });

        var orderNo = await db.Orders.AsNoTracking().Where(o => o.Id == v.OrderId).Select(o => o.OrderNo).SingleAsync(ct);
        // Exports are logged as exported, and prints as reprinted or printed by the rule above.
        var action = r.Kind == "export" ? "report.exported"
            : reprint ? "report.reprinted" : "report.printed";
        Audit.Add(db, now, user.Id, action, "Report", orderNo, reason,
            new { version = v.VersionNo, department = v.DepartmentId, prints = v.PrintCount });

        await db.SaveChangesAsync(ct);
        return await VersionDtoAsync(v.Id, ct);
    }

    /// <summary>
    /// The latest template for a scope, or null when none has been saved.
    /// </summary>
    private Task<ReportTemplate?> CurrentTemplateAsync(Guid? departmentId, CancellationToken ct)
        => db.ReportTemplates.AsNoTracking().Where(t => t.DepartmentId == departmentId)
            .OrderByDescending(t => t.VersionNo).FirstOrDefaultAsync(ct);

    /// <summary>
    /// Saves the page as a new version: two people looking at the same page
    /// cannot both save what neither saw.
    /// </summary>
    public async Task<ReportTemplateDto> SaveTemplateAsync(Guid actor, SaveReportTemplateRequest r, CancellationToken ct)
    {
        if (!ReportPaper.All.Contains(r.Paper ?? "")) throw new AuthException("report_paper_invalid", 400);
        // Only "ku", "ar" and "en" are accepted; a null language is refused too.
        if (r.Language is not ("ku" or "ar" or "en"))
            throw new AuthException("report_language_invalid", 400);

        // Title and footer are trimmed, with blank stored as null and overlong refused by Text.
        var title = Text(r.Title, 120);
        var footer = Text(r.Footer, 300);
        if (r.DepartmentId is { } d && !await db.Departments.AnyAsync(x => x.Id == d, ct))
            throw new AuthException("report_department_not_found", 404);

        // What is saved is always a new version; a save based on an older one is refused.
        if (((await CurrentTemplateAsync(r.DepartmentId, ct))?.VersionNo ?? 0) != r.BaseVersionNo)
            throw new AuthException("report_template_changed", 409);

        var t = new ReportTemplate
        {
            DepartmentId = r.DepartmentId, VersionNo = r.BaseVersionNo + 1, Paper = r.Paper,
            Language = r.Language, Title = title, Footer = footer,
            ShowLogo = r.ShowLogo, ShowStamp = r.ShowStamp, ShowSignature = r.ShowSignature,
            SavedBy = actor,
        };
        db.ReportTemplates.Add(t);

        var scope = r.DepartmentId is { } id
            ? await db.Departments.Where(x => x.Id == id).Select(x => x.Code).SingleAsync(ct)
            : "ALL";
        Audit.Add(db, clock.UtcNow, actor, "report.template_saved", "ReportTemplate", scope, null,
              new
        {
            version = t.VersionNo, t.Paper, t.Language, t.Title, t.Footer,
            t.ShowLogo, t.ShowStamp, t.ShowSignature,
        });

        // A concurrent save of the same number is reported as the same conflict as the stale-base
        // check.
        try { await db.SaveChangesAsync(ct); }
        catch (DbUpdateException ex) when (ex.InnerException is Npgsql.PostgresException { SqlState: Npgsql.PostgresErrorCodes.UniqueViolation })
        { throw new AuthException("report_template_changed", 409); }

        // Rereads all templates and returns this scope's entry; Single throws unless exactly one
        // matches.
        return (await TemplatesAsync(ct)).Single(x => x.DepartmentId == r.DepartmentId);
    }

    /// <summary>What the template looks like before anyone asks it to print,
    /// in one scope at a time, filled with sample data.</summary>
    public async Task<byte[]> SampleAsync(Guid actor, Guid? departmentId, CancellationToken ct)
    {
        var template = await CurrentTemplateAsync(departmentId, ct);
        // A missing settings row falls back to a default instance, so a sample still renders.
        var settings = await db.LaboratorySettings.AsNoTracking().SingleOrDefaultAsync(s => s.Id == LaboratorySettings.SingletonId, ct)
            ?? new LaboratorySettings();
        // The template's language wins, then the laboratory's default.
        var language = template?.Language ?? settings.DefaultLanguage;

        // The whole-order sample uses the first two active departments by sort order to show
        // several sections; a department scope takes only that department, even if it is inactive.
        var departments = await db.Departments.AsNoTracking()
            .Where(d => departmentId == null ? d.IsActive : d.Id == departmentId)
            .OrderBy(d => d.SortOrder).Take(departmentId == null ? 2 : 1)
            .ToListAsync(ct);
        // Also reached for the whole-order scope when no department is active.
        if (departments.Count == 0) throw new AuthException("report_department_not_found", 404);

        var now = clock.UtcNow;
        var name = ReportText.Get("SampleTest", language);
        // Each department gets three released sample tests with one placeholder row each.
        var sections = departments.Select(d => new ReportSection(d.Code, d.Name(language),
            Enumerable.Range(1, 3).Select(i => new ReportTest($"SAMPLE-{i}", $"{name} {i}", "released", 1, false, null,
                ReportText.Get("SampleMark", language), now, null,
                new ReportSpecimen("00000000000", "—", now, now, "acceptable"),
                [new ReportRow($"{name} {i}", null, "0.0", "—", "—", null)], null)).ToArray()))
            .ToArray();

        // A blank template title falls back to the combined title, or to the report title followed
        // by the department name.
        var title = string.IsNullOrWhiteSpace(template?.Title) ? departmentId == null
            ? ReportText.Get("Combined", language) : ReportText.Get("LabReport", language) + " — " + departments[0].Name(language)
            : template!.Title;

        // Paper defaults to A4 and the logo, stamp and signature to shown when no template exists.
        var doc = new ReportDocument(ReportDocument.CurrentSchema, "sample", language, template?.Paper ?? "A4", title,
            template?.Footer, template?.ShowLogo ?? true, template?.ShowStamp ?? true, template?.ShowSignature ?? true, LabFor(settings, language),
            new ReportPatient("P000000", ReportText.Get("SamplePatient", language), "unknown", null, null, null),
            new ReportOrder("000000-0000", now, null, "routine"), sections, [ReportText.Get("SampleMark", language)],
            0, null, now, "", "");

        var pdf = Draw(doc, await ImagesAsync(ct), "").Pdf;

        Audit.Add(db, now, actor, "report.sample_viewed", "ReportTemplate", departmentId == null ? "ALL" : departments[0].Code, null, null);
        await db.SaveChangesAsync(ct);
        return pdf;
    }

    private static string EscapeLike(string s) => s.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");

    /// <summary>
    /// Returns null for null or blank input, refuses text longer than max after trimming, and
    /// otherwise returns the trimmed text.
    /// </summary>
    private static string? Text(string? value, int max)
    {
        var v = value?.Trim();
        if (string.IsNullOrEmpty(v)) return null;
        if (v.Length > max) throw new AuthException("text_too_long", 400);
        return v;
    }

    /// <summary>
    /// The same options write and read snapshots; changing them can make SameContent miss, so an
    /// unchanged document would be issued again as a new version.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.General);
}
