/*
 * Lets an owner remove patients, orders, tests, panels and users from view, list what is hidden,
 * and bring it back. DeleteAsync checks the role and the reason, then dispatches on kind to a
 * per-type handler. Each handler except the order one first tries a physical delete through
 * TryRemoveAsync when its own reference checks pass, and falls back to HideAsync, which stamps
 * ArchivedAt and ArchivedBy. Both paths write the audit event in the same SaveChangesAsync as the
 * change itself. The shared context's change tracker is cleared between steps, so every later read
 * loads fresh rows rather than entities left over from a failed or earlier save.
 */
using Microsoft.EntityFrameworkCore;
using Npgsql;
using Lab.Application;
using Lab.Application.Archive;
using Lab.Application.Orders;
using Lab.Application.Specimens;
using Lab.Domain;
using Lab.Infrastructure.Orders;
using Lab.Infrastructure.Security;
using Lab.Infrastructure.Specimens;

namespace Lab.Infrastructure.Archive;

// Владелец скрывает/удаляет сущности и возвращает скрытое из архива.
// Скрытие обратимо и не нарушает целостность: запись остаётся в БД.
// «Удалить» пациента/тест/панель/пользователя можно, только пока на них
// не ссылаются чужие записи — иначе скроем. Заказ только скрывается.
public sealed class ArchiveService
{
    /// <summary>
    /// The one context for every query and save here; several methods clear its change tracker, so
    /// nothing tracked before such a point may be relied on after it.
    /// </summary>
    private readonly LabDbContext _db;
    private readonly IClock _clock;
    private readonly OrderService _orders;
    private readonly SpecimenService _specimens;

    public ArchiveService(
        LabDbContext db,
        IClock clock,
        OrderService orders,
        SpecimenService specimens)
    {
        _db = db;
        _clock = clock;
        _orders = orders;
        _specimens = specimens;
    }

    /// <summary>
    /// The role is matched by the exact string "owner"; any other actor gets a 403 before anything
    /// is read.
    /// </summary>
    private static void RequireOwner(CurrentUser actor)
    {
        if (!actor.Roles.Contains("owner"))
        {
            throw new AuthException("owner_only", 403);
        }
    }

    /// <summary>
    /// Null becomes empty, and the text is trimmed before the length check: "  ok  " trims to "ok"
    /// of length 2 and is rejected with 400, while a 350-character reason is cut to its first 300
    /// characters.
    /// </summary>
    private static string Reason(string? text)
    {
        string reason = (text ?? "").Trim();
        if (reason.Length < 3)
        {
            throw new AuthException(
                "archive_reason_required", 400);
        }
        return reason.Length <= 300 ? reason : reason[..300];
    }

    /// <summary>
    /// The owner check runs before reason validation, so a non-owner gets 403 even with an empty
    /// reason; an unknown kind is only reported after both checks pass.
    /// </summary>
    public async Task<DeleteResultDto> DeleteAsync(
        CurrentUser actor,
        string kind,
        Guid id,
        DeleteRequest r,
        CancellationToken ct)
    {
        RequireOwner(actor);
        string reason = Reason(r.Reason);
        // Kind strings are matched exactly and case-sensitively.
        return kind switch
        {
            "patient" => await PatientAsync(actor, id, reason, ct),
            "order" => await OrderAsync(actor, id, reason, ct),
            "test" => await TestAsync(actor, id, reason, ct),
            "panel" => await PanelAsync(actor, id, reason, ct),
            "user" => await UserAsync(actor, id, reason, ct),
            _ => throw new AuthException(
                "archive_kind_unknown", 400),
        };
    }

