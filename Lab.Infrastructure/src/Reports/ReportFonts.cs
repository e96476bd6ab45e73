using SkiaSharp;
using SkiaSharp.HarfBuzz;

namespace Lab.Infrastructure.Reports;

/// <summary>
/// The report's bundled faces and the shaper that turns text into positioned glyphs.
/// PDFs do not shape text — glyph IDs must be supplied already correct for the script — so Kurdish joining
/// and the Arabic alef forms are decided here, once.
/// </summary>
public sealed class ReportFonts : IDisposable
{
    public SKTypeface Regular { get; }
    public SKTypeface Bold { get; }

    private readonly Dictionary<(string Family, bool Bold), SKTypeface> fallback = new();
    private readonly Dictionary<nint, SKShaper> shapers = new();

    private ReportFonts(SKTypeface regular, SKTypeface bold)
    {
        Regular = regular;
        Bold = bold;
    }

    /// <summary>
    /// Binds the bundled family and nothing else — falling back to the system's serif would pass the form
    /// while reading subtly different on every Linux box, which is worse evidence than no form.
    /// </summary>
    public static ReportFonts? Open(string family)
    {
        // MatchFamily can return some other installed family when the requested one is absent, so
        // the name is checked below.
        var regular = SKFontManager.Default.MatchFamily(family, SKFontStyle.Normal);
        if (regular is null) return null;
        if (!string.Equals(regular.FamilyName, family, StringComparison.OrdinalIgnoreCase)
            || !Covers(regular, Required))
        {
            regular.Dispose();
            return null;
        }
        // With no bold style the regular instance serves both weights. Dispose relies on that
        // shared reference.
        var bold = SKFontManager.Default.MatchFamily(family, SKFontStyle.Bold) ?? regular;
        return new ReportFonts(regular, bold);
    }

    // Every letter the templates can print; a face short of one is refused.
    public const string Required = "ڕڵێۆەڤگچپژئابتجحخدرزسشعغفقکلمنهویةكيىABCabc0123456789";

    /// <summary>
    /// The size is irrelevant here. The result is true only when every character maps to a real
    /// glyph.
    /// </summary>
    public static bool Covers(SKTypeface typeface, string text)
    {
        using var probe = new SKFont(typeface, 12f);
        return probe.ContainsGlyphs(text);
    }

    /// <summary>The bundled face for a weight.</summary>
    internal SKTypeface Primary(bool bold) => bold ? Bold : Regular;

    /// <summary>
    /// The face for a code point: the bundled one when it has the glyph (or for control characters),
    /// otherwise a system face that does.
    /// </summary>
    internal SKTypeface For(int codepoint, bool bold)
    {
        var primary = Primary(bold);
        // Control characters stay on the bundled face, so a tab or newline never triggers a system
        // font lookup.
        if (codepoint < 0x20 || Has(primary, codepoint)) return primary;

        var found = SKFontManager.Default.MatchCharacter(
            primary.FamilyName,
            bold ? SKFontStyle.Bold : SKFontStyle.Normal,
            null,
            codepoint);
        if (found is null) return primary;

        // MatchCharacter returns a new instance each call; keep one per family and weight.
        if (fallback.TryGetValue((found.FamilyName, bold), out var held))
        {
            found.Dispose();
            return held;
        }
        // This instance is owned here and released in Dispose. Callers must not dispose what For
        // returns.
        fallback[(found.FamilyName, bold)] = found;
        return found;
    }

    /// <summary>
    /// Records the glyphs laid out with a face, so the document can embed a subset of exactly those.
    /// </summary>
    internal void Use(SKTypeface face, ushort[] glyphs)
    {
        // Entries are keyed by the native handle, so every run laid out with the same face adds to
        // one glyph set.
        if (!used.TryGetValue(face.Handle, out var entry))
            used[face.Handle] = entry = (face, new HashSet<ushort>());
        entry.Glyphs.UnionWith(glyphs);
    }

