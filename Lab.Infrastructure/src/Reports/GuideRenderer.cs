/*
 * Turns guide text written in a small markdown-like syntax into a paginated A4 PDF. Parse splits
 * the source into typed blocks, and Render wraps each block with TextLayout and places the shaped
 * lines on per-page lists while a running baseline y moves down the page. A new page starts
 * whenever content would come within 80 points of the bottom edge. Every page is drawn twice
 * through the same DrawPage, first into throwaway recordings and then, after fonts.Freeze, into
 * the real PDF. Right-to-left languages mirror x positions and swap the footer sides.
 */
using SkiaSharp;

namespace Lab.Infrastructure.Reports;

/// <summary>Renders user guides through the shared PDF text engine.</summary>
public static class GuideRenderer
{
    /// <summary>
    /// A4 size in PDF points, with a 56 pt margin on every side.
    /// </summary>
    const float PageWidth = 595.28f, PageHeight = 841.89f, Margin = 56f;

    public enum Kind { Title, Heading, Paragraph, Point, Step, Warning, Code, Space }
    /// <summary>
    /// Marker holds "•" for points or the number plus "." for steps, and is empty for every other
    /// kind.
    /// </summary>
    public sealed record Block(Kind Kind, string Text, string Marker = "");

    const float Body = 11f, Heading = 15f, Title = 21f, Code = 10f;

    /// <summary>
    /// Consecutive plain lines are joined with spaces into one Paragraph, and runs of blank lines
    /// collapse into a single Space. Example: "Open the app\nthen sign in" gives one Paragraph,
    /// "Open the app then sign in".
    /// </summary>
    public static List<Block> Parse(string source)
    {
        var blocks = new List<Block>();
        string? paragraph = null;
        // Flush runs before every other block is added, so a pending paragraph keeps its place in
        // the order.
        void Flush() { if (paragraph != null) { blocks.Add(new(Kind.Paragraph, paragraph)); paragraph = null; } }
        foreach (var raw in source.Replace("\r\n", "\n").Split('\n'))
        {
            // Code is detected on the untrimmed line, because trimming would lose the four-space
            // indent; indenting with tabs does not count.
            if (raw.StartsWith("    ", StringComparison.Ordinal) && raw.Trim().Length > 0)
            { Flush(); blocks.Add(new(Kind.Code, raw.Trim())); continue; }
            var line = raw.Trim();
            if (line.Length == 0)
            { Flush(); if (blocks.Count > 0 && blocks[^1].Kind != Kind.Space) blocks.Add(new(Kind.Space, "")); continue; }
            if (line.StartsWith("## ", StringComparison.Ordinal)) { Flush(); blocks.Add(new(Kind.Heading, line[3..].Trim())); }
            else if (line.StartsWith("# ", StringComparison.Ordinal)) { Flush(); blocks.Add(new(Kind.Title, line[2..].Trim())); }
            else if (line.StartsWith("- ", StringComparison.Ordinal)) { Flush(); blocks.Add(new(Kind.Point, line[2..].Trim(), "•")); }
            else if (line.StartsWith("! ", StringComparison.Ordinal)) { Flush(); blocks.Add(new(Kind.Warning, line[2..].Trim())); }
            else if (line.IndexOf(". ", StringComparison.Ordinal) is int dot and > 0 and <= 3 && line[..dot].All(char.IsDigit))
            { Flush(); blocks.Add(new(Kind.Step, line[(dot + 2)..].Trim(), line[..dot] + ".")); }
            else paragraph = paragraph == null ? line : paragraph + " " + line;
        }
        // This emits the last pending paragraph; trailing Spaces are then stripped so the output
        // never ends with a gap.
        Flush();
        while (blocks.Count > 0 && blocks[^1].Kind == Kind.Space) blocks.RemoveAt(blocks.Count - 1);
        return blocks;
    }

