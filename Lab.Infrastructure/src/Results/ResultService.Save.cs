/*
 * Saves, returns, critical-call logging, release and amendment of one order item's result, each
 * built from the same steps: ItemForAsync checks access and that the item is still live, OpenAsync
 * or an inline lookup loads the result with its versions, the concurrency version the caller sent
 * is set as the original, then rows change and an audit entry is added. SaveAsync and ReleaseAsync
 * run inside an execution strategy with an explicit transaction, so their reads and writes commit
 * together. Each method ends by clearing the change tracker and rebuilding the screen through
 * ItemAsync. A version moves from entered to returned or released, and AmendAsync opens the next
 * number from the released copy.
 */
using Lab.Application.Results;
using Lab.Domain;
using Lab.Infrastructure.Laboratory;
using Lab.Infrastructure.Quality;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Results;

public sealed partial class ResultService
{
    public async Task<ResultItemDto> SaveAsync(CurrentUser user, Guid orderItemId, SaveResultRequest r,
        CancellationToken ct)
    {
        // The strategy may run the delegate again after a transient failure, so the transaction
        // and every query sit inside it, and the tracker is cleared first so a retry starts from
        // nothing.
        var strategy = db.Database.CreateExecutionStrategy();
        try
        {
            await strategy.ExecuteAsync(async () =>
            {
                db.ChangeTracker.Clear();
                await using var transaction = await db.Database.BeginTransactionAsync(ct);

                // Both the permission check and the check that the item and order are still live
                // happen inside the transaction.
                var (item, order) = await ItemForAsync(user, orderItemId, "results.enter", ct);

                // A missing specimen also fails this check, because null != "received" is true, so
                // results only go in against a received specimen.
                var specimen = await ActiveSpecimenAsync(item.Id, ct);
                if (specimen?.Status != "received")
                    throw new AuthException("result_specimen_not_received", 409);
                var patient = await db.Patients.AsNoTracking().SingleAsync(p => p.Id == order.PatientId, ct);

                var now = clock.UtcNow;
                // Versions are loaded with the result so the open one can be found in memory, not
                // by another query.
                var result = await db.Results.Include(x => x.Versions).SingleOrDefaultAsync(x => x.OrderItemId == item.Id, ct);
                var first = result is null;
                ResultVersion open;
                if (result is null)
                {
                    // First save for this request: version 1, pinned to whatever
                    // approved version of the test is current right now.
                    if (r.Version != 0)
                        throw new AuthException("changed_by_someone_else", 409);
                    // The licence is checked only when a new result would be created; later saves
                    // to an open version skip it.
                    await license.EnsureCanRecordAsync(ct);

                    // SingleOrDefaultAsync throws if two approved versions exist, and no approved
                    // version becomes null and is rejected, so exactly one must be approved.
                    var approved = await db.TestVersions.AsNoTracking()
                        .Where(v => v.TestId == item.TestId && v.Status == "approved")
                        .Select(v => (Guid?)v.Id).SingleOrDefaultAsync(ct)
                        ?? throw new AuthException("result_setup_not_approved", 409);

                    result = new LabResult { OrderItemId = item.Id, OrderId = order.Id, DepartmentId = item.DepartmentId };
                    open = new ResultVersion { ResultId = result.Id, VersionNo = 1, TestVersionId = approved };
                    result.Versions.Add(open);
                    db.Results.Add(result);
                }
                else
                {
                    // The version the caller last read becomes the original value, so if Version
                    // is a concurrency token, a save over someone else's change fails.
                    db.Entry(result).Property(x => x.Version).OriginalValue = r.Version;
                    open = result.Versions.SingleOrDefault(v => ResultStatus.IsOpen(v.Status))
                           ?? throw new AuthException("result_released", 409);
                    // This marks the result row modified even when nothing else on it changes, so
                    // an UPDATE and its version check always run.
                    db.Entry(result).Property(x => x.UpdatedAt).IsModified = true;
                }

                // The components come from the test version the open result version is pinned to,
                // not from whichever version is approved now.
                var definition = await db.TestComponents.AsNoTracking()
                    .Where(c => c.VersionId == open.TestVersionId)
                    .Include(c => c.Rules)
                    .ToListAsync(ct);

                // A null Values list is treated as no values, and a missing code as "", so Build
                // still reports on every component.
                var (values, problems) = ResultValues.Build(definition,
                    r.Values?.Select(v => new TypedValue(v.Code ?? "", v.Value)) ?? [],
                    patient.Sex, patient.Birth(), LabCalendar.Day(now));

                if (problems.Count > 0)
                    throw new ResultInvalidException([
                        ..problems.Select(p => new ValueProblemDto(p.Code, p.Component))]);
                if (!values.Any(v => v.HasValue))
                    throw new AuthException("result_empty", 400);

                // ExecuteDeleteAsync runs at once inside the transaction, outside the tracker, so
                // the version's old value rows go before the new set is added. A first save has
                // nothing to delete.
                if (!first)
                    await db.ResultValues.Where(v => v.ResultVersionId == open.Id).ExecuteDeleteAsync(ct);
                foreach (var value in values)
                {
                    value.ResultVersionId = open.Id;
                    db.ResultValues.Add(value);
                }

                open.Status = "entered";
                open.SpecimenId = specimen.Id;
                open.EnteredBy = user.Id;
                open.EnteredAt = now;
                // Critical calls record this revision, and release needs a call for the current
                // one, so any re-save after a call needs a new call.
                open.Revision++;
                // A first save always carries the words on the screen, too — even
                // none in particular, which is what then goes.
                if (r.Interpretation is not null || first)
                    await SetInterpretationAsync(open, r.Interpretation, ct);
                // EditedBy gathers every distinct user who saved this version; Return and Release
                // check it to keep writers from approving their own work.
                if (!open.EditedBy.Contains(user.Id))
                    open.EditedBy = [..open.EditedBy, user.Id];
                result.Status = "entered";

                // flagged counts values whose flag is anything other than N, unconfigured or null,
                // so flags N, H, null and LL give 2.
                Audit.Add(db, now, user.Id, "result.saved", "Result", Label(order, item), null,
                    new
                    {
                        version = open.VersionNo, specimen = specimen.SpecimenNo, patient = patient.PatientNo,
                        flagged = values.Count(v => !new[] { "N", "unconfigured", null }.Contains(v.Flag)),
                    });

                // Nothing reaches the database until this save, apart from the value delete above,
                // and the commit makes both permanent together.
                await db.SaveChangesAsync(ct);
                await transaction.CommitAsync(ct);
            });
        }
        catch (DbUpdateException ex) when (ex.InnerException is Npgsql.PostgresException
                { SqlState: Npgsql.PostgresErrorCodes.UniqueViolation })
        {
            // A unique-key collision from a concurrent write is reported as the same conflict the
            // client sees for a stale version.
            throw new AuthException("changed_by_someone_else", 409);
        }

        // The tracker is cleared so ItemAsync reads what was committed, not entities from this
        // unit of work.
        db.ChangeTracker.Clear();
        return await ItemAsync(user, orderItemId, ct);
    }

