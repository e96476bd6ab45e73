/*
 * Runs the order workflow over the lab database: searching and reading orders, creating them with
 * a per-day sequence number, adding tests, and cancelling one test or the whole order. Creation is
 * idempotent: a SHA-256 fingerprint of the request is stored with the client's key, and a replay
 * with the same key and fingerprint returns the stored order. Every change goes through
 * ResolveAsync to turn test and panel IDs into checked lines, then LoadActiveAsync and Touch for
 * the optimistic version check. Each change ends with Billing.SyncAsync, Audit.Add, one
 * SaveChangesAsync and ToDtoAsync to build the response.
 */
using System.Security.Cryptography;
using Lab.Application;
using Lab.Application.Orders;
using Lab.Domain;
using Lab.Infrastructure.Finance;
using Lab.Infrastructure.Licensing;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace Lab.Infrastructure.Orders;

/// <summary>
/// Order workflow: create (atomic daily counter), add tests, cancel by item, and list/get. Mutations
/// re-fetch the aggregate tracked so the concurrency token is loaded with it.
/// </summary>
public sealed partial class OrderService
{
    private readonly LabDbContext db;
    private readonly IClock clock;
    private readonly ILicenseProvider license;

    public OrderService(LabDbContext db, IClock clock, ILicenseProvider license)
    {
        this.db = db;
        this.clock = clock;
        this.license = license;
    }

    /// <summary>
    /// Newest first, at most <paramref name="take"/> rows (default 50, clamped to 1..200).
    /// </summary>
    public async Task<List<OrderSummaryDto>> SearchAsync(string query, Guid? patientId, int? take, CancellationToken ct)
    {
        // A null take gives 50, and 0 or 500 become 1 and 200. A null query becomes empty, which
        // skips the text filter.
        int limit = Math.Clamp(take ?? 50, 1, 200);
        var term = query?.Trim() ?? "";

        var orders = db.Orders.AsNoTracking().Where(o => o.ArchivedAt == null);
        if (patientId is { } pid)
        {
            orders = orders.Where(o => o.PatientId == pid);
        }

        if (term.Length > 0)
        {
            // The term is tried as an order number, as a patient number and as a name key all at
            // once, and any one of them may match.
            var orderNo = OrderNumber.Parse(term);
            var patientNo = PatientNumber.Parse(term);
            var name = PersonKey.Name(term);
            // Each word of the name key is escaped and the words are joined with wildcards, so
            // "ann lee" becomes "%ann%lee%" and matches those words in that order with anything
            // between.
            var like = name.Length == 0 ? null : "%" + string.Join("%", name.Split(' ').Select(EscapeLike)) + "%";

            var patients = db.Patients
                .Where(p => (patientNo != null && p.PatientNo == patientNo)
                    || (like != null && EF.Functions.Like(p.NameKey, like)))
                .Select(p => p.Id);
            orders = orders.Where(o => (orderNo != null && o.OrderNo == orderNo) || patients.Contains(o.PatientId));
        }

        // The limit applies to orders before the join with patients. Only the prices of items
        // still "ordered" are fetched.
        var rows = await orders.OrderByDescending(o => o.CreatedAt).Take(limit)
            .Join(db.Patients, o => o.PatientId, p => p.Id, (o, p) => new
            {
                o.Id, o.OrderNo, p.PatientNo, p.FullName, o.Priority, o.Status, o.CreatedAt,
                Items = o.Items.Where(i => i.Status == "ordered").Select(i => i.Price).ToList(),
            })
            .ToListAsync(ct);

        // Rows are sorted newest first again after loading. A null price counts as 0 in the total
        // and sets the flag that the total is incomplete.
        return rows
            .OrderByDescending(r => r.CreatedAt)
            .Select(r => new OrderSummaryDto(
                r.Id, r.OrderNo, r.PatientNo, r.FullName, r.Priority, r.Status,
                r.Items.Count, r.Items.Sum(p => p ?? 0), r.Items.Any(p => p == null), r.CreatedAt))
            .ToList();
    }

    public async Task<OrderDto> GetAsync(Guid id, CancellationToken ct)
    {
        var o = await db.Orders.AsNoTracking().Include(x => x.Items).SingleOrDefaultAsync(x => x.Id == id, ct)
            ?? throw new AuthException("order_not_found", 404);
        return await ToDtoAsync(o, ct);
    }

