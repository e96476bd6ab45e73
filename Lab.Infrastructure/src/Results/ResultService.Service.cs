/*
 * Reads for the results bench: a worklist of order items and one item's full detail, plus
 * interpretation handling shared with saving. Access rests on CanSee, which grants sight of a
 * department to any bench permission, while the write flags in ItemAsync each need their own
 * permission. Work turns specimen and result status into one state, and WorklistAsync repeats the
 * same rules as query filters so filtering and display agree. ItemAsync builds its screen from
 * several separate queries: the result and its versions, the pinned or approved test setup,
 * critical calls, specimens and user names.
 */
using System.Linq.Expressions;
using Lab.Application.Results;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Lab.Domain;
using Lab.Infrastructure.Laboratory;
using Lab.Infrastructure.Licensing;
using Lab.Infrastructure.Quality;
using Lab.Infrastructure.Security;
using Lab.Application;
using IClock = Lab.Application.IClock;

namespace Lab.Infrastructure.Results;

public sealed partial class ResultService(LabDbContext db, IClock clock, ILicenseProvider license)
{
    // results.enter / review / release / amend all need to see a department's
    // worklist, so any of them opens the screen.
    private static readonly string[] Bench =
        ["results.enter", "results.review", "results.release", "results.amend", "critical.notify"];

    /// <summary>
    /// Any one of the bench permissions in the department is enough to see it.
    /// </summary>
    private static bool CanSee(CurrentUser user, Guid department)
        => Bench.Any(p => user.CanIn(p, department));

    /// <summary>
    /// One answer for "what to do with this": nothing arrived yet, arrived and
    /// waiting, being written or waiting for review, an amendment under way,
    /// or released.
    /// </summary>
    private static string Work(string? specimenStatus, string? resultStatus, int? released)
    {
        // Released wins, and no result falls back to the specimen; otherwise a past release means
        // amending. For example, "entered" with released 2 gives "amending", and with null it
        // gives "entered".
        if (resultStatus == "released") return "released";
        if (resultStatus is null) return specimenStatus == "received" ? "waiting" : "not_received";
        return released is null ? resultStatus : "amending";
    }

    /// <summary>
    /// Null is returned only when all three texts are null; otherwise missing languages become "".
    /// </summary>
    private static ResultInterpretationDto? InterpretationOf(ResultVersion v)
        => v.InterpretationKu is null && v.InterpretationAr is null && v.InterpretationEn is null
            ? null
            : new(v.InterpretationId, v.InterpretationKu ?? "", v.InterpretationAr ?? "", v.InterpretationEn ?? "");