    public async Task<ResultItemDto> ReturnAsync(CurrentUser user, Guid orderItemId, ReturnResultRequest r,
        CancellationToken ct)
    {
        // The reason is checked before any database work, so a short or missing reason fails fast.
        var reason = Reason(r.Reason);
        var (item, order) = await ItemForAsync(user, orderItemId, "results.review", ct);
        // OpenAsync also sets the caller's version and forces an update of the result row, so a
        // stale return fails at SaveChangesAsync.
        var (result, open) = await OpenAsync(item.Id, r.Version, ct);
        if (open.Status != "entered")
            throw new AuthException("result_returned", 409);
        // Anyone who edited this version may not return it; there is no simple-mode exception
        // here, unlike release.
        if (open.EditedBy.Contains(user.Id))
            throw new AuthException("result_release_own", 403);

        var now = clock.UtcNow;
        open.Status = "returned";
        open.ReturnReason = reason;
        open.ReturnedBy = user.Id;
        open.ReturnedAt = now;
        result.Status = "returned";

        Audit.Add(db, now, user.Id, "result.returned", "Result", Label(order, item), reason,
            new { version = open.VersionNo });
        // No explicit transaction: this one SaveChangesAsync writes the version, the result status
        // and the audit entry together.
        await db.SaveChangesAsync(ct);
        db.ChangeTracker.Clear();
        return await ItemAsync(user, orderItemId, ct);
    }