    /// <summary>
    /// Replaces every face that was laid out with a subset of the glyphs it drew.
    /// </summary>
    public void Freeze()
    {
        foreach (var (handle, (face, glyphs)) in used)
        {
            // A face that already has a subset is not rebuilt. Glyphs recorded after that are
            // missing from it, so all layout has to finish before Freeze.
            if (drawn.ContainsKey(handle)) continue;
            try
            {
                var subset = FontSubset.Build(face, glyphs);
                if (subset is null) continue;
                // The subset bytes are copied into Skia's own buffer.
                using var data = SKData.CreateCopy(subset);
                var replacement = SKTypeface.FromData(data);
                if (replacement is not null) drawn[handle] = replacement;
            }
            catch (Exception ex) when (
                ex is ArgumentException or InvalidOperationException or IndexOutOfRangeException)
            {
                // Keep the bundled face rather than fail the print.
                continue;
            }
        }
    }

    /// <summary>The face a document should embed — the subset if one was built, the original otherwise.</summary>
    internal SKTypeface DrawFace(SKTypeface face) => drawn.GetValueOrDefault(face.Handle, face);

    private bool Has(SKTypeface typeface, int codepoint)
    {
        if (!probes.TryGetValue(typeface.Handle, out var probe))
            probes[typeface.Handle] = probe = new SKFont(typeface, 12f);
        // Glyph 0 means the face has no glyph for the code point.
        return probe.GetGlyph(codepoint) != 0;
    }

    internal SKShaper Shaper(SKTypeface typeface)
    {
        if (!shapers.TryGetValue(typeface.Handle, out var shaper))
            shapers[typeface.Handle] = shaper = new SKShaper(typeface);
        return shaper;
    }

    private readonly Dictionary<nint, SKFont> probes = new();
    private readonly Dictionary<nint, (SKTypeface Face, HashSet<ushort> Glyphs)> used = new();
    private readonly Dictionary<nint, SKTypeface> drawn = new();

    public void Dispose()
    {
        foreach (var shaper in shapers.Values) shaper.Dispose();
        foreach (var probe in probes.Values) probe.Dispose();
        foreach (var face in drawn.Values) face.Dispose();
        foreach (var face in fallback.Values) face.Dispose();
        // Bold may be the same instance as Regular, and disposing it twice must be avoided.
        if (!ReferenceEquals(Bold, Regular)) Bold.Dispose();
        Regular.Dispose();
    }
}

/// <summary>
/// One run of glyphs that share a typeface.
/// </summary>
internal sealed record GlyphRun(SKTypeface Typeface, ushort[] Glyphs, SKPoint[] Positions, float Width);

internal sealed record ShapedLine(IReadOnlyList<GlyphRun> Runs, float Width, float Size)
{
    /// <summary>
    /// It has no runs, so Draw on it paints nothing.
    /// </summary>
    public static readonly ShapedLine Empty = new([], 0, 0);

    public void Draw(SKCanvas canvas, float left, float baseline, SKPaint paint, ReportFonts fonts)
    {
        var x = left;
        foreach (var run in Runs)
        {
            // The glyph IDs were shaped against the original face and are drawn with whatever
            // DrawFace returns. A subset must therefore keep the original glyph IDs.
            using var font = new SKFont(fonts.DrawFace(run.Typeface), Size)
            {
                Subpixel = true,
                Edging = SKFontEdging.SubpixelAntialias,
            };
            using var builder = new SKTextBlobBuilder();
            var buffer = builder.AllocatePositionedRun(font, run.Glyphs.Length);
            run.Glyphs.CopyTo(buffer.Glyphs);
            run.Positions.CopyTo(buffer.Positions);
            using var blob = builder.Build();
            // An empty run can leave the builder with nothing to build.
            if (blob is not null) canvas.DrawText(blob, x, baseline, paint);
            // Each run's positions are relative to its own start. Runs are therefore placed end to
            // end by width, left to right.
            x += run.Width;
        }
    }
}
