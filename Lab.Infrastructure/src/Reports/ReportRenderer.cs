/*
 * Turns a ReportDocument into PDF bytes and a page count. Layout walks the sections and tests with
 * a vertical cursor. It appends to the current page's list one closure per drawn element, each
 * capturing the absolute position it was given, and starts a new page whenever the next piece will
 * not fit. Nothing is painted during layout. DrawPage later replays a page's closures between a
 * header, a footer and an optional watermark. Because those are drawn at replay time, the footer
 * can print the final page total. Decoded pictures are cached in the painter and released when it
 * is disposed.
 */
using System.Globalization;
using Lab.Application.Reports;
using Lab.Domain;
using SkiaSharp;

namespace Lab.Infrastructure.Reports;

/// <summary>
/// The printed form of a <see cref="ReportDocument"/>, drawn with SkiaSharp. The painter lays the
/// pages out first. Every page is then drawn once into a discarded recording before the fonts are
/// frozen, and a second time into the PDF.
/// </summary>
public static class ReportRenderer
{
    /// <summary>
    /// Uses an empty fingerprint, which the final-report footer then formats in its place.
    /// </summary>
    public static RenderedReport Render(ReportDocument doc, ReportImages images, ReportFonts fonts)
        => Render(doc, images, fonts, "");

    public static RenderedReport Render(
        ReportDocument doc, ReportImages images, ReportFonts fonts, string fingerprint)
    {
        // The painter owns the decoded-image cache, so it must stay alive until the PDF pass has
        // replayed every page.
        using var painter = new Painter(doc, images, fonts) { Fingerprint = fingerprint };
        // Layout fills Pages, and DrawPage and DrawFooter read it, so it must run before either
        // drawing pass.
        painter.Layout();

        using (var recorder = new SKPictureRecorder())
            for (var page = 0; page < painter.Pages.Count; page++)
            {
                // The recorded picture is disposed straight away. Only the drawing done through
                // DrawPage matters here, so that the same drawing code has run once before
                // fonts.Freeze.
                var canvas = recorder.BeginRecording(SKRect.Create(painter.PageWidth, painter.PageHeight));
                painter.DrawPage(canvas, page);
                recorder.EndRecording().Dispose();
            }

        // Freeze sits between the two passes: after every page has been drawn once, before any
        // page is drawn into the PDF.
        fonts.Freeze();
        using var stream = new MemoryStream();
        // The PDF document writes into the memory stream; the bytes are read only after the using
        // block has closed and disposed it, so the file is complete.
        using (var document = SKDocument.CreatePdf(stream, Metadata(doc)))
        {
            for (var page = 0; page < painter.Pages.Count; page++)
            {
                var canvas = document.BeginPage(painter.PageWidth, painter.PageHeight);
                painter.DrawPage(canvas, page);
                document.EndPage();
            }
            document.Close();
        }
        // The page count comes from the layout, which is the same total that each footer printed
        // as "Page n of m".
        return new RenderedReport(stream.ToArray(), painter.Pages.Count);
    }

    /// <summary>
    /// The title text is always taken in English, whatever the report language, followed by the
    /// order number. Creation and modification both use the issue time in UTC. The 300 dpi raster
    /// setting matches the 300/72 scaling used when pictures are shrunk in PrintSize.
    /// </summary>
    private static SKDocumentPdfMetadata Metadata(ReportDocument doc) => new()
    {
        Title = ReportText.Get("LabReport", "en") + " " + doc.Order.OrderNo,
        Creator = "ElraVan Lab Pro",
        Producer = "ElraVan Lab Pro",
        Creation = doc.IssuedAt.UtcDateTime,
        Modified = doc.IssuedAt.UtcDateTime,
        RasterDpi = 300,
        EncodingQuality = 95,
    };

    /// <summary>
    /// Start and End are logical edges; Put maps them to the physical left or right depending on
    /// the report's direction.
    /// </summary>
    private enum Align { Start, End, Center }

    /// <summary>
    /// Holds the layout cursor and page lists for one document. It is also the only place where
    /// header, footer, rows and sign-off are positioned.
    /// </summary>
    private sealed class Painter : IDisposable
    {
        /// <summary>
        /// Fixed palette used across the closures: Alert for flagged values and draft marks, Amber
        /// for amendment tags and notes, Muted for secondary text, Rule for separator lines.
        /// </summary>
        private static readonly SKColor Ink = new(17, 24, 39);
        private static readonly SKColor Muted = new(91, 99, 112);
        private static readonly SKColor Accent = new(15, 118, 110);
        private static readonly SKColor Navy = new(30, 58, 95);
        private static readonly SKColor Rule = new(209, 213, 219);
        private static readonly SKColor HeadFill = new(234, 244, 243);
        private static readonly SKColor Alert = new(185, 28, 28);
        private static readonly SKColor Amber = new(154, 52, 18);

        private readonly ReportDocument doc;
        private readonly ReportImages images;
        private readonly ReportFonts fonts;
        private readonly TextLayout text;
        private readonly bool rtl;
        private readonly string lang;
        private readonly float scale;
        private readonly float margin, contentWidth;
        private readonly float[] columns;
        /// <summary>
        /// Set once at the start of Layout, before the first NewPage, because BodyTop and
        /// BodyBottom are derived from them.
        /// </summary>
        private float headerHeight, footerHeight;