    public async Task<OrderDto> CreateAsync(Guid actor, CreateOrderRequest r, CancellationToken ct)
    {
        if (r.IdempotencyKey == Guid.Empty)
        {
            throw new AuthException("idempotency_key_missing", 400);
        }

        // The stored-order lookup comes before the license, priority, patient, doctor and test
        // checks, so a replay gets its stored order without running them again.
        var hash = Fingerprint(r);
        if (await ExistingAsync(r.IdempotencyKey, hash, ct) is { } existing)
        {
            return existing;
        }

        await license.EnsureCanRecordAsync(ct);

        // A null priority is checked as an empty string.
        if (!OrderPriority.All.Contains(r.Priority ?? ""))
        {
            throw new AuthException("priority_invalid", 400);
        }

        string? notes = Text(r.Notes, 500);

        if (!await db.Patients.AnyAsync(p => p.Id == r.PatientId && p.ArchivedAt == null, ct))
        {
            throw new AuthException("patient_not_found", 404);
        }

        if (r.DoctorId is { } doctorId)
        {
            var dr = await db.ReferringDoctors.AsNoTracking().SingleOrDefaultAsync(d => d.Id == doctorId, ct)
                ?? throw new AuthException("doctor_not_found", 404);
            if (!dr.IsActive)
            {
                throw new AuthException("doctor_inactive", 400);
            }
        }

        var lines = await ResolveAsync(r.TestIds, r.PanelIds, ct);
        if (lines.Count == 0)
        {
            throw new AuthException("order_no_tests", 400);
        }

        // The execution strategy may run the whole delegate more than once, so the transaction and
        // the counter upsert sit inside it.
        var strategy = db.Database.CreateExecutionStrategy();
        try
        {
            return await strategy.ExecuteAsync(async () =>
            {
                // The discarded attempt may have left one of its tests behind and the retry re-inserts it.
                db.ChangeTracker.Clear();

                await using var transaction = await db.Database.BeginTransactionAsync(ct);

                var day = LabCalendar.Day(clock.UtcNow);
                // The upsert makes the day's counter row or raises it by one in a single
                // statement, so the first order of a day gets 1 and the next gets 2. The column is
                // named Value because SqlQuery returns a scalar from that column, and the
                // interpolated day is sent as a parameter.
                var sequence = await db.Database.SqlQuery<int>(
                        $"INSERT INTO order_day_counters (\"Day\", \"Last\") VALUES ({day}, 1) ON CONFLICT (\"Day\") DO UPDATE SET \"Last\" = order_day_counters.\"Last\" + 1 RETURNING \"Last\" AS \"Value\"")
                    .ToListAsync(ct);

                var order = new Order
                {
                    OrderNo = OrderNumber.Format(day, sequence.Single()),
                    PatientId = r.PatientId,
                    DoctorId = r.DoctorId,
                    Priority = r.Priority,
                    Notes = notes,
                    CreatedBy = actor,
                    IdempotencyKey = r.IdempotencyKey,
                    RequestHash = hash,
                };
                foreach (var line in lines)
                {
                    order.Items.Add(line.ToItem());
                }

                db.Orders.Add(order);
                await Billing.SyncAsync(db, clock.UtcNow, actor, order, order.Items, ct);

                var patientNo = await db.Patients.Where(p => p.Id == r.PatientId).Select(p => p.PatientNo).SingleAsync(ct);
                Audit.Add(db, clock.UtcNow, actor, "order.created", "Order", order.OrderNo, null,
                    new { patientNo, order.Priority, tests = lines.Select(l => l.Test.Code).ToArray() });
                // Saving comes before the commit, and the counter increment is in the same
                // transaction, so a failed save or commit rolls back the sequence number too.
                await db.SaveChangesAsync(ct);

                await transaction.CommitAsync(ct);

                return await ToDtoAsync(order, ct);
            });
        }
        catch (DbUpdateException ex) when (ex.InnerException is PostgresException
            {
                SqlState: PostgresErrorCodes.UniqueViolation, ConstraintName: "IX_orders_IdempotencyKey",
            })
        {
            // A concurrent request with the same key won the insert. Return its row — after
            // detaching this failed attempt, whose key the winner's row now owns — instead of
            // surfacing a 500 for a client that reused its own key.
            db.ChangeTracker.Clear();
            // This may itself throw idempotency_key_reused if the winning request had a different
            // fingerprint. If no row is found, the original error is thrown again.
            var winner = await ExistingAsync(r.IdempotencyKey, hash, ct);
            if (winner != null)
            {
                return winner;
            }
            throw;
        }
    }

