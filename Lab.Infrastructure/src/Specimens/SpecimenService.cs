using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using Lab.Application;
using Lab.Application.Specimens;
using Lab.Domain;
using Lab.Infrastructure.Laboratory;
using Lab.Infrastructure.Licensing;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Specimens;

/// <summary>
/// Collection and receipt. The order says what the lab wants; this says what it got, in what
/// container, when (US6.001-002, .008, 31052-002.001).
///
/// Collection is where a mislabelled tube enters the chain, so everything goes through here.
/// Every label print is recorded on the specimen's ledger.
/// </summary>
public sealed class SpecimenService(LabDbContext db, IClock clock, ILicenseProvider license)
{
    /// <summary>
    /// The value that means the real type has not been supplied. Kept as one constant so
    /// collection and comparison agree on its spelling.
    /// </summary>
    public const string UnspecifiedType = "unspecified";

    /// <summary>
    /// One specimen, whatever state it is in (NF4).
    /// </summary>
    public async Task<SpecimenDto> GetAsync(Guid id, CancellationToken ct)
    {
        var s = await db.Specimens.AsNoTracking().SingleOrDefaultAsync(x => x.Id == id, ct)
                ?? throw new AuthException("specimen_not_found", 404);
        return await ToDtoAsync(s, ct);
    }

    /// <summary>
    /// One specimen by its number, whatever state it is in (NF4, 31052-002.001). The station reads
    /// this when an operator types or scans a specimen number. A rejected or recollected specimen
    /// is still a real one the operator scanned. A number that does not parse is refused, and one
    /// that does not exist 404s.
    /// </summary>
    public async Task<SpecimenDto> ByNumberAsync(string number, CancellationToken ct)
    {
        var no = SpecimenNumber.Parse(number)
            ?? throw new AuthException("specimen_no_invalid", 400);
        var s = await db.Specimens.AsNoTracking().SingleOrDefaultAsync(x => x.SpecimenNo == no, ct)
                ?? throw new AuthException("specimen_not_found", 404);
        return await ToDtoAsync(s, ct);
    }

    /// <summary>
    /// Specimens by specimen, order or patient number, or by patient name; newest first.
    /// </summary>
    public async Task<List<SpecimenSummaryDto>> SearchAsync(string? query, string? status, int? take,
        CancellationToken ct)
    {
        // A missing take means 50, and values outside 1..200 are pulled in, so 0 gives 1 and 1000
        // gives 200.
        var limit = Math.Clamp(take ?? 50, 1, 200);
        var q = query?.Trim() ?? "";

        IQueryable<Specimen> specimens = db.Specimens.AsNoTracking();
        if (!string.IsNullOrWhiteSpace(status))
        {
            specimens = specimens.Where(s => s.Status == status);
        }
        if (q.Length > 0)
        {
            // Each parser gives null for text not of its shape, and the conditions below are
            // OR-ed. One query can therefore match a specimen, order or patient number and a name
            // at once.
            var specimenNo = SpecimenNumber.Parse(q);
            var orderNo = OrderNumber.Parse(q);
            var patientNo = PatientNumber.Parse(q);
            var key = PersonKey.Name(q);
            // Each word of the name key is escaped and joined with wildcards, so "ab cd" becomes
            // "%ab%cd%" and matches names holding those words in that order with anything between.
            // An empty key turns the name search off.
            var like = key.Length == 0 ? null
                : "%" + string.Join("%", key.Split(' ').Select(EscapeLike)) + "%";

            var patients = db.Patients
                .Where(p => patientNo != null && p.PatientNo == patientNo
                    || like != null && EF.Functions.Like(p.NameKey, like))
                .Select(p => p.Id);
            var orders = db.Orders
                .Where(o => orderNo != null && o.OrderNo == orderNo || patients.Contains(o.PatientId))
                .Select(o => o.Id);
            specimens = specimens.Where(s => specimenNo != null && s.SpecimenNo == specimenNo
                                             || orders.Contains(s.OrderId));
        }

        var page = await Summaries(specimens.OrderByDescending(s => s.CollectedAt).Take(limit))
            .ToListAsync(ct);
        // The joins in Summaries run after Take, and SQL does not promise that a join keeps its
        // input's order, so the page is sorted again in memory.
        return page.OrderByDescending(r => r.CollectedAt).ToList();
    }

