namespace Lab.Domain;

/// <summary>
/// وێنەیەک لە وێنەکانی بانک (لۆگۆ، مۆر، واژۆ). وێنە لەناو بانکەکەدایە،
/// نەک لە فایلێک.
/// </summary>
public sealed class LaboratoryImage
{
    /// <summary>
    /// One mebibyte, 1,048,576 bytes.
    /// </summary>
    public const int MaxBytes = 1_048_576;
    public static readonly IReadOnlyList<string> Kinds = ["logo", "stamp", "signature"];

    public string Kind { get; set; } = "";
    public string ContentType { get; set; } = "";
    /// <summary>
    /// Sniff decides the type from these bytes alone: the 8-byte PNG signature, or FF D8 FF for
    /// JPEG. Anything else, or too few bytes, gives null.
    /// </summary>
    public byte[] Data { get; set; } = [];
    public DateTimeOffset UpdatedAt { get; set; }

    /// <summary>پشت باوەڕ بە ناونیشانی فایل ناکرێت.</summary>
    public static string? Sniff(ReadOnlySpan<byte> data) =>
        data.Length > 8 && data[..8].SequenceEqual(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }) ? "image/png"
        : data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF ? "image/jpeg"
        : null;
}