    /// <summary>The worklist of the departments the user works in, newest order first.</summary>
    public async Task<List<WorklistRowDto>> WorklistAsync(CurrentUser user, Guid? department, string? status,
        string? q, int? take, CancellationToken ct)
    {
        // A missing take means 200, bounded to 1..500.
        var limit = Math.Clamp(take ?? 200, 1, 500);
        // Every department is loaded so codes can be looked up for each row and so CanSee can be
        // applied to each.
        var all = await db.Departments.AsNoTracking().ToDictionaryAsync(d => d.Id, d => d.Code, ct);
        // A department filter the user cannot see gives an empty list, not an error.
        var mine = all.Keys.Where(d => CanSee(user, d) && (department == null || d == department)).ToArray();

        // Each item's active specimen and its result come from correlated subqueries, so items
        // without either still appear, with nulls.
        var rows = from i in db.OrderItems.AsNoTracking()
                   join o in db.Orders on i.OrderId equals o.Id
                   join p in db.Patients on o.PatientId equals p.Id
                   where i.Status == "ordered" && o.Status == "active" && mine.Contains(i.DepartmentId)
                   let specimen = db.SpecimenItems.Where(s => s.OrderItemId == i.Id && s.Active)
                       .Join(db.Specimens, s => s.SpecimenId, sp => sp.Id, (_, sp) => sp).FirstOrDefault()
                   let result = db.Results.FirstOrDefault(r => r.OrderItemId == i.Id)
                   select new
                   {
                       // The nullable casts let the database return null for a missing specimen or
                       // result instead of failing to materialise a value type.
                       i.Id, i.TestCode, i.TestName, i.DepartmentId, o.OrderNo, o.Priority, p.PatientNo, p.FullName,
                       p.NameKey, OrderedAt = o.CreatedAt,
                       SpecimenNo = (string?)specimen!.SpecimenNo, SpecimenStatus = (string?)specimen.Status,
                       ReceivedAt = (DateTimeOffset?)specimen.ReceivedAt,
                       ResultId = (Guid?)result!.Id, ResultStatus = (string?)result.Status,
                       Released = (int?)result.ReleasedVersionNo,
                   };

        // A blank or whitespace-only search applies no text filter.
        var text = q?.Trim() ?? "";
        if (text.Length > 0)
        {
            // A specimen, order or patient number, or words of the name in order.
            var specimenNo = SpecimenNumber.Parse(text);
            // Each parser's result is compared only when it is not null, and any match is enough.
            var orderNo = OrderNumber.Parse(text);
            var patientNo = PatientNumber.Parse(text);
            var key = PersonKey.Name(text);
            // A key of "ali hassan" becomes "%ali%hassan%", so the words must appear in that order
            // with anything between them.
            var like = key.Length == 0 ? null : "%" + string.Join("%", key.Split(' ').Select(EscapeLike)) + "%";
            rows = rows.Where(x => specimenNo != null && x.SpecimenNo == specimenNo
                || orderNo != null && x.OrderNo == orderNo || patientNo != null && x.PatientNo == patientNo
                || like != null && EF.Functions.Like(x.NameKey, like));
        }

        // The same answers Work gives, asked of the database.
        rows = status switch
        {
            null or "" => rows,
            "open" => rows.Where(x => x.ResultStatus != "released"),
            "released" => rows.Where(x => x.ResultStatus == "released"),
            "amending" => rows.Where(x => x.ResultStatus != "released" && x.Released != null),
            "waiting" => rows.Where(x => x.ResultStatus == null && x.SpecimenStatus == "received"),
            "not_received" => rows.Where(x => x.ResultStatus == null && x.SpecimenStatus != "received"),
            _ => rows.Where(x => x.ResultStatus == status && x.Released == null),
        };

        // OrderNo and TestCode break ties in creation time, so pages stay stable, and the take
        // limit applies after every filter.
        var page = await rows.OrderByDescending(x => x.OrderedAt).ThenBy(x => x.OrderNo).ThenBy(x => x.TestCode)
            .Take(limit).ToListAsync(ct);

        // A critical value in the latest version of the result.
        var resultIds = page.Where(x => x.ResultId != null).Select(x => x.ResultId!.Value).ToArray();
        // Only the version numbered LatestVersionNo is checked, so a critical value in an
        // amendment shows even while an older release is live.
        var critical = await db.ResultVersions.AsNoTracking()
            .Where(v => resultIds.Contains(v.ResultId)
                        && v.VersionNo == db.Results.Where(r => r.Id == v.ResultId).Select(r => r.LatestVersionNo).First()
                        && v.Values.Any(x => x.Flag == "LL" || x.Flag == "HH"))
            .Select(v => v.ResultId).ToListAsync(ct);

        // The department lookup cannot miss, because every department was loaded above.
        return page.Select(x => new WorklistRowDto(x.Id, x.TestCode, x.TestName, all[x.DepartmentId],
            Work(x.SpecimenStatus, x.ResultStatus, x.Released), x.OrderNo, x.Priority, x.PatientNo, x.FullName,
            x.SpecimenNo, x.ReceivedAt, x.Released, x.ResultId is { } r && critical.Contains(r), x.OrderedAt)).ToList();
    }