    private async Task<DeleteResultDto> PatientAsync(
        CurrentUser actor, Guid id, string reason, CancellationToken ct)
    {
        Patient patient = await _db.Patients
            .SingleOrDefaultAsync(p => p.Id == id, ct)
            ?? throw new AuthException(
                "archive_not_found", 404);
        // An already hidden patient is refused with 409, so a repeated call writes no second audit
        // event.
        if (patient.ArchivedAt is not null)
        {
            throw new AuthException(
                "archive_already_hidden", 409);
        }
        string label = patient.PatientNo;
        // Because of the short-circuit, any order for this patient, hidden ones included since
        // there is no ArchivedAt filter, skips the delete attempt entirely; otherwise a
        // foreign-key refusal from any other table makes TryRemoveAsync return false and the
        // patient is hidden instead.
        bool gone = !await _db.Orders.AnyAsync(o => o.PatientId == id, ct)
            && await TryRemoveAsync(
                patient, actor, "patient.deleted", "Patient", label, reason, ct);
        if (gone)
        {
            return new DeleteResultDto("patient", "deleted", label);
        }
        // HideAsync clears the tracker first, so the patient loaded above is dropped and read
        // again.
        await HideAsync<Patient>(
            id, actor, "patient.hidden", "Patient", label, reason, ct);
        return new DeleteResultDto("patient", "hidden", label);
    }

    private async Task<DeleteResultDto> OrderAsync(
        CurrentUser actor, Guid id, string reason, CancellationToken ct)
    {
        // Loaded without tracking, so this instance is not caught up in the saves made while
        // cancelling; afterwards only its Status and OrderNo are used.
        Order order = await _db.Orders.AsNoTracking()
            .SingleOrDefaultAsync(o => o.Id == id, ct)
            ?? throw new AuthException(
                "archive_not_found", 404);
        if (order.ArchivedAt is not null)
        {
            throw new AuthException(
                "archive_already_hidden", 409);
        }
        // This query is not run on its own; it is composed as a subquery into the Results check
        // below.
        IQueryable<Guid> items = _db.OrderItems
            .Where(i => i.OrderId == id)
            .Select(i => i.Id);
        // Активный заказ без выпущенных результатов и оплаты перед
        // скрытием отменяем вместе с его пробирками.
        bool hasReleasedResult = await _db.Results
            .AnyAsync(
                x => items.Contains(x.OrderItemId)
                    && x.ReleasedVersionNo != null,
                ct);
        // A payment means any invoice for the order with Paid above zero.
        bool hasPayment = await _db.Invoices
            .AnyAsync(i => i.OrderId == id && i.Paid > 0, ct);
        if (order.Status == "active" && !hasReleasedResult && !hasPayment)
        {
            var active = await _db.Specimens.AsNoTracking()
                .Where(s => s.OrderId == id && s.Status != "rejected")
                .Select(s => new { s.Id, s.Version })
                .ToListAsync(ct);
            // The tracker is cleared before each rejection, so each RejectAsync call starts from
            // fresh rows, and it receives the version read above for that specimen.
            foreach (var specimen in active)
            {
                _db.ChangeTracker.Clear();
                await _specimens.RejectAsync(
                    actor.Id,
                    specimen.Id,
                    new RejectRequest(reason, specimen.Version),
                    ct);
            }
            _db.ChangeTracker.Clear();
            // The order version is read again after the rejections, from the database, rather than
            // taken from the order loaded at the start.
            uint orderVersion = await _db.Orders
                .Where(o => o.Id == id)
                .Select(o => o.Version)
                .SingleAsync(ct);
            await _orders.CancelAsync(
                actor.Id, id, new CancelRequest(reason, orderVersion), ct);
            // Cleared again, so the hide step below does not see entities tracked during
            // cancellation.
            _db.ChangeTracker.Clear();
        }
        // The audit changes record whether a released result or a payment was found; cancelled is
        // true whenever neither was found.
        await HideAsync<Order>(
            id,
            actor,
            "order.hidden",
            "Order",
            order.OrderNo,
            reason,
            ct,
            changes: new
            {
                cancelled = !hasReleasedResult && !hasPayment,
                released = hasReleasedResult,
                paid = hasPayment,
            });
        return new DeleteResultDto("order", "hidden", order.OrderNo);
    }

