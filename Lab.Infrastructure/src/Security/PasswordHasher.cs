using System.Security.Cryptography;
using System.Text;
using Konscious.Security.Cryptography;

namespace Lab.Infrastructure.Security;

/// <summary>
/// Argon2id in PHC form: $argon2id$v=19$m=..,t=..,p=..$salt$hash (salt and hash base64 without
/// padding). A stored hash made with other parameters still verifies and is flagged for rehash.
/// </summary>
public static class PasswordHasher
{
    private const int MemoryKb = 19456, Iterations = 2, Parallelism = 1, SaltBytes = 16, HashBytes = 32;
    private const string Letters = "abcdefghjkmnpqrstuvwxyzABCDEFGHJKMNPQRSTUVWXYZ23456789";
    private static readonly string Parameters = $"m={MemoryKb},t={Iterations},p={Parallelism}";

    /// <summary>The hash of a random password, verified against when the user is unknown so both cost the same.</summary>
    public static string Decoy { get; } = Hash(NewTemporaryPassword());

    public static string Hash(string password)
    {
        var salt = RandomNumberGenerator.GetBytes(SaltBytes);
        var hash = Derive(password, salt, MemoryKb, Iterations, Parallelism, HashBytes);
        return $"$argon2id$v=19${Parameters}${B64(salt)}${B64(hash)}";
    }

    /// <summary>False for a wrong password or a hash not in this form.</summary>
    public static bool Verify(string password, string hash, out bool needsRehash)
    {
        needsRehash = false;
        var parts = (hash ?? "").Split('$');
        if (parts.Length != 6 || parts[1] != "argon2id" || parts[2] != "v=19") return false;
        try
        {
            var cost = parts[3].Split(',').ToDictionary(x => x[..2], x => int.Parse(x[2..]));
            var (salt, expected) = (Bytes(parts[4]), Bytes(parts[5]));
            if (expected.Length < 16) return false;
            var ok = CryptographicOperations.FixedTimeEquals(
                Derive(password, salt, cost["m="], cost["t="], cost["p="], expected.Length), expected);
            needsRehash = ok && (parts[3] != Parameters || salt.Length != SaltBytes || expected.Length != HashBytes);
            return ok;
        }
        catch (Exception e) when (e is FormatException or ArgumentException or KeyNotFoundException or OverflowException)
        {
            return false;
        }
    }

    /// <summary>Twelve characters without look-alikes (0/O, 1/l/I), for reading out or copying.</summary>
    public static string NewTemporaryPassword() => RandomNumberGenerator.GetString(Letters, 12);

    private static byte[] Derive(string password, byte[] salt, int m, int t, int p, int length)
    {
        using var argon = new Argon2id(Encoding.UTF8.GetBytes(password ?? ""))
        {
            Salt = salt, MemorySize = m, Iterations = t, DegreeOfParallelism = p,
        };
        return argon.GetBytes(length);
    }

    private static string B64(byte[] bytes) => Convert.ToBase64String(bytes).TrimEnd('=');

    private static byte[] Bytes(string text) => Convert.FromBase64String(text.PadRight((text.Length + 3) / 4 * 4, '='));
}