    /// <summary>One item with its versions and what the user may do with it now.</summary>
    public async Task<ResultItemDto> ItemAsync(CurrentUser user, Guid orderItemId, CancellationToken ct)
    {
        var item = await db.OrderItems.AsNoTracking().SingleOrDefaultAsync(i => i.Id == orderItemId, ct)
                   ?? throw new AuthException("result_item_not_found", 404);
        // Sight uses any bench permission; what the user may change is decided per flag below.
        if (!CanSee(user, item.DepartmentId)) throw new AuthException("result_not_your_department", 403);
        var order = await db.Orders.AsNoTracking().SingleAsync(o => o.Id == item.OrderId, ct);
        var patient = await db.Patients.AsNoTracking().SingleAsync(p => p.Id == order.PatientId, ct);
        var departmentCode = await db.Departments.Where(d => d.Id == item.DepartmentId).Select(d => d.Code).SingleAsync(ct);
        var specimen = await ActiveSpecimenAsync(item.Id, ct);
        var result = await db.Results.AsNoTracking().Include(x => x.Versions).ThenInclude(v => v.Values)
            .SingleOrDefaultAsync(x => x.OrderItemId == item.Id, ct);
        // Versions are sorted newest first, so latest is the highest number and open is the newest
        // open version.
        var versions = result?.Versions.OrderByDescending(v => v.VersionNo).ToList() ?? [];
        var latest = versions.FirstOrDefault();
        var open = versions.FirstOrDefault(v => ResultStatus.IsOpen(v.Status));
        var today = LabCalendar.Day(clock.UtcNow);

        // A result keeps the test version it was pinned to; a new one takes the approved version.
        var approved = await db.TestVersions.AsNoTracking()
            .Where(v => v.TestId == item.TestId && v.Status == "approved").Select(v => v.Id).ToListAsync(ct);
        // A setup problem is reported only before any result exists; once one exists it keeps its
        // pinned test version.
        var setupProblem = latest is null && approved.Count != 1 ? "result_setup_not_approved" : null;
        var testVersionId = latest?.TestVersionId ?? (approved.Count == 1 ? approved[0] : (Guid?)null);
        var setup = testVersionId is { } tv
            ? await db.TestVersions.AsNoTracking().SingleAsync(v => v.Id == tv, ct) : null;
        // With no test version the filter compares with null, and components come back empty.
        var components = await db.TestComponents.AsNoTracking().Where(c => c.VersionId == testVersionId)
            .Include(c => c.Rules).ToListAsync(ct);
        var byId = components.ToDictionary(c => c.Id);
        var setups = await db.TestVersions.AsNoTracking()
            .Where(v => versions.Select(x => x.TestVersionId).Contains(v.Id))
            .ToDictionaryAsync(v => v.Id, v => v.VersionNo, ct);
        var versionIds = versions.Select(v => v.Id).ToArray();
        var calls = await db.CriticalCalls.AsNoTracking().Where(c => versionIds.Contains(c.ResultVersionId))
            .OrderBy(c => c.RecordedAt).ToListAsync(ct);
        var specimenIds = versions.Select(v => v.SpecimenId).ToArray();
        var specimenNos = await db.Specimens.AsNoTracking().Where(s => specimenIds.Contains(s.Id))
            .ToDictionaryAsync(s => s.Id, s => s.SpecimenNo, ct);
        // Every user referenced on a version or call is gathered, so names take one query.
        var people = versions.SelectMany(v => v.EditedBy.Append(v.EnteredBy))
            .Concat(versions.SelectMany(v => new[] { v.ReturnedBy, v.ReleasedBy, v.QcOverrideBy }).OfType<Guid>())
            .Concat(calls.Select(c => c.RecordedBy)).Distinct().ToArray();
        var names = await db.Users.AsNoTracking().Where(u => people.Contains(u.Id))
            .ToDictionaryAsync(u => u.Id, u => u.DisplayName, ct);
        // An unknown user gives "" and a null id gives null.
        string? Name(Guid? id) => id is { } x ? names.GetValueOrDefault(x, "") : null;

        // Decimals and choices come from the current components by id, while ranges and flags come
        // from the stored row.
        ResultPartDto Part(ResultValue v) => new(v.Code, v.Name, v.Section!, v.ResultType, v.Unit,
            byId.GetValueOrDefault(v.ComponentId)?.Decimals, byId.GetValueOrDefault(v.ComponentId)?.ChoiceList.ToArray(),
            v.NormalLow, v.NormalHigh, v.NormalText, v.CriticalLow, v.CriticalHigh, v.CriticalText,
            v.Number, v.Text, v.Flag);

        // Before anything is saved the parts come from the setup, with the ranges for this patient.
        var parts = latest is not null
            ? latest.Values.OrderBy(v => v.SortOrder).Select(Part).ToArray()
            : components.OrderBy(c => c.SortOrder).Select(c =>
            {
                // Before any save, ranges are worked out for this patient's sex and birth date on
                // today's lab day.
                var (normal, critical) = ResultValues.RulesFor(c, patient.Sex, patient.Birth(), today);
                return new ResultPartDto(c.Code, c.Name, c.Section!, c.ResultType,
                    c.ResultType == ResultType.Numeric ? c.Unit : null, c.Decimals, c.ChoiceList.ToArray(),
                    normal?.Low, normal?.High, normal?.Text, critical?.Low, critical?.High, critical?.Text,
                    null, null, null);
            }).ToArray();

        // A call is marked current only when its revision matches the version's current revision.
        var history = versions.Select(v => new ResultVersionDto(v.VersionNo, v.Status,
            setups.TryGetValue(v.TestVersionId, out var no) ? $"v{no}" : "",
            specimenNos.GetValueOrDefault(v.SpecimenId), Name(v.EnteredBy), v.EnteredAt,
            v.EditedBy.Select(e => names.GetValueOrDefault(e, "")).ToArray(),
            v.ReturnReason, Name(v.ReturnedBy), v.ReturnedAt, Name(v.ReleasedBy), v.ReleasedAt, v.AmendReason,
            v.Values.OrderBy(x => x.SortOrder).Select(Part).ToArray(),
            calls.Where(c => c.ResultVersionId == v.Id).Select(c => new CriticalCallDto(c.Person, c.Method,
                c.ReadBack, c.Note!, Name(c.RecordedBy)!, c.RecordedAt, c.Revision == v.Revision)).ToArray(),
            v.QcState, v.QcOverrideReason, Name(v.QcOverrideBy), InterpretationOf(v))).ToArray();

        // The flags repeat the permission, ownership and liveness checks that the write methods
        // enforce, so buttons match what the server would allow.
        var live = item.Status == "ordered" && order.Status == "active";
        var mine = open?.EditedBy.Contains(user.Id) ?? false;
        var entered = live && open?.Status == "entered";
        var simple = await LaboratoryService.SimpleModeAsync(db, ct);
        var age = patient.AgeOn(today);

        // Version is 0 when there is no result, which is the value SaveAsync requires on a first
        // save.
        return new ResultItemDto(item.Id, item.TestCode, item.TestName, item.DepartmentId, departmentCode,
            Work(specimen?.Status, result?.Status, result?.ReleasedVersionNo),
            order.Id, order.OrderNo, order.Priority, order.Notes,
            patient.PatientNo, patient.FullName, patient.Sex, age?.Value, age?.Unit ?? "", patient.Birth() is not null,
            specimen?.Id, specimen?.SpecimenNo, specimen?.SpecimenType, specimen?.Status,
            specimen?.Condition, specimen?.ConditionNote, setupProblem,
            setup?.VersionNo, setup?.Method, parts, history,
            CanEnter: live && setupProblem is null && specimen?.Status == "received"
                      && (result is null || open is not null) && user.CanIn("results.enter", item.DepartmentId),
            CanRelease: entered && (!mine || simple) && user.CanIn("results.release", item.DepartmentId),
            CanReturn: entered && !mine && user.CanIn("results.review", item.DepartmentId),
            CanAmend: live && open is null && result?.Status == "released" && user.CanIn("results.amend", item.DepartmentId),
            CanCall: live && open is not null && open.Values.Any(v => v.IsCritical)
                     && user.CanIn("critical.notify", item.DepartmentId),
            WroteThisVersion: mine, Version: result?.Version ?? 0,
            QcState: await QualityGate.StateAsync(db, item.TestId, today, ct),
            CanOverrideQc: user.CanIn("qc.manage", item.DepartmentId),
            Interpretation: latest is null ? null : InterpretationOf(latest));
    }