    public async Task<OrderDto> AddItemsAsync(Guid actor, Guid id, AddOrderItemsRequest r, CancellationToken ct)
    {
        await license.EnsureCanRecordAsync(ct);

        // The license check comes before loading, so an unlicensed call fails even for a missing
        // or cancelled order.
        var order = await LoadActiveAsync(id, r.Version, ct);
        var lines = await ResolveAsync(r.TestIds, r.PanelIds, ct);

        // Only tests still "ordered" count as present, so a cancelled test can be added again as a
        // new item.
        var present = order.Items.Where(i => i.Status == "ordered").Select(i => i.TestId).ToHashSet();
        var added = lines.Where(l => !present.Contains(l.Test.Id)).ToList();
        if (added.Count == 0)
        {
            // An empty selection and a selection whose tests are all present already give
            // different error codes.
            throw new AuthException(lines.Count == 0 ? "order_no_tests" : "tests_already_in_order", 400);
        }

        var rows = new List<OrderItem>();
        foreach (var line in added)
        {
            var row = line.ToItem();
            // New rows are linked by OrderId and added to the set, so they are passed to billing
            // by joining them to order.Items.
            row.OrderId = order.Id;
            db.OrderItems.Add(row);
            rows.Add(row);
        }

        // Adding items alone would not change the order row, so Touch makes the save update it and
        // check its version.
        Touch(order);
        await Billing.SyncAsync(db, clock.UtcNow, actor, order, order.Items.Concat(rows), ct);
        Audit.Add(db, clock.UtcNow, actor, "order.items_added", "Order", order.OrderNo, null,
            new { tests = added.Select(l => l.Test.Code).ToArray() });
        await db.SaveChangesAsync(ct);

        return await ToDtoAsync(order, ct);
    }

    /// <summary>
    /// Cancels one test of the order. Refuses the last active test — the caller must cancel the order —
    /// and refuses a test that already has specimen records, since those would be left describing a test
    /// the order no longer carries.
    /// </summary>
    public async Task<OrderDto> CancelItemAsync(Guid actor, Guid id, Guid itemId, CancelRequest r, CancellationToken ct)
    {
        // The reason is checked before the order is loaded, so a missing reason fails even when
        // the order does not exist.
        var reason = Reason(r.Reason);

        var order = await LoadActiveAsync(id, r.Version, ct);

        var item = order.Items.SingleOrDefault(i => i.Id == itemId)
            ?? throw new AuthException("order_item_not_found", 404);
        if (item.Status == "cancelled")
        {
            throw new AuthException("order_item_cancelled", 409);
        }
        // This counts only "ordered" items, so cancelling the last active test is refused even
        // when cancelled items remain.
        if (order.Items.Count(i => i.Status == "ordered") == 1)
        {
            throw new AuthException("order_last_item", 400);
        }

        if (await db.SpecimenItems.AnyAsync(s => s.OrderItemId == itemId && s.Active, ct))
        {
            throw new AuthException("order_item_has_specimen", 409);
        }

        var now = clock.UtcNow;
        item.Status = "cancelled";
        item.CancelReason = reason;
        item.CancelledBy = actor;
        item.CancelledAt = now;

        // Only the item changes, so without Touch the order's version would not be checked.
        Touch(order);
        await Billing.SyncAsync(db, now, actor, order, order.Items, ct);
        Audit.Add(db, now, actor, "order.item_cancelled", "Order", order.OrderNo, reason, new { test = item.TestCode });
        await db.SaveChangesAsync(ct);

        return await ToDtoAsync(order, ct);
    }