        public Painter(ReportDocument doc, ReportImages images, ReportFonts fonts)
        {
            this.doc = doc;
            this.images = images;
            this.fonts = fonts;
            text = new TextLayout(fonts);
            lang = doc.Language;
            rtl = ReportText.IsRightToLeft(lang);
            var (width, height) = ReportPaper.Size(doc.Paper);
            PageWidth = width;
            PageHeight = height;
            // Every size and gap passes through S. On A5 the margin becomes 34 × 0.82 = 27.88
            // instead of 34.
            scale = doc.Paper == "A5" ? 0.82f : 1.0f;
            margin = 34f * scale;
            contentWidth = PageWidth - 2 * margin;
            // Fractions of the content width for the Test, Result, Unit, Reference and Flag
            // columns, in that order; they add up to 1.00.
            columns = [0.33f, 0.19f, 0.13f, 0.24f, 0.11f];
        }

        public float PageWidth { get; }
        public float PageHeight { get; }
        /// <summary>
        /// One list per page of deferred drawing steps; each step draws at page coordinates fixed
        /// during layout.
        /// </summary>
        public List<List<Action<SKCanvas>>> Pages { get; } = [];
        public string Fingerprint { get; set; } = "";

        public void Dispose()
        {
            foreach (var image in decoded.Values) image?.Dispose();
        }

        /// <summary>
        /// Keyed by picture kind. A missing or undecodable picture is stored as null so it is not
        /// decoded again on later pages or passes.
        /// </summary>
        private readonly Dictionary<string, SKImage?> decoded = [];

        /// <summary>
        /// Layout cursor in page coordinates; it only moves down, and NewPage resets it to BodyTop.
        /// </summary>
        private float y;
        /// <summary>
        /// Department name to repeat, marked as continued, when a table runs onto a new page; null
        /// when the report is not grouped or between sections.
        /// </summary>
        private string? tableSection;
        /// <summary>
        /// True while rows of a table are being laid out, so NewPage repeats the column headings.
        /// </summary>
        private bool inTable;
        /// <summary>
        /// The cursor position just after the headings that NewPage repeated; Fresh measures
        /// against it.
        /// </summary>
        private float pageStart;

        // --- measure ------------------------------------------------------

        public void Layout()
        {
            headerHeight = MeasureHeader();
            footerHeight = MeasureFooter();
            NewPage();

            // Department headings appear only when there are at least two sections. A
            // single-section report gets just the column headings, and no continued heading on
            // later pages.
            var grouped = doc.Sections.Length > 1;
            foreach (var section in doc.Sections)
            {
                if (grouped) SectionHeading(section.DepartmentName);
                // Set after SectionHeading, so a page break caused by the section heading itself
                // repeats nothing; breaks among the rows then repeat this name.
                tableSection = grouped ? section.DepartmentName : null;
                TableHeading();
                for (var t = 0; t < section.Tests.Length; t++)
                    Test(section.Tests[t], t + 1 < section.Tests.Length ? section.Tests[t + 1] : null);
                // Cleared so that a break while laying out the next section's heading, or the
                // sign-off, does not repeat this section's table heading.
                tableSection = null;
                inTable = false;
                y += S(6);
            }

            SignOff();
        }

        private void NewPage()
        {
            // NewPage repeats the headings through SectionHeading and TableHeading without
            // recursing: the continued heading skips Ensure, and TableHeading skips it because
            // inTable is already true.
            Pages.Add([]);
            y = BodyTop;
            if (inTable)
            {
                if (tableSection is not null) SectionHeading(tableSection, continued: true);
                TableHeading();
            }
            // Taken after the repeated headings, so a page holding only those headings still
            // counts as fresh.
            pageStart = y;
        }

        /// <summary>
        /// The half-point tolerance absorbs float rounding when comparing the cursor with the page
        /// start.
        /// </summary>
        private bool Fresh => y <= pageStart + 0.5f;

        private void Ensure(float height)
        {
            // On a fresh page Ensure never breaks. Content taller than a whole page is therefore
            // placed and allowed to overflow, rather than opening empty pages without end.
            if (y + height <= BodyBottom || Fresh) return;
            NewPage();
        }

        // --- geometry -----------------------------------------------------

        private float S(float size) => size * scale;
        /// <summary>
        /// Size is already scaled. For example, S(8.8) on A4 gives 8.8, so a row line is 8.8 × 1.42
        /// = 12.496 points.
        /// </summary>
        private float LineHeight(float size) => size * 1.42f;

        private float BodyTop => margin + headerHeight;
        private float BodyBottom => PageHeight - margin - footerHeight;

        /// <summary>Left edge of a column whose logical width is a percentage of the content box.</summary>
        private float X(float start, float width) => rtl ? margin + contentWidth - start - width : margin + start;

        /// <summary>
        /// Worked values: ColumnStart(2) = (0.33 + 0.19) × contentWidth, and ColumnWidth(1, 3) =
        /// (0.19 + 0.13 + 0.24) = 0.56 × contentWidth.
        /// </summary>
        private float ColumnStart(int index) => columns.Take(index).Sum() * contentWidth;
        private float ColumnWidth(int index, int span = 1) => columns.Skip(index).Take(span).Sum() * contentWidth;

        /// <summary>
        /// A new paint is created on every call; callers dispose it with using.
        /// </summary>
        private static SKPaint Fill(SKColor color) => new() { Color = color, IsAntialias = true, Style = SKPaintStyle.Fill };
        private static SKPaint Stroke(SKColor color, float width) =>
            new() { Color = color, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = width };

