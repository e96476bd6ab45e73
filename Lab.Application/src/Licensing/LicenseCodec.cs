using System.Buffers.Text;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Lab.Application.Licensing;

/// <summary>What a licence key grants: one machine code, the customer's name and an optional last day.</summary>
public sealed record LicenseKey(string Machine, string Customer, DateOnly? Until);

/// <summary>
/// A key is "payload.signature", both base64url: the payload is the UTF-8 lines Machine, Customer
/// and Until (yyyy-MM-dd, empty for none); the signature is ECDSA P-256 with SHA-256 (IEEE P1363).
/// Keys are made by the vendor; this program only verifies them.
/// </summary>
public static class LicenseCodec
{
    /// <summary>
    /// The vendor's public key (SubjectPublicKeyInfo). Its private half is not part of this
    /// program, so no key can be made here that passes Read.
    /// </summary>
    public static byte[] PublicKey => Convert.FromBase64String(
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEwxIdHADWfBk4VqefKQes7v9LhGioN51P8RLgNaxX9E4hdosR4cjCcE3cd6mBsT9u2MXcSSO8PmfruLKF8YULsQ==");

    /// <summary>Pasted keys may be wrapped or padded with spaces; all white space is dropped.</summary>
    public static string Clean(string key) => string.Concat((key ?? "").Where(c => !char.IsWhiteSpace(c)));

    /// <summary>Null unless the key is well formed and signed by the holder of publicKey.</summary>
    public static LicenseKey? Read(string key, byte[] publicKey)
    {
        var parts = Clean(key).Split('.');
        if (parts.Length != 2) return null;
        try
        {
            var payload = Base64Url.DecodeFromChars(parts[0]);
            using var ecdsa = ECDsa.Create();
            ecdsa.ImportSubjectPublicKeyInfo(publicKey, out _);
            if (!ecdsa.VerifyData(payload, Base64Url.DecodeFromChars(parts[1]), HashAlgorithmName.SHA256)) return null;
            var fields = Encoding.UTF8.GetString(payload).Split('\n');
            if (fields.Length != 3 || fields[0].Length == 0) return null;
            if (fields[2].Length == 0) return new LicenseKey(fields[0], fields[1], null);
            return DateOnly.TryParseExact(fields[2], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var until)
                ? new LicenseKey(fields[0], fields[1], until) : null;
        }
        catch (Exception e) when (e is FormatException or CryptographicException) { return null; }
    }
}