    public async Task<ResultItemDto> CriticalCallAsync(CurrentUser user, Guid orderItemId,
        CriticalCallRequest r, CancellationToken ct)
    {
        // Text trims and caps at 120 characters, so a blank person becomes null and is rejected,
        // and a longer one throws text_too_long.
        var person = Text(r.Person, 120) ?? throw new AuthException("result_call_person_required", 400);
        // A null method is compared as "", which is not in the list, so it is rejected.
        if (!CallMethod.All.Contains(r.Method ?? ""))
            throw new AuthException("result_call_method_invalid", 400);
        // The whole point of the call: the number went down the line and came
        // back the same. Not a box anyone is meant to tick without doing it.
        if (!r.ReadBack) throw new AuthException("result_read_back_required", 400);
        var note = Text(r.Note, 300);

        var (item, order) = await ItemForAsync(user, orderItemId, "critical.notify", ct);
        var (result, open) = await OpenAsync(item.Id, r.Version, ct);

        // Only LL and HH flags in the open version count, and the codes found are written into the
        // audit entry.
        var critical = await db.ResultValues.AsNoTracking()
            .Where(v => v.ResultVersionId == open.Id && (v.Flag == "LL" || v.Flag == "HH"))
            .Select(v => v.Code).ToListAsync(ct);
        if (critical.Count == 0)
            throw new AuthException("result_no_critical", 409);

        var now = clock.UtcNow;
        // Revision ties the call to the exact state of the values; a later save raises the
        // revision and leaves this call stale for release.
        db.CriticalCalls.Add(new CriticalCall
        {
            ResultVersionId = open.Id, Revision = open.Revision, Person = person,
            Method = r.Method!, ReadBack = true, Note = note, RecordedBy = user.Id,
            RecordedAt = now,
        });
        // Forcing the result row to update makes the concurrency check run even though only a call
        // row is inserted.
        db.Entry(result).Property(x => x.UpdatedAt).IsModified = true;

        Audit.Add(db, now, user.Id, "result.critical_called", "Result", Label(order, item), null,
            new { version = open.VersionNo, method = r.Method, parts = critical });
        await db.SaveChangesAsync(ct);
        db.ChangeTracker.Clear();
        return await ItemAsync(user, orderItemId, ct);
    }

    public async Task<ResultItemDto> ReleaseAsync(CurrentUser user, Guid orderItemId, ReleaseRequest r,
        CancellationToken ct)
    {
        // Unlike SaveAsync and AmendAsync, this method does not turn unique-key violations into a
        // conflict code.
        await db.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
        {
            db.ChangeTracker.Clear();
            await using var transaction = await db.Database.BeginTransactionAsync(ct);

            var (item, order) = await ItemForAsync(user, orderItemId, "results.release", ct);
            var (result, open) = await OpenAsync(item.Id, r.Version, ct);
            if (open.Status != "entered")
                throw new AuthException("result_returned", 409);

            // In simple mode the writer may release their own result, and SelfApproved records
            // that it happened.
            var self = open.EditedBy.Contains(user.Id);
            if (self && !await LaboratoryService.SimpleModeAsync(db, ct))
                throw new AuthException("result_release_own", 403);

            var specimen = await ActiveSpecimenAsync(item.Id, ct);
            // The specimen must still be the same one the values were entered against and still
            // received; a swapped or missing specimen blocks release.
            if (specimen is null || specimen.Id != open.SpecimenId || specimen.Status != "received")
                throw new AuthException("result_specimen_changed", 409);

            var values = await db.ResultValues.AsNoTracking()
                .Where(v => v.ResultVersionId == open.Id).ToListAsync(ct);
            if (!values.Any(v => v.HasValue))
                throw new AuthException("result_empty", 400);
            // Save accepts partial entry, so Missing is checked only here, and each missing
            // component gets its own problem entry.
            var missing = ResultValues.Missing(values).ToList();
            if (missing.Count > 0)
                // Save only asked what is there — naming each one that was left out
                // is the whole point of asking for release.
                throw new ResultInvalidException([
                    ..missing.Select(c => new ValueProblemDto("result_missing_values", c))]);
            // Only a call recorded for the current revision counts; one logged before the last
            // save does not.
            if (values.Any(v => v.IsCritical) && !await db.CriticalCalls.AnyAsync(
                    c => c.ResultVersionId == open.Id && c.Revision == open.Revision, ct))
                throw new AuthException("result_critical_not_called", 409);

            var now = clock.UtcNow;

            // The day's calibration is decided now, not when values were typed:
            // a verification that came in between must be the one this result
            // is graded against. A failed one only releases with a reason and
            // the right to give it, which the audit then carries.
            var qc = await QualityGate.StateAsync(db, item.TestId, LabCalendar.Day(now), ct);
            // qcReason stays null unless the gate blocks, so override fields are cleared on any
            // release that needed no override.
            string? qcReason = null;
            if (QcState.Blocks(qc))
            {
                if (string.IsNullOrWhiteSpace(r.QcOverrideReason))
                    throw new AuthException("qc_not_valid", 409);
                if (!user.CanIn("qc.manage", item.DepartmentId))
                    throw new AuthException("qc_override_not_allowed", 403);
                qcReason = Reason(r.QcOverrideReason);
            }
            open.QcState = qc;
            open.QcOverrideReason = qcReason;
            // The override user is recorded only alongside a reason.
            open.QcOverrideBy = qcReason is null ? null : user.Id;
            var patientNo = await db.Patients.Where(p => p.Id == order.PatientId)
                .Select(p => p.PatientNo).SingleAsync(ct);

            // Amended: the result that was released before this one is withdrawn.
            var previous = result.Versions.SingleOrDefault(v => v.Status == "released");
            if (previous is not null)
            {
                previous.Status = "superseded";
                // The earlier version is written as superseded before the open one is marked
                // released; both changes sit in the same transaction, so a later failure rolls
                // back both.
                await db.SaveChangesAsync(ct);
            }

            open.Status = "released";
            open.ReleasedBy = user.Id;
            open.ReleasedAt = now;
            open.SelfApproved = self;
            result.Status = "released";
            // ReleasedVersionNo is what later makes Work report "amending" while a newer version
            // is open.
            result.ReleasedVersionNo = open.VersionNo;

            // What was released, exactly — the frozen rows, not the definition
            // anyone might change later.
            Audit.Add(db, now, user.Id, previous is null ? "result.released" : "result.amendment_released",
                "Result", Label(order, item), null,
                new
                {
                    version = open.VersionNo, specimen = specimen.SpecimenNo, patient = patientNo,
                    critical = values.Count(v => v.IsCritical), qc, selfApproved = self,
                });
            // An override gets its own audit entry with the reason as its text, apart from the
            // release entry.
            if (qcReason is not null)
                Audit.Add(db, now, user.Id, "result.qc_override", "Result", Label(order, item),
                    qcReason, new { version = open.VersionNo, qc });

            await db.SaveChangesAsync(ct);
            await transaction.CommitAsync(ct);
        });