        /// <summary>
        /// Fixed labels take the report's own direction, whereas recorded content goes through
        /// Content or WrapContent and may differ.
        /// </summary>
        private ShapedLine Line(string s, float size, bool bold = false) =>
            text.Line(s, size, bold, rtl);

        /// <summary>
        /// A line of recorded content. In a right-to-left report it runs right-to-left unless it holds
        /// no right-to-left character at all; otherwise its own first strong character decides.
        /// </summary>
        private ShapedLine Content(string s, float size, bool bold = false) =>
            text.Line(s, size, bold, rtl ? !HasNoRightToLeft(s) : TextLayout.StartsRightToLeft(s));

        /// <summary>
        /// Uses the same direction rule as Content, applied to the whole string before it is
        /// wrapped to the given width.
        /// </summary>
        private List<ShapedLine> WrapContent(string s, float size, bool bold, float width) =>
            text.Wrap(s, size, bold, rtl ? !HasNoRightToLeft(s) : TextLayout.StartsRightToLeft(s), width);

        /// <summary>True when the text contains no right-to-left character at all.</summary>
        private static bool HasNoRightToLeft(string s) => !s.Any(c => c >= 0x0590 && c <= 0x08FF || c >= 0xFB1D && c <= 0xFEFE);

        /// <summary>
        /// One line, shrunk (down to 78%) and then ellipsised so that it never overflows into a
        /// neighbouring cell, whatever its length.
        /// </summary>
        private ShapedLine Fit(string s, float size, bool bold, float width)
        {
            // The shrink loop checks the size before each 0.25 step, so it may end just under the
            // floor. From 8, the floor is 6.24 and the last step goes from 6.25 to 6.0.
            var shaped = Content(s, size, bold);
            var floor = size * 0.78f;
            while (shaped.Width > width && size > floor)
            {
                size -= 0.25f;
                shaped = Content(s, size, bold);
            }
            while (shaped.Width > width && s.Length > 2)
            {
                // Each pass drops two characters and appends one ellipsis, so after the first pass
                // the old ellipsis and one more character go. The string shortens by one per pass.
                // It stops at two characters even if the text still overflows.
                s = s[..^2] + "…";
                shaped = Content(s, size, bold);
            }
            return shaped;
        }

        /// <summary>Draws one shaped line inside a span, aligned within that span.</summary>
        private void Put(SKCanvas c, ShapedLine line, float start, float width, float top, Align align, SKColor color)
        {
            // The physical left edge of the span; the switch then places the line inside it.
            var left = X(start, width);
            var x = (align, rtl) switch
            {
                (Align.Start, false) or (Align.End, true) => left,
                (Align.Center, _) => left + (width - line.Width) / 2,
                _ => left + width - line.Width,
            };
            using var paint = Fill(color);
            // The baseline sits 1.08 × the font size below the given top.
            line.Draw(c, x, top + line.Size * 1.08f, paint, fonts);
        }

        /// <summary>
        /// Appends to the last page, so a closure always lands on the page current at layout time.
        /// Callers copy y into a local first, because y keeps moving before the closure runs.
        /// </summary>
        private void Op(Action<SKCanvas> draw) => Pages[^1].Add(draw);

        /// <summary>
        /// Converted to the laboratory's local time and printed with the invariant culture in a
        /// fixed day-first pattern, independent of the report language.
        /// </summary>
        private static string When(DateTimeOffset at) => LabCalendar.Local(at).ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);

        // --- sections -----------------------------------------------------

        private void SectionHeading(string name, bool continued = false)
        {
            var size = S(11);
            var line = Line(continued ? name + " …" : name, size, bold: true);
            var height = LineHeight(size) + S(4);
            // A new heading needs room for itself plus S(40) of what follows, so it is not left
            // alone at the foot of a page. A continued heading comes from NewPage at the top of a
            // page and needs no check.
            if (!continued) Ensure(height + S(40));
            var top = y;
            Op(c =>
            {
                Put(c, line, 0, contentWidth, top, Align.Start, Accent);
                using var rule = Stroke(Accent, 0.8f);
                // The underline is drawn S(2) above the bottom of the heading block, and the
                // cursor then moves a further S(2) past the block.
                var barY = top + height - S(2);
                c.DrawLine(margin, barY, margin + contentWidth, barY, rule);
            });
            y += height + S(2);
        }

        private void TableHeading(float keepWith = 0)
        {
            var size = S(8.2f);
            var height = LineHeight(size) + S(5);
            // Only the first heading of a table reserves room for itself, plus S(24) for content
            // below. Repeats come from NewPage, where inTable is already true.
            if (!inTable) Ensure(height + keepWith + S(24));
            inTable = true;
            var top = y;

            var labels = new[] { "Test", "Result", "Unit", "Reference", "Flag" }
                .Select(k => Line(ReportText.Get(k, lang), size, bold: true)).ToArray();
            Op(c =>
            {
                using (var fill = Fill(HeadFill))
                    c.DrawRect(new SKRect(margin, top, margin + contentWidth, top + height), fill);
                for (var i = 0; i < labels.Length; i++)
                    Put(c, labels[i], ColumnStart(i) + S(4), ColumnWidth(i) - S(8), top + S(2.5f), i == 4 ? Align.Center : Align.Start, Navy);
            });
            y += height + S(2);
        }

