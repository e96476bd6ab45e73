/*
 * Manages a lab's stock. It keeps suppliers and items, takes purchase orders and receives them
 * into lots, issues stock to departments earliest expiry first, adjusts or rejects lots, and pays
 * suppliers. Write operations validate the request first. They then run inside an EF Core
 * execution strategy that clears the change tracker and opens a transaction, so each attempt
 * rereads state and commits the document number, lot changes, movement rows, audit entry and any
 * Billing posting together. Issues and payments carry an idempotency key and a SHA-256 request
 * fingerprint, so a repeated request returns the stored result. Read methods load rows untracked
 * and shape them into DTOs through shared private helpers.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Lab.Application;
using Lab.Application.Inventory;
using Lab.Domain;
using Lab.Infrastructure.Finance;
using Lab.Infrastructure.Licensing;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Inventory;

/// <summary>
/// مدیریت موجودی و مصرف به اساس FEFO
/// </summary>
public sealed class InventoryService(LabDbContext db, IClock clock, ILicenseProvider license)
{
    /// <summary>
    /// Recomputed from the injected clock on every read, so two reads can fall on different days;
    /// several methods copy it into a local so their checks use one day.
    /// </summary>
    private DateOnly Today => LabCalendar.Day(clock.UtcNow);

    // ============ کالا ============

    public async Task<List<SupplierDto>> SuppliersAsync(CancellationToken ct) =>
        await db.Suppliers.AsNoTracking().OrderBy(s => s.Name)
            .Select(s => new SupplierDto(s.Id, s.Name, s.Phone, s.Address, s.Note, s.IsActive, s.Version))
            .ToListAsync(ct);

    /// <summary>تأمین‌کننده جدید (id تهی) یا ویرایش قبلی.</summary>
    public async Task<SupplierDto> SaveSupplierAsync(
        Guid actor, Guid? id, SaveSupplierRequest r, CancellationToken ct)
    {
        // Text trims the name and throws for more than 150 characters; a blank name comes back as
        // null and turns into supplier_name_required.
        var name = Text(r.Name, 150) ?? throw new AuthException("supplier_name_required");

        Supplier supplier;
        // A null id creates a supplier; a value edits that row or fails with 404.
        if (id is { } existing)
        {
            supplier = await db.Suppliers.SingleOrDefaultAsync(s => s.Id == existing, ct)
                ?? throw new AuthException("supplier_not_found", 404);
            // The client's Version becomes the original value EF Core compares at save time, so an
            // edit based on a stale read is rejected instead of overwriting newer data.
            db.Entry(supplier).Property(s => s.Version).OriginalValue = r.Version;
        }
        else
        {
            supplier = new Supplier();
            db.Suppliers.Add(supplier);
        }

        // Names are compared case-insensitively against every other supplier, with the row itself
        // excluded by Id. The unique-violation catch below still covers two requests that both
        // pass this check at once.
        if (await db.Suppliers.AnyAsync(s => s.Id != supplier.Id && s.Name.ToLower() == name.ToLower(), ct))
            throw new AuthException("supplier_name_taken", 409);

        // Optional fields go through Text, so blank strings are stored as null and overlong ones
        // throw text_too_long.
        supplier.Name = name;
        supplier.Phone = Text(r.Phone, 30);
        supplier.Address = Text(r.Address, 200);
        supplier.Note = Text(r.Note, 300);
        supplier.IsActive = r.IsActive;
        Audit.Add(db, clock.UtcNow, actor, "supplier.saved", nameof(Supplier), supplier.Id.ToString(),
            null, new { name, active = r.IsActive });

        // A database unique violation gets the same supplier_name_taken code as the pre-check, so
        // callers see one error for both paths.
        try { await db.SaveChangesAsync(ct); }
        catch (DbUpdateException ex) when (ex.InnerException is Npgsql.PostgresException { SqlState: Npgsql.PostgresErrorCodes.UniqueViolation })
        {
            throw new AuthException("supplier_name_taken", 409);
        }
        return new SupplierDto(supplier.Id, supplier.Name, supplier.Phone, supplier.Address, supplier.Note,
            supplier.IsActive, supplier.Version);
    }

    /// <summary>
    /// Returns items sorted by code, optionally active only, with the stock figures that
    /// ItemDtosAsync computes.
    /// </summary>
    public async Task<List<InventoryItemDto>> ItemsAsync(bool activeOnly, CancellationToken ct)
    {
        IQueryable<InventoryItem> query = db.InventoryItems.AsNoTracking().AsQueryable();
        if (activeOnly) query = query.Where(i => i.IsActive);
        return await ItemDtosAsync(await query.OrderBy(i => i.Code).ToListAsync(ct), ct);
    }

    public async Task<InventoryItemDto> SaveItemAsync(
        Guid actor, Guid? id, SaveInventoryItemRequest r, CancellationToken ct)
    {
        // Codes are trimmed, limited to 30 characters and uppercased with invariant rules, so '
        // ab1 ' is stored and compared as 'AB1'.
        var code = Text(r.Code, 30)?.ToUpperInvariant();
        var name = Text(r.Name, 150);
        var unit = Text(r.Unit, 20);
        if (code is null || name is null || unit is null)
            throw new AuthException("item_fields_required");
        // A null Kind is looked up as an empty string in ItemKind.All.
        if (!ItemKind.All.Contains(r.Kind ?? ""))
            throw new AuthException("item_kind_invalid");
        // Zero is accepted as is and means no minimum, because ItemDtosAsync only flags low stock
        // when MinQuantity is above zero. Any other value must pass Quantity.IsValid.
        if (r.MinQuantity != 0 && !Quantity.IsValid(r.MinQuantity))
            throw new AuthException("quantity_invalid");
        // A department is optional, but a given one must exist.
        if (r.DepartmentId is { } d && !await db.Departments.AnyAsync(x => x.Id == d, ct))
            throw new AuthException("department_not_found", 404);

        InventoryItem item;
        if (id is { } existing)
        {
            item = await db.InventoryItems.SingleOrDefaultAsync(i => i.Id == existing, ct)
                ?? throw new AuthException("item_not_found", 404);
            // As in SaveSupplierAsync, the client's Version is the expected original value when
            // saving.
            db.Entry(item).Property(i => i.Version).OriginalValue = r.Version;
        }
        else
        {
            item = new InventoryItem();
            db.InventoryItems.Add(item);
        }

        // An exact comparison is enough because codes are already uppercased. The catch below
        // handles a concurrent insert of the same code.
        if (await db.InventoryItems.AnyAsync(i => i.Id != item.Id && i.Code == code, ct))
            throw new AuthException("item_code_taken", 409);

        item.Code = code;
        item.Name = name;
        item.Unit = unit;
        item.Kind = r.Kind;
        item.DepartmentId = r.DepartmentId;
        item.MinQuantity = r.MinQuantity;
        item.TracksExpiry = r.TracksExpiry;
        item.IsActive = r.IsActive;
        // The audit entry is keyed by item code, not by Id.
        Audit.Add(db, clock.UtcNow, actor, "inventory_item.saved", nameof(InventoryItem), code,
            null, new { name, unit, kind = r.Kind, min = r.MinQuantity, expiry = r.TracksExpiry, active = r.IsActive });

        try { await db.SaveChangesAsync(ct); }
        catch (DbUpdateException ex) when (ex.InnerException is Npgsql.PostgresException { SqlState: Npgsql.PostgresErrorCodes.UniqueViolation })
        {
            throw new AuthException("item_code_taken", 409);
        }
        // The saved entity goes through ItemDtosAsync, so the response carries current stock
        // totals and the low-stock flag.
        return (await ItemDtosAsync([item], ct)).Single();
    }

    // ============ موجودی انبار ============

    public async Task<List<LotDto>> LotsAsync(Guid? itemId, bool all, CancellationToken ct)
    {
        // itemId narrows the lots to one item; all=false hides lots whose Remaining has reached
        // zero.
        var query = db.InventoryLots.AsNoTracking().AsQueryable();
        if (itemId is { } i) query = query.Where(l => l.ItemId == i);
        if (!all) query = query.Where(l => l.Remaining > 0);

        // Dated lots sort first, because false orders before true, with the earliest expiry first.
        // Ties go by creation time and lot number, the same order UsableLots uses. At most 2000
        // lots are returned.
        var lots = await query.OrderBy(l => l.ExpiryDate == null).ThenBy(l => l.ExpiryDate)
            .ThenBy(l => l.CreatedAt).ThenBy(l => l.LotNo).Take(2000).ToListAsync(ct);
        return await LotDtosAsync(lots, ct);
    }

    public async Task<StockAlertsDto> AlertsAsync(CancellationToken ct)
    {
        // Low-stock items come from the active item list, where ItemDtosAsync sets the Low flag.
        var items = await ItemsAsync(true, ct);
        // The window is 30 days. Every lot with stock and an expiry up to today plus 30 is
        // fetched, and that includes lots that have already expired.
        var soon = Today.AddDays(30);
        var lots = await db.InventoryLots.AsNoTracking()
            .Where(l => l.Remaining > 0 && l.ExpiryDate != null && l.ExpiryDate <= soon)
            .OrderBy(l => l.ExpiryDate).ToListAsync(ct);
        var dtos = await LotDtosAsync(lots, ct);
        // The fetched lots are split two ways: unexpired available lots count as expiring soon,
        // and expired lots are listed whatever their status. An unexpired rejected lot appears in
        // neither list. The final 30 reports the window.
        return new StockAlertsDto(
            items.Where(i => i.Low).ToArray(),
            dtos.Where(l => !l.Expired && l.Status == "available").ToArray(),
            dtos.Where(l => l.Expired).ToArray(),
            30);
    }

    public async Task<List<StockMovementDto>> MovementsAsync(
        Guid? itemId, DateOnly? from, DateOnly? to, CancellationToken ct)
    {
        // With no dates the range runs from 30 days ago through today, 31 days in all. When only
        // one bound is given it is used for both ends, which gives a single day. An end before the
        // start, or bounds more than 366 days apart, is rejected.
        var (start, end) = (Today.AddDays(-30), Today);
        var first = from ?? to ?? start;
        var last = to ?? from ?? end;
        if (last < first || last.DayNumber - first.DayNumber > 366)
            throw new AuthException("date_range_invalid");

        // Day bounds become UTC midnights, and the end is exclusive at the midnight after the last
        // day. The inner joins keep only movements whose item, user and lot rows are all found.
        var query = from m in db.StockMovements.AsNoTracking()
                    where m.At >= first.ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc)
                        && m.At < last.AddDays(1).ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc)
                    join i in db.InventoryItems.AsNoTracking() on m.ItemId equals i.Id
                    join u in db.Users.AsNoTracking() on m.By equals u.Id
                    join l in db.InventoryLots.AsNoTracking() on m.LotId equals l.Id
                    select new { m, i.Code, i.Name, l.LotNo, u.DisplayName };
        if (itemId is { } item) query = query.Where(x => x.m.ItemId == item);

        // Newest rows come first, with Id breaking ties between movements at the same instant,
        // capped at 1000 rows.
        var rows = await query.OrderByDescending(x => x.m.At).ThenByDescending(x => x.m.Id)
            .Take(1000).ToListAsync(ct);
        // Department codes come from one dictionary instead of a join, because a movement's
        // DepartmentId may be null.
        var departments = await db.Departments.AsNoTracking()
            .ToDictionaryAsync(d => d.Id, d => d.Code, ct);

        return rows.Select(x => new StockMovementDto(
            x.m.Id, x.m.At, x.m.Kind, x.Code, x.Name, x.LotNo, x.m.Quantity, x.m.Value,
            x.m.DepartmentId is { } d ? departments.GetValueOrDefault(d) : null,
            x.m.Reference, x.m.Reason, x.DisplayName)).ToList();
    }

    // ============ خرید ============

    public async Task<List<PurchaseOrderDto>> PurchasesAsync(string? status, CancellationToken ct)
    {
        // Lines are included so that ToDtoAsync can build line DTOs without loading them again.
        IQueryable<PurchaseOrder> query = db.PurchaseOrders.AsNoTracking()
            .Include(p => p.Lines);
        // A null or empty status returns orders of every status.
        if (!string.IsNullOrEmpty(status)) query = query.Where(p => p.Status == status);
        // At most the 500 newest orders. They are converted one at a time because ToDtoAsync runs
        // its own queries on the same context, which cannot run two operations at once.
        var orders = await query.OrderByDescending(p => p.CreatedAt).Take(500).ToListAsync(ct);
        var result = new List<PurchaseOrderDto>();
        foreach (var p in orders)
            result.Add(await ToDtoAsync(p, ct));
        return result;
    }

    /// <summary>
    /// Loads one order with its lines untracked, or fails with 404. The write methods use it to
    /// return fresh state after commit.
    /// </summary>
    public async Task<PurchaseOrderDto> PurchaseAsync(Guid id, CancellationToken ct) =>
        await ToDtoAsync(await db.PurchaseOrders.AsNoTracking().Include(p => p.Lines)
            .SingleOrDefaultAsync(p => p.Id == id, ct) ?? throw new AuthException("purchase_not_found", 404), ct);

    public async Task<PurchaseOrderDto> CreatePurchaseAsync(
        Guid actor, CreatePurchaseRequest r, CancellationToken ct)
    {
        // The license provider can refuse recording before any lookup or validation runs.
        await license.EnsureCanRecordAsync(ct);
        if (r.Lines is not { Length: > 0 }) throw new AuthException("purchase_empty");
        if (r.Lines.Any(l => !Quantity.IsValid(l.Quantity))) throw new AuthException("quantity_invalid");

        var supplier = await db.Suppliers.SingleOrDefaultAsync(s => s.Id == r.SupplierId, ct)
            ?? throw new AuthException("supplier_not_found", 404);
        // Each item may appear on only one line. Two lines for the same item give one distinct id
        // against two lines, which fails with purchase_duplicate_item.
        var ids = r.Lines.Select(l => l.ItemId).Distinct().ToArray();
        if (ids.Length != r.Lines.Length) throw new AuthException("purchase_duplicate_item");
        var found = await db.InventoryItems.AsNoTracking().Where(i => ids.Contains(i.Id)).ToListAsync(ct);
        // A missing item and an inactive item both report item_not_found.
        if (found.Count != ids.Length || found.Any(i => !i.IsActive))
            throw new AuthException("item_not_found", 404);

        var note = Text(r.Note, 300);
        // The strategy may run the lambda more than once. Clearing the tracker drops entities
        // added by a failed attempt, and the transaction makes the counter increment and the order
        // insert commit or roll back together.
        var id = await db.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
        {
            db.ChangeTracker.Clear();
            await using var transaction = await db.Database.BeginTransactionAsync(ct);
            // شماره از همان شمارهٔ کتاب‌های مالی است تا زنجیرهٔ مدارک یکی شود
            var p = new PurchaseOrder
            {
                OrderNo = await NextNumberAsync("P", ct),
                SupplierId = supplier.Id,
                Note = note,
                CreatedBy = actor,
                Lines = r.Lines.Select(l => new PurchaseOrderLine { ItemId = l.ItemId, Quantity = l.Quantity }).ToList(),
            };
            db.PurchaseOrders.Add(p);
            Audit.Add(db, clock.UtcNow, actor, "purchase.created", nameof(PurchaseOrder), p.OrderNo,
                null, new { supplier = supplier.Name, lines = r.Lines.Length });
            // The counter row that NextNumberAsync updated stays locked until this commit, so
            // concurrent orders on the same day wait for each other and take distinct numbers.
            await db.SaveChangesAsync(ct);
            await transaction.CommitAsync(ct);
            return p.Id;
        });
        // The order is reloaded untracked, so the response includes the supplier name, creator
        // name and line details.
        return await PurchaseAsync(id, ct);
    }

    public async Task<PurchaseOrderDto> CancelPurchaseAsync(
        Guid actor, Guid id, CancelPurchaseRequest r, CancellationToken ct)
    {
        // The reason is validated before any query: trimmed, 3 to 300 characters.
        var reason = Reason(r.Reason);
        var p = await db.PurchaseOrders.SingleOrDefaultAsync(x => x.Id == id, ct)
            ?? throw new AuthException("purchase_not_found", 404);
        // A stale Version makes the save fail instead of cancelling an order that has changed
        // meanwhile.
        db.Entry(p).Property(x => x.Version).OriginalValue = r.Version;
        // Only open orders can be cancelled; a completed or already cancelled order gives
        // purchase_closed. Receipts already booked against an open order are left untouched.
        if (p.Status != "open") throw new AuthException("purchase_closed", 409);

        var now = clock.UtcNow;
        p.Status = "cancelled";
        p.CancelledBy = actor;
        p.CancelledAt = now;
        p.CancelReason = reason;
        Audit.Add(db, now, actor, "purchase.cancelled", nameof(PurchaseOrder), p.OrderNo, reason, null);
        await db.SaveChangesAsync(ct);
        return await PurchaseAsync(id, ct);
    }

    /// <summary>
    /// تحویل کالا از تامین‌کننده — سند را بر ارزشی که خریده شد می‌بندد.
    /// هر ردیف یک دستهٔ جدید می‌گیرد.
    /// </summary>
    public async Task<PurchaseOrderDto> ReceiveAsync(
        Guid actor, Guid id, ReceiveGoodsRequest r, CancellationToken ct)
    {
        await license.EnsureCanRecordAsync(ct);
        var invoiceNo = Text(r.SupplierInvoiceNo, 50);
        if (r.Lines is not { Length: > 0 }) throw new AuthException("purchase_empty");
        // More than 200 lines reuses the text_too_long code.
        if (r.Lines.Length > 200) throw new AuthException("text_too_long");

        var today = Today;
        // Each line is checked before any database work: quantity, cost, a required lot number,
        // and an expiry not before today. A lot expiring today is accepted, in line with
        // UsableLots. ToList forces the lazy Select to run here, so these errors surface before
        // the transaction starts.
        var lines = r.Lines.Select(l =>
        {
            if (!Quantity.IsValid(l.Quantity)) throw new AuthException("quantity_invalid");
            if (!Money.IsCount(l.Cost)) throw new AuthException("cost_invalid");
            var lotNo = Text(l.LotNo, 50) ?? throw new AuthException("lot_no_required");
            if (l.ExpiryDate is { } e && e < today) throw new AuthException("lot_already_expired");
            return (l.LineId, l.Quantity, lotNo, l.ExpiryDate, l.Cost);
        }).ToList();

        await db.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
        {
            db.ChangeTracker.Clear();
            // The order is reread inside the transaction, so a retry or a concurrent receipt sees
            // the current Received counts and status.
            await using var transaction = await db.Database.BeginTransactionAsync(ct);
            // همهٔ بررسی‌ها و ثبت‌ها در یک تراکنش انجام می‌شوند
            var p = await db.PurchaseOrders.Include(x => x.Lines).SingleOrDefaultAsync(x => x.Id == id, ct)
                ?? throw new AuthException("purchase_not_found", 404);
            if (p.Status != "open") throw new AuthException("purchase_closed", 409);

            var itemIds = p.Lines.Select(x => x.ItemId).ToArray();
            var items = await db.InventoryItems
                .Where(i => itemIds.Contains(i.Id)).ToDictionaryAsync(i => i.Id, ct);
            var now = clock.UtcNow;

            // The receipt takes its own daily number and adds up the cost of each line into its
            // total.
            var receipt = new GoodsReceipt
            {
                ReceiptNo = await NextNumberAsync("G", ct),
                SupplierId = p.SupplierId,
                PurchaseOrderId = p.Id,
                SupplierInvoiceNo = invoiceNo,
                ReceivedBy = actor,
                Day = LabCalendar.Day(now),
            };

            // Lines are handled in request order, and Received grows as each line is taken, so
            // repeated LineIds add up. With 10 ordered and 4 received, lines of 5 and 2 on the
            // same order line leave 1 after the first, and the second fails with
            // quantity_more_than_ordered.
            foreach (var (lineId, quantity, lotNo, expiry, cost) in lines)
            {
                var line = p.Lines.SingleOrDefault(x => x.Id == lineId)
                    ?? throw new AuthException("purchase_line_not_found");
                if (line.Quantity - line.Received < quantity) throw new AuthException("quantity_more_than_ordered");

                // Each receipt line creates a new lot. Cost is the line's total cost, not a unit
                // price, so a new lot's RemainingValue equals its Cost: 10 units costing 500 give
                // Remaining 10 and RemainingValue 500.
                var lot = new InventoryLot
                {
                    ItemId = line.ItemId,
                    LotNo = lotNo,
                    ExpiryDate = expiry,
                    ReceivedQuantity = quantity,
                    Cost = cost,
                    Remaining = quantity,
                    RemainingValue = cost,
                };
                line.Received += quantity;
                db.InventoryLots.Add(lot);
                receipt.Total += cost;
                receipt.Lines.Add(new GoodsReceiptLine
                {
                    PurchaseOrderLineId = line.Id,
                    ItemId = line.ItemId,
                    LotId = lot.Id,
                    Quantity = quantity,
                    Cost = cost,
                });
                // A positive Receipt movement records the quantity and value entering the lot,
                // with the receipt number as reference.
                db.StockMovements.Add(new StockMovement
                {
                    LotId = lot.Id,
                    ItemId = line.ItemId,
                    Kind = StockMovementKind.Receipt,
                    Quantity = quantity,
                    Value = cost,
                    Reference = receipt.ReceiptNo,
                    By = actor,
                    At = now,
                });
            }

            // The order completes only when every line is fully received. A partial receipt leaves
            // it open for later receipts.
            if (p.Lines.All(x => x.Received == x.Quantity)) p.Status = PurchaseStatus.Completed;
            db.GoodsReceipts.Add(receipt);

            // ========= سند دوبل برای موجودی =========
            var total = receipt.Total;
            // When all costs are zero nothing is posted. Otherwise Inventory is debited and
            // SuppliersPayable credited by the receipt total, the same total that BalancesAsync
            // and PayAsync count as owed.
            if (total > 0)
            {
                await Billing.EnsureOpenAsync(db, now, ct);
                Billing.Post(db, now, actor, "goods_receipt", receipt.ReceiptNo,
                [
                    Billing.Debit(AccountCodes.Inventory, total),
                    Billing.Credit(AccountCodes.SuppliersPayable, total),
                ]);
            }
            Audit.Add(db, now, actor, "goods.received", nameof(PurchaseOrder), p.OrderNo, null,
                new { receipt = receipt.ReceiptNo, total });

            await db.SaveChangesAsync(ct);
            await transaction.CommitAsync(ct);
        });

        return await PurchaseAsync(id, ct);
    }

    // ============ مصرف ============

    /// <summary>
    /// برنامهٔ مصرف FEFO — هیچ تغییری ثبت نمی‌شود.
    /// </summary>
    public async Task<FefoPlanDto> PlanAsync(Guid itemId, decimal quantity, CancellationToken ct)
    {
        // Read-only: lots are loaded untracked and nothing is saved.
        if (!Quantity.IsValid(quantity)) throw new AuthException("quantity_invalid");
        if (!await db.InventoryItems.AnyAsync(i => i.Id == itemId, ct))
            throw new AuthException("item_not_found", 404);

        var lots = await UsableLots(itemId).AsNoTracking().ToListAsync(ct);
        // With usable lots holding 3 and 5, a request for 6 takes 3 then 3 and leaves a shortfall
        // of 0. A request for 10 takes 3 and 5 and leaves a shortfall of 2. The middle figure
        // returned is all usable stock, 8 here.
        var plan = Fefo(lots, quantity);
        var filled = plan.Sum(p => p.Quantity);
        return new FefoPlanDto(
            plan.Select(p => new IssueLotDto(p.Lot.Id, p.Lot.LotNo, p.Lot.ExpiryDate, p.Quantity)).ToArray(),
            lots.Sum(l => l.Remaining), quantity - filled);
    }

    /// <summary>
    /// مصرف واقعی — اگر منبع مشخص نباشد سامانه بر پایهٔ FEFO خودکار انتخاب می‌کند.
    /// هر منبع یک سطر در دفتر گردش دارد.
    /// </summary>
    public async Task<StockIssueDto> IssueAsync(Guid actor, IssueStockRequest r, CancellationToken ct)
    {
        // The fingerprint binds the key to item, department, quantity and the chosen lot (empty
        // when FEFO picks), so ExistingIssueAsync refuses the same key sent with different
        // contents.
        if (r.IdempotencyKey == Guid.Empty) throw new AuthException("idempotency_key_missing");
        var hash = Fingerprint(r.ItemId, r.DepartmentId, r.Quantity, r.LotId?.ToString() ?? "");
        // A replay of a stored request returns the recorded issue before the license and stock
        // checks run again.
        if (await ExistingIssueAsync(r.IdempotencyKey, hash, ct) is { } existing)
            return existing;

        await license.EnsureCanRecordAsync(ct);
        if (!Quantity.IsValid(r.Quantity)) throw new AuthException("quantity_invalid");
        var note = Text(r.Note, 300);

        var item = await db.InventoryItems.AsNoTracking().SingleOrDefaultAsync(i => i.Id == r.ItemId, ct)
            ?? throw new AuthException("item_not_found", 404);
        if (!await db.Departments.AnyAsync(d => d.Id == r.DepartmentId, ct))
            throw new AuthException("department_not_found", 404);

        var strategy = db.Database.CreateExecutionStrategy();
        try
        {
            var id = await strategy.ExecuteAsync(async () =>
            {
                // ریتری باید خواندن را نیز تازه انجام دهد و ردیف‌های نیمه‌تمام را نگه ندارد
                db.ChangeTracker.Clear();
                await using var transaction = await db.Database.BeginTransactionAsync(ct);
                var today = Today;
                List<(InventoryLot Lot, decimal Quantity)> plan;
                // A chosen lot must belong to the item, must not be rejected or expired today, and
                // must hold the whole quantity on its own; it is never combined with other lots.
                if (r.LotId is { } lotId)
                {
                    var chosen = await db.InventoryLots.SingleOrDefaultAsync(l => l.Id == lotId, ct)
                        ?? throw new AuthException("lot_not_found", 404);
                    if (chosen.ItemId != item.Id) throw new AuthException("lot_other_item");
                    if (chosen.Status == "rejected") throw new AuthException("lot_rejected", 409);
                    if (chosen.IsExpired(today)) throw new AuthException("lot_expired", 409);
                    if (chosen.Remaining < r.Quantity) throw new AuthException("stock_not_enough", 409);
                    plan = [(chosen, r.Quantity)];
                }
                else
                {
                    // Without a chosen lot, the tracked usable lots are planned FEFO, and because
                    // they are tracked the Remaining changes below are saved. A plan that covers
                    // less than the request is refused instead of issued in part.
                    plan = Fefo(await UsableLots(item.Id).ToListAsync(ct), r.Quantity);
                    if (plan.Sum(p => p.Quantity) < r.Quantity) throw new AuthException("stock_not_enough", 409);
                }

                var now = clock.UtcNow;
                await Billing.EnsureOpenAsync(db, now, ct);
                var issue = new StockIssue
                {
                    IssueNo = await NextNumberAsync("I", ct),
                    ItemId = item.Id,
                    DepartmentId = r.DepartmentId,
                    Quantity = r.Quantity,
                    Note = note,
                    IssuedBy = actor,
                    Day = LabCalendar.Day(now),
                    IdempotencyKey = r.IdempotencyKey,
                    RequestHash = hash,
                };

                // For each planned lot, ValueOf gives the value of the quantity taken. That amount
                // leaves the lot's RemainingValue and adds to the issue's Value, so the issue
                // value is the sum over its lots.
                foreach (var (lot, take) in plan)
                {
                    var amount = lot.ValueOf(take);
                    lot.Remaining -= take;
                    lot.RemainingValue -= amount;
                    issue.Value += amount;
                    // هر منبع یک ردیف جدا در دفتر گردش می‌گیرد تا ردیابی کاملاً روشن باشد
                    db.StockMovements.Add(new StockMovement
                    {
                        LotId = lot.Id,
                        ItemId = item.Id,
                        Kind = "issue",
                        Quantity = -take,
                        Value = -amount,
                        DepartmentId = r.DepartmentId,
                        Reference = issue.IssueNo,
                        By = actor,
                        At = now,
                    });
                }
                // The debit carries the department, so supplies used are booked against the
                // department that received them.
                db.StockIssues.Add(issue);

                // وقتی همهٔ هزینه صفر است (مثل کالای اهدایی) سند مالی لازم نیست
                if (issue.Value > 0)
                    Billing.Post(db, now, actor, "stock_issue", issue.IssueNo,
                    [
                        Billing.Debit(AccountCodes.SuppliesUsed, issue.Value, r.DepartmentId),
                        Billing.Credit(AccountCodes.Inventory, issue.Value),
                    ]);
                // The audit entry lists the lot numbers drawn, in plan order.
                Audit.Add(db, now, actor, "stock.issued", nameof(InventoryItem), item.Code,
                    note, new { issue = issue.IssueNo, quantity = r.Quantity, lots = plan.Select(p => p.Lot.LotNo).ToArray() });

                await db.SaveChangesAsync(ct);
                await transaction.CommitAsync(ct);
                return issue.Id;
            });
            // The DTO is read back after commit and lists each lot taken.
            return await IssueDtoAsync(id, ct);
        }
        catch (DbUpdateException ex) when (ex.InnerException is Npgsql.PostgresException { SqlState: Npgsql.PostgresErrorCodes.UniqueViolation, ConstraintName: "IX_stock_issues_IdempotencyKey" })
        {
            // This runs when a concurrent request with the same key committed first and the unique
            // index on the key rejected this insert. The tracker is cleared of the failed
            // entities, and the stored issue is returned if its fingerprint matches. A mismatch
            // gives idempotency_key_reused, and an absent row rethrows.
            db.ChangeTracker.Clear();
            if (await ExistingIssueAsync(r.IdempotencyKey, hash, ct) is { } retried)
                return retried;
            throw;
        }
    }

    public async Task<List<StockIssueDto>> IssuesAsync(DateOnly? from, DateOnly? to, CancellationToken ct)
    {
        // The range defaults to today only and spans at most 366 days. Issue Ids come first,
        // newest 1000, and each is expanded by IssueDtoAsync with its own queries.
        var (first, last) = Days(from, to);
        var ids = await (from i in db.StockIssues.AsNoTracking()
            where i.Day >= first && i.Day <= last
            orderby i.CreatedAt descending
            select i.Id).Take(1000).ToListAsync(ct);
        var result = new List<StockIssueDto>();
        foreach (var id in ids)
            result.Add(await IssueDtoAsync(id, ct));
        return result;
    }

    // ============ تعدیل ============

    public async Task<LotDto> AdjustAsync(Guid actor, Guid lotId, AdjustStockRequest r, CancellationToken ct)
    {
        await license.EnsureCanRecordAsync(ct);
        // Kind must be one of StockMovementKind.Adjustments and is stored as the movement kind.
        if (!StockMovementKind.Adjustments.Contains(r.Kind ?? "")) throw new AuthException("adjust_kind_invalid");
        var reason = Reason(r.Reason);

        await db.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
        {
            // ریتری باید همهٔ وضعیت لحظهٔ تراکنش را نو بخواند
            db.ChangeTracker.Clear();
            await using var transaction = await db.Database.BeginTransactionAsync(ct);
            var lot = await db.InventoryLots.SingleOrDefaultAsync(l => l.Id == lotId, ct)
                ?? throw new AuthException("lot_not_found", 404);
            // A stale Version fails at once with a concurrency exception before any calculation,
            // and setting the original value makes the save check it again.
            if (lot.Version != r.Version) throw new DbUpdateConcurrencyException();
            db.Entry(lot).Property(l => l.Version).OriginalValue = r.Version;

            decimal quantity, value;
            // For a count, the request quantity is the counted total, not a change, and zero means
            // nothing is left. With Remaining 8, a count of 5 gives delta -3 valued at
            // -ValueOf(3). A count of 10 gives delta +2 valued at unit cost: a cost of 500 over 10
            // received units makes 100.00, rounded to cents away from zero.
            if (r.Kind == "count")
            {
                if (r.Quantity != 0 && !Quantity.IsValid(r.Quantity)) throw new AuthException("quantity_invalid");
                var delta = r.Quantity - lot.Remaining;
                if (delta == 0) throw new AuthException("count_unchanged");
                quantity = delta;
                // هر تفاوت شمارش به ارزش بهای تمام‌شده این دسته به دفتر مالی منتقل می‌شود
                value = delta < 0
                    ? -lot.ValueOf(-delta)
                    : decimal.Round(lot.Cost * delta / lot.ReceivedQuantity, 2, MidpointRounding.AwayFromZero);
            }
            else
            {
                // Other kinds remove a positive quantity no larger than Remaining. The expired
                // kind is accepted only on a lot that is already expired.
                if (!Quantity.IsValid(r.Quantity)) throw new AuthException("quantity_invalid");
                if (r.Kind == "expired" && !lot.IsExpired(Today))
                    throw new AuthException("lot_not_expired", 409);
                if (r.Quantity > lot.Remaining) throw new AuthException("stock_not_enough", 409);
                quantity = -r.Quantity;
                value = -lot.ValueOf(r.Quantity);
            }

            var now = clock.UtcNow;
            await Billing.EnsureOpenAsync(db, now, ct);
            // Every adjustment gets its own daily reference number, shared by the movement, the
            // posting and the audit entry.
            var reference = await NextNumberAsync("A", ct);

            // Quantity and value are signed, so one addition handles both losses and surpluses.
            lot.Remaining += quantity;
            lot.RemainingValue += value;
            db.StockMovements.Add(new StockMovement
            {
                LotId = lot.Id,
                ItemId = lot.ItemId,
                Kind = r.Kind!,
                Quantity = quantity,
                Value = value,
                Reference = reference,
                Reason = reason,
                By = actor,
                At = now,
            });
            // A zero value, such as on a zero-cost lot, posts nothing. A loss debits StockLosses
            // and credits Inventory; a surplus swaps the two accounts.
            if (value != 0)
            {
                var amount = Math.Abs(value);
                var lines = value < 0
                    ? new[] { Billing.Debit(AccountCodes.StockLosses, amount), Billing.Credit(AccountCodes.Inventory, amount) }
                    : new[] { Billing.Debit(AccountCodes.Inventory, amount), Billing.Credit(AccountCodes.StockLosses, amount) };
                Billing.Post(db, now, actor, "stock_adjustment", reference, lines);
            }

            // The item code is looked up only to key the audit entry.
            var itemCode = await db.InventoryItems.Where(i => i.Id == lot.ItemId).Select(i => i.Code).SingleAsync(ct);
            Audit.Add(db, now, actor, "stock.adjusted", nameof(InventoryItem), itemCode, reason,
                new { reference, kind = r.Kind, lot = lot.LotNo, quantity, value });

            await db.SaveChangesAsync(ct);
            await transaction.CommitAsync(ct);
        });
        return await LotAsync(lotId, ct);
    }

    /// <summary>
    /// Rejection only marks the lot and posts nothing; Remaining stays as it was. UsableLots skips
    /// the lot from now on, and IssueAsync refuses it when it is chosen directly. A single
    /// SaveChanges without an explicit transaction writes it, with the Version comparison.
    /// </summary>
    public async Task<LotDto> RejectLotAsync(Guid actor, Guid lotId, RejectLotRequest r, CancellationToken ct)
    {
        var reason = Reason(r.Reason);
        var lot = await db.InventoryLots.SingleOrDefaultAsync(l => l.Id == lotId, ct)
            ?? throw new AuthException("lot_not_found", 404);
        db.Entry(lot).Property(l => l.Version).OriginalValue = r.Version;
        if (lot.Status == "rejected") throw new AuthException("lot_rejected", 409);

        var now = clock.UtcNow;
        lot.Status = "rejected";
        lot.RejectReason = reason;
        lot.RejectedBy = actor;
        lot.RejectedAt = now;
        var itemCode = await db.InventoryItems.Where(i => i.Id == lot.ItemId).Select(i => i.Code).SingleAsync(ct);
        Audit.Add(db, now, actor, "lot.rejected", nameof(InventoryItem), itemCode, reason, new { lot = lot.LotNo });
        await db.SaveChangesAsync(ct);
        return await LotAsync(lotId, ct);
    }

    // ============ حساب تأمین‌کنندگان ============

    /// <summary>طلب و پرداخت هر تأمین‌کننده.</summary>
    public async Task<List<SupplierBalanceDto>> BalancesAsync(CancellationToken ct)
    {
        // Totals are grouped per supplier in the database. Received uses receipt totals, the
        // amounts credited to SuppliersPayable on receipt.
        var received = await db.GoodsReceipts.AsNoTracking()
            .GroupBy(g => g.SupplierId).Select(g => new { Key = g.Key, Sum = g.Sum(x => x.Total) })
            .ToListAsync(ct);
        var paid = await db.SupplierPayments.AsNoTracking()
            .GroupBy(p => p.SupplierId).Select(g => new { Key = g.Key, Sum = g.Sum(x => x.Amount) })
            .ToListAsync(ct);
        var suppliers = await db.Suppliers.AsNoTracking().OrderBy(s => s.Name).ToListAsync(ct);

        // Each supplier's balance is received minus paid, and suppliers with neither receipts nor
        // payments are left out. For example, 1000 received and 600 paid leave 400 owed.
        return suppliers.Select(s =>
        {
            var r = received.SingleOrDefault(x => x.Key == s.Id)?.Sum ?? 0m;
            var p = paid.SingleOrDefault(x => x.Key == s.Id)?.Sum ?? 0m;
            return new SupplierBalanceDto(s.Id, s.Name, r, p, r - p);
        }).Where(b => b.Received != 0 || b.Paid != 0).ToList();
    }

    public async Task<List<SupplierPaymentDto>> PaymentsAsync(DateOnly? from, DateOnly? to, CancellationToken ct)
    {
        var (first, last) = Days(from, to);
        // Same default range and limit as IssuesAsync. The inner joins keep only payments whose
        // supplier and payer are found, newest 500.
        return await (from p in db.SupplierPayments.AsNoTracking()
                      where p.Day >= first && p.Day <= last
                      join s in db.Suppliers.AsNoTracking() on p.SupplierId equals s.Id
                      join u in db.Users.AsNoTracking() on p.PaidBy equals u.Id
                      orderby p.CreatedAt descending
                      select new SupplierPaymentDto(p.Id, p.PaymentNo, s.Name, p.Amount, p.Source, p.Note,
                          u.DisplayName, p.CreatedAt))
            .Take(500).ToListAsync(ct);
    }

    public async Task<SupplierPaymentDto> PayAsync(Guid actor, PaySupplierRequest r, CancellationToken ct)
    {
        if (r.IdempotencyKey == Guid.Empty) throw new AuthException("idempotency_key_missing");
        // The fingerprint reuses the issue format, with Guid.Empty in the second slot and the
        // source as the extra text; the note plays no part in it.
        var hash = Fingerprint(r.SupplierId, Guid.Empty, r.Amount, r.Source ?? "");
        if (await ExistingPaymentAsync(r.IdempotencyKey, hash, ct) is { } existing)
            return existing;

        await license.EnsureCanRecordAsync(ct);
        if (!Money.IsAmount(r.Amount)) throw new AuthException("amount_invalid");
        if (!ExpenseSource.All.Contains(r.Source ?? "")) throw new AuthException("expense_source_invalid");
        var note = Text(r.Note, 300);

        var strategy = db.Database.CreateExecutionStrategy();
        try
        {
            var paymentId = await strategy.ExecuteAsync(async () =>
            {
                db.ChangeTracker.Clear();
                await using var transaction = await db.Database.BeginTransactionAsync(ct);
                // ردیف تأمین‌کننده برای سریال در پرداخت همزمان قفل می‌شود
                var supplier = await db.Suppliers.SingleOrDefaultAsync(s => s.Id == r.SupplierId, ct)
                    ?? throw new AuthException("supplier_not_found", 404);
                // Flagging UpdatedAt makes SaveChanges write the supplier row even when no value
                // changed, so concurrent payments to the same supplier both update that row inside
                // their transactions.
                db.Entry(supplier).Property(s => s.UpdatedAt).IsModified = true;

                // What is owed is read inside the transaction as receipt totals minus payments.
                // With 1000 received and 600 paid, a payment of 400 passes and one of 450 is
                // refused.
                var owed = await db.GoodsReceipts.Where(g => g.SupplierId == supplier.Id).SumAsync(g => g.Total, ct)
                    - await db.SupplierPayments.Where(p => p.SupplierId == supplier.Id).SumAsync(p => p.Amount, ct);
                if (r.Amount > owed) throw new AuthException("supplier_more_than_owed");

                CashSession? session = null;
                // A cash payment needs the actor's own open cash session, holding at least the
                // amount as opening balance plus the signed sum of its movements.
                if (r.Source == "cash")
                {
                    session = await db.CashSessions.SingleOrDefaultAsync(s => s.CashierId == actor && s.Status == "open", ct)
                        ?? throw new AuthException("cash_not_open", 409);
                    var cashOnHand = session.OpeningBalance
                        + await db.CashMovements.Where(m => m.CashSessionId == session.Id).SumAsync(m => m.Amount, ct);
                    if (cashOnHand < r.Amount) throw new AuthException("cash_not_enough", 409);
                    // The session row is flagged the same way as the supplier row, so it is
                    // written in this transaction.
                    db.Entry(session).Property(s => s.UpdatedAt).IsModified = true;
                }

                var now = clock.UtcNow;
                await Billing.EnsureOpenAsync(db, now, ct);
                var payment = new SupplierPayment
                {
                    PaymentNo = await NextNumberAsync("V", ct),
                    SupplierId = supplier.Id,
                    Amount = r.Amount,
                    Source = r.Source,
                    CashSessionId = session?.Id,
                    Note = note,
                    PaidBy = actor,
                    Day = LabCalendar.Day(now),
                    IdempotencyKey = r.IdempotencyKey,
                    RequestHash = hash,
                };
                db.SupplierPayments.Add(payment);
                // A cash payment also records a negative cash movement tied to the payment's Id,
                // which lowers the session's cash on hand.
                if (session is not null)
                    db.CashMovements.Add(new CashMovement
                    {
                        CashSessionId = session.Id,
                        Kind = "supplier",
                        SourceId = payment.Id,
                        Amount = -r.Amount,
                        At = now,
                    });
                // SuppliersPayable is debited. The credit goes to Cash for a cash payment and to
                // Bank for every other source.
                Billing.Post(db, now, actor, "supplier_payment", payment.PaymentNo,
                [
                    Billing.Debit(AccountCodes.SuppliersPayable, r.Amount),
                    Billing.Credit(session is null ? AccountCodes.Bank : AccountCodes.Cash, r.Amount),
                ]);
                Audit.Add(db, now, actor, "supplier.paid", nameof(Supplier), supplier.Id.ToString(), null,
                    new { payment = payment.PaymentNo, supplier = supplier.Name, amount = r.Amount, source = r.Source });

                await db.SaveChangesAsync(ct);
                await transaction.CommitAsync(ct);
                return payment.Id;
            });
            return await PaymentDtoAsync(paymentId, ct);
        }
        catch (DbUpdateException ex) when (ex.InnerException is Npgsql.PostgresException { SqlState: Npgsql.PostgresErrorCodes.UniqueViolation, ConstraintName: "IX_supplier_payments_IdempotencyKey" })
        {
            // Same recovery as in IssueAsync: a concurrent payment with the same key won the
            // unique index, so the stored payment is returned when its fingerprint matches.
            db.ChangeTracker.Clear();
            if (await ExistingPaymentAsync(r.IdempotencyKey, hash, ct) is { } retried)
                return retried;
            throw;
        }
    }

    // ============ ابزار داخلی ============

    /// <summary>دسته‌های قابل مصرف به ترتیب FEFO: نزدیکترین انقضا اول</summary>
    private IQueryable<InventoryLot> UsableLots(Guid itemId)
    {
        // Only available lots with stock and no passed expiry qualify; a lot expiring today still
        // counts. Dated lots come before undated ones, earliest expiry first, with ties by
        // creation time and lot number. It is returned as a query so that each caller decides
        // whether to track the lots.
        var today = Today;
        return db.InventoryLots.Where(l => l.ItemId == itemId && l.Status == "available"
                && l.Remaining > 0 && (l.ExpiryDate == null || l.ExpiryDate >= today))
            .OrderBy(l => l.ExpiryDate == null).ThenBy(l => l.ExpiryDate)
            .ThenBy(l => l.CreatedAt).ThenBy(l => l.LotNo);
    }

    /// <summary>
    /// Walks the lots in the given order and takes from each the smaller of what is still needed
    /// and what the lot holds, stopping once the need is met, so only the last lot can be used in
    /// part. When stock runs short, the plan covers less than requested and the caller compares the
    /// sum. A request of zero gives an empty plan.
    /// </summary>
    private static List<(InventoryLot Lot, decimal Quantity)> Fefo(IEnumerable<InventoryLot> lots, decimal quantity)
    {
        var plan = new List<(InventoryLot, decimal)>();
        var need = quantity;
        foreach (var lot in lots)
        {
            if (need <= 0) break;
            var take = Math.Min(need, lot.Remaining);
            plan.Add((lot, take));
            need -= take;
        }
        return plan;
    }

    private async Task<List<InventoryItemDto>> ItemDtosAsync(IReadOnlyCollection<InventoryItem> items, CancellationToken ct)
    {
        var ids = items.Select(i => i.Id).ToArray();
        // One query fetches the stocked lots of all the given items, and the per-item grouping is
        // done in memory.
        var lots = await db.InventoryLots.AsNoTracking()
            .Where(l => ids.Contains(l.ItemId) && l.Remaining > 0)
            .Select(l => new { l.ItemId, l.Remaining, l.RemainingValue, l.ExpiryDate, l.Status })
            .ToListAsync(ct);
        var departments = await DepartmentCodesAsync(ct);
        var today = Today;

        return items.Select(i =>
        {
            var mine = lots.Where(l => l.ItemId == i.Id).ToList();
            // Usable means available and not expired. The total quantity and value passed below
            // cover every lot with stock, rejected and expired ones too, while onHand counts
            // usable lots only.
            var usable = mine.Where(l => l.Status == "available" && (l.ExpiryDate is null || l.ExpiryDate >= today)).ToList();
            var onHand = usable.Sum(l => l.Remaining);
            // Low needs an active item, a minimum above zero, and onHand at or below it: a minimum
            // of 10 with 10 usable is low.
            return new InventoryItemDto(i.Id, i.Code, i.Name, i.Unit, i.Kind, i.DepartmentId,
                i.DepartmentId is { } d ? departments.GetValueOrDefault(d) : null,
                i.MinQuantity, i.TracksExpiry, i.IsActive,
                mine.Sum(l => l.Remaining), onHand, mine.Sum(l => l.RemainingValue),
                // اگر هیچ دسته‌ای با تاریخ نداشته باشیم تاریخ انقضا نداریم — null = ندارد
                usable.Where(l => l.ExpiryDate != null).Min(l => l.ExpiryDate),
                i.IsActive && i.MinQuantity > 0 && onHand <= i.MinQuantity, i.Version);
        }).ToList();
    }

    private async Task<LotDto> LotAsync(Guid id, CancellationToken ct)
    {
        // SingleAsync throws when the lot is absent; the callers use it only after their own
        // lookup found the lot.
        var lot = await db.InventoryLots.AsNoTracking().SingleAsync(l => l.Id == id, ct);
        return (await LotDtosAsync(new[] { lot }, ct)).Single();
    }

    private async Task<List<LotDto>> LotDtosAsync(IReadOnlyCollection<InventoryLot> lots, CancellationToken ct)
    {
        var ids = lots.Select(l => l.ItemId).Distinct().ToArray();
        var items = await db.InventoryItems.AsNoTracking().Where(i => ids.Contains(i.Id))
            .ToDictionaryAsync(i => i.Id, ct);
        var today = Today;
        // A lot is flagged expiring soon when it has a date, is not expired today, and expires
        // within 30 days.
        var soon = today.AddDays(30);
        return lots.Select(l =>
        {
            var item = items[l.ItemId];
            return new LotDto(l.Id, l.ItemId, item.Code, item.Name, item.Unit, l.LotNo, l.ExpiryDate,
                l.ReceivedQuantity, l.Cost, l.Remaining, l.RemainingValue, l.Status,
                l.IsExpired(today), l.ExpiryDate is { } e && !l.IsExpired(today) && e <= soon,
                l.RejectReason, l.CreatedAt, l.Version);
        }).ToList();
    }

    /// <summary>
    /// Builds the order DTO from separate untracked queries: item details, supplier name, receipts
    /// with lines in creation order, and the lots those lines created, which give lot number and
    /// expiry.
    /// </summary>
    private async Task<PurchaseOrderDto> ToDtoAsync(PurchaseOrder p, CancellationToken ct)
    {
        var itemIds = p.Lines.Select(l => l.ItemId).Distinct().ToArray();
        var items = await db.InventoryItems.AsNoTracking().Where(i => itemIds.Contains(i.Id)).ToDictionaryAsync(i => i.Id, ct);
        var supplier = await db.Suppliers.AsNoTracking().Where(s => s.Id == p.SupplierId).Select(s => s.Name).SingleAsync(ct);

        var receipts = await db.GoodsReceipts.AsNoTracking()
            .Where(g => g.PurchaseOrderId == p.Id).Include(g => g.Lines)
            .OrderBy(g => g.CreatedAt).ToListAsync(ct);
        var lotIds = receipts.SelectMany(g => g.Lines).Select(l => l.LotId).ToArray();
        var lots = await db.InventoryLots.AsNoTracking().Where(l => lotIds.Contains(l.Id))
            .ToDictionaryAsync(l => l.Id, ct);
        // The order's creator and canceller are added so their names are loaded too. Users not found show as empty.
        var names = await NamesAsync(receipts.Select(g => g.ReceivedBy).Append(p.CreatedBy).Append(p.CancelledBy ?? p.CreatedBy), ct);

        // Lines sort by item code. The canceller name is null when the order was not cancelled or
        // the user is not found, while creator and receiver names fall back to empty.
        return new PurchaseOrderDto(p.Id, p.OrderNo, p.SupplierId, supplier, p.Status, p.Note,
            names.GetValueOrDefault(p.CreatedBy, ""), p.CreatedAt,
            p.CancelledBy is { } by ? names.GetValueOrDefault(by) : null, p.CancelledAt, p.CancelReason,
            p.Lines.Select(l => (l, Item: items[l.ItemId])).OrderBy(x => x.Item.Code)
                .Select(x => new PurchaseOrderLineDto(x.l.Id, x.l.ItemId, x.Item.Code, x.Item.Name, x.Item.Unit,
                    x.Item.TracksExpiry, x.l.Quantity, x.l.Received)).ToArray(),
            receipts.Select(g => new GoodsReceiptDto(g.Id, g.ReceiptNo, p.OrderNo, supplier, g.SupplierInvoiceNo,
                g.Total, names.GetValueOrDefault(g.ReceivedBy, ""), g.CreatedAt,
                g.Lines.Select(l => new GoodsReceiptLineDto(items[l.ItemId].Code, items[l.ItemId].Name,
                    lots[l.LotId].LotNo, lots[l.LotId].ExpiryDate, l.Quantity, l.Cost)).ToArray())).ToArray(),
            p.Version);
    }

    private async Task<StockIssueDto> IssueDtoAsync(Guid id, CancellationToken ct)
    {
        // The lots taken are rebuilt from the issue's movements, matched by issue number and issue
        // kind, in Id order, with quantities negated back to positive.
        var issue = await db.StockIssues.AsNoTracking().SingleAsync(i => i.Id == id, ct);
        var item = await db.InventoryItems.AsNoTracking().Where(i => i.Id == issue.ItemId).SingleAsync(ct);
        var department = await db.Departments.AsNoTracking().Where(d => d.Id == issue.DepartmentId).Select(d => d.Code).SingleAsync(ct);
        var by = await db.Users.AsNoTracking().Where(u => u.Id == issue.IssuedBy).Select(u => u.DisplayName).SingleAsync(ct);
        var parts = await (from m in db.StockMovements.AsNoTracking()
                           where m.Reference == issue.IssueNo && m.Kind == "issue"
                           join l in db.InventoryLots.AsNoTracking() on m.LotId equals l.Id
                           orderby m.Id select new IssueLotDto(l.Id, l.LotNo, l.ExpiryDate, -m.Quantity))
            .ToArrayAsync(ct);
        return new StockIssueDto(issue.Id, issue.IssueNo, item.Code, item.Name, item.Unit, department,
            issue.Quantity, issue.Value, issue.Note, by, issue.CreatedAt, parts);
    }

    private async Task<SupplierPaymentDto> PaymentDtoAsync(Guid id, CancellationToken ct)
    {
        // Returns one payment joined to its supplier name and payer display name; it throws when
        // the payment or either joined row is absent.
        return await db.SupplierPayments.AsNoTracking().Where(x => x.Id == id)
            .Join(db.Suppliers.AsNoTracking(), x => x.SupplierId, s => s.Id, (x, s) => new { p = x, s })
            .Join(db.Users.AsNoTracking(), x => x.p.PaidBy, u => u.Id,
                (x, u) => new SupplierPaymentDto(x.p.Id, x.p.PaymentNo, x.s.Name, x.p.Amount, x.p.Source,
                    x.p.Note, u.DisplayName, x.p.CreatedAt))
            .SingleAsync(ct);
    }

    private async Task<StockIssueDto?> ExistingIssueAsync(Guid key, string hash, CancellationToken ct)
    {
        // At most one issue is expected per key. A stored fingerprint that differs means the key
        // came with other contents, which gives 409.
        var existing = await db.StockIssues.AsNoTracking().Where(i => i.IdempotencyKey == key)
            .Select(i => new { i.Id, i.RequestHash }).SingleOrDefaultAsync(ct);
        if (existing is null) return null;
        if (existing.RequestHash != hash) throw new AuthException("idempotency_key_reused", 409);
        return await IssueDtoAsync(existing.Id, ct);
    }

    private async Task<SupplierPaymentDto?> ExistingPaymentAsync(Guid key, string hash, CancellationToken ct)
    {
        // Mirrors ExistingIssueAsync for payments: null when the key is unused, 409 on a differing
        // fingerprint, otherwise the stored payment.
        var existing = await db.SupplierPayments.AsNoTracking().Where(p => p.IdempotencyKey == key)
            .Select(p => new { p.Id, p.RequestHash }).SingleOrDefaultAsync(ct);
        if (existing is null) return null;
        if (existing.RequestHash != hash) throw new AuthException("idempotency_key_reused", 409);
        return await PaymentDtoAsync(existing.Id, ct);
    }

    /// <summary>
    /// Hashes the pipe-joined fields, encoded as UTF-8, with SHA-256 and returns uppercase hex. The
    /// amount uses the invariant culture, so the text does not depend on the server's locale.
    /// </summary>
    private static string Fingerprint(Guid a, Guid b, decimal amount, string extra) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
            $"{a}|{b}|{amount.ToString(CultureInfo.InvariantCulture)}|{extra}")));

    /// <summary>
    /// Upserts a counter per kind and day. The first call of a day inserts 1, and later calls add
    /// one and return the new value, so numbers run 1, 2, 3 within a kind and day. The interpolated
    /// values go to the database as parameters, and the column is aliased Value as EF Core's scalar
    /// SqlQuery expects. Inside the callers' transactions the updated row stays locked until
    /// commit.
    /// </summary>
    private async Task<string> NextNumberAsync(string kind, CancellationToken ct)
    {
        var day = LabCalendar.Day(clock.UtcNow);
        var last = await db.Database.SqlQuery<int>(
            $"""
            INSERT INTO finance_day_counters ("Kind", "Day", "Last") VALUES ({kind}, {day}, 1)
            ON CONFLICT ("Kind", "Day") DO UPDATE SET "Last" = finance_day_counters."Last" + 1
            RETURNING "Last" AS "Value"
            """).ToListAsync(ct);
        return FinanceNumber.Format(kind, day, last.Single());
    }

    private async Task<Dictionary<Guid, string>> NamesAsync(IEnumerable<Guid> ids, CancellationToken ct)
    {
        // Duplicate ids collapse in the set; ids with no user are simply absent from the result.
        var set = ids.ToHashSet();
        return await db.Users.AsNoTracking().Where(u => set.Contains(u.Id)).ToDictionaryAsync(u => u.Id, u => u.DisplayName, ct);
    }

    /// <summary>
    /// Loads every department's code, because items may point to any of them.
    /// </summary>
    private Task<Dictionary<Guid, string>> DepartmentCodesAsync(CancellationToken ct) =>
        db.Departments.AsNoTracking().ToDictionaryAsync(d => d.Id, d => d.Code, ct);

    /// <summary>
    /// Unlike MovementsAsync, this defaults to today only. A single bound is used for both ends,
    /// and an end before the start or bounds more than 366 days apart are rejected.
    /// </summary>
    private (DateOnly from, DateOnly to) Days(DateOnly? from, DateOnly? to)
    {
        var today = Today;
        var first = from ?? to ?? today;
        var last = to ?? from ?? today;
        if (last < first || last.DayNumber - first.DayNumber > 366) throw new AuthException("date_range_invalid");
        return (first, last);
    }

    /// <summary>
    /// A blank reason or one under 3 characters gives reason_required; one over 300 characters
    /// gives text_too_long from Text.
    /// </summary>
    private static string Reason(string? value)
    {
        var text = Text(value, 300);
        return text is { Length: >= 3 } ? text : throw new AuthException("reason_required");
    }

    /// <summary>
    /// Trims, maps null or blank to null, and throws when the trimmed text exceeds max: '  ab  '
    /// gives 'ab' with max 2 and throws with max 1.
    /// </summary>
    private static string? Text(string? value, int max)
    {
        var t = value?.Trim();
        return string.IsNullOrEmpty(t) ? null : t.Length <= max ? t : throw new AuthException("text_too_long");
    }
}