    /// <summary>
    /// Cancels the whole order and its tests. Refused while any specimen record of the order is active.
    /// </summary>
    public async Task<OrderDto> CancelAsync(Guid actor, Guid id, CancelRequest r, CancellationToken ct)
    {
        var reason = Reason(r.Reason);

        var order = await LoadActiveAsync(id, r.Version, ct);

        // Cancelled items are included, so an active specimen on any of them still blocks the
        // cancel.
        var itemIds = order.Items.Select(i => i.Id).ToList();
        if (await db.SpecimenItems.AnyAsync(s => itemIds.Contains(s.OrderItemId) && s.Active, ct))
        {
            throw new AuthException("order_has_specimen", 409);
        }

        var now = clock.UtcNow;
        // The order row changes here, so its version is checked on save without Touch.
        order.Status = "cancelled";
        order.CancelReason = reason;
        order.CancelledBy = actor;
        order.CancelledAt = now;
        foreach (var item in order.Items.Where(i => i.Status == "ordered"))
        {
            item.Status = "cancelled";
            item.CancelReason = reason;
            item.CancelledBy = actor;
            item.CancelledAt = now;
        }

        await Billing.SyncAsync(db, now, actor, order, order.Items, ct);
        Audit.Add(db, now, actor, "order.cancelled", "Order", order.OrderNo, reason);
        await db.SaveChangesAsync(ct);

        return await ToDtoAsync(order, ct);
    }

    /// <summary>
    /// The order lines for a selection: panels expanded, each test once, every test existing, active and
    /// in an active department.
    /// </summary>
    private async Task<List<Line>> ResolveAsync(Guid[] testIds, Guid[] panelIds, CancellationToken ct)
    {
        // Null arrays become empty, so an empty selection returns an empty list and callers report
        // order_no_tests.
        testIds ??= [];
        panelIds ??= [];
        var panels = await db.Panels.AsNoTracking().Include(p => p.Items)
            .Where(p => panelIds.Contains(p.Id) && p.ArchivedAt == null).ToListAsync(ct);
        // Archived panels are not loaded, so an archived or unknown panel gives panel_not_found.
        // Duplicate panel IDs are counted once.
        if (panels.Count != panelIds.Distinct().Count())
        {
            throw new AuthException("panel_not_found", 404);
        }

        // Direct tests come first and DistinctBy keeps the first entry. A test picked directly and
        // through a panel is kept once with no panel, and a test in two panels takes the panel
        // that appears first in the loaded list.
        var wanted = testIds.Select(t => (Id: t, Panel: (TestPanel?)null))
            .Concat(panels.SelectMany(p => p.Items.Select(i => (Id: i.TestId, Panel: (TestPanel?)p))))
            .DistinctBy(w => w.Id).ToList();
        var ids = wanted.Select(w => w.Id).ToList();
        var tests = await db.Tests.AsNoTracking().Where(t => ids.Contains(t.Id)).ToDictionaryAsync(t => t.Id, ct);
        var activeDepartments = await db.Departments.AsNoTracking().Where(d => d.IsActive).Select(d => d.Id).ToListAsync(ct);

        var lines = new List<Line>();
        foreach (var w in wanted)
        {
            var test = tests.GetValueOrDefault(w.Id) ?? throw new AuthException("test_not_found", 404);
            if (!test.IsActive || test.ArchivedAt != null)
            {
                throw new AuthException("test_inactive", 400);
            }
            if (!activeDepartments.Contains(test.DepartmentId))
            {
                throw new AuthException("order_department_inactive", 400);
            }
            lines.Add(new Line(test, w.Panel));
        }
        return lines;
    }

    /// <summary>The existing order with this key, if it is the same request; 409 if it is a different one.</summary>
    private async Task<OrderDto?> ExistingAsync(Guid key, string hash, CancellationToken ct)
    {
        // This query is not tracked, so the stored order is only read and never saved here.
        var existing = await db.Orders.AsNoTracking().Include(o => o.Items).SingleOrDefaultAsync(o => o.IdempotencyKey == key, ct);
        if (existing == null)
        {
            return null;
        }
        if (existing.RequestHash != hash)
        {
            throw new AuthException("idempotency_key_reused", 409);
        }
        return await ToDtoAsync(existing, ct);
    }

    /// <summary>
    /// The order tracked, with its optimistic version taken from the request. Cancelled orders refuse
    /// further changes.
    /// </summary>
    private async Task<Order> LoadActiveAsync(Guid id, uint version, CancellationToken ct)
    {
        var order = await db.Orders.Include(o => o.Items).SingleOrDefaultAsync(o => o.Id == id, ct)
            ?? throw new AuthException("order_not_found", 404);

        // Setting the original Version to the client's value makes the save compare the row
        // against the version the client last saw, with Version as the concurrency token. The
        // version is set before the status check, which does not depend on it.
        db.Entry(order).Property(o => o.Version).OriginalValue = version;

        if (order.Status == "cancelled")
        {
            throw new AuthException("order_cancelled", 409);
        }

        return order;
    }

