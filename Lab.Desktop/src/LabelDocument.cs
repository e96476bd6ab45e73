using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Documents;
using System.Windows.Controls;
using ZXing;

namespace Lab.Desktop;

public static class LabelPaper
{
    public const string Label50x25 = "label50x25";
    public const string A4 = "a4";
    public const string A5 = "a5";

    public static readonly IReadOnlyList<string> All = [Label50x25, A4, A5];
    /// <summary>
    /// Null or unknown names fall back to single label paper.
    /// </summary>
    public static string Normalize(string? paper) => All.Contains(paper ?? "") ? paper! : Label50x25;
}

/// <summary>50 × 25 mm tube label — patient header, Code128 barcode, specimen details.</summary>
public sealed record LabelData(
    string SpecimenNo, string PatientName, string PatientNo, string SexAge,
    string SpecimenType, string OrderNo, string Collected, string Tests, bool Urgent);

/// <summary>Page geometry in millimetres. Label paper holds one 50×25 label;
/// A4 and A5 use a compact grid of the same labels.</summary>
public sealed record SheetLayout(double PageWidth, double PageHeight, int Columns, int Rows,
    double Left, double Top, double GapX, double GapY)
{
    public int PerPage => Columns * Rows;
    /// <summary>
    /// Index must be below PerPage. Slots fill row by row, so with 3 columns slot 4 is column 1 of
    /// row 1.
    /// </summary>
    public (double X, double Y) Slot(int index) => (Left + (index % Columns) * (Labels.WidthMm + GapX),
                                                   Top + (index / Columns) * (Labels.HeightMm + GapY));
    public static SheetLayout For(string? paper) => LabelPaper.Normalize(paper) switch
    {
        LabelPaper.A4 => Grid(210, 297),
        LabelPaper.A5 => Grid(148, 210),
        _ => new SheetLayout(Labels.WidthMm, Labels.HeightMm, 1, 1, 0, 0, 0, 0)
    };
    private static SheetLayout Grid(double width, double height)
    {
        const double outer = 8, gap = 2;
        // n labels fit when n·w + (n−1)·gap ≤ avail, i.e. n·(w + gap) ≤ avail + gap. A4: cols =
        // ⌊196/52⌋ = 3 and rows = ⌊283/27⌋ = 10; A5 gives 2 × 7.
        int cols = (int)Math.Floor((width - 2 * outer + gap) / (Labels.WidthMm + gap));
        int rows = (int)Math.Floor((height - 2 * outer + gap) / (Labels.HeightMm + gap));
        double usedW = cols * Labels.WidthMm + (cols - 1) * gap;
        double usedH = rows * Labels.HeightMm + (rows - 1) * gap;
        // Leftover space is split evenly, so the grid is centred: A4 Left = (210 − 154)/2 = 28 and
        // Top = (297 − 268)/2 = 14.5.
        return new SheetLayout(width, height, cols, rows,
            (width - usedW) / 2, (height - usedH) / 2, gap, gap);
    }
}

public static class Labels
{
    public const double WidthMm = 50, HeightMm = 25;
    public const double DipPerMm = 96.0 / 25.4; // device-independent px per mm

    /// <summary>Print dot, margin and barcode height for a 50 mm label, in millimetres.</summary>
    private const double DotMm = 0.125, MarginMm = 1.5, BarcodeHeightMm = 8;

    public static double Dip(double mm) => mm * DipPerMm;

    /// <summary>Encode text → module bits (true = bar).</summary>
    public static bool[] Code128(string text)
    {
        var matrix = new ZXing.OneD.Code128Writer().encode(text, BarcodeFormat.CODE_128, 0, 1,
            new Dictionary<EncodeHintType, object> { [EncodeHintType.MARGIN] = 10 });
        var row = new bool[matrix.Width];
        for (int x = 0; x < matrix.Width; x++) row[x] = matrix[x, 0];
        return row;
    }

    /// <summary>Dot-multiple module width (2 to 4 dots) for a <c>modules</c>-wide code that must fit in
    /// <c>availableMm</c>.</summary>
    public static double ModuleMm(int modules, double availableMm)
        => Math.Clamp(Math.Floor(availableMm / modules / DotMm), 2, 4) * DotMm;

