using System.Collections.Generic;
using System.Linq;
using HarfBuzzSharp;
using SkiaSharp;
using SkiaSharp.HarfBuzz;

namespace Lab.Infrastructure.Reports;

/// <summary>HarfBuzz-shaped text with embedded bidi — L/R mixing and word wrapping.</summary>
internal sealed class TextLayout(ReportFonts fonts)
{
    /// <summary>
    /// N is neutral: any character that is neither a strong left-to-right nor a strong
    /// right-to-left character, such as spaces and punctuation.
    /// </summary>
    private enum Dir { L, R, N }

    /// <summary>Bidi classes for the subset the report writes (Arabic, Hebrew, Arabic-Indic digits).</summary>
    private static Dir Classify(char c) =>
        (c is >= '\u06F0' and <= '\u06F9') || (c is >= '\u0660' and <= '\u0669') ? Dir.L
        : c is >= '\u0590' and <= '\u08FF' or >= '\uFB1D' and <= '\uFDFF' or >= '\uFE70' and <= '\uFEFE' ? Dir.R
        : char.IsLetterOrDigit(c) ? Dir.L : Dir.N;

    /// <summary>Paragraph direction — Rule P2: the first strong character decides.</summary>
    public static bool StartsRightToLeft(string text)
    {
        foreach (var c in text)
        {
            var dir = Classify(c);

            // The first L or R character decides, and neutrals are skipped.
            if (dir != Dir.N) return dir == Dir.R;
        }

        // Empty or all-neutral text is laid out left to right.
        return false;
    }

    /// <summary>One shaped line. Runs are interleaved into visual order (Rule L2) across scripts.</summary>
    public ShapedLine Line(string text, float size, bool bold, bool rtl)
    {
        // Empty text still returns a line of the requested size, so it keeps its line height.
        if (string.IsNullOrEmpty(text)) return ShapedLine.Empty with { Size = size };

        var dirs = new Dir[text.Length];

        for (var i = 0; i < text.Length; i++) dirs[i] = Classify(text[i]);

        var embedding = rtl ? Dir.R : Dir.L;
        var brackets = new Stack<int>();

        // Rule N0 for bracket pairs: a pair with no strong text inside is left alone; with text of
        // the paragraph direction inside it takes that direction, otherwise it takes the preceding
        // strong direction when that is opposite to the paragraph.
        for (var i = 0; i < text.Length; i++)
        {
            var ch = text[i];

            // Openers are stacked by position. A closer pairs only with the top opener of the same
            // kind, so unmatched brackets stay neutral.
            if (ch is '(' or '[') brackets.Push(i);
            else if (ch is ')' or ']' && brackets.Count > 0 && text[brackets.Peek()] == (ch == ')' ? '(' : '['))
            {
                // Inner pairs close first, so their resolved brackets already count as strong text
                // when an enclosing pair is checked.
                var open = brackets.Pop();
                var inside = false;
                var strong = false;

                for (var j = open + 1; j < i; j++)
                {
                    if (dirs[j] == embedding) inside = true;
                    else if (dirs[j] != Dir.N) strong = true;
                }

                // The pair is left neutral here, and N1/N2 below resolve it like any other
                // neutral.
                if (!inside && !strong) continue;

                var before = embedding;

                for (var j = open - 1; j >= 0; j--)
                {
                    if (dirs[j] != Dir.N) { before = dirs[j]; break; }
                }

                // In an RTL paragraph, brackets holding only Latin text become L after Latin text
                // and R after Hebrew text.
                var resolved = inside ? embedding : before != embedding ? before : embedding;
                dirs[open] = dirs[i] = resolved;
            }
        }

        // Rules N1/N2: neutrals between matching directions take that direction, otherwise the paragraph direction.
        for (var i = 0; i < text.Length;)
        {
            if (dirs[i] != Dir.N) { i++; continue; }

            var end = i; while (end < text.Length && dirs[end] == Dir.N) end++;
            // The start and end of the text count as the paragraph direction.
            var before = i == 0 ? embedding : dirs[i - 1];
            var after = end == text.Length ? embedding : dirs[end];
            // In an LTR paragraph, a space between two Hebrew words becomes R, and a space between
            // Hebrew and Latin becomes L.
            var run = before == after ? before : embedding;

            for (var j = i; j < end; j++) dirs[j] = run;

            i = end;
        }

        // Rule L2 applied at script granularity: each directional run shaped on its own.
        var runs = new List<GlyphRun>();

        for (var i = 0; i < text.Length;)
        {
            // After N1/N2 every character is L or R, so runs alternate between the two.
            var j = i; while (j < text.Length && dirs[j] == dirs[i]) j++;
            var shaped = ShapeRun(text, i, j - i, dirs[i] == Dir.R, size, bold);

            // Stretches are flipped here so that the paragraph reversal below keeps their visual order.
            if (rtl) shaped.Reverse();
            runs.AddRange(shaped);
            i = j;
        }

        // Runs are in logical order, so reversing puts an RTL paragraph's first run on the right.
        // Glyphs inside each run keep the order shaping gave them.
        if (rtl) runs.Reverse();

        return new ShapedLine(runs, runs.Sum(r => r.Width), size);
    }

