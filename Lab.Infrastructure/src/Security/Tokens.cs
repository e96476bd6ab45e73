using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;

namespace Lab.Infrastructure.Security;

public static class Tokens
{
    /// <summary>A session token: 32 random bytes, base64url.</summary>
    public static string New() => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));

    /// <summary>Only this is stored: SHA-256 of the token, 64 lower-case hex characters.</summary>
    public static string Hash(string token) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(token ?? "")));
}