    public static RenderedReport Render(string source, string language, ReportFonts fonts, DateTimeOffset madeAt)
    {
        bool rtl = ReportText.IsRightToLeft(language);
        var text = new TextLayout(fonts);
        var blocks = Parse(source);
        // Falls back to a fixed name when the source has no "# " line.
        string title = blocks.FirstOrDefault(b => b.Kind == Kind.Title)?.Text ?? "ShowDay Lab Pro";
        var pages = new List<List<Placed>> { new() };
        float y = Margin;
        void NewPage() { pages.Add(new()); y = Margin; }
        // The 80 pt bottom reserve keeps body text clear of the footer rule drawn at PageHeight -
        // 52.
        void Need(float height) { if (y + height > PageHeight - 80f) NewPage(); }
        float Width = PageWidth - 2 * Margin;
        // In right-to-left layout a line is right-aligned inside the indent. Example: a width of
        // 100 with an indent of 22 gives 595.28 - 56 - 22 - 100 = 417.28.
        float X(ShapedLine line, float indent) => rtl ? PageWidth - Margin - indent - line.Width : Margin + indent;

        var inkColor = new SKColor(30, 41, 59);
        var accentColor = new SKColor(15, 76, 129);
        var cautionColor = new SKColor(138, 75, 0);

        foreach (var block in blocks)
        {
            switch (block.Kind)
            {
                case Kind.Space:
                    y += 6.6f;
                    break;
                case Kind.Title:
                case Kind.Heading:
                {
                    float size = block.Kind == Kind.Title ? Title : Heading;
                    var lines = text.Wrap(block.Text, size, true, rtl, Width);
                    // A single check for the whole block keeps a wrapped title or heading on one
                    // page together with some room below it.
                    Need(lines.Count * size * 1.5f + 33);
                    if (block.Kind == Kind.Heading) y += size * .5f;
                    // y is a baseline, so it advances before each line is placed.
                    foreach (var line in lines) { y += size * 1.35f; pages[^1].Add(new(line, X(line, 0), y, accentColor)); }
                    y += size * .35f;
                    break;
                }
                case Kind.Paragraph:
                    // Paragraphs check space line by line, so a long paragraph can split across
                    // pages.
                    foreach (var line in text.Wrap(block.Text, Body, false, rtl, Width))
                    { Need(Body * 1.6f); y += Body * 1.55f; pages[^1].Add(new(line, X(line, 0), y, inkColor)); }
                    break;
                case Kind.Point:
                case Kind.Step:
                {
                    // Step numbers are shaped bold and bullets regular.
                    var marker = text.Line(block.Marker, Body, block.Kind == Kind.Step, rtl);
                    var lines = text.Wrap(block.Text, Body, false, rtl, Width - 22);
                    for (int i = 0; i < lines.Count; i++)
                    {
                        Need(Body * 1.6f); y += Body * 1.55f;
                        // The marker sits on the first line only, at the margin edge, while every
                        // line of text is indented 22 pt.
                        if (i == 0) pages[^1].Add(new(marker, rtl ? PageWidth - Margin - marker.Width : Margin, y, accentColor));
                        pages[^1].Add(new(lines[i], X(lines[i], 22), y, inkColor));
                    }
                    y += 2.75f;
                    break;
                }
                case Kind.Warning:
                {
                    var lines = text.Wrap(block.Text, Body, true, rtl, Width - 18);
                    // Example: two lines give 2 × 17.05 + 18 = 52.1 pt of box height.
                    float height = lines.Count * Body * 1.55f + 18;
                    Need(height + Body);
                    y += 4.4f;
                    var box = SKRect.Create(Margin, y, Width, height);
                    bool first = true;
                    float textY = y + 9;
                    // The box is attached to the first line only, so DrawPage fills it once before
                    // any of the warning's text is drawn.
                    foreach (var line in lines) { textY += Body * 1.4f; pages[^1].Add(new(line, X(line, 9), textY, cautionColor, first ? box : null, new(255, 244, 224))); first = false; }
                    y += height + 3.3f;
                    break;
                }
                case Kind.Code:
                {
                    // Code is shaped as left-to-right even in right-to-left guides; only its
                    // position is mirrored.
                    var line = text.Line(block.Text, Code, false, false);
                    Need(Code * 2.2f);
                    y += 19f;
                    float x = rtl ? PageWidth - Margin - line.Width - Code : Margin + 10;
                    // The background runs from 12.5 pt above the baseline, is 17.5 pt tall and has
                    // 6 pt padding on each side.
                    pages[^1].Add(new(line, x, y, inkColor, SKRect.Create(x - 6, y - 12.5f, line.Width + 12, 17.5f), new(238, 242, 246)));
                    y += 3;
                    break;
                }
            }
        }

        var titleLine = text.Line(title, 8.5f, false, rtl);
        // Footers are built after layout because the total page count is known only then.
        var footers = Enumerable.Range(0, pages.Count).Select(i => text.Line(ReportText.Format("Page", language, i + 1, pages.Count), 8.5f, false, rtl)).ToList();

        void DrawPage(SKCanvas canvas, int i)
        {
            canvas.Clear(SKColors.White);
            using (var paint = new SKPaint { IsAntialias = true })
            {
                foreach (var item in pages[i])
                {
                    // The fill is drawn before its line so the text stays on top.
                    if (item.Box is { } box) { paint.Color = item.Fill; canvas.DrawRoundRect(box, 5, 5, paint); }
                    paint.Color = item.Color;
                    item.Line.Draw(canvas, item.X, item.Baseline, paint, fonts);
                }
                paint.Color = new(100, 116, 139);
                float footerY = PageHeight - 38;
                canvas.DrawLine(Margin, footerY - 14, PageWidth - Margin, footerY - 14, new SKPaint { Color = new(213, 220, 228), StrokeWidth = .6f });
                // In right-to-left layout the page number goes on the left and the title on the
                // right.
                var (left, right) = rtl ? (footers[i], titleLine) : (titleLine, footers[i]);
                left.Draw(canvas, Margin, footerY, paint, fonts);
                right.Draw(canvas, PageWidth - Margin - right.Width, footerY, paint, fonts);
            }
        }

        // Warm the glyph cache before freezing the embedded fonts.
        using (var recorder = new SKPictureRecorder())
            for (int i = 0; i < pages.Count; i++)
            { DrawPage(recorder.BeginRecording(SKRect.Create(PageWidth, PageHeight)), i); recorder.EndRecording().Dispose(); }
        // Freeze is called after every page has been drawn once and before the PDF document is
        // created.
        fonts.Freeze();
        using var document = new MemoryStream();
        using (var pdf = SKDocument.CreatePdf(document, new SKDocumentPdfMetadata
        {
            Title = title, Creator = "ShowDay Lab Pro", Producer = "ShowDay Lab Pro",
            Creation = madeAt.UtcDateTime, Modified = madeAt.UtcDateTime, RasterDpi = 300f, EncodingQuality = 95
        }))
        {
            for (int i = 0; i < pages.Count; i++)
            {
                // The same DrawPage is used for the recording pass, so both passes draw identical
                // content.
                DrawPage(pdf.BeginPage(PageWidth, PageHeight), i);
                pdf.EndPage();
            }
            // The document is closed before ToArray so the stream holds the finished PDF.
            pdf.Close();
        }
        return new(document.ToArray(), pages.Count);
    }

    /// <summary>
    /// A single shaped line positioned by its baseline, with an optional rounded background in
    /// Fill.
    /// </summary>
    sealed record Placed(ShapedLine Line, float X, float Baseline, SKColor Color, SKRect? Box = null, SKColor Fill = default);
}