    /// <summary>Bars as one geometry, one rectangle per run of adjacent bar modules.</summary>
    public static Geometry BarcodeGeometry(string text, double x, double y, double moduleMm, double heightMm)
    {
        var bits = Code128(text);
        var group = new GeometryGroup { FillRule = FillRule.Nonzero };
        double m = Dip(moduleMm);
        for (int i = 0; i < bits.Length; i++)
        {
            if (!bits[i]) continue;
            // The inner loop stops on a white module or the end; the outer increment then steps
            // past that white module.
            int run = i;
            while (i < bits.Length && bits[i]) i++;
            group.Children.Add(new RectangleGeometry(new Rect(x + run * m, y, (i - run) * m, Dip(heightMm))));
        }
        group.Freeze();
        return group;
    }

    /// <summary>Builds the label as a sized, arranged visual — used for both preview and printing.</summary>
    public static FrameworkElement Build(LabelData d)
    {
        double w = Dip(WidthMm), h = Dip(HeightMm), pad = Dip(MarginMm);
        var root = new Canvas { Width = w, Height = h, Background = Brushes.White, ClipToBounds = true,
                                FlowDirection = FlowDirection.LeftToRight };
        var font = new FontFamily("Segoe UI, Tahoma");
        double inner = w - 2 * pad;

        // Row 1 — patient name, left, and the optional STAT badge at the far right.
        double badgeW = d.Urgent ? Dip(7) : 0;
        // The name is narrowed by the badge width so it trims before running under the badge.
        Text(d.PatientName, 8.5, FontWeights.Bold, pad - 1, pad, inner - badgeW);
        if (d.Urgent)
        {
            var stat = new Border { Background = Brushes.Black, Width = badgeW - 1, Height = 11,
                                    CornerRadius = new CornerRadius(1.5),
                                    Child = new TextBlock { Text = "STAT", FontFamily = font, FontSize = 6.5,
                                        FontWeight = FontWeights.Bold, Foreground = Brushes.White,
                                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center } };
            Canvas.SetLeft(stat, w - pad - badgeW + 1); Canvas.SetTop(stat, pad);
            root.Children.Add(stat);
        }

        // Row 2 — patient number + sex/age.
        Text($"{d.PatientNo}   {d.SexAge}", 6.5, FontWeights.Normal, pad + 11, pad, inner);

        // Barcode of the specimen number, centred.
        int modules = Code128(d.SpecimenNo).Length;
        // The code is fitted across 47 mm. A 120-module code gets ⌊47/120/0.125⌋ = 3 dots, which
        // is 0.375 mm per module and 45 mm overall.
        double moduleMm = ModuleMm(modules, WidthMm - 2 * MarginMm);
        double codeWidth = Dip(moduleMm * modules);
        double y0 = pad + 20;
        var bars = new System.Windows.Shapes.Path
        {
            Data = BarcodeGeometry(d.SpecimenNo, (w - codeWidth) / 2, y0, moduleMm, BarcodeHeightMm),
            Fill = Brushes.Black,
            SnapsToDevicePixels = true
        };
        // Whole-pixel, unsmoothed bar edges keep the bar/space transitions sharp for scanners.
        RenderOptions.SetEdgeMode(bars, EdgeMode.Aliased);
        root.Children.Add(bars);
        y0 += Dip(BarcodeHeightMm);

        // Specimen number under the bars + details block.
        Text(d.SpecimenNo, 7.5, FontWeights.SemiBold, y0 - 0.5, pad, inner, align: TextAlignment.Center);
        Text($"{d.SpecimenType} · {d.OrderNo} · {d.Collected}", 5.5, FontWeights.Normal, y0 + 9.5, pad, inner);
        Text(d.Tests, 5.5, FontWeights.Normal, y0 + 17, pad, inner);

        // Arrange so the visual has real geometry (needed for both WPF preview and printer).
        root.Measure(new Size(w, h));
        root.Arrange(new Rect(0, 0, w, h));
        root.UpdateLayout();
        return root;

        // Parameter order is top before left, and every offset is in device-independent pixels,
        // not millimetres.
        TextBlock Text(string text, double size, FontWeight weight, double top, double left,
            double maxWidth, TextAlignment align = TextAlignment.Left)
        {
            var tb = new TextBlock
            {
                Text = text, FontFamily = font, FontSize = size, FontWeight = weight, Foreground = Brushes.Black,
                Width = maxWidth, TextTrimming = TextTrimming.CharacterEllipsis, TextWrapping = TextWrapping.NoWrap,
                TextAlignment = align, FlowDirection = HasRtl(text) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight
            };
            Canvas.SetLeft(tb, left); Canvas.SetTop(tb, top);
            root.Children.Add(tb);
            return tb;
        }
    }

