using System.Buffers.Binary;
using SkiaSharp;

namespace Lab.Infrastructure.Reports;

/// <summary>Trims an embedded font to the glyphs a batch actually uses.</summary>
/// <remarks>
/// A full CJK face weighs tens of megabytes, yet only the (deduplicated) characters
/// a batch prints are painted, so everything else is dead weight. This builds a
/// TrueType font holding only those glyphs: their outlines move into a fresh `glyf`
/// table, the remaining tables - hinting, naming, metrics, the `cmap` itself - are
/// kept as is, and every unused glyph gets a zero-length outline that occupies no
/// bytes. The glyph indices survive unchanged, so the run text encodes exactly as
/// it did against the full font. When the font lacks the tables the subset needs,
/// no subset is built.
/// </remarks>
internal static class FontSubset
{
    /// <summary>Tables a shaper needs nothing of once layout has run, and that dwarf the rest.</summary>
    private static readonly HashSet<string> Dropped =
    [
        "GSUB", "GPOS", "GDEF", "BASE", "JSTF", "MATH", "kern", "morx", "mort", "feat", "prop",
        // Signature and bitmap tables describe or ship the original font verbatim.
        "DSIG", "hdmx", "LTSH", "VDMX", "EBDT", "EBLC", "EBSC", "meta",
        // Replaced below; listed so the originals never reach the output twice.
        "glyf", "loca", "post",
    ];

    public static byte[]? Build(SKTypeface typeface, IReadOnlySet<ushort> used)
    {
        var tables = new Dictionary<string, byte[]>();
        foreach (var tag in typeface.GetTableTags())
        {
            var name = TagName(tag);
            if (typeface.TryGetTableData(tag, out var data)) tables[name] = data;
        }

        if (!tables.TryGetValue("glyf", out var glyf) || !tables.TryGetValue("loca", out var loca) ||
            !tables.TryGetValue("head", out var head) || !tables.TryGetValue("maxp", out var maxp) ||
            head.Length < 54 || maxp.Length < 6)
            return null;

        var glyphs = BinaryPrimitives.ReadUInt16BigEndian(maxp.AsSpan(4));
        var longLoca = BinaryPrimitives.ReadInt16BigEndian(head.AsSpan(50)) == 1;

        var offsets = new uint[glyphs + 1];
        for (var i = 0; i <= glyphs; i++)
        {
            offsets[i] = longLoca
                ? (i * 4 + 4 <= loca.Length
                    ? BinaryPrimitives.ReadUInt32BigEndian(loca.AsSpan(i * 4))
                    : (uint)glyf.Length)
                : (i * 2 + 2 <= loca.Length
                    ? (uint)BinaryPrimitives.ReadUInt16BigEndian(loca.AsSpan(i * 2)) * 2
                    : (uint)glyf.Length);
            // Clamping to the table length keeps every later slice of `glyf` inside the array,
            // even when `loca` is short or out of range.
            if (offsets[i] > glyf.Length) offsets[i] = (uint)glyf.Length;
        }

        var kept = new HashSet<ushort>();
        // Glyph 0 is always kept, and requested IDs at or past the glyph count are dropped before
        // they can index the offsets.
        var pending = new Queue<ushort>(used.Where(g => g < glyphs).Append((ushort)0));

        while (pending.Count > 0)
        {
            var g = pending.Dequeue();
            // Add returns false for a glyph seen before, so duplicates and composites that refer
            // back to each other end the walk.
            if (!kept.Add(g)) continue;
            foreach (var part in Components(glyf, offsets[g], offsets[g + 1]))
                if (part < glyphs && !kept.Contains(part)) pending.Enqueue(part);
        }

        using var glyfOut = new MemoryStream();
        // The output always uses 4-byte `loca` entries, which is why `head` is set to the long
        // format below.
        var locaOut = new byte[(glyphs + 1) * 4];

        for (var g = 0; g < glyphs; g++)
        {
            // An unused glyph gets the same offset as the next entry, which gives it zero length.
            BinaryPrimitives.WriteUInt32BigEndian(locaOut.AsSpan(g * 4), (uint)glyfOut.Length);
            if (!kept.Contains((ushort)g)) continue;

            // Composite components index the glyph table exactly as the draw call's
            // glyph IDs do, so every index we keep still points at its outline; the
            // copied bytes are position-independent and need no rewriting.
            var start = (int)offsets[g];
            var length = (int)Math.Max(0, offsets[g + 1] - offsets[g]);
            glyfOut.Write(glyf, start, length);
            while (glyfOut.Length % 4 != 0) glyfOut.WriteByte(0);
        }

        BinaryPrimitives.WriteUInt32BigEndian(locaOut.AsSpan(glyphs * 4), (uint)glyfOut.Length);
        var headOut = (byte[])head.Clone();
        BinaryPrimitives.WriteInt16BigEndian(headOut.AsSpan(50), 1);
        // The checksum adjustment must be zero while the table checksums are taken; Write fills it
        // in last.
        BinaryPrimitives.WriteUInt32BigEndian(headOut.AsSpan(8), 0);

        var outTables = tables
            .Where(t => !Dropped.Contains(t.Key) && t.Key != "head")
            .ToDictionary(t => t.Key, t => t.Value);
        outTables["head"] = headOut;
        outTables["glyf"] = glyfOut.ToArray();
        outTables["loca"] = locaOut;
        // Without a `post` header of at least 32 bytes the output carries no `post` table.
        if (tables.TryGetValue("post", out var post) && post.Length >= 32)
        {
            var postOut = post[..32];
            // Version 3.0 keeps only the 32-byte header and stores no glyph names, so the name
            // data can be cut off.
            BinaryPrimitives.WriteUInt32BigEndian(postOut, 0x00030000);
            outTables["post"] = postOut;
        }
        return Write(outTables);
    }

