/*
 * Checks the password policy's refusal codes and that a hash verifies only the password it was
 * made from.
 */
using Lab.Infrastructure.Security;
using Xunit;

namespace Lab.Server.Tests;

public class SecurityTests
{
    [Fact]
    public void Policy_refuses_short_passwords_and_ones_holding_the_username()
    {
        Assert.Equal("password_too_short", PasswordPolicy.Validate("Short1!", "owner"));
        // The username check ignores case: "OWNER" inside the password matches the username
        // "Owner".
        Assert.Equal("password_contains_username", PasswordPolicy.Validate("my-OWNER-pass-1", "Owner"));
        Assert.Null(PasswordPolicy.Validate("correct horse 1", "owner"));
    }

    [Fact]
    public void Hash_verifies_its_password_only()
    {
        var hash = PasswordHasher.Hash("correct horse 1");
        Assert.StartsWith("$argon2id$v=19$", hash);
        Assert.True(PasswordHasher.Verify("correct horse 1", hash, out var rehash));
        // A freshly made hash asks for no rehash.
        Assert.False(rehash);
        Assert.False(PasswordHasher.Verify("correct horse 2", hash, out _));
        // The Decoy hash does not verify this password.
        Assert.False(PasswordHasher.Verify("correct horse 1", PasswordHasher.Decoy, out _));
    }
}