    /// <summary>Renders the label to a bitmap at the given resolution.</summary>
    public static BitmapSource Render(LabelData d, double dpi = 300)
    {
        var visual = Build(d);
        // At 300 dpi this gives 591 × 295 pixels.
        int pxW = (int)Math.Round(WidthMm / 25.4 * dpi), pxH = (int)Math.Round(HeightMm / 25.4 * dpi);
        var bmp = new RenderTargetBitmap(pxW, pxH, dpi, dpi, PixelFormats.Pbgra32);
        bmp.Render(visual);
        bmp.Freeze();
        return bmp;
    }

    /// <summary>FixedDocument with each label repeated <c>copies</c> times, laid out on the paper's grid.
    /// <c>skip</c> (0…slots−1) leaves that many labels blank on the first sheet — for paper salvaged
    /// from earlier prints; it only applies to sheet papers (label paper always takes a fresh one).</summary>
    public static FixedDocument Document(IReadOnlyList<LabelData> labels, string paper, int copies = 1, int skip = 0)
    {
        var layout = SheetLayout.For(paper);
        // Label paper has one slot per page, so skip is forced to 0 there; on sheets it stays
        // within 0…PerPage−1 so at least one label lands on the first sheet.
        skip = layout.PerPage == 1 ? 0 : Math.Clamp(skip, 0, layout.PerPage - 1);
        // Each label repeats consecutively; copies is held to 1…50.
        var queue = labels.SelectMany(l => Enumerable.Repeat(l, Math.Clamp(copies, 1, 50))).ToList();
        var doc = new FixedDocument();
        doc.DocumentPaginator.PageSize = new Size(Dip(layout.PageWidth), Dip(layout.PageHeight));
        FixedPage? page = null;
        int slot = skip;
        foreach (var d in queue)
        {
            if (page is null || slot >= layout.PerPage)
            {
                page = new FixedPage { Width = Dip(layout.PageWidth), Height = Dip(layout.PageHeight), Background = Brushes.White };
                doc.Pages.Add(new PageContent { Child = page });
                // The slot resets only when a page is full, so the first page starts at the
                // skipped slot. An empty label list yields a document with no pages.
                if (slot >= layout.PerPage) slot = 0;
            }
            // Each slot gets a fresh visual, because one element cannot sit on two pages or in two
            // slots.
            var visual = Build(d);
            var (x, y) = layout.Slot(slot);
            FixedPage.SetLeft(visual, Dip(x));
            FixedPage.SetTop(visual, Dip(y));
            page.Children.Add(visual);
            slot++;
        }
        return doc;
    }

    /// <summary>Hebrew/Arabic characters → render the text block right-to-left so names read correctly.</summary>
    private static bool HasRtl(string text) => text.Any(c => c is >= '\u0590' and <= '\u08FF' or >= '\uFB1D' and <= '\uFEFC');
}

/// <summary>Windows print dialog; the page layout follows the chosen paper.</summary>
public sealed class WindowsLabelPrinter : ILabelPrinter
{
    public bool Print(IReadOnlyList<LabelData> labels, string paper, int copies, int skip)
    {
        var dialog = new System.Windows.Controls.PrintDialog
        {
            UserPageRangeEnabled = false
        };
        // Cancelling returns false before any document is built.
        if (dialog.ShowDialog() != true) return false;
        dialog.PrintDocument(Labels.Document(labels, paper, copies, skip).DocumentPaginator, "ElraVan Lab — " + string.Join(", ", labels.Select(l => l.SpecimenNo)));
        return true;
    }
}