        private void Test(ReportTest test, ReportTest? next)
        {
            var size = S(8.8f);
            var smallSize = S(7.4f);
            // Pending tests always take the single-row path. Otherwise a test is compound when it
            // has several rows, or one row that belongs to a named sub-section.
            var compound = test.State != "pending" && (test.Rows.Length > 1 || (test.Rows.Length == 1 && test.Rows[0].Section is not null));

            // The specimen and release line is printed once under the last of consecutive tests that
            // share it; the tests above it get neither the line nor, unless amended, a closing rule.
            var meta = MetaText(test);
            // An empty meta text never counts as shared, so a test without specimen or release
            // data always gets its closing rule.
            var sameAfter = next is not null && meta.Length > 0 && MetaText(next) == meta;
            var metaLines = meta.Length == 0 || sameAfter ? [] :
                WrapContent(meta, smallSize, false, contentWidth - S(16));
            var note = test.Amended && test.AmendReason is not null
                ? WrapContent(
                    ReportText.Format("AmendedNote", lang, test.ResultVersionNo ?? 0, test.AmendReason),
                    smallSize, false, contentWidth - S(16))
                : [];
            // Height of the amendment note and meta lines, handed to the last row so a short row
            // does not end a page separated from them.
            var keep = (metaLines.Count + note.Count) * LineHeight(smallSize);

            if (test.State == "pending")
            {
                Row(test.Name, ReportText.Get("Pending", lang), null, "",
                    null, size, bold: false, valueMuted: true, indent: 0, amendedTag: false, keepAfter: keep);
            }
            else if (!compound)
            {
                // Reaching here means at most one row, so SingleOrDefault cannot see several. With
                // no rows, a placeholder named after the test with an empty value is printed.
                var row = test.Rows.SingleOrDefault() ?? new ReportRow(test.Name, null, "", null, "", null);
                Row(test.Name, row.Value, row.Unit, row.Range, row.Flag,
                    size, bold: false, valueMuted: false, indent: 0, amendedTag: test.Amended, keepAfter: keep);
            }
            else
            {
                // The heading reserves room for one following row line plus S(4), so it is not
                // stranded.
                GroupHeading(test.Name, size, test.Amended, LineHeight(size) + S(4));

                // Sub-headings print only when the section changes. Rows without a section do not
                // reset it, so sections A, A, none, A give a single heading A.
                string? shown = null;
                foreach (var row in test.Rows)
                {
                    if (row.Section is not null && row.Section != shown)
                    {
                        shown = row.Section;
                        SubHeading(shown, S(8));
                    }
                    Row(row.Name, row.Value, row.Unit, row.Range, row.Flag,
                        size, bold: false, valueMuted: false, indent: S(9),
                        amendedTag: false, keepAfter: ReferenceEquals(row, test.Rows[^1]) ? keep : 0);
                }
            }

            if (test.State != "pending" && !string.IsNullOrWhiteSpace(test.Interpretation))
            {
                var heading = ReportText.Get("Interpretation", lang) + ":";
                // Paragraphs split on newlines; only the first starts with the localised
                // "Interpretation:" label. Each wrapped line checks for room on its own, so long
                // text flows across pages.
                foreach (var (para, i) in test.Interpretation.Split('\n').Select((p, i) => (p, i)))
                    foreach (var line in WrapContent(i == 0 ? heading + " " + para : para, size, false, contentWidth - S(16)))
                    {
                        var height = LineHeight(size);
                        Ensure(height);
                        var top = y;
                        Op(c => Put(c, line, S(10), contentWidth - S(16), top, Align.Start, Navy));
                        y += height;
                    }
                y += S(1);
            }

            // The amendment note is drawn before the meta line, in amber and muted colours
            // respectively.
            foreach (var (block, colour) in new (List<ShapedLine> Block, SKColor Colour)[] { (note, Amber), (metaLines, Muted) })
            {
                if (block.Count == 0) continue;
                foreach (var line in block)
                {
                    var height = LineHeight(smallSize);
                    Ensure(height);
                    var top = y;
                    Op(c => Put(c, line, S(10), contentWidth - S(16), top, Align.Start, colour));
                    y += height;
                }
            }

            // Within a run of tests sharing meta text, only the last test and any amended test get
            // a closing rule.
            if (sameAfter && !test.Amended) return;
            var ruleY = y + S(2);
            Op(c =>
            {
                using var rule = Stroke(Rule, 0.5f);
                c.DrawLine(margin, ruleY, margin + contentWidth, ruleY, rule);
            });
            y += S(5);
        }

        private string MetaText(ReportTest t)
        {
            // Parts are added in a fixed order (specimen, collection, receipt, condition, release,
            // unreleased, method) and joined with a middle dot.
            var parts = new List<string>();
            if (t.Specimen is { } s)
            {
                parts.Add($"{ReportText.Get("Specimen", lang)} {s.SpecimenNo} ({s.Type})");
                parts.Add(ReportText.Get("Collected", lang) + " " + When(s.CollectedAt));
                if (s.ReceivedAt is { } rec) parts.Add(ReportText.Get("Received", lang) + " " + When(rec));
                // The condition is printed only when set and not "acceptable"; its label is looked
                // up as "Condition_" plus the value.
                if (s.Condition is { } cond and not "acceptable")
                    parts.Add(ReportText.Get("Condition", lang) + ": " + ReportText.Get("Condition_" + cond, lang));
            }
            // The release time and releaser appear only for released tests; the releaser is
            // optional.
            if (t.State == "released" && t.ReleasedAt is { } rel)
                parts.Add(ReportText.Get("ReleasedAt", lang) + " " + When(rel) +
                          (t.ReleasedBy is null ? "" : " " + ReportText.Get("By", lang) + " " + t.ReleasedBy));
            if (t.State == "unreleased") parts.Add(ReportText.Get("Unreleased", lang));
            if (!string.IsNullOrWhiteSpace(t.Method)) parts.Add(ReportText.Get("Method", lang) + ": " + t.Method);
            return string.Join(" · ", parts);
        }