        db.ChangeTracker.Clear();
        return await ItemAsync(user, orderItemId, ct);
    }

    public async Task<ResultItemDto> AmendAsync(CurrentUser user, Guid orderItemId, AmendRequest r,
        CancellationToken ct)
    {
        // Validating the reason first means a missing reason fails before the result is loaded.
        var reason = Reason(r.Reason);
        var (item, order) = await ItemForAsync(user, orderItemId, "results.amend", ct);
        // Values are included because the new version is built as a copy of the released version's
        // rows.
        var result = await db.Results.Include(x => x.Versions).ThenInclude(v => v.Values)
                .SingleOrDefaultAsync(x => x.OrderItemId == item.Id, ct)
            ?? throw new AuthException("result_not_released", 409);
        // The caller's version becomes the original value, so an amendment based on a stale read
        // conflicts.
        db.Entry(result).Property(x => x.Version).OriginalValue = r.Version;
        if (result.Status != "released")
            throw new AuthException("result_not_released", 409);

        // The status check above means a released version is expected here.
        var released = result.Versions.Single(v => v.Status == "released");
        var now = clock.UtcNow;

        // Version N starts as a copy of N-1 for the person correcting it;
        // nothing released is touched until that version clears review.
        var next = new ResultVersion
        {
            ResultId = result.Id,
            VersionNo = result.LatestVersionNo + 1,
            Status = "entered",
            TestVersionId = released.TestVersionId,
            SpecimenId = released.SpecimenId,
            EditedBy = [user.Id],
            EnteredBy = user.Id,
            EnteredAt = now,
            AmendReason = reason,
            InterpretationId = released.InterpretationId,
            InterpretationKu = released.InterpretationKu,
            InterpretationAr = released.InterpretationAr,
            InterpretationEn = released.InterpretationEn,
            Values = released.Values.Select(v => new ResultValue
            {
                ComponentId = v.ComponentId, Code = v.Code, Name = v.Name,
                Section = v.Section, ResultType = v.ResultType, Unit = v.Unit,
                SortOrder = v.SortOrder, Number = v.Number, Text = v.Text,
                Flag = v.Flag, NormalLow = v.NormalLow, NormalHigh = v.NormalHigh,
                NormalText = v.NormalText, CriticalLow = v.CriticalLow,
                CriticalHigh = v.CriticalHigh, CriticalText = v.CriticalText,
            }).ToList(),
        };
        // The copy gets its own value rows; the released version and its values stay as they are.
        db.ResultVersions.Add(next);
        // LatestVersionNo advances to the new number, for example from 2 to 3, and the worklist
        // uses it to find the version to scan for critical flags.
        result.LatestVersionNo = next.VersionNo;
        // With Status entered and ReleasedVersionNo unchanged, Work reports this item as amending.
        result.Status = "entered";

        Audit.Add(db, now, user.Id, "result.amendment_started", "Result", Label(order, item),
            reason, new { version = next.VersionNo });
        try
        {
            // A unique-key collision, such as two amendments racing for the same number, becomes
            // the usual conflict code.
            await db.SaveChangesAsync(ct);
        }
        catch (DbUpdateException ex) when (ex.InnerException is Npgsql.PostgresException
                { SqlState: Npgsql.PostgresErrorCodes.UniqueViolation })
        {
            throw new AuthException("changed_by_someone_else", 409);
        }
        db.ChangeTracker.Clear();
        return await ItemAsync(user, orderItemId, ct);
    }

    /// <summary>
    /// Every write in this file goes through this method, so the permission, department and
    /// liveness rules are the same for each.
    /// </summary>
    private async Task<(OrderItem item, Order order)> ItemForAsync(CurrentUser user, Guid orderItemId,
        string permission, CancellationToken ct)
    {
        var item = await db.OrderItems.AsNoTracking().SingleOrDefaultAsync(i => i.Id == orderItemId, ct)
                   ?? throw new AuthException("result_item_not_found", 404);
        // Users who can see the department but lack this permission get "forbidden"; users with no
        // bench role there get result_not_your_department.
        if (!user.CanIn(permission, item.DepartmentId))
            throw new AuthException(CanSee(user, item.DepartmentId) ? "forbidden" : "result_not_your_department", 403);
        var order = await db.Orders.AsNoTracking().SingleAsync(o => o.Id == item.OrderId, ct);
        // A cancelled item or an inactive order blocks every write, with one code for both.
        if (item.Status != "ordered" || order.Status != "active")
            throw new AuthException("result_item_cancelled", 409);
        return (item, order);
    }

    /// <summary>
    /// An open version is found with ResultStatus.IsOpen; no result and no open version both give
    /// result_not_open.
    /// </summary>
    private async Task<(LabResult result, ResultVersion open)> OpenAsync(Guid orderItemId, uint version, CancellationToken ct)
    {
        var result = await db.Results.Include(x => x.Versions).SingleOrDefaultAsync(x => x.OrderItemId == orderItemId, ct)
                     ?? throw new AuthException("result_not_open", 409);
        db.Entry(result).Property(x => x.Version).OriginalValue = version;
        var open = result.Versions.SingleOrDefault(v => ResultStatus.IsOpen(v.Status))
                   ?? throw new AuthException("result_not_open", 409);
        db.Entry(result).Property(x => x.UpdatedAt).IsModified = true;
        return (result, open);
    }

    /// <summary>
    /// SingleOrDefaultAsync returns null when no specimen link is active and throws if more than
    /// one is.
    /// </summary>
    private Task<Specimen?> ActiveSpecimenAsync(Guid orderItemId, CancellationToken ct)
        => db.SpecimenItems.AsNoTracking()
            .Where(s => s.OrderItemId == orderItemId && s.Active)
            .Join(db.Specimens, s => s.SpecimenId, sp => sp.Id, (_, sp) => sp)
            .SingleOrDefaultAsync(ct);

    /// <summary>
    /// Order "O1" and test code "GLU" give "O1/GLU", the label every audit entry in this file uses.
    /// </summary>
    private static string Label(Order order, OrderItem item) => $"{order.OrderNo}/{item.TestCode}";

    /// <summary>
    /// Reasons are capped at 300 characters and must keep at least 3 after trimming, so "ok" or
    /// null is rejected as reason_required.
    /// </summary>
    private static string Reason(string? value)
    {
        var text = Text(value, 300);
        return text is { Length: >= 3 } ? text : throw new AuthException("reason_required", 400);
    }

    // Both % and _ are wildcards in LIKE — a search for "50%" must mean fifty
    // percent, and two patients named "A_Jaf" shouldn't be one.
    private static string EscapeLike(string s)
        => s.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");

    /// <summary>
    /// Whitespace-only input becomes null rather than "", and 301 characters with max 300 throws
    /// instead of being cut.
    /// </summary>
    private static string? Text(string? value, int max)
    {
        var text = value?.Trim();
        return string.IsNullOrEmpty(text) ? null
            : text.Length <= max ? text : throw new AuthException("text_too_long", 400);
    }

}
