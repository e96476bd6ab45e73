using System.Security.Cryptography;
using System.Text;

namespace Lab.Application.Licensing;

public static class MachineCode
{
    /// <summary>
    /// The code a customer reads out for a key: the first 8 bytes of SHA-256 of the trimmed,
    /// upper-cased identifier, as four dash-separated groups of hex (19 characters).
    /// </summary>
    public static string From(string source)
    {
        var hex = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source.Trim().ToUpperInvariant())), 0, 8);
        return string.Join('-', hex.Chunk(4).Select(c => new string(c)));
    }
}