    /// <summary>Glyph IDs a composite glyph refers to; its outline stores no coordinates of its own.</summary>
    private static IEnumerable<ushort> Components(byte[] glyf, uint start, uint end)
    {
        // A composite starts with the 10-byte glyph header, and a negative contour count marks it.
        if (end <= start || end - start < 10) yield break;
        if (BinaryPrimitives.ReadInt16BigEndian(glyf.AsSpan((int)start)) >= 0) yield break;

        var cursor = (int)start + 10;
        while (cursor + 4 <= end)
        {
            var flags = BinaryPrimitives.ReadUInt16BigEndian(glyf.AsSpan(cursor));
            yield return BinaryPrimitives.ReadUInt16BigEndian(glyf.AsSpan(cursor + 2));
            // Flag 0x0001 makes each of the two arguments 2 bytes instead of 1. The scale that
            // follows is 2, 4 or 8 bytes, depending on which scale flag is set.
            cursor += 4 + ((flags & 0x0001) != 0 ? 4 : 2);
            if ((flags & 0x0008) != 0) cursor += 2;
            else if ((flags & 0x0040) != 0) cursor += 4;
            else if ((flags & 0x0080) != 0) cursor += 8;
            // Flag 0x0020 says another component follows.
            if ((flags & 0x0020) == 0) yield break;
        }
    }

    private static byte[] Write(Dictionary<string, byte[]> tables)
    {
        // The table directory must be sorted by tag in byte order.
        var ordered = tables.Keys.OrderBy(t => t, StringComparer.Ordinal).ToArray();
        var count = ordered.Length;
        var search = 1;
        var entrySelector = 0;
        // For 11 tables this leaves search at 8 and entrySelector at 3, so the header holds 128 and
        // 176 - 128 = 48.
        while (search * 2 <= count) { search *= 2; entrySelector++; }

        var directory = 12 + 16 * count;
        using var output = new MemoryStream();
        var header = new byte[directory];
        BinaryPrimitives.WriteUInt32BigEndian(header, 0x00010000);
        BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(4), (ushort)count);
        BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(6), (ushort)(search * 16));
        BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(8), (ushort)entrySelector);
        BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(10), (ushort)(count * 16 - search * 16));
        // This writes only a placeholder for the directory. The filled entries are copied over it
        // once the offsets are known.
        output.Write(header);

        var offset = (uint)directory;
        var headOffset = 0u;
        for (var i = 0; i < count; i++)
        {
            var data = tables[ordered[i]];
            var entry = header.AsSpan(12 + 16 * i);
            for (var c = 0; c < 4; c++) entry[c] = (byte)ordered[i][c];
            BinaryPrimitives.WriteUInt32BigEndian(entry[4..], Checksum(data));
            BinaryPrimitives.WriteUInt32BigEndian(entry[8..], offset);
            BinaryPrimitives.WriteUInt32BigEndian(entry[12..], (uint)data.Length);

            if (ordered[i] == "head") headOffset = offset;
            output.Write(data);
            var padding = (4 - data.Length % 4) % 4;
            for (var p = 0; p < padding; p++) output.WriteByte(0);
            offset += (uint)(data.Length + padding);
        }

        var font = output.ToArray();
        header.CopyTo(font, 0);
        // The whole-file checksum is taken while the `head` adjustment field still
        // holds zero, as the spec prescribes.
        BinaryPrimitives.WriteUInt32BigEndian(font.AsSpan((int)headOffset + 8), 0xB1B0AFBAu - Checksum(font));
        return font;
    }

    private static uint Checksum(byte[] data)
    {
        var sum = 0u;
        int i = 0;
        // A trailing partial word counts as if padded with zero bytes.
        for (; i + 4 <= data.Length; i += 4) sum += BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(i));
        if (i < data.Length)
        {
            Span<byte> tail = stackalloc byte[4];
            data.AsSpan(i).CopyTo(tail);
            sum += BinaryPrimitives.ReadUInt32BigEndian(tail);
        }
        return sum;
    }

    private static string TagName(uint tag) => new(
    [
        (char)((tag >> 24) & 0xFF), (char)((tag >> 16) & 0xFF), (char)((tag >> 8) & 0xFF), (char)(tag & 0xFF)
    ]);
}