    /// <summary>
    /// Urgent orders first, then by age (31052-003.001.008). Only orders that still have
    /// something to collect — a ward round full of completed orders would bury the one lab
    /// actually working on it.
    /// </summary>
    public async Task<List<PendingOrderDto>> PendingAsync(int? take, CancellationToken ct)
    {
        // A missing take means 100, bounded to 1..300.
        var limit = Math.Clamp(take ?? 100, 1, 300);

        // An ordered test counts as pending until a live specimen carries it; a rejected
        // specimen's links are inactive, so its tests count again.
        var rows = await db.Orders.AsNoTracking()
            .Where(o => o.Status == "active" && o.ArchivedAt == null)
            .Select(o => new
            {
                o.Id,
                o.OrderNo,
                o.PatientId,
                o.Priority,
                o.CreatedAt,
                Pending = db.OrderItems.Count(i => i.OrderId == o.Id && i.Status == "ordered"
                    && !db.SpecimenItems.Any(s => s.OrderItemId == i.Id && s.Active)),
            })
            .Where(x => x.Pending > 0)
            .OrderBy(x => x.Priority == "urgent" ? 0 : 1)
            .ThenBy(x => x.CreatedAt)
            .Take(limit)
            .Join(db.Patients, x => x.PatientId, p => p.Id, (x, p) => new
            {
                x.Id,
                x.OrderNo,
                p.PatientNo,
                p.FullName,
                x.Priority,
                x.Pending,
                x.CreatedAt,
            })
            .ToListAsync(ct);

        // As in SearchAsync, the patient join runs after Take, so rows are put back into
        // urgent-first, oldest-first order in memory.
        return rows.OrderBy(r => r.Priority == "urgent" ? 0 : 1).ThenBy(r => r.CreatedAt)
            .Select(r => new PendingOrderDto(r.Id, r.OrderNo, r.PatientNo, r.FullName, r.Priority,
                r.Pending, r.CreatedAt))
            .ToList();
    }

    /// <summary>
    /// What to collect for an order (US6.001-002). Two patients with the same name are still
    /// different people, so the name is shown alongside the number — "the right tube for this
    /// patient", not for "a patient called that".
    /// Each test is here too, not just counted.
    /// </summary>
    public async Task<CollectionDto> CollectionAsync(Guid orderId, CancellationToken ct)
    {
        var order = await db.Orders.AsNoTracking().SingleOrDefaultAsync(o => o.Id == orderId, ct)
                    ?? throw new AuthException("order_not_found", 404);
        var patient = await db.Patients.AsNoTracking().SingleAsync(p => p.Id == order.PatientId, ct);

        var items = await db.OrderItems.AsNoTracking()
            .Where(i => i.OrderId == orderId && i.Status == "ordered"
                && !db.SpecimenItems.Any(x => x.OrderItemId == i.Id && x.Active))
            .Join(db.Tests, i => i.TestId, t => t.Id, (i, t) => new
            {
                i.Id,
                i.TestCode,
                i.TestName,
                i.DepartmentId,
                i.CreatedAt,
                t.SpecimenType,
            })
            .ToListAsync(ct);

        var departments = await db.Departments.AsNoTracking()
            .ToDictionaryAsync(d => d.Id, d => d.Code, ct);

        // One group per specimen type of the tests, that is one per tube; tests with no type
        // set come last.
        var groups = items.GroupBy(i => i.SpecimenType?.Trim() ?? "")
            .OrderBy(g => g.Key.Length == 0)
            .ThenBy(g => g.Key, StringComparer.OrdinalIgnoreCase)
            .Select(g => new CollectionGroupDto(g.Key, g.OrderBy(i => i.CreatedAt)
                .ThenBy(i => i.TestCode)
                .Select(i => new SpecimenTestDto(i.Id, i.TestCode, i.TestName,
                    departments.GetValueOrDefault(i.DepartmentId, "")))
                .ToArray()))
            .ToArray();
        // Every specimen of the order is listed here, rejected ones included.
        var booked = await Summaries(db.Specimens.AsNoTracking()
                .Where(s => s.OrderId == orderId))
            .ToListAsync(ct);

        // The patient's age for the form preview's exact used reference row (US4.006-001.008).
        // Read here rather than stamped on the order: a patient with no recorded birth date on
        // file simply gets no preview row, not an error.
        var age = patient.AgeOn(LabCalendar.Day(clock.UtcNow));
        return new CollectionDto(
            order.Id,
            order.OrderNo,
            order.Status,
            order.Priority,
            order.Notes,
            patient.PatientNo,
            patient.FullName,
            patient.Sex,
            age?.Value,
            age?.Unit,
            groups,
            booked.OrderBy(s => s.CollectedAt).ToArray());
    }