    private async Task<DeleteResultDto> TestAsync(
        CurrentUser actor, Guid id, string reason, CancellationToken ct)
    {
        TestDefinition test = await _db.Tests
            .SingleOrDefaultAsync(t => t.Id == id, ct)
            ?? throw new AuthException(
                "archive_not_found", 404);
        if (test.ArchivedAt is not null)
        {
            throw new AuthException(
                "archive_already_hidden", 409);
        }
        // Only panels that are not hidden block the test, so a test that sits only in hidden
        // panels may still be deleted or hidden.
        bool inPanel = await _db.Panels.AnyAsync(
            p => p.ArchivedAt == null
                && p.Items.Any(i => i.TestId == id),
            ct);
        if (inPanel)
        {
            throw new AuthException(
                "archive_test_in_panel", 409);
        }
        string label = test.Code;
        // Any order item counts, including items of hidden orders.
        bool ordered = await _db.OrderItems.AnyAsync(i => i.TestId == id, ct);
        // Тест без назначений удаляется вместе с его версиями;
        // назначенный тест только скрывается.
        if (!ordered)
        {
            // The version removals are only staged here and are committed by the same save as the
            // test in TryRemoveAsync; if that save fails, clearing the tracker discards them too.
            List<TestVersion> versions = await _db.TestVersions
                .Where(v => v.TestId == id)
                .ToListAsync(ct);
            _db.TestVersions.RemoveRange(versions);
            if (await TryRemoveAsync(
                test, actor, "test.deleted", "Test", label, reason, ct))
            {
                return new DeleteResultDto("test", "deleted", label);
            }
        }
        // Besides the archive stamp, a hidden test is also set inactive in the same save.
        await HideAsync<TestDefinition>(
            id,
            actor,
            "test.hidden",
            "Test",
            label,
            reason,
            ct,
            also: t => t.IsActive = false);
        return new DeleteResultDto("test", "hidden", label);
    }

    private async Task<DeleteResultDto> PanelAsync(
        CurrentUser actor, Guid id, string reason, CancellationToken ct)
    {
        // The panel is loaded with its items, so they are tracked when the panel is removed.
        TestPanel panel = await _db.Panels.Include(p => p.Items)
            .SingleOrDefaultAsync(p => p.Id == id, ct)
            ?? throw new AuthException(
                "archive_not_found", 404);
        if (panel.ArchivedAt is not null)
        {
            throw new AuthException(
                "archive_already_hidden", 409);
        }
        string label = panel.Code;
        bool ordered = await _db.OrderItems.AnyAsync(i => i.PanelId == id, ct);
        if (!ordered)
        {
            if (await TryRemoveAsync(
                panel, actor, "panel.deleted", "Panel", label, reason, ct))
            {
                return new DeleteResultDto("panel", "deleted", label);
            }
        }
        await HideAsync<TestPanel>(
            id,
            actor,
            "panel.hidden",
            "Panel",
            label,
            reason,
            ct,
            also: p => p.IsActive = false);
        return new DeleteResultDto("panel", "hidden", label);
    }

    private async Task<DeleteResultDto> UserAsync(
        CurrentUser actor, Guid id, string reason, CancellationToken ct)
    {
        // An owner can never remove themselves; this is checked before the user is even loaded.
        if (id == actor.Id)
        {
            throw new AuthException(
                "archive_cannot_delete_self", 409);
        }
        User user = await _db.Users
            .Include(u => u.Roles)
            .SingleOrDefaultAsync(u => u.Id == id, ct)
            ?? throw new AuthException(
                "archive_not_found", 404);
        if (user.ArchivedAt is not null)
        {
            throw new AuthException(
                "archive_already_hidden", 409);
        }
        Guid ownerRole = Permissions.RoleId("owner");
        // The check only applies when the target is an active owner: with two active owners the
        // call proceeds, and with one it is refused with 409, since the query looks for another
        // active owner besides this user.
        bool lastOwner = user.IsActive
            && user.Roles.Any(x => x.RoleId == ownerRole)
            && !await _db.Users.AnyAsync(
                u => u.Id != id
                    && u.IsActive
                    && u.Roles.Any(x => x.RoleId == ownerRole),
                ct);
        if (lastOwner)
        {
            throw new AuthException(
                "last_owner", 409);
        }
        string label = user.Username;
        // На пользователя с записями в аудите ссылается журнал:
        // удалить нельзя — только скрыть с деактивацией.
        bool referenced = await _db.AuditEvents.AnyAsync(
            e => e.ActorUserId == id, ct);
        if (!referenced)
        {
            if (await TryRemoveAsync(
                user, actor, "user.deleted", "User", label, reason, ct))
            {
                return new DeleteResultDto("user", "deleted", label);
            }
        }
        // Отзываем активные сессии скрываемого пользователя.
        DateTimeOffset now = _clock.UtcNow;
        // This update runs in the database immediately, outside the save in HideAsync, so sessions
        // stay revoked even if hiding fails afterwards.
        await _db.Sessions
            .Where(s => s.UserId == id && s.RevokedAt == null)
            .ExecuteUpdateAsync(
                s => s.SetProperty(x => x.RevokedAt, now), ct);
        // Deactivate runs on the freshly reloaded user in the same save as the archive stamp and
        // audit.
        await HideAsync<User>(
            id,
            actor,
            "user.hidden",
            "User",
            label,
            reason,
            ct,
            also: u => u.Deactivate());
        return new DeleteResultDto("user", "hidden", label);
    }

