using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Lab.Application.Network;

/// <summary>
/// SHA-256 of the certificate's DER bytes, hex-encoded, uppercase, no separators.
/// <see cref="Short"/> is the human-friendly form: the first 20 hex characters in
/// groups of four separated by dashes, uppercase. It is a checksum of what the
/// certificate is, not a secret.
/// </summary>
public static class CertificateFingerprint
{
    /// <summary>
    /// Hashes the exact DER bytes, so a reissued or re-encoded certificate gets a different
    /// fingerprint.
    /// </summary>
    public static string Of(X509Certificate2 certificate)
    {
        return Convert.ToHexString(SHA256.HashData(certificate.RawData));
    }

    public static string Short(string fingerprint)
    {
        string normalized = Normalize(fingerprint);
        // Shorter input comes back as it is, without dashes, because the Substring calls below
        // need 20 characters.
        if (normalized.Length < 20)
            return normalized;

        // Example: 0123456789ABCDEF0123… becomes 0123-4567-89AB-CDEF-0123.
        return string.Join("-", Enumerable.Range(0, 5).Select(i => normalized.Substring(i * 4, 4)));
    }

    /// <summary>
    /// Null becomes empty. Colons, spaces and other non-hex characters are dropped, so pasted forms
    /// compare equal.
    /// </summary>
    public static string Normalize(string fingerprint) =>
        new string((fingerprint ?? "").Where(char.IsAsciiHexDigit).ToArray()).ToUpperInvariant();

    public static bool Same(string a, string b)
    {
        string x = Normalize(a);
        string y = Normalize(b);
        // Only two full 64-digit hashes can match. The fixed-time comparison does not depend on
        // where they differ.
        return x.Length == 64
            && y.Length == 64
            && CryptographicOperations.FixedTimeEquals(
                Encoding.ASCII.GetBytes(x), Encoding.ASCII.GetBytes(y));
    }
}