    /// <summary>
    /// Booked together or separately — whatever the lab receives together is one tube, so the
    /// client decides which tests go on it. A repeated idempotency key gives the existing
    /// specimen back: the client retries on a network error and still must not end up with two
    /// tubes for the same visit, which cannot be undone after the tube is out the door.
    /// </summary>
    public async Task<SpecimenDto> CollectAsync(Guid actor, CollectRequest r, CancellationToken ct)
    {
        if (r.IdempotencyKey == Guid.Empty) throw new AuthException("idempotency_key_missing", 400);
        // Ids are deduplicated and sorted and the texts trimmed before hashing. The same tests
        // sent in another order, with duplicates or with extra spaces, still count as the same
        // request.
        var hash = Fingerprint("collect", r.OrderId.ToString(),
            string.Join(",", (r.OrderItemIds ?? []).Distinct().Order()),
            r.SpecimenType?.Trim() ?? "", r.Notes?.Trim() ?? "");

        // Looked up before the license and input checks, so a retry of a booking that already
        // exists returns it even if those checks would now fail.
        var existing = await ExistingAsync(r.IdempotencyKey, hash, ct);
        if (existing != null) return existing;
        await license.EnsureCanRecordAsync(ct);

        // Blank input counts as missing, which is why the one-click path passes UnspecifiedType
        // instead.
        var type = Text(r.SpecimenType, 80)
                   ?? throw new AuthException("specimen_type_required", 400);
        var notes = Text(r.Notes, 300);

        // Deduplicated again here because the copy above was only used for hashing.
        var itemIds = (r.OrderItemIds ?? []).Distinct().ToArray();
        if (itemIds.Length == 0) throw new AuthException("specimen_no_tests", 400);

        return await CreateAsync(actor, r.OrderId, itemIds, type, notes, r.IdempotencyKey, hash,
            null, ct);
    }