        private void GroupHeading(string name, float size, bool amended, float firstRowHeight)
        {
            // The name is fitted to the Test, Result and Unit columns, leaving the Reference and
            // Flag span for the amended tag.
            var line = Fit(name, size, bold: true, width: ColumnWidth(0, 3) - S(8));
            var tag = amended ? Line(ReportText.Get("Amended", lang), S(7.6f), bold: true) : null;
            var height = LineHeight(size) + S(3);
            Ensure(height + firstRowHeight);
            var top = y;
            Op(c =>
            {
                Put(c, line, S(4), ColumnWidth(0, 3) - S(8), top + S(1.5f), Align.Start, Ink);
                if (tag is not null)
                    Put(c, tag, ColumnStart(3) + S(4), ColumnWidth(3, 2) - S(8), top + S(2.5f), Align.End, Amber);
            });
            y += height;
        }

        private void SubHeading(string name, float size)
        {
            var line = Fit(name, size, true, contentWidth - S(16));
            var height = LineHeight(size) + S(2);
            // Keeps room for one row line at the row font size, S(8.8), below the sub-heading.
            Ensure(height + LineHeight(S(8.8f)));
            var top = y;
            Op(c => Put(c, line, S(6), contentWidth - S(12), top + S(1), Align.Start, Muted));
            y += height;
        }

        // --- a row --------------------------------------------------------

        private void Row(string name, string value, string? unit, string? range, string? flag,
            float size, bool bold, bool valueMuted, float indent, bool amendedTag, float keepAfter = 0)
        {
            var pad = S(4);
            // With neither unit nor range, the value spans the Result, Unit and Reference columns.
            var twoCell = string.IsNullOrEmpty(unit) && string.IsNullOrEmpty(range);

            var code = FlagCode(flag);
            // A recognised flag makes the value bold and red, unless valueMuted applies.
            var flagged = code.Length > 0;
            var cells = new List<(List<ShapedLine> Lines, float Start, float Width, Align Align, SKColor Color)>
            {
                (WrapContent(name, size, bold, ColumnWidth(0) - 2 * pad - indent),
                    ColumnStart(0) + pad + indent, ColumnWidth(0) - 2 * pad - indent, Align.Start, Ink),
                (WrapContent(value, size, flagged, ColumnWidth(1, twoCell ? 3 : 1) - 2 * pad),
                    ColumnStart(1) + pad, ColumnWidth(1, twoCell ? 3 : 1) - 2 * pad, Align.Start,
                    valueMuted ? Muted : flagged ? Alert : Ink),
            };
            if (!twoCell)
            {
                cells.Add((WrapContent(unit ?? "", size, false, ColumnWidth(2) - 2 * pad),
                    ColumnStart(2) + pad, ColumnWidth(2) - 2 * pad, Align.Start, Ink));
                cells.Add((WrapContent(range ?? "", size, false, ColumnWidth(3) - 2 * pad),
                    ColumnStart(3) + pad, ColumnWidth(3) - 2 * pad, Align.Start, Ink));
            }
            if (flagged)
                cells.Add(([Line(code, size, bold: true)], ColumnStart(4) + pad, ColumnWidth(4) - 2 * pad, Align.Center, Alert));
            if (amendedTag)
                cells.Add(([Line(ReportText.Get("Amended", lang), S(7.2f), true)],
                    ColumnStart(4) + pad, ColumnWidth(4) - 2 * pad, Align.Center, Amber));
            // When a row is both flagged and amended, both tags share the Flag column. An empty
            // first line pushes the amended tag one line below the flag code.
            if (flagged && amendedTag)
            {
                var tagCell = cells[^1];
                cells[^1] = ([ShapedLine.Empty, .. tagCell.Lines], tagCell.Start, tagCell.Width, tagCell.Align, tagCell.Color);
            }

            var height = LineHeight(size);
            // The row is as tall as its longest wrapped cell; shorter cells stop drawing early.
            var total = cells.Max(c => c.Lines.Count);
            var done = 0;
            while (done < total)
            {
                // Line counts in whole lines, with the S(3) gap kept below each chunk. For
                // example, if BodyBottom − pageStart is 700 and the line height is 12.496, pageFit
                // = floor(697 / 12.496) = 55, so rows of up to 18 lines move whole.
                var fit = (int)Math.Floor((BodyBottom - y - S(3)) / height);
                var left = total - done;
                var pageFit = (int)Math.Floor((BodyBottom - pageStart - S(3)) / height);

                if (!Fresh)
                {
                    // A short row (at most a third of a page) that does not fit together with what
                    // must stay with it goes to the next page whole; a longer one is split here and
                    // only moves on when not a single line of it fits.
                    var carry = left <= pageFit / 3 ? y + left * height + S(3) + keepAfter > BodyBottom : fit < 1;
                    if (carry) { NewPage(); continue; }
                }

                // Takes at least one line even when none fits, so a fresh page with no room still
                // advances instead of looping.
                var take = Math.Min(left, Math.Max(fit, 1));
                var leading = S(1.5f);
                var top = y + leading;
                // Both from and take are copied per chunk, so each closure draws only its own
                // slice of lines after done has moved on.
                var from = done;
                Op(c =>
                {
                    foreach (var cell in cells)
                        for (var i = from; i < Math.Min(from + take, cell.Lines.Count); i++)
                            Put(c, cell.Lines[i], cell.Start, cell.Width, top + (i - from) * height, cell.Align, cell.Color);
                });
                y += take * height + S(3);
                done += take;
            }
        }

