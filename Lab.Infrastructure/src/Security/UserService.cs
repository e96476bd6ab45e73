/*
 * Manages staff accounts: listing users, listing the role catalog, creating users with a temporary
 * password, changing their roles, departments and display name, resetting passwords, and
 * activating or deactivating them. Each changing method loads the user with roles and departments,
 * validates the requested role codes and department ids, and applies owner and administrator
 * guards. It then edits the tracked entities, adds an audit entry and saves once at the end. The
 * guards keep at least one other active owner and administrator, and stop actors from removing
 * their own access.
 */
using Lab.Application;
using Lab.Application.Security;
using Lab.Domain;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Security;

public sealed class UserService(LabDbContext db, IClock clock)
{
    private static readonly Guid OwnerRole = Permissions.RoleId("owner");

    public async Task<List<UserDto>> ListAsync(CancellationToken ct)
    {
        var now = clock.UtcNow;
        // Archived users are left out. Rows are materialized first, and then each is mapped with
        // the same `now`, so every lock flag in one list is judged against one instant.
        return (await db.Users.AsNoTracking().Where(u => u.ArchivedAt == null)
            .Include(u => u.Roles).ThenInclude(r => r.Role).Include(u => u.Departments)
            .OrderBy(u => u.Username).ToListAsync(ct))
            .Select(u => ToDto(u, now)).ToList();
    }

    public async Task<List<RoleDto>> RolesAsync(CancellationToken ct)
    {
        var roles = await db.Roles.AsNoTracking().Include(r => r.Permissions).ToListAsync(ct);
        // The position in `Permissions.Roles` sets the display order. A role whose code is not in
        // that list gets index -1 and sorts ahead of all the listed ones.
        var order = Lab.Domain.Permissions.Roles.Select(r => r.Code).ToList();
        return roles.OrderBy(r => order.IndexOf(r.Code))
            .Select(r => new RoleDto(r.Id, r.Code, r.NameEn, r.NameKu, r.NameAr,
                r.Permissions.Select(p => p.PermissionCode).Order().ToArray()))
            .ToList();
    }

    public async Task<TemporaryPasswordDto> CreateAsync(CurrentUser actor, CreateUserRequest request, CancellationToken ct)
    {
        var username = User.Normalize(request.Username);
        // The check runs against the normalized form, so two inputs that normalize alike count as
        // the same username.
        if (await db.Users.AnyAsync(u => u.Username == username, ct))
        {
            throw new AuthException("username_taken", 409);
        }

        var roles = await RoleIdsAsync(request.Roles, ct);
        await CheckDepartmentsAsync(request.Departments, ct);
        // Only an owner may create another owner.
        if (roles.Contains(OwnerRole))
        {
            RequireOwner(actor);
        }

        var temporary = PasswordHasher.NewTemporaryPassword();
        User user;
        try
        {
            user = new User(username, request.DisplayName, PasswordHasher.Hash(temporary), true);
        }
        catch (DomainException ex)
        {
            // A rejection from the `User` constructor is returned as a 400 carrying the domain
            // message unchanged.
            throw new AuthException(ex.Message, 400);
        }
        user.Roles.AddRange(roles.Select(r => new UserRole { UserId = user.Id, RoleId = r }));
        user.Departments.AddRange((request.Departments ?? []).Distinct().Select(d => new UserDepartment { UserId = user.Id, DepartmentId = d }));
        db.Users.Add(user);
        // The audit records the requested role codes rather than resolved ids. It sorts them and
        // the department ids so the logged payload does not depend on input order.
        Audit.Add(db, clock.UtcNow, actor.Id, "user.created", "User", user.Id.ToString(), null, new { username, roles = (request.Roles ?? []).Order().ToArray(), departments = (request.Departments ?? []).Order().ToArray() });
        await db.SaveChangesAsync(ct);
        return new TemporaryPasswordDto(user.Id, user.Username, temporary);
    }