    /// <summary>
    /// Recorded on arrival, which may be hours after collection in a real lab
    /// (31052-002.001, 31052-003.003.001). Optimistic locking is what makes the
    /// "accept or rework" call safe — two people must not both act on the same specimen.
    /// </summary>
    public async Task<SpecimenDto> ReceiveAsync(Guid actor, Guid id, ReceiveRequest r, CancellationToken ct)
    {
        Specimen specimen = await LoadAsync(id, r.Version, ct);
        // Checked before the general status test so a rejected tube gets its own error code.
        if (specimen.Status == "rejected")
            throw new AuthException("specimen_rejected", 409);
        if (specimen.Status != "collected")
            throw new AuthException("specimen_not_collected", 409);
        // A missing condition is compared as the empty string.
        if (!SpecimenCondition.All.Contains(r.Condition ?? ""))
            throw new AuthException("specimen_condition_invalid", 400);

        // "Other" says nothing by itself, so it needs a note.
        var note = Text(r.Note, 300);
        if (r.Condition == "other" && note == null)
            throw new AuthException("specimen_condition_note_required", 400);

        DateTimeOffset now = clock.UtcNow;
        specimen.Status = "received";
        specimen.ReceivedAt = now;
        specimen.ReceivedBy = actor;
        specimen.Condition = r.Condition;
        specimen.ConditionNote = note;

        // The event detail is the condition alone, or the condition and its note, e.g. "other: cap
        // loose".
        AddEvent(specimen.Id, "received", now, actor, r.Condition + (note == null ? "" : ": " + note));
        Audit.Add(db, now, actor, "specimen.received", "Specimen", specimen.SpecimenNo, null,
            new { condition = r.Condition });
        await db.SaveChangesAsync(ct);
        return await ToDtoAsync(specimen, ct);
    }

    /// <summary>
    /// One-click receiving: whatever is still to collect on the order is a tube already, so
    /// taking "simple mode" means taking it — created as a specimen and received as acceptable,
    /// without a scanner or a per-tube step. A protocol choice, not forced: without simple mode
    /// the order arrives the way it always did, specimen by specimen (21320-003.001.001.003).
    /// </summary>
    public async Task<CollectionDto> TakeAllAsync(Guid actor, Guid orderId, CancellationToken ct)
    {
        if (!await LaboratoryService.SimpleModeAsync(db, ct))
            throw new AuthException("simple_mode_off", 409);
        var pending = (await CollectionAsync(orderId, ct)).Pending;
        // The count of rejected specimens on the order is part of each key below, so tests freed
        // by a rejection get a new tube instead of the rejected one back.
        var rejected = await db.Specimens.AsNoTracking()
            .CountAsync(s => s.OrderId == orderId && s.Status == "rejected", ct);

        // Each group becomes its own specimen. A specimen that comes back already received, from
        // an earlier press, is left alone, because only a collected one is received.
        foreach (var group in pending)
        {
            // Tests with no specimen type are collected under the unspecified type.
            var ids = group.Tests.Select(t => t.OrderItemId).Order().ToArray();
            var specType = group.SpecimenType.Length == 0 ? UnspecifiedType : group.SpecimenType;

            // One request per group, keyed on the order and its tests: an order-wide key would
            // fold several tubes into one specimen. The key is deterministic on purpose: press
            // the button twice and the same specimens come back.
            var key = new Guid(SHA256.HashData(Encoding.UTF8.GetBytes(
                    $"simple:{orderId}:{string.Join(",", ids)}:{rejected}"))[..16]);
            // Groups come from CollectionAsync, so tests already on a live specimen are not
            // offered again. The fingerprint CollectAsync builds here is the same on every press
            // (same order, sorted ids, type, empty notes), so a repeated key matches instead of
            // tripping idempotency_key_reused.
            var collected = await CollectAsync(actor,
                new CollectRequest(key, orderId, ids, specType, null), ct);

            // Drop what the context tracked so the receipt loads the specimen afresh.
            db.ChangeTracker.Clear();

            // Only a freshly collected specimen is received; nothing is received twice.
            if (collected.Status == "collected")
                await ReceiveAsync(actor, collected.Id,
                    new ReceiveRequest("acceptable", null, collected.Version), ct);
            // Cleared again so the next group's collect and the final read start from an empty
            // tracker.
            db.ChangeTracker.Clear();
        }

        return await CollectionAsync(orderId, ct);
    }