        /// <summary>
        /// Only these five codes count; null or any other value yields an empty code, so the row is
        /// neither flagged nor counted for the legend.
        /// </summary>
        private static string FlagCode(string? flag) => flag is "L" or "H" or "LL" or "HH" or "A" ? flag : "";

        // --- the end of the report ---------------------------------------

        private void SignOff()
        {
            // Clears the table state so a page break before the sign-off does not repeat a table
            // heading.
            inTable = false;
            tableSection = null;
            var size = S(8.6f);
            // The legend appears when any row anywhere in the report carries a recognised flag.
            var flagged = doc.Sections.SelectMany(s => s.Tests).SelectMany(t => t.Rows).Any(r => FlagCode(r.Flag).Length > 0);
            var legend = flagged ? Line(ReportText.Get("Legend", lang), S(7.4f)) : null;
            var released = doc.ReleasedBy.Length == 0 ? null
                : WrapContent(ReportText.Get("ReleasedBy", lang) + ": " + string.Join("، ", doc.ReleasedBy), size, true, contentWidth * 0.55f);

            // Draft reports never show the stamp or signature, whatever the show settings.
            var stamp = doc.ShowStamp && doc.Kind != "draft" ? Picture("stamp", images.Stamp) : null;
            var signature = doc.ShowSignature && doc.Kind != "draft" ? Picture("signature", images.Signature) : null;
            var pictureHeight = stamp is not null || signature is not null ? S(62) : 0;
            // Legend, releaser lines, picture band and padding are reserved as one block, so the
            // sign-off is never split across pages.
            var height = (legend is not null ? LineHeight(S(7.4f)) + S(4) : 0) +
                         (released?.Count ?? 0) * LineHeight(size) + pictureHeight + S(8);
            Ensure(height);
            var top = y + S(4);

            Op(canvas =>
            {
                var yy = top;
                if (legend is not null)
                {
                    Put(canvas, legend, 0, contentWidth, yy, Align.Start, Muted);
                    yy += LineHeight(S(7.4f)) + S(4);
                }
                // Pictures start at the same height as the releaser lines, so they sit beside the
                // names rather than below them.
                var pictureTop = yy;
                foreach (var line in released ?? [])
                {
                    Put(canvas, line, 0, contentWidth * 0.55f, yy, Align.Start, Ink);
                    yy += LineHeight(size);
                }

                // Each picture gets a cell of S(110) counted from the logical end. The signature
                // takes the last cell and the stamp the one before it, and X mirrors this in
                // right-to-left reports.
                var cell = S(55) * 2;
                var right = contentWidth - cell;
                foreach (var picture in new[] { signature, stamp })
                {
                    if (picture is null) continue;
                    var rect = Contain(picture, cell - S(8), pictureHeight);
                    var left = X(right, cell) + (cell - rect.Width) / 2;
                    canvas.DrawImage(picture, SKRect.Create(left, pictureTop, rect.Width, rect.Height),
                        new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
                    right -= cell;
                }
            });
            y += height;
        }

        /// <summary>The scanned picture, rendered at the size it will be printed at.</summary>
        private SKImage? Picture(string kind, byte[]? data) =>
            decoded.TryGetValue(kind, out var image) ? image
                : decoded[kind] = data is { Length: > 0 } ? PrintSize(data) : null;

        /// <summary>
        /// Shrinks a scanned image to its printed size at 300 dpi, so that the PDF does not embed
        /// the whole scan.
        /// </summary>
        private SKImage? PrintSize(byte[] data)
        {
            using var original = SKBitmap.Decode(data);
            if (original is null) return null;
            // Target pixels for the longer side: S(120) points at 300 dpi. On A4 this is 120 × 300
            // / 72 = 500 pixels.
            var printWidth = S(120) * 300f / 72f;
            // For a 2000 × 1000 scan the ratio is 500 / 2000 = 0.25, giving 500 × 250; smaller
            // scans keep their size.
            var ratio = Math.Min(1f, printWidth / Math.Max(original.Width, original.Height));
            if (ratio >= 1) return SKImage.FromBitmap(original);

            // Each dimension is kept at least one pixel after truncation.
            var size = new SKImageInfo(Math.Max(1, (int)(original.Width * ratio)), Math.Max(1, (int)(original.Height * ratio)),
                SKColorType.Rgba8888, SKAlphaType.Premul);
            using var resized = original.Resize(size, new SKSamplingOptions(SKCubicResampler.Mitchell));
            // If resizing fails, the full-size decoded image is used instead.
            return resized is null ? SKImage.FromBitmap(original) : SKImage.FromBitmap(resized);
        }

        private static SKSize Contain(SKImage image, float width, float height)
        {
            // Uniform scale that fits the whole image inside the box, upscaling if needed. A 500 ×
            // 250 image in 102 × 62 gives min(0.204, 0.248), so 102 × 51.
            var ratio = Math.Min(width / image.Width, height / image.Height);
            return new SKSize(image.Width * ratio, image.Height * ratio);
        }

        // --- page furniture -----------------------------------------------

        private float MeasureHeader()
        {
            // Must cover everything DrawHeader draws before the body starts: logo row, rule and
            // gap, title, an optional mark line, and the two-row patient box. BodyTop is derived
            // from this sum, and a shortfall would let the body overlap the header.
            var height = S(58) + S(8) + LineHeight(S(13)) + S(4);
            // Same condition DrawHeader uses for the draft, sample or demo line.
            if (doc.Kind != "final" || doc.Lab.IsDemo) height += LineHeight(S(9)) + S(2);
            height += 2 * (LineHeight(S(7)) + LineHeight(S(9.2f))) + S(14) + S(10);
            return height;
        }

        private float MeasureFooter()
        {
            // Reserves two small lines for the rule and the status line, plus every wrapped line
            // of the custom footer text at its own size.
            var height = LineHeight(S(7)) * 2 + S(8);
            if (!string.IsNullOrWhiteSpace(doc.Footer))
                height += WrapContent(doc.Footer, S(7.6f), false, contentWidth).Count * LineHeight(S(7.6f));
            return height;
        }

        public void DrawPage(SKCanvas c, int index)
        {
            // The header and footer are drawn fresh for every page from the document, not from the
            // recorded closures.
            DrawHeader(c);
            foreach (var draw in Pages[index]) draw(c);
            DrawFooter(c, index);
            // The watermark is drawn last, so it lies over the page content on every non-final
            // page.
            if (doc.Kind != "final") Watermark(c);
        }

        private void DrawHeader(SKCanvas c)
        {
            var top = margin;
            var logoRowHeight = S(58);
            var logoWidth = S(112);

            var logo = doc.ShowLogo ? Picture("logo", images.Logo) : null;
            if (logo is not null)
            {
                var size = Contain(logo, logoWidth, logoRowHeight);
                // In right-to-left reports the logo is pushed to the outer edge of its mirrored
                // slot.
                var x = rtl ? X(0, logoWidth) + logoWidth - size.Width : X(0, logoWidth);
                c.DrawImage(logo, SKRect.Create(x, top + (logoRowHeight - size.Height) / 2, size.Width, size.Height),
                    new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
            }

            var qrSize = logoRowHeight;
            // The QR code is a square as tall as the logo row, at the logical end; it is skipped
            // when the document has no code.
            if (doc.Code.Length > 0) DrawQr(c, doc.Code, X(contentWidth - qrSize, qrSize), top, qrSize);
            // The centre column lies between logo and QR code, with S(8) gaps on either side.
            var centreWidth = contentWidth - logoWidth - qrSize - S(16);

            var textTop = top + S(2);
            // A long laboratory name must not run under the QR code: cap it to the width it has.
            var name = Fit(doc.Lab.Name, S(15), true, centreWidth);
            Put(c, name, logoWidth + S(8), centreWidth, textTop, Align.Center, Navy);
            textTop += LineHeight(S(15));

            // Address, then phone and email joined with a middle dot; blank entries are dropped,
            // and a line left empty is skipped.
            foreach (var line in new[] { doc.Lab.Address, string.Join("  ·  ", new[] { doc.Lab.Phone, doc.Lab.Email }.Where(s => !string.IsNullOrWhiteSpace(s))) })
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                Put(c, Fit(line, S(8), false, centreWidth), logoWidth + S(8), centreWidth, textTop, Align.Center, Muted);
                textTop += LineHeight(S(8));
            }

            // The rule sits S(4) below the logo row; the title starts S(5) below the rule.
            var rule = margin + logoRowHeight + S(4);
            using (var paint = Stroke(Accent, 1.4f))
                c.DrawLine(margin, rule, margin + contentWidth, rule, paint);

            textTop = rule + S(5);
            Put(c, Fit(doc.Title, S(13), true, contentWidth), 0, contentWidth, textTop, Align.Center, Ink);
            textTop += LineHeight(S(13)) + S(4);

            if (doc.Kind != "final" || doc.Lab.IsDemo)
            {
                // Draft and sample take precedence; the demo mark appears only on final reports of
                // a demo laboratory.
                var mark = doc.Kind == "draft" ? ReportText.Get("Draft", lang)
                    : doc.Kind == "sample" ? ReportText.Get("Sample", lang)
                    : doc.Lab.IsDemo ? ReportText.Get("Demo", lang) : null;
                if (mark is not null)
                {
                    Put(c, Line(mark, S(9), bold: true), 0, contentWidth, textTop, Align.Center, Alert);
                    textTop += LineHeight(S(9)) + S(2);
                }
            }

            DrawPatientBox(c, textTop);
        }

        private void DrawPatientBox(SKCanvas c, float top)
        {
            var person = doc.Patient;
            var order = doc.Order;
            // Without an age a dash is shown; a missing unit falls back to the "y" text key.
            var age = person.Age is { } value ? $"{value} {ReportText.Get(person.AgeUnit ?? "y", lang)}" : "—";
            var rows = new (string Label, string Value)[]
            {
                (ReportText.Get("Patient", lang), person.Name),
                (ReportText.Get("PatientNo", lang), person.PatientNo),
                (ReportText.Get("SexAge", lang), ReportText.Get(person.Sex, lang) + " / " + age),
                (ReportText.Get("OrderNo", lang), order.OrderNo + (order.Priority == "urgent" ? "  (" + ReportText.Get("urgent", lang) + ")" : "")),
                (ReportText.Get("Doctor", lang), order.Doctor ?? "—"),
                (ReportText.Get("Ordered", lang), When(order.OrderedAt)),
            };

            var labelSize = S(7f);
            var valueSize = S(9.2f);
            // Each cell holds a small label above a bold value; the six fields fill two rows of
            // three columns.
            var rowHeight = LineHeight(labelSize) + LineHeight(valueSize);
            var height = 2 * rowHeight + S(14);
            var box = new SKRect(margin, top, margin + contentWidth, top + height);
            using (var frame = Stroke(Rule, 0.8f)) c.DrawRoundRect(box, S(4), S(4), frame);

            float[] w = [0.42f, 0.26f, 0.32f];
            for (var i = 0; i < rows.Length; i++)
            {
                // Field i goes to column i % 3 and row i / 3; for example, field 4 (Doctor) lands
                // in column 1 of row 1.
                var col = i % 3;
                var row = i / 3;
                var x = w.Take(col).Sum() * contentWidth + S(8);
                var width = w[col] * contentWidth - S(14);
                var yy = top + S(7) + row * rowHeight;
                Put(c, Line(rows[i].Label, labelSize), x, width, yy, Align.Start, Muted);
                var shown = Fit(rows[i].Value, valueSize, bold: true, width);
                Put(c, shown, x, width, yy + LineHeight(labelSize), Align.Start, Ink);
            }
        }

        private void DrawFooter(SKCanvas c, int index)
        {
            var size = S(7);
            // The footer starts S(6) below BodyBottom, with its rule S(3) above that.
            var y = PageHeight - margin - footerHeight + S(6);
            using (var rule = Stroke(Rule, 0.6f)) c.DrawLine(margin, y - S(3), margin + contentWidth, y - S(3), rule);

            if (!string.IsNullOrWhiteSpace(doc.Footer))
            {
                foreach (var line in WrapContent(doc.Footer, S(7.6f), false, contentWidth))
                {
                    Put(c, line, 0, contentWidth, y, Align.Center, Muted);
                    y += LineHeight(S(7.6f));
                }
            }

            // Falls back to the order number when the document has no verification code.
            var code = doc.Code.Length > 0 ? doc.Code : doc.Order.OrderNo;
            // Only final reports print version, issuer and fingerprint. Any other kind that is not
            // a draft is labelled a sample.
            var left = (doc.Kind == "final"
                    ? ReportText.Format("Footer", lang, code, doc.VersionNo, When(doc.IssuedAt), doc.IssuedBy, Fingerprint)
                    : ReportText.Get(doc.Kind == "draft" ? "Draft" : "Sample", lang) + " · " + When(doc.IssuedAt))
                + (doc.Replaces is { } replaced ? " · " + ReportText.Format("Replaces", lang, replaced) : "");
            var page = ReportText.Format("Page", lang, index + 1, Pages.Count);
            // The page label gets its measured width plus S(10), and the status text is fitted
            // into whatever width remains.
            var pageWidth = Line(page, size, bold: true).Width + S(10);
            Put(c, Fit(left, size, false, contentWidth - pageWidth), 0, contentWidth - pageWidth, y, Align.Start, Muted);
            Put(c, Line(page, size, bold: true), contentWidth - pageWidth, pageWidth, y, Align.End, Ink);
        }

        private void Watermark(SKCanvas c)
        {
            // Always shaped left-to-right at S(70); any kind other than draft uses the sample
            // mark.
            var shaped = text.Line(ReportText.Get(doc.Kind == "draft" ? "DraftMark" : "SampleMark", lang), S(70), true, false);
            c.Save();
            // Rotates about the page centre. The text is offset by half its width and 0.35 of its
            // size so it sits roughly centred on that point.
            c.Translate(PageWidth / 2, PageHeight / 2);
            c.RotateDegrees(-35);
            using var paint = Fill(new SKColor(185, 28, 28, 42));
            shaped.Draw(c, -shaped.Width / 2, shaped.Size * 0.35f, paint, fonts);
            c.Restore();
        }

        /// <summary>The verification code as a quiet QR code, drawn out of the bit matrix.</summary>
        private static void DrawQr(SKCanvas c, string content, float left, float top, float size)
        {
            var writer = new ZXing.QrCode.QRCodeWriter();
            // A zero width and height with a zero margin ask for the bare matrix, which is then
            // scaled to the requested size here.
            var matrix = writer.encode(content, ZXing.BarcodeFormat.QR_CODE, 0, 0,
                new Dictionary<ZXing.EncodeHintType, object>
                {
                    [ZXing.EncodeHintType.ERROR_CORRECTION] = ZXing.QrCode.Internal.ErrorCorrectionLevel.M,
                    [ZXing.EncodeHintType.MARGIN] = 0,
                });
            // Square cells sized so the larger matrix side fills the given size.
            var cell = size / Math.Max(matrix.Width, matrix.Height);
            using var paint = new SKPaint { Color = SKColors.Black, IsAntialias = false, Style = SKPaintStyle.Fill };
            for (var row = 0; row < matrix.Height; row++)
                for (var col = 0; col < matrix.Width; col++)
                    if (matrix[col, row])
                        c.DrawRect(SKRect.Create(left + col * cell, top + row * cell, cell + 0.05f, cell + 0.05f), paint);
        }
    }
}