    /// <summary>Splits a directional run where the font face changes; each stretch of the same
    /// face is shaped together.</summary>
    private List<GlyphRun> ShapeRun(string text, int start, int length, bool rtl, float size, bool bold)
    {
        var runs = new List<GlyphRun>();
        var end = start + length;

        for (var i = start; i < end;)
        {
            var cp = CodePoint.At(text, i);
            var face = fonts.For(cp, bold);
            // This steps past both halves of a surrogate pair, so a pair is never split between
            // faces.
            var j = i + (cp > 0xFFFF ? 2 : 1);

            while (j < end)
            {
                var next = CodePoint.At(text, j);

                // Faces are compared by reference, so fonts.For must return the same instance for
                // the same face.
                if (!ReferenceEquals(fonts.For(next, bold), face)) break;

                j += next > 0xFFFF ? 2 : 1;
            }

            runs.Add(Shape(text[i..j], face, size, rtl));
            i = j;
        }

        // Within an RTL run, face stretches are flipped so the first logical stretch ends up
        // rightmost.
        if (rtl) runs.Reverse();
        return runs;
    }

    private GlyphRun Shape(string text, SKTypeface face, float size, bool rtl)
    {
        using var buffer = new HarfBuzzSharp.Buffer();

        // HarfBuzz offsets are UTF-16 code unit offsets.
        buffer.AddUtf16(text);
        buffer.GuessSegmentProperties();
        // Direction is set after guessing, so the resolved run direction replaces the guessed one.
        buffer.Direction = rtl ? Direction.RightToLeft : Direction.LeftToRight;

        using var font = new SKFont(face, size);
        var result = fonts.Shaper(face).Shape(buffer, font);
        var glyphs = new ushort[result.Codepoints.Length];

        // After shaping, Codepoints holds glyph ids, narrowed here to 16 bits.
        for (var i = 0; i < glyphs.Length; i++) glyphs[i] = (ushort)result.Codepoints[i];

        fonts.Use(face, glyphs);
        return new GlyphRun(face, glyphs, result.Points, result.Width);
    }

    /// <summary>Word-wraps a (possibly multi-line) string to <paramref name="width"/> points.</summary>
    public List<ShapedLine> Wrap(string text, float size, bool bold, bool rtl, float width)
    {
        var lines = new List<ShapedLine>();

        // CRLF is normalised first, so splitting on LF leaves no stray CR.
        foreach (var raw in text.Replace("\r\n", "\n").Split('\n'))
        {
            // Repeated spaces collapse to one, and leading or trailing spaces are dropped.
            var words = raw.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            if (words.Length == 0) { lines.Add(ShapedLine.Empty with { Size = size }); continue; }

            var current = "";

            foreach (var word in words)
            {
                var candidate = current.Length == 0 ? word : current + " " + word;

                // The whole candidate is reshaped each time, so bidi and shaping across the join
                // are measured. The cost grows with the number of words per line.
                if (Line(candidate, size, bold, rtl).Width <= width) { current = candidate; continue; }

                if (current.Length > 0) lines.Add(Line(current, size, bold, rtl));

                current = word;

                // A word wider than the line is broken by characters. The cut never drops below
                // one character, so each pass makes progress even when one character is too wide.
                // If the width fits four characters, "abcdefghij" yields "abcd" and "efgh", and
                // "ij" stays current for the next word.
                while (current.Length > 1 && Line(current, size, bold, rtl).Width > width)
                {
                    var cut = current.Length - 1;

                    while (cut > 1 && Line(current[..cut], size, bold, rtl).Width > width) cut--;

                    lines.Add(Line(current[..cut], size, bold, rtl));
                    current = current[cut..];
                }
            }

            if (current.Length > 0) lines.Add(Line(current, size, bold, rtl));
        }

        return lines;
    }
}

internal static class CodePoint
{
    /// <summary>The code point starting at this UTF-16 index — surrogate pairs count once.</summary>
    public static int At(string s, int index) =>
        char.IsHighSurrogate(s[index]) && index + 1 < s.Length && char.IsLowSurrogate(s[index + 1])
            ? char.ConvertToUtf32(s[index], s[index + 1])
            : s[index];
}