    /// <summary>
    /// Marks the tracked order as changed so that saving it is checked against its version.
    /// </summary>
    private void Touch(Order order)
    {
        // Marking UpdatedAt makes the save issue an UPDATE on the order row even when nothing else
        // on it changed.
        db.Entry(order).Property(o => o.UpdatedAt).IsModified = true;
    }

    private async Task<OrderDto> ToDtoAsync(Order o, CancellationToken ct)
    {
        var patient = await db.Patients.AsNoTracking().Where(p => p.Id == o.PatientId)
            .Select(p => new { p.PatientNo, p.FullName }).SingleAsync(ct);

        string? doctor = o.DoctorId is { } d ? await db.ReferringDoctors.AsNoTracking().Where(x => x.Id == d).Select(x => x.Name).SingleOrDefaultAsync(ct) : null;
        string? createdBy = o.CreatedBy is { } c ? await db.Users.AsNoTracking().Where(u => u.Id == c).Select(u => u.DisplayName).SingleOrDefaultAsync(ct) : null;

        // Every department is loaded so each item can show its department code. A missing
        // department gives an empty code.
        var departments = await db.Departments.AsNoTracking().ToDictionaryAsync(x => x.Id, x => x.Code, ct);

        // False sorts before true, so tests that are not cancelled come first, then by creation
        // time and test code.
        var items = o.Items.OrderBy(i => i.Status == "cancelled")
            .ThenBy(i => i.CreatedAt).ThenBy(i => i.TestCode)
            .Select(i => new OrderItemDto(i.Id, i.TestId, i.TestCode, i.TestName,
                departments.GetValueOrDefault(i.DepartmentId, ""), i.PanelName, i.Price,
                i.Status, i.CancelReason))
            .ToArray();
        // The total and the missing-price flag cover only "ordered" items, just as in SearchAsync.
        var ordered = o.Items.Where(i => i.Status == "ordered").ToList();

        return new OrderDto(o.Id, o.OrderNo, o.PatientId, patient.PatientNo, patient.FullName,
            o.DoctorId, doctor, o.Priority, o.Notes, o.Status, o.CancelReason, o.CreatedAt, createdBy,
            ordered.Sum(i => i.Price ?? 0), ordered.Any(i => i.Price == null), items, o.Version);
    }

    private static string Fingerprint(CreateOrderRequest r)
    {
        // IDs are deduplicated and sorted, so selections like [b, a, a] and [a, b] both give "a,b"
        // and the same fingerprint. Notes are trimmed before hashing.
        var raw = string.Join("|",
            r.PatientId, r.DoctorId?.ToString() ?? "",
            r.Priority ?? "", r.Notes?.Trim() ?? "",
            string.Join(",", (r.TestIds ?? []).Distinct().Order()),
            string.Join(",", (r.PanelIds ?? []).Distinct().Order()));
        // The hash is stored as uppercase hex and compared to the stored value as a string.
        return Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(raw)));
    }

    private static string Reason(string value)
    {
        var text = Text(value, 300);
        // After trimming, the reason must be 3 to 300 characters. A missing or blank reason gives
        // reason_required, and one longer than 300 gives text_too_long.
        return text is { Length: >= 3 } ? text : throw new AuthException("reason_required", 400);
    }

    /// <summary>Escapes a term for LIKE with the default backslash escape.</summary>
    private static string EscapeLike(string s)
    {
        // Backslashes are escaped first so that the escapes added for % and _ are not doubled, so
        // "50%_a" becomes "50\%\_a".
        return s.Replace(@"\", @"\\").Replace("%", @"\%").Replace("_", @"\_");
    }

    private static string? Text(string? value, int max)
    {
        // Blank or whitespace input becomes null rather than an error. Only text longer than max
        // after trimming is refused.
        var text = value?.Trim();
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }
        return text.Length <= max ? text : throw new AuthException("text_too_long", 400);
    }

    /// <summary>
    /// An item takes the test's code, name, department and price when it is ordered, and the
    /// panel's ID and name if it came from a panel.
    /// </summary>
    private sealed record Line(TestDefinition Test, TestPanel? Panel)
    {
        public OrderItem ToItem()
        {
            return new OrderItem
            {
                TestId = Test.Id,
                TestCode = Test.Code,
                TestName = Test.Name,
                DepartmentId = Test.DepartmentId,
                PanelId = Panel?.Id,
                PanelName = Panel?.Name,
                Price = Test.Price,
            };
        }
    }
}