    public async Task<UserDto> UpdateAccessAsync(CurrentUser actor, Guid id, UpdateUserAccessRequest request, CancellationToken ct)
    {
        var user = await LoadAsync(id, ct);
        var roles = await RoleIdsAsync(request.Roles, ct);
        await CheckDepartmentsAsync(request.Departments, ct);
        var wasOwner = IsOwner(user);
        // An owner is needed whenever the target is already an owner or is being made one.
        if (wasOwner || roles.Contains(OwnerRole))
        {
            RequireOwner(actor);
        }
        // Dropping the owner role is refused for the actor's own account. For anyone else it needs
        // another active owner to remain.
        if (wasOwner && !roles.Contains(OwnerRole))
        {
            if (id == actor.Id)
            {
                throw new AuthException("cannot_change_own_access", 400);
            }
            await EnsureAnotherOwnerAsync(id, ct);
        }

        // Losing administration may not leave the organization without an administrator.
        var adminRole = Permissions.RoleId("admin");
        if (id == actor.Id && user.Roles.Any(r => r.RoleId == adminRole) && !roles.Contains(adminRole))
        {
            throw new AuthException("cannot_change_own_access", 400);
        }
        // This applies to any actor, so one admin cannot demote the last other active admin.
        if (user.Roles.Any(r => r.RoleId == adminRole) && !roles.Contains(adminRole))
        {
            await EnsureAnotherAdminAsync(id, ct);
        }

        // These values are captured before any change, for the audit entry's `before` section.
        var oldRoles = user.Roles.Select(r => r.Role.Code).Order().ToArray();
        var oldDepartments = user.Departments.Select(d => d.DepartmentId).Order().ToArray();
        var oldName = user.DisplayName;
        // A blank or missing display name keeps the current one.
        user.DisplayName = string.IsNullOrWhiteSpace(request.DisplayName) ? user.DisplayName : request.DisplayName.Trim();

        var departments = (request.Departments ?? []).Distinct().ToList();
        // Roles are reconciled as a set difference. For example, current {admin, viewer} and
        // requested {viewer, editor} drops admin, keeps viewer and adds editor.
        user.Roles.RemoveAll(r => !roles.Contains(r.RoleId));
        user.Roles.AddRange(roles.Where(r => user.Roles.All(x => x.RoleId != r)).Select(r => new UserRole { UserId = user.Id, RoleId = r }));
        // `ToList` snapshots the departments to drop before `Remove` runs. Their link rows are
        // deleted here, before the collection itself is trimmed further down.
        foreach (var d in user.Departments.Where(d => !departments.Contains(d.DepartmentId)).ToList())
        {
            db.UserDepartments.Remove(d);
        }

        // Each dropped role link still tracked for this user is marked Deleted, so saving deletes
        // those rows rather than only taking them out of the navigation list.
        foreach (var entry in db.ChangeTracker.Entries<UserRole>().Where(e => e.Entity.UserId == user.Id && !roles.Contains(e.Entity.RoleId)).ToList())
        {
            entry.State = EntityState.Deleted;
        }
        user.Departments.RemoveAll(d => !departments.Contains(d.DepartmentId));
        user.Departments.AddRange(departments.Where(d => user.Departments.All(x => x.DepartmentId != d)).Select(d => new UserDepartment { UserId = user.Id, DepartmentId = d }));
        user.UpdatedAt = clock.UtcNow;
        Audit.Add(db, clock.UtcNow, actor.Id, "user.access_changed", "User", user.Id.ToString(), null, new
        {
            before = new { roles = oldRoles, departments = oldDepartments, DisplayName = oldName },
            after = new { roles = (request.Roles ?? []).Order().ToArray(), departments = departments.Order().ToArray(), user.DisplayName }
        });
        await db.SaveChangesAsync(ct);
        // The user is loaded again so that newly added role links carry their `Role` navigation,
        // which `ToDto` reads for the role code.
        return ToDto(await LoadAsync(id, ct), clock.UtcNow);
    }

    public async Task<TemporaryPasswordDto> ResetPasswordAsync(CurrentUser actor, Guid id, CancellationToken ct)
    {
        var user = await LoadAsync(id, ct);
        if (IsOwner(user))
        {
            RequireOwner(actor);
        }
        var temporary = PasswordHasher.NewTemporaryPassword();
        var now = clock.UtcNow;
        // Resetting the password invalidates every open session as well.
        user.ResetPassword(PasswordHasher.Hash(temporary), now);
        // `ExecuteUpdateAsync` runs straight against the database, apart from the
        // `SaveChangesAsync` that follows.
        await RevokeSessionsAsync(id, now, ct);
        Audit.Add(db, now, actor.Id, "user.password_reset", "User", id.ToString());
        await db.SaveChangesAsync(ct);
        return new TemporaryPasswordDto(user.Id, user.Username, temporary);
    }

