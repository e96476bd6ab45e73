/*
 * Handles first-run owner setup, login, token sessions, logout and password changes against the
 * database context, auditing most outcomes. Setup and login both end in StartSessionAsync, which
 * stores only a hash of a fresh token and returns the raw token with the user's profile.
 * AuthenticateAsync later hashes a presented token the same way to find its session, then calls
 * LoadAsync to build the roles, permissions and departments snapshot. Times come from the injected
 * IClock, and session lifetimes come from SecurityOptions.
 */
using Lab.Application;
using Lab.Application.Security;
using Lab.Domain;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Security;

public sealed class AuthService(LabDbContext db, IClock clock, SecurityOptions options)
{
    /// <summary>
    /// Idle timeout handed to Session.IsValid; an IdleMinutes of 30 gives a 30-minute TimeSpan.
    /// </summary>
    public TimeSpan Idle => TimeSpan.FromMinutes(options.IdleMinutes);

    /// <summary>
    /// True only while the users table is empty, the same condition SetupAdministratorAsync
    /// rechecks under its lock.
    /// </summary>
    public async Task<bool> NeedsAdministratorAsync(CancellationToken ct)
        => !await db.Users.AnyAsync(ct);

    /// <summary>
    /// Premier démarrage uniquement : crée le compte propriétaire et connecte.
    /// Refusé dès qu'un compte existe. La course entre deux navigateurs :
    /// advisory lock — pas de pré-vérification, une seconde requête attend
    /// que la première soit commitée puis reçoit setup_already_done.
    /// </summary>
    public async Task<LoginResponse> SetupAdministratorAsync(
        SetupAdminRequest request, string? clientName, CancellationToken ct)
    {
        // Password rules are checked before the user is built, so a rejected password throws with
        // the rule's message and the database is never touched.
        var rule = PasswordPolicy.Validate(request.Password, request.Username);
        if (rule is not null) throw new AuthException(rule);
        User user;
        try
        {
            // Validation failures from the User constructor are rethrown as AuthException, so
            // callers handle a single exception type.
            user = new User(request.Username, request.DisplayName,
                PasswordHasher.Hash(request.Password), mustChangePassword: false);
        }
        catch (DomainException e) { throw new AuthException(e.Message); }

        // Setup grants both owner and admin; the owner role later makes LoadAsync return every
        // department.
        user.Roles.Add(new UserRole { UserId = user.Id, RoleId = Permissions.RoleId("owner") });
        user.Roles.Add(new UserRole { UserId = user.Id, RoleId = Permissions.RoleId("admin") });

        // ExecutionStrategy, pas un BeginTransactionAsync nu : avec le retry
        // activé, un BeginTransaction explicite lève InvalidOperationException.
        await db.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
        {
            await using var tx = await db.Database.BeginTransactionAsync(ct);
            // A concurrent setup blocks here until the first transaction ends, because the lock is
            // held until commit or rollback.
            await db.Database.ExecuteSqlRawAsync("SELECT pg_advisory_xact_lock(4242001)", ct);
            // Checked only after the lock is acquired, so a waiting request sees the committed
            // first user and fails with 409.
            if (await db.Users.AnyAsync(ct)) throw new AuthException("setup_already_done", 409);
            user.RegisterLogin(clock.UtcNow);
            db.Users.Add(user);
            Audit.Add(db, clock.UtcNow, user.Id, "setup.administrator",
                "User", user.Id.ToString(), null, null);
            await db.SaveChangesAsync(ct);
            await tx.CommitAsync(ct);
        });
        // The session is created after the strategy finishes, in its own SaveChanges.
        return await StartSessionAsync(user, clientName, ct);
    }

    public async Task<LoginResponse> LoginAsync(LoginRequest request, CancellationToken ct)
    {
        var now = clock.UtcNow;
        var username = User.Normalize(request.Username);
        var user = await db.Users.SingleOrDefaultAsync(u => u.Username == username, ct);

        if (user is null)
        {
            // temps constant : sinon l'identifiant existe/n'existe pas se voit au chrono
            PasswordHasher.Verify(request.Password ?? "", PasswordHasher.Decoy, out _);
            // Unknown usernames are audited with a null user id and no entity id.
            Audit.Add(db, now, null, "login.failed", "User", null, "unknown username");
            await db.SaveChangesAsync(ct);
            throw new AuthException("invalid_login", 401);
        }

        // Locked accounts are refused before the password is verified, so attempts during a
        // lockout never reach RegisterFailedLogin.
        if (user.IsLocked(now))
        {
            Audit.Add(db, now, user.Id, "login.refused", "User", user.Id.ToString(), "account locked");
            await db.SaveChangesAsync(ct);
            throw new AuthException("account_locked", 423);
        }

        var valid = PasswordHasher.Verify(request.Password ?? "", user.PasswordHash, out var rehashed);
        // A wrong password and an inactive account return the same invalid_login 401. Only a wrong
        // password counts toward lockout, and the audit says login.locked when that failure caused
        // the lock.
        if (!valid || !user.IsActive)
        {
            if (!valid)
            {
                user.RegisterFailedLogin(now);
                Audit.Add(db, now, user.Id, user.IsLocked(now) ? "login.locked" : "login.failed",
                    "User", user.Id.ToString(), "wrong password");
            }
            else
            {
                Audit.Add(db, now, user.Id, "login.refused",
                    "User", user.Id.ToString(), "account inactive");
            }
            await db.SaveChangesAsync(ct);
            throw new AuthException("invalid_login", 401);
        }

        user.RegisterLogin(now);
        // When Verify reports rehashed, the stored hash is replaced with a fresh hash of the same
        // password and saved with the login.
        if (rehashed) user.UpgradeHash(PasswordHasher.Hash(request.Password!));
        Audit.Add(db, now, user.Id, "login", "User", user.Id.ToString());
        await db.SaveChangesAsync(ct);
        return await StartSessionAsync(user, request.ClientName, ct);
    }

    private async Task<LoginResponse> StartSessionAsync(User user, string? clientName, CancellationToken ct)
    {
        var now = clock.UtcNow;
        var token = Tokens.New();
        // ClientName keeps at most 120 characters, so a 200-character name is cut to its first
        // 120, and null stays null.
        db.Sessions.Add(new Session
        {
            UserId = user.Id,
            TokenHash = Tokens.Hash(token),
            CreatedAt = now,
            LastSeenAt = now,
            ExpiresAt = now.AddHours(options.MaxSessionHours),
            ClientName = clientName?[..Math.Min(clientName.Length, 120)]
        });
        await db.SaveChangesAsync(ct);
        // Guid.Empty stands in for the session id because the result only feeds ToDto, and MeDto
        // carries no session id.
        var loaded = await LoadAsync(user.Id, Guid.Empty, ct);
        return new LoginResponse(token, options.IdleMinutes, ToDto(loaded!));
    }

    public async Task<CurrentUser?> AuthenticateAsync(string token, CancellationToken ct)
    {
        var now = clock.UtcNow;
        var hash = Tokens.Hash(token);
        var session = await db.Sessions
            .Include(s => s.User)
            .SingleOrDefaultAsync(s => s.TokenHash == hash, ct);
        // A missing session, a missing or inactive user, or a session that fails the idle check
        // all yield null rather than an exception.
        if (session?.User is null || !session.User.IsActive || !session.IsValid(now, Idle))
            return null;
        // LastSeenAt is written at most once a minute. With LastSeenAt at 10:00:00, a request at
        // 10:00:40 skips the write and one at 10:01:05 updates it.
        if (now - session.LastSeenAt > TimeSpan.FromMinutes(1))
        {
            session.LastSeenAt = now;
            await db.SaveChangesAsync(ct);
        }
        return await LoadAsync(session.UserId, session.Id, ct);
    }

    /// <summary>
    /// Queries run without tracking, so the returned snapshot is detached from the context.
    /// </summary>
    public async Task<CurrentUser?> LoadAsync(Guid userId, Guid sessionId, CancellationToken ct)
    {
        var user = await db.Users.AsNoTracking()
            .Include(u => u.Roles).ThenInclude(r => r.Role)
            .Include(u => u.Departments)
            .SingleOrDefaultAsync(u => u.Id == userId, ct);
        if (user is null) return null;
        var roleIds = user.Roles.Select(r => r.RoleId).ToList();
        // Permissions are the distinct codes across all the user's roles, fetched in one query
        // filtered by role ids.
        var permissions = await db.RolePermissions.AsNoTracking()
            .Where(p => roleIds.Contains(p.RoleId))
            .Select(p => p.PermissionCode)
            .Distinct()
            .ToListAsync(ct);
        // Le propriétaire voit tous les départements, sans affectation manuelle.
        var allDepartments = roleIds.Contains(Permissions.RoleId("owner"))
            ? await db.Departments.AsNoTracking().Select(d => d.Id).ToListAsync(ct)
            : user.Departments.Select(d => d.DepartmentId).ToList();
        // Role codes are sorted here and ToDto sorts permissions, so responses list both in a
        // stable order.
        return new CurrentUser(
            user.Id,
            sessionId,
            user.Username,
            user.DisplayName,
            user.MustChangePassword,
            user.Roles.Select(r => r.Role.Code).Order().ToArray(),
            permissions.ToHashSet(),
            allDepartments.ToHashSet());
    }

    public static MeDto ToDto(CurrentUser u) => new(
        u.Id, u.Username, u.DisplayName, u.MustChangePassword,
        u.Roles, u.Permissions.Order().ToArray(), u.Departments.ToArray());

    public async Task LogoutAsync(CurrentUser user, CancellationToken ct)
    {
        var session = await db.Sessions.SingleOrDefaultAsync(s => s.Id == user.SessionId, ct);
        // A missing or already revoked session returns silently, so a repeated logout writes no
        // second audit entry.
        if (session is null || session.RevokedAt is not null) return;
        session.RevokedAt = clock.UtcNow;
        Audit.Add(db, clock.UtcNow, user.Id, "logout", "User", user.Id.ToString());
        await db.SaveChangesAsync(ct);
    }

    public async Task ChangePasswordAsync(CurrentUser current, ChangePasswordRequest request, CancellationToken ct)
    {
        var user = await db.Users.SingleAsync(u => u.Id == current.Id, ct);
        if (!PasswordHasher.Verify(request.CurrentPassword ?? "", user.PasswordHash, out _))
            throw new AuthException("wrong_current_password");
        var rule = PasswordPolicy.Validate(request.NewPassword, user.Username);
        if (rule is not null) throw new AuthException(rule);
        // Rejects a new password that still verifies against the stored hash, meaning it is
        // unchanged.
        if (PasswordHasher.Verify(request.NewPassword, user.PasswordHash, out _))
            throw new AuthException("password_same_as_old");

        var now = clock.UtcNow;
        user.ChangePassword(PasswordHasher.Hash(request.NewPassword), now);
        // les autres postes se déconnectent, pas celui-ci
        await db.Sessions
            .Where(s => s.UserId == user.Id && s.Id != current.SessionId && s.RevokedAt == null)
            .ExecuteUpdateAsync(s => s.SetProperty(x => x.RevokedAt, now), ct);
        Audit.Add(db, now, user.Id, "password.changed", "User", user.Id.ToString());
        await db.SaveChangesAsync(ct);
    }
}
