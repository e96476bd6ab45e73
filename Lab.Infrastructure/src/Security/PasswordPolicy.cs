using Lab.Domain;

namespace Lab.Infrastructure.Security;

public static class PasswordPolicy
{
    private const int MinLength = 10;

    /// <summary>
    /// Null when the password is acceptable, else the error code: at least MinLength characters,
    /// and the username may not appear in it (letter case ignored).
    /// </summary>
    public static string? Validate(string? password, string? username)
    {
        if (password is null || password.Length < MinLength) return "password_too_short";
        var name = User.Normalize(username ?? "");
        if (name.Length > 0 && password.Contains(name, StringComparison.OrdinalIgnoreCase)) return "password_contains_username";
        return null;
    }
}