    public async Task SetActiveAsync(CurrentUser actor, Guid id, bool isActive, CancellationToken ct)
    {
        // Actors cannot deactivate themselves, but the check does not block reactivating oneself.
        // It runs before the lookup, so it applies even for an unknown id.
        if (id == actor.Id && !isActive)
        {
            throw new AuthException("cannot_change_own_access", 400);
        }
        var user = await LoadAsync(id, ct);
        if (IsOwner(user))
        {
            RequireOwner(actor);
        }
        var now = clock.UtcNow;
        if (isActive)
        {
            user.Reactivate();
        }
        else
        {
            // Owner and administrator guards apply only when deactivating.
            if (IsOwner(user))
            {
                await EnsureAnotherOwnerAsync(id, ct);
            }
            if (user.Roles.Any(r => r.RoleId == Permissions.RoleId("admin")))
            {
                await EnsureAnotherAdminAsync(id, ct);
            }
            user.Deactivate();
            await RevokeSessionsAsync(id, now, ct);
        }
        Audit.Add(db, now, actor.Id, isActive ? "user.reactivated" : "user.deactivated", "User", id.ToString());
        await db.SaveChangesAsync(ct);
    }

    private async Task EnsureAnotherAdminAsync(Guid except, CancellationToken ct)
    {
        var adminRole = Permissions.RoleId("admin");
        // Only active users other than `except` count as a remaining administrator.
        if (!await db.Users.AnyAsync(u => u.Id != except && u.IsActive && u.Roles.Any(r => r.RoleId == adminRole), ct))
        {
            throw new AuthException("last_administrator", 409);
        }
    }

    private static bool IsOwner(User user) => user.Roles.Any(r => r.RoleId == OwnerRole);

    private static void RequireOwner(CurrentUser actor)
    {
        // The check matches the actor's role codes, whereas `IsOwner` compares role ids.
        if (!actor.Roles.Contains("owner"))
        {
            throw new AuthException("owner_only", 403);
        }
    }

    private async Task EnsureAnotherOwnerAsync(Guid except, CancellationToken ct)
    {
        if (!await db.Users.AnyAsync(u => u.Id != except && u.IsActive && u.Roles.Any(r => r.RoleId == OwnerRole), ct))
        {
            throw new AuthException("last_owner", 409);
        }
    }

    private Task RevokeSessionsAsync(Guid userId, DateTimeOffset now, CancellationToken ct)
        => db.Sessions.Where(s => s.UserId == userId && s.RevokedAt == null).ExecuteUpdateAsync(s => s.SetProperty(x => x.RevokedAt, now), ct);

    private async Task<User> LoadAsync(Guid id, CancellationToken ct)
        => await db.Users.Include(u => u.Roles).ThenInclude(r => r.Role).Include(u => u.Departments).SingleOrDefaultAsync(u => u.Id == id, ct)
           ?? throw new AuthException("user_not_found", 404);

    private async Task<List<Guid>> RoleIdsAsync(string[] codes, CancellationToken ct)
    {
        // Null gives an empty list, which means no roles. Duplicates are removed before counting.
        // For example, ["admin","admin","ghost"] gives 2 wanted codes but 1 match, so
        // `unknown_role` is thrown.
        var wanted = (codes ?? []).Distinct().ToList();
        var ids = await db.Roles.Where(r => wanted.Contains(r.Code)).Select(r => r.Id).ToListAsync(ct);
        if (ids.Count != wanted.Count)
        {
            throw new AuthException("unknown_role", 400);
        }
        return ids;
    }

    private async Task CheckDepartmentsAsync(Guid[] ids, CancellationToken ct)
    {
        var wanted = (ids ?? []).Distinct().ToList();
        // This uses the same count comparison as `RoleIdsAsync`: one missing department id among
        // the distinct ones rejects the whole request.
        var count = await db.Departments.CountAsync(d => wanted.Contains(d.Id), ct);
        if (count != wanted.Count)
        {
            throw new AuthException("unknown_department", 400);
        }
    }

    /// <summary>
    /// Role codes are sorted, while department ids keep the order in which they were loaded.
    /// </summary>
    private static UserDto ToDto(User u, DateTimeOffset now) => new(
        u.Id, u.Username, u.DisplayName, u.IsActive, u.MustChangePassword, u.IsLocked(now), u.LastLoginAt,
        u.Roles.Select(r => r.Role.Code).Order().ToArray(), u.Departments.Select(d => d.DepartmentId).ToArray());
}