    /// <summary>
    /// The words that follow the values — Sorani, Arabic, English, any one or
    /// all, and a specific wording is the one they go through review with;
    /// picking none clears it. Whoever can write a result can write next to it
    /// too, and an amendment starts from the words of the one it is changing.
    /// </summary>
    private async Task SetInterpretationAsync(ResultVersion open, ResultInterpretationDto? chosen, CancellationToken ct)
    {
        // Each language text is trimmed and line-normalised, and blank text becomes null.
        var ku = Norm(chosen?.Ku);
        var ar = Norm(chosen?.Ar);
        var en = Norm(chosen?.En);
        if (new[] { ku, ar, en }.Any(t => t?.Length > 4000))
            throw new AuthException("interpretation_too_long", 400);

        Guid? pick = null;
        // A chosen wording is kept only when some text remains; an id with all texts blank is
        // cleared, as picking none is.
        if ((ku is not null || ar is not null || en is not null) && chosen?.Id is { } chosenId)
        {
            if (!await db.Interpretations.AnyAsync(i => i.Id == chosenId, ct))
                throw new AuthException("interpretation_not_found", 404);
            pick = chosenId;
        }
        // All four fields are written every time, so a language left out is cleared, not kept.
        open.InterpretationId = pick;
        open.InterpretationKu = ku;
        open.InterpretationAr = ar;
        open.InterpretationEn = en;
    }

    /// <summary>Trims the text and normalises its line ends; blank text is null.</summary>
    internal static string? Norm(string? text)
        => string.IsNullOrWhiteSpace(text)
            ? null
            : text.Trim().ReplaceLineEndings("\n");
}
