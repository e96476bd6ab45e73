/*
 * Keeps a user's login state: failed attempts lead to a timed lockout, and password changes and
 * resets adjust the hash and the must-change flag. Session decides whether a token is still usable
 * from its revocation, its absolute expiry and its idle time.
 */
namespace Lab.Domain;

public sealed class User : Entity, IArchivable
{
    public const int MaxFailedLogins = 5;
    public static readonly TimeSpan LockoutTime = TimeSpan.FromMinutes(15);
    public DateTimeOffset? ArchivedAt { get; set; }
    public Guid? ArchivedBy { get; set; }

    public string Username { get; private set; } = "";
    public string DisplayName { get; set; } = "";
    public string PasswordHash { get; private set; } = "";
    public bool MustChangePassword { get; private set; }
    public bool IsActive { get; private set; }
    public int FailedLogins { get; private set; }
    public DateTimeOffset? LockedUntil { get; private set; }
    public DateTimeOffset? LastLoginAt { get; private set; }
    public DateTimeOffset? PasswordChangedAt { get; private set; }
    public List<UserRole> Roles { get; } = [];
    public List<UserDepartment> Departments { get; } = [];

    private User() { }

    public User(string username, string displayName, string passwordHash, bool mustChangePassword)
    {
        // Normalizing runs before the length check, so " Ab " becomes "ab", which has length 2 and
        // is refused.
        Username = Normalize(username);
        if (Username.Length < 3) throw new DomainException("username_too_short");
        DisplayName = string.IsNullOrWhiteSpace(displayName) ? Username : displayName.Trim();
        PasswordHash = passwordHash;
        MustChangePassword = mustChangePassword;
        IsActive = true;
    }

    public static string Normalize(string username) =>
        (username ?? "").Trim().ToLowerInvariant();

    /// <summary>
    /// The lock ends at LockedUntil itself, because the comparison is strict.
    /// </summary>
    public bool IsLocked(DateTimeOffset now) => LockedUntil is { } until && until > now;

    public void RegisterFailedLogin(DateTimeOffset now)
    {
        FailedLogins++;
        // The counter restarts at zero when a lock begins. A fifth failure at 10:00 locks until
        // 10:15, and after that five more failures are needed to lock again.
        if (FailedLogins >= MaxFailedLogins)
        {
            LockedUntil = now.Add(LockoutTime);
            FailedLogins = 0;
        }
    }

    public void RegisterLogin(DateTimeOffset now)
    {
        FailedLogins = 0;
        LockedUntil = null;
        LastLoginAt = now;
    }

    /// <summary>
    /// Unlike ResetPassword, this leaves FailedLogins and LockedUntil as they are.
    /// </summary>
    public void ChangePassword(string newHash, DateTimeOffset now)
    {
        PasswordHash = newHash;
        MustChangePassword = false;
        PasswordChangedAt = now;
    }

    /// <summary>
    /// The temporary hash forces a change at the next login, and the user is unlocked at once.
    /// </summary>
    public void ResetPassword(string temporaryHash, DateTimeOffset now)
    {
        PasswordHash = temporaryHash;
        MustChangePassword = true;
        PasswordChangedAt = now;
        FailedLogins = 0;
        LockedUntil = null;
    }

    /// <summary>
    /// Only the hash changes; PasswordChangedAt and the must-change flag stay as they were.
    /// </summary>
    public void UpgradeHash(string newHash) => PasswordHash = newHash;

    public void Deactivate() => IsActive = false;
    public void Reactivate() => IsActive = true;
}

public sealed class Role : Entity
{
    public string Code { get; private set; } = "";
    public string NameEn { get; private set; } = "";
    public string NameKu { get; private set; } = "";
    public string NameAr { get; private set; } = "";
    public List<RolePermission> Permissions { get; } = [];

    private Role() { }

    public Role(Guid id, string code, string nameEn, string nameKu, string nameAr)
    {
        Id = id;
        Code = code;
        NameEn = nameEn;
        NameKu = nameKu;
        NameAr = nameAr;
    }
}

public sealed class Permission
{
    public string Code { get; set; } = "";
    public string Area { get; set; } = "";
}

public sealed class RolePermission
{
    public Guid RoleId { get; set; }
    public string PermissionCode { get; set; } = "";
}

public sealed class UserRole
{
    public Guid UserId { get; set; }
    public Guid RoleId { get; set; }
    public Role? Role { get; set; }
}

public sealed class UserDepartment
{
    public Guid UserId { get; set; }
    public Guid DepartmentId { get; set; }
}

public sealed class Session
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string TokenHash { get; set; } = "";
    public Guid UserId { get; set; }
    public User? User { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset LastSeenAt { get; set; }
    public DateTimeOffset ExpiresAt { get; set; }
    public DateTimeOffset? RevokedAt { get; set; }
    public string? ClientName { get; set; }

    /// <summary>
    /// All three conditions must hold, and both time comparisons are strict: with a 30-minute idle
    /// limit and LastSeenAt at 10:00, the session is already invalid at 10:30.
    /// </summary>
    public bool IsValid(DateTimeOffset now, TimeSpan idle) =>
        RevokedAt is null && now < ExpiresAt && (now - LastSeenAt) < idle;
}