    /// <summary>
    /// Refusing a specimen needs a stated reason (US6.003 “rets sebepleriyle birlikte”). No
    /// per-department permission is checked.
    /// </summary>
    public async Task<SpecimenDto> RejectAsync(Guid actor, Guid id, RejectRequest r, CancellationToken ct)
    {
        // Validated before anything is loaded.
        var reason = Reason(r.Reason);

        Specimen specimen = await LoadAsync(id, r.Version, ct);
        if (specimen.Status == "rejected")
            throw new AuthException("specimen_rejected", 409);

        // A released result must not end up resting on a refused sample.
        if (await db.SpecimenItems.AnyAsync(i => i.SpecimenId == id && i.Active
                && db.Results.Any(x => x.OrderItemId == i.OrderItemId && x.ReleasedVersionNo != null), ct))
            throw new AuthException("specimen_has_released_result", 409);

        DateTimeOffset now = clock.UtcNow;
        specimen.Status = "rejected";
        specimen.RejectedAt = now;
        specimen.RejectedBy = actor;
        specimen.RejectReason = reason;

        // The tests on it are free to be collected again.
        var items = await db.SpecimenItems.Where(i => i.SpecimenId == specimen.Id && i.Active)
            .ToListAsync(ct);
        // The link rows are kept but switched off. Their tests become pending again, while
        // ToDtoAsync, which reads links whatever their Active flag, still lists what the rejected
        // tube carried.
        foreach (var x in items) x.Active = false;
        AddEvent(specimen.Id, "rejected", now, actor, reason);
        Audit.Add(db, now, actor, "specimen.rejected", "Specimen", specimen.SpecimenNo, reason);
        await db.SaveChangesAsync(ct);
        return await ToDtoAsync(specimen, ct);
    }

    /// <summary>
    /// A new tube for the tests the rejected one could not satisfy (US6.003 “yeniden toplanacak
    /// testler”, 31052-003.003.001 “yeniden numune”) — and only those. The client never picks
    /// the tests. Rejecting the second one still leaves any other specimen untouched.
    /// </summary>
    public async Task<SpecimenDto> RecollectAsync(Guid actor, Guid id, RecollectRequest r, CancellationToken ct)
    {
        if (r.IdempotencyKey == Guid.Empty) throw new AuthException("idempotency_key_missing", 400);
        // Only the rejected specimen's id goes into the fingerprint, since the tests are chosen
        // here and never by the client.
        var hash = Fingerprint("recollect", id.ToString());

        var existing = await ExistingAsync(r.IdempotencyKey, hash, ct);
        if (existing != null) return existing;
        await license.EnsureCanRecordAsync(ct);

        Specimen s = await db.Specimens.AsNoTracking().SingleOrDefaultAsync(s => s.Id == id, ct)
                     ?? throw new AuthException("specimen_not_found", 404);
        // The specimen is read untracked, so the version is compared by hand here instead of
        // through the concurrency token.
        if (s.Version != r.Version) throw new AuthException("changed_by_someone_else", 409);
        if (s.Status != "rejected")
            throw new AuthException("specimen_not_rejected", 409);

        // A rejected specimen is replaced once: a second "recollect" of it must not fork into
        // two fresh tubes for the same tests.
        if (await db.Specimens.AsNoTracking().AnyAsync(x => x.RecollectOfId == id, ct))
            throw new AuthException("specimen_recollected", 409);

        // Only tests still ordered and not already on another live specimen.
        var outstanding = await db.SpecimenItems.Where(i => i.SpecimenId == id)
            .Select(i => i.OrderItemId)
            .Where(itemId => db.OrderItems.Any(o => o.Id == itemId && o.Status == "ordered")
                             && !db.SpecimenItems.Any(x => x.OrderItemId == itemId && x.Active))
            .ToArrayAsync(ct);
        // Rejection switched this specimen's links off, so all of its tests were read above. Empty
        // when each of them is on another live specimen or no longer ordered.
        if (outstanding.Length == 0)
            throw new AuthException("specimen_nothing_to_recollect", 409);

        // The new specimen keeps the rejected one's type and notes and points back to it through
        // RecollectOfId. Its collected event carries the old number.
        return await CreateAsync(actor, s.OrderId, outstanding, s.SpecimenType, s.Notes,
            r.IdempotencyKey, hash, s, ct);
    }