    // Физическое удаление с оставлением следа в аудите одним сохранением:
    // если на сущность ссылаются чужие записи, PostgreSQL отказывает
    // (23503), сохранение откатывается, аудита нет.
    private async Task<bool> TryRemoveAsync(
        object entity,
        CurrentUser actor,
        string action,
        string type,
        string label,
        string reason,
        CancellationToken ct)
    {
        // The removal, any removals staged earlier in the context, and the audit event all go into
        // one save, so they commit together or not at all.
        _db.Remove(entity);
        Audit.Add(
            _db, _clock.UtcNow, actor.Id, action, type, label, reason);
        try
        {
            await _db.SaveChangesAsync(ct);
            return true;
        }
        catch (DbUpdateException e) when (
            e.InnerException is PostgresException { SqlState: PostgresErrorCodes.ForeignKeyViolation })
        {
            // Clearing drops the failed removal and its audit event, so the caller's following
            // HideAsync save does not try them again.
            _db.ChangeTracker.Clear();
            return false;
        }
    }

    // Скрывает запись: помечает ArchivedAt/ArchivedBy тем же
    // сохранением, что и аудит. Трекер очищаем, чтобы перечитать
    // запись заново.
    private async Task HideAsync<T>(
        Guid id,
        CurrentUser actor,
        string action,
        string type,
        string label,
        string reason,
        CancellationToken ct,
        object? changes = null,
        Action<T>? also = null)
        where T : Entity, IArchivable
    {
        _db.ChangeTracker.Clear();
        // SingleAsync throws if the row no longer exists, for example if it was deleted between
        // the earlier load and this read.
        T entity = await _db.Set<T>()
            .SingleAsync(e => e.Id == id, ct);
        DateTimeOffset now = _clock.UtcNow;
        entity.ArchivedAt = now;
        entity.ArchivedBy = actor.Id;
        // The extra change runs before the audit entry is added, so both are part of the single
        // save below.
        also?.Invoke(entity);
        Audit.Add(_db, now, actor.Id, action, type, label, reason, changes);
        await _db.SaveChangesAsync(ct);
    }