    /// <summary>
    /// A label leaving the printer (US6.002 “hatasız basmak / silinmemek”, 31052-003.003.001
    /// “hangi hizmete bağlı ve hangi gün…toplamıştır”). The print is a client action the server
    /// cannot see, so every attempt lands here — the ledger is what shows how many labels a
    /// specimen number has carried.
    /// </summary>
    public async Task<SpecimenDto> LabelPrintedAsync(Guid actor, Guid id, CancellationToken ct)
    {
        Specimen s = await db.Specimens.AsNoTracking().SingleOrDefaultAsync(x => x.Id == id, ct)
                     ?? throw new AuthException("specimen_not_found", 404);
        // Only a rejected specimen is refused; a received one may still be relabelled. The print
        // changes no specimen field, so no version is asked for.
        if (s.Status == "rejected")
            throw new AuthException("specimen_rejected", 409);

        var now = clock.UtcNow;
        AddEvent(s.Id, "label_printed", now, actor, null);
        Audit.Add(db, now, actor, "specimen.label_printed", "Specimen", s.SpecimenNo);
        await db.SaveChangesAsync(ct);
        return await ToDtoAsync(s, ct);
    }

    // ---------------------------------------------------------------- internal

    private async Task<SpecimenDto> CreateAsync(Guid actor, Guid orderId, Guid[] itemIds,
        string type, string? notes, Guid key, string hash, Specimen? recollectOf,
        CancellationToken ct)
    {
        // A hand-opened transaction has to run inside the execution strategy so a retrying
        // strategy can replay the whole block. Everything the block needs is read inside it.
        return await db.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
        {
            // The booking and its link rows commit together, so the tube can never exist without
            // the tests it was drawn for.
            await using var trx = await db.Database.BeginTransactionAsync(ct);

            // No collection while the installation takes in health data only.
            var noCollection = await ChannelGate.HealthDataOnlyAsync(db, license, ct);
            if (noCollection)
                throw new AuthException("channel_no_collection", 409);

            Order order = await db.Orders.SingleOrDefaultAsync(o => o.Id == orderId, ct)
                          ?? throw new AuthException("order_not_found", 404);

            // Orders that are closed or held for attention take no new tube.
            if (order.Status is OrderStatus.Cancelled or OrderStatus.Completed or OrderStatus.NeedsAttention)
                throw new AuthException("order_not_active", 409);

            OrderItem[] orderItems = await db.OrderItems.Where(i => itemIds.Contains(i.Id)).ToArrayAsync(ct);
            // Fewer rows than ids means some id does not exist. Ids belonging to another order are
            // refused the same way.
            if (orderItems.Length != itemIds.Length || orderItems.Any(i => i.OrderId != order.Id))
                throw new AuthException("specimen_no_tests", 400);
            if (orderItems.Any(i => i.Status != "ordered"))
                throw new AuthException("specimen_no_tests", 400);
            // A test already on a live specimen takes no second tube.
            if (await db.SpecimenItems.AnyAsync(x => itemIds.Contains(x.OrderItemId) && x.Active, ct))
                throw new AuthException("specimen_no_tests", 400);

            DateTimeOffset now = clock.UtcNow;

            Specimen specimen = new()
            {
                SpecimenNo = await Counters.NextSpecimenNoAsync(db, now, ct),
                OrderId = order.Id,
                Status = "collected",
                IdempotencyKey = key,
                RequestHash = hash,
                SpecimenType = type,
                Notes = notes,
                CollectedAt = now,
                CollectedBy = actor,
                RecollectOfId = recollectOf?.Id,
            };
            // The link rows below read specimen.Id, so the specimen is added first.
            db.Specimens.Add(specimen);

            foreach (Guid itemId in itemIds.Distinct())
            {
                db.SpecimenItems.Add(new SpecimenItem
                {
                    SpecimenId = specimen.Id,
                    OrderItemId = itemId,
                    Active = true,
                });
            }

            AddEvent(specimen.Id, "collected", now, actor, recollectOf?.SpecimenNo);
            Audit.Add(db, now, actor, "specimen.collected", "Specimen", specimen.SpecimenNo,
                string.Join(",", orderItems.OrderBy(i => i.TestCode).Select(i => i.TestCode)));
            await db.SaveChangesAsync(ct);
            // Saved and committed before the DTO is built, so the read sees the links and events
            // just written.
            await trx.CommitAsync(ct);
            return await ToDtoAsync(specimen, ct);
        });
    }

    private async Task<SpecimenDto?> ExistingAsync(Guid key, string hash, CancellationToken ct)
    {
        Specimen? s = await db.Specimens.AsNoTracking().SingleOrDefaultAsync(x => x.IdempotencyKey == key, ct);
        if (s == null) return null;
        // A known key with a different fingerprint is a different request under a reused key. It
        // is refused rather than answered with the other booking.
        if (s.RequestHash != hash) throw new AuthException("idempotency_key_reused", 409);
        return await ToDtoAsync(s, ct);
    }

    private async Task<Specimen> LoadAsync(Guid id, uint version, CancellationToken ct)
    {
        // Tracked, with the caller's version as the concurrency token.
        Specimen specimen = await db.Specimens.SingleOrDefaultAsync(s => s.Id == id, ct)
                            ?? throw new AuthException("specimen_not_found", 404);
        // EF Core puts a concurrency token's original value in the UPDATE's WHERE clause.
        // Overwriting it with the caller's version makes SaveChangesAsync match no row, and throw,
        // when someone changed the specimen after the caller read it.
        db.Entry(specimen).Property(s => s.Version).OriginalValue = version;
        return specimen;
    }

    private void AddEvent(Guid specimenId, string action, DateTimeOffset at, Guid by, string? detail)
    {
        db.SpecimenEvents.Add(new SpecimenEvent
        {
            SpecimenId = specimenId,
            Action = action,
            At = at,
            By = by,
            Detail = detail,
        });
    }

    /// <summary>
    /// Summaries with the number of booked tests (US6.001-008 "hem bütün testleri"). A query
    /// rather than a per-row lookup, since the search screen can want a hundred at a time.
    /// </summary>
    private IQueryable<SpecimenSummaryDto> Summaries(IQueryable<Specimen> specimens)
    {
        return specimens.Join(db.Orders, s => s.OrderId, o => o.Id, (s, o) => new { s, o })
            .Join(db.Patients, x => x.o.PatientId, p => p.Id, (x, p) => new SpecimenSummaryDto(
                x.s.Id, x.s.SpecimenNo, x.s.SpecimenType, x.s.Status, x.o.OrderNo, p.PatientNo,
                p.FullName, x.o.Priority,
                db.SpecimenItems.Count(i => i.SpecimenId == x.s.Id), x.s.CollectedAt));
    }

    /// <summary>
    /// Condition and rejection reason read as their holder wrote them, and collector /
    /// receiver / rejecter as names (31052-002.001 tube info). Tests are read with the tube,
    /// division included (25634-015).
    /// </summary>
    private async Task<SpecimenDto> ToDtoAsync(Specimen s, CancellationToken ct)
    {
        // All links are read, active or not, so a rejected specimen still shows its tests.
        Guid[] itemIds = await db.SpecimenItems.Where(i => i.SpecimenId == s.Id).Select(i => i.OrderItemId)
            .ToArrayAsync(ct);

        List<SpecimenEvent> events = await db.SpecimenEvents.AsNoTracking()
            .Where(e => e.SpecimenId == s.Id)
            .OrderBy(e => e.At)
            .ToListAsync(ct);

        // Names, not identities: this body goes also to the client.
        Guid[] people = new[] { s.CollectedBy, s.ReceivedBy, s.RejectedBy }
            .Where(x => x != null).Select(x => x!.Value)
            .Concat(events.Select(e => e.By)).Distinct().ToArray();
        // A user who is not found gets a null name rather than an error.
        Dictionary<Guid, string> names = await db.Users.AsNoTracking().Where(u => people.Contains(u.Id))
            .ToDictionaryAsync(u => u.Id, u => u.DisplayName, ct);

        var tests = await db.OrderItems.AsNoTracking()
            .Where(i => itemIds.Contains(i.Id))
            .Join(db.Tests, i => i.TestId, t => t.Id,
                (i, t) => new { i.Id, i.TestCode, i.TestName, i.DepartmentId, i.CreatedAt })
            .ToListAsync(ct);
        Dictionary<Guid, string> departments = await db.Departments.AsNoTracking()
            .ToDictionaryAsync(d => d.Id, d => d.Code, ct);

        string? Name(Guid? id) => id != null && names.TryGetValue(id.Value, out var n) ? n : null;

        var order = await db.Orders.AsNoTracking().Where(o => o.Id == s.OrderId)
            .Select(o => new { o.OrderNo, o.Priority, o.PatientId }).SingleAsync(ct);
        var patient = await db.Patients.AsNoTracking().SingleAsync(p => p.Id == order.PatientId, ct);
        var age = patient.AgeOn(LabCalendar.Day(clock.UtcNow));
        string? recollectOfNo = s.RecollectOfId is { } of
            ? await db.Specimens.AsNoTracking().Where(x => x.Id == of).Select(x => x.SpecimenNo).SingleOrDefaultAsync(ct)
            : null;
        string? recollectedAsNo = await db.Specimens.AsNoTracking().Where(x => x.RecollectOfId == s.Id)
            .Select(x => x.SpecimenNo).FirstOrDefaultAsync(ct);

        return new SpecimenDto(
            s.Id, s.SpecimenNo, s.SpecimenType, s.Status, s.Notes, s.OrderId, order.OrderNo, order.Priority,
            order.PatientId, patient.PatientNo, patient.FullName, patient.Sex, age?.Value, age?.Unit, s.CollectedAt,
            Name(s.CollectedBy), s.ReceivedAt, Name(s.ReceivedBy), s.Condition, s.ConditionNote,
            s.RejectedAt, Name(s.RejectedBy), s.RejectReason, recollectOfNo, recollectedAsNo,
            tests.OrderBy(t => t.CreatedAt).ThenBy(t => t.TestCode)
                .Select(t => new SpecimenTestDto(t.Id, t.TestCode, t.TestName,
                    departments.GetValueOrDefault(t.DepartmentId, "")))
                .ToArray(),
            events.Select(e => new SpecimenEventDto(e.Action, e.At, Name(e.By), e.Detail)).ToArray(), s.Version);
    }

    /// <summary>
    /// Upper-case hex of a SHA-256 over the parts joined with "|", always 64 characters.
    /// </summary>
    private static string Fingerprint(params string[] parts) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("|", parts))));

    private static string Reason(string? value)
    {
        var reason = Text(value, 300);
        // Text has already turned blank input into null and refused anything over 300 characters,
        // so this adds only the three-character floor; "no" is refused.
        return reason is { Length: >= 3 }
            ? reason
            : throw new AuthException("reason_required", 400);
    }

    /// <summary>
    /// Backslash is escaped first so the backslashes added for % and _ are not doubled. Backslash
    /// is PostgreSQL's default LIKE escape.
    /// </summary>
    private static string EscapeLike(string s) =>
        s.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");

    /// <summary>
    /// Trimmed first. Empty or whitespace input gives null, and over-long text is refused with
    /// text_too_long rather than cut, e.g. a 301-character note when the limit is 300.
    /// </summary>
    private static string? Text(string? value, int max)
    {
        var s = value?.Trim();
        if (string.IsNullOrEmpty(s)) return null;
        if (s.Length <= max) return s;
        throw new AuthException("text_too_long", 400);
    }
}