    public async Task<List<ArchivedItemDto>> ListAsync(
        CurrentUser actor, CancellationToken ct)
    {
        RequireOwner(actor);
        // The five kinds are read by separate queries, loaded into memory, and only then merged
        // and sorted.
        var all = new List<(string Kind, Guid Id, string Label, DateTimeOffset ArchivedAt, Guid? ArchivedBy)>();
        all.AddRange((await _db.Patients.AsNoTracking()
                .Where(p => p.ArchivedAt != null)
                .Select(p => new
                {
                    p.Id, p.PatientNo, p.FullName,
                    p.ArchivedAt, p.ArchivedBy,
                })
                .ToListAsync(ct))
            .Select(p => (
                "patient",
                p.Id,
                p.PatientNo + " — " + p.FullName,
                p.ArchivedAt!.Value,
                p.ArchivedBy)));
        // The inner join to patients drops any hidden order whose patient row cannot be found; a
        // hidden patient still joins, because patients are not filtered by ArchivedAt here.
        all.AddRange((await (
                from o in _db.Orders.AsNoTracking()
                where o.ArchivedAt != null
                join p in _db.Patients on o.PatientId equals p.Id
                select new
                {
                    o.Id, o.OrderNo, p.FullName,
                    o.ArchivedAt, o.ArchivedBy,
                })
                .ToListAsync(ct))
            .Select(o => (
                "order",
                o.Id,
                o.OrderNo + " — " + o.FullName,
                o.ArchivedAt!.Value,
                o.ArchivedBy)));
        all.AddRange((await _db.Tests.AsNoTracking()
                .Where(t => t.ArchivedAt != null)
                .Select(t => new
                {
                    t.Id, t.Code, t.Name,
                    t.ArchivedAt, t.ArchivedBy,
                })
                .ToListAsync(ct))
            .Select(t => (
                "test",
                t.Id,
                t.Code + " — " + t.Name,
                t.ArchivedAt!.Value,
                t.ArchivedBy)));
        all.AddRange((await _db.Panels.AsNoTracking()
                .Where(p => p.ArchivedAt != null)
                .Select(p => new
                {
                    p.Id, p.Code, p.Name,
                    p.ArchivedAt, p.ArchivedBy,
                })
                .ToListAsync(ct))
            .Select(p => (
                "panel",
                p.Id,
                p.Code + " — " + p.Name,
                p.ArchivedAt!.Value,
                p.ArchivedBy)));
        all.AddRange((await _db.Users.AsNoTracking()
                .Where(u => u.ArchivedAt != null)
                .Select(u => new
                {
                    u.Id, u.Username, u.DisplayName,
                    u.ArchivedAt, u.ArchivedBy,
                })
                .ToListAsync(ct))
            .Select(u => (
                "user",
                u.Id,
                u.Username + " — " + u.DisplayName,
                u.ArchivedAt!.Value,
                u.ArchivedBy)));
        // Distinct archiver ids are gathered so that all display names come from a single query;
        // an id with no matching user leaves the name null.
        var by = all.Where(x => x.ArchivedBy != null)
            .Select(x => x.ArchivedBy!.Value)
            .Distinct()
            .ToList();
        Dictionary<Guid, string> names = await _db.Users.AsNoTracking()
            .Where(u => by.Contains(u.Id))
            .ToDictionaryAsync(u => u.Id, u => u.DisplayName, ct);
        // Newest hidden first across all five kinds together; labels take the form "number or code
        // — name".
        return all
            .OrderByDescending(x => x.ArchivedAt)
            .Select(x => new ArchivedItemDto(
                x.Kind,
                x.Id,
                x.Label,
                x.ArchivedAt,
                x.ArchivedBy is { } userId ? names.GetValueOrDefault(userId) : null))
            .ToList();
    }

    public async Task RestoreAsync(
        CurrentUser actor, string kind, Guid id, CancellationToken ct)
    {
        RequireOwner(actor);
        // The matching entity is loaded tracked, so clearing its archive fields below is saved by
        // SaveChangesAsync.
        IArchivable? entity = kind switch
        {
            "patient" => await _db.Patients.SingleOrDefaultAsync(
                e => e.Id == id, ct),
            "order" => await _db.Orders.SingleOrDefaultAsync(
                e => e.Id == id, ct),
            "test" => await _db.Tests.SingleOrDefaultAsync(
                e => e.Id == id, ct),
            "panel" => await _db.Panels.SingleOrDefaultAsync(
                e => e.Id == id, ct),
            "user" => await _db.Users.SingleOrDefaultAsync(
                e => e.Id == id, ct),
            _ => throw new AuthException(
                "archive_kind_unknown", 400),
        };
        if (entity is null)
        {
            throw new AuthException(
                "archive_not_found", 404);
        }
        // Restoring something that is not hidden is refused with 409.
        if (entity.ArchivedAt is null)
        {
            throw new AuthException(
                "archive_not_hidden", 409);
        }
        // Only the archive stamp is cleared; a test's or panel's IsActive flag, a user's
        // deactivation, and the cancellation or rejections done while hiding an order are not
        // reversed here.
        entity.ArchivedAt = null;
        entity.ArchivedBy = null;
        string label = entity switch
        {
            Patient x => x.PatientNo,
            Order x => x.OrderNo,
            TestDefinition x => x.Code,
            TestPanel x => x.Code,
            User x => x.Username,
            _ => null,
        };
        // The audit action is the kind followed by ".restored", written in the same save as the
        // restore.
        Audit.Add(_db, _clock.UtcNow, actor.Id, kind + ".restored", kind, label);
        await _db.SaveChangesAsync(ct);
    }
}
