/*
 * Builds a receipt from a receipt DTO and laboratory details, then lays it out as one WPF element
 * sized to a thermal roll. From produces the ReceiptData. Build turns that data into a measured
 * and arranged element. Render and Document each call Build and read its ActualWidth and
 * ActualHeight straight away to size a bitmap or a fixed page. WindowsReceiptPrinter sends the
 * Document output through the system print dialog. Any unrecognised paper name gives 80 mm widths.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Lab.Application.Finance;
using Lab.Domain;

namespace Lab.Desktop;

public sealed record IdName(string Code, string Name);

/// <summary>Which roll the receipt prints on. The width IS the hardware.</summary>
public static class ReceiptPaper
{
    public const string Roll80 = "roll80";
    public const string Roll58 = "roll58";
    public static readonly IReadOnlyList<string> All = [Roll80, Roll58];

    /// <summary>
    /// Any value not in All, including null, becomes Roll80, so "roll57" gives "roll80". The
    /// null-forgiving return is reached only when paper matched one of the listed strings.
    /// </summary>
    public static string Normalize(string? paper) => All.Contains(paper ?? "") ? paper! : Roll80;

    /// <summary>
    /// The inner width is the printable area. Build narrows it further for text and splits the rest
    /// of the roll width into equal side padding.
    /// </summary>
    public static (double WidthMm, double InnerWidthMm) Size(string paper) =>
        Normalize(paper) == Roll58 ? (WidthMm: 58, InnerWidthMm: 48) : (WidthMm: 80, InnerWidthMm: 72);
}

/// <summary>A bill, read off the receipt: what was actually paid and the balance afterwards.</summary>
public sealed record ReceiptLine(string Name, string Amount);
public sealed record ReceiptData(
    string LaboratoryName, string? Address, string? Phone,
    string Title, bool Copy, string CopyText,
    IReadOnlyList<(string Label, string Value)> Head,
    IReadOnlyList<ReceiptLine> Lines,
    IReadOnlyList<(string Label, string Value, bool Bold)> Totals,
    string Footer, bool RightToLeft);

public static class Receipts
{
    /// <summary>
    /// Top padding of the paper, in millimetres, converted through Labels.Dip in Build.
    /// </summary>
    private const double MarginMm = 2;

    public static ReceiptData From(ReceiptDto r, Lab.Application.Laboratory.LaboratoryDto? lab,
        Func<string, string> text, string language, bool copy)
    {
        // Uses the English or Arabic name when that language is chosen and the name is not blank,
        // otherwise the base Name. With no laboratory at all, a fixed fallback name is used.
        var name = lab is null ? "ShowDay Lab"
            : language == "en" && !string.IsNullOrWhiteSpace(lab.NameEn) ? lab.NameEn!
            : language == "ar" && !string.IsNullOrWhiteSpace(lab.NameAr) ? lab.NameAr!
            : lab.Name;

        var head = new List<(string, string)>
        {
            (text("ReceiptNo"), r.ReceiptNo),
            (text("ReceiptDate"), LabCalendar.Local(r.At).ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture)),
            (text("InvoiceNo"), r.InvoiceNo),
            (text("ReceiptPatient"), r.PatientName),
            (text("ReceiptPatientNo"), r.PatientNo),
        };
        // A line with no price shows a dash instead of an amount.
        var lines = r.Lines.Select(l => new ReceiptLine(l.TestName, l.Price is { } p ? Money.Format(p) : "—")).ToList();

        var totals = new List<(string, string, bool)> { (text("BillGross"), Money.Format(r.Gross), false) };
        // The discount row appears only when the discount is positive. Its formatted amount gets a
        // minus sign prefixed.
        if (r.Discount > 0) totals.Add((text("BillDiscount"), "−" + Money.Format(r.Discount), false));
        totals.Add((text("BillNet"), Money.Format(r.Net), true));
        totals.Add((text("ReceiptPaidNow"), Money.Format(r.Amount), true));
        // A negative balance after payment is shown under the BillCredit label as its absolute
        // value. So −50 prints as a credit of 50 rather than a negative balance.
        totals.Add((r.BalanceAfter < 0 ? text("BillCredit") : text("BillBalance"),
            Money.Format(Math.Abs(r.BalanceAfter)), false));

        return new ReceiptData(
            name, lab?.Address, lab?.Phone,
            text("ReceiptTitle"), copy, text("ReceiptCopy"),
            Head: head, Lines: lines, Totals: totals,
            Footer: $"{string.Format(text("ReceiptCashier"), r.Cashier)} · {text("ReceiptCurrency")}",
            RightToLeft: language != "en");
    }

    /// <summary>The identical paper: one element, three sinks — screen, printer, PDF/image. The width
    /// comes from the shared <see cref="Labels"/> vocabulary.</summary>
    public static FrameworkElement Build(ReceiptData d, string paper)
    {
        var (widthMm, innerWidthMm) = ReceiptPaper.Size(paper);
        // This tests the raw paper string, so only the exact Roll58 value shrinks the fonts. That
        // agrees with Size, which also maps everything else to the 80 mm roll.
        var small = paper == ReceiptPaper.Roll58;
        var font = new FontFamily("Segoe UI, Tahoma");
        var width = Labels.Dip(widthMm);
        // Text runs 4 mm narrower than the inner width. On 80 mm paper that gives 68 mm of text
        // and (80 − 68) / 2 = 6 mm of padding on each side.
        var content = Labels.Dip(innerWidthMm - 4);
        var flow = d.RightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

        static Border Rule() => new() { Height = 1, Background = Brushes.Black, Margin = new Thickness(0, 4, 0, 3) };

        var panel = new StackPanel { Width = content, FlowDirection = flow };
        panel.Children.Add(Text(d.LaboratoryName, 12, FontWeights.Bold, TextAlignment.Center));
        if (!string.IsNullOrWhiteSpace(d.Address)) panel.Children.Add(Text(d.Address!, 8, FontWeights.Normal, TextAlignment.Center));
        if (!string.IsNullOrWhiteSpace(d.Phone))
        {
            var phone = Text(d.Phone!, 8, FontWeights.Normal, TextAlignment.Center);
            // The phone number keeps left-to-right order even on a right-to-left receipt.
            phone.FlowDirection = FlowDirection.LeftToRight;
            panel.Children.Add(phone);
        }
        panel.Children.Add(Rule());
        panel.Children.Add(Text(d.Title, 11, FontWeights.Bold, TextAlignment.Center));
        if (d.Copy)
        {
            var tag = new Border { Background = Brushes.Black, Padding = new Thickness(4, 1, 4, 1), HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 2, 0, 2) };
            tag.Child = Text(d.CopyText, 9, FontWeights.Bold, TextAlignment.Center, foreground: Brushes.White);
            panel.Children.Add(tag);
        }
        foreach (var (l, v) in d.Head) panel.Children.Add(Row(l, v, 8.5, FontWeights.Normal));
        panel.Children.Add(Rule());
        foreach (var line in d.Lines) panel.Children.Add(Row(line.Name, line.Amount, 8.5, FontWeights.Normal));
        panel.Children.Add(Rule());
        // Bold totals (net and paid now) are also set larger, at 10 instead of 8.5, less one on 58
        // mm paper.
        foreach (var (l, v, bold) in d.Totals) panel.Children.Add(Row(l, v, bold ? 10 : 8.5, bold ? FontWeights.Bold : FontWeights.Normal));
        panel.Children.Add(Rule());
        panel.Children.Add(Text(d.Footer, 7.5, FontWeights.Normal, TextAlignment.Center));

        var root = new Border
        {
            Width = width,
            Background = Brushes.White,
            FlowDirection = FlowDirection.LeftToRight, // the page itself never mirrors; rows carry the direction
            Padding = new Thickness((width - content) / 2, Labels.Dip(MarginMm), (width - content) / 2, Labels.Dip(6)),
            Child = panel,
        };
        // Layout is forced here so ActualWidth and ActualHeight hold their values before the
        // element is ever shown. Render and Document size their output from these values, and
        // width is fixed while height grows with the content.
        root.Measure(new Size(width, double.PositiveInfinity));
        root.Arrange(new Rect(root.DesiredSize));
        root.UpdateLayout();
        return root;

        TextBlock Text(string text, double size, FontWeight weight, TextAlignment align = TextAlignment.Left, double top = 0, Brush? foreground = null) =>
            new()
            {
                Text = text,
                FontFamily = font,
                FontSize = small ? size - 1 : size, // 58mm paper is tight
                FontWeight = weight,
                Foreground = foreground ?? Brushes.Black,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = align,
                Margin = new Thickness(0, top, 0, 0),
            };

        FrameworkElement Row(string left, string right, double size, FontWeight weight)
        {
            // The value is docked right and added first. The label then fills the remaining width
            // and wraps when it is long.
            var row = new DockPanel { LastChildFill = true, Margin = new Thickness(0, 1, 0, 0) };
            var value = Text(right, size, weight, TextAlignment.Right);
            value.FlowDirection = FlowDirection.LeftToRight; // the number reads left-to-right whatever the page
            value.Margin = new Thickness(6, 0, 0, 0);
            DockPanel.SetDock(value, Dock.Right);
            row.Children.Add(value);
            row.Children.Add(Text(left, size, weight)); // inherits the page's direction
            return row;
        }
    }

    /// <summary>Paint the paper as a bitmap for PDF/image export. Not the print path (that prints vectors).</summary>
    public static BitmapSource Render(ReceiptData d, string paper, double dpi = 144)
    {
        var element = Build(d, paper);
        // Layout sizes are in 1/96-inch units. At the default 144 dpi, an element 300 units wide
        // becomes ceil(300 / 96 × 144) = 450 pixels.
        var width = (int)Math.Ceiling(element.ActualWidth / 96 * dpi);
        var height = (int)Math.Ceiling(element.ActualHeight / 96 * dpi);
        var bitmap = new RenderTargetBitmap(width, height, dpi, dpi, PixelFormats.Pbgra32);
        bitmap.Render(element);
        // Freezing makes the bitmap read-only, so it can be handed to other threads.
        bitmap.Freeze();
        return bitmap;
    }

    /// <summary>The same element as a single-page fixed document for <see cref="PrintDialog"/>: vectors,
    /// the printer's own resolution, no print driver touching a bitmap.</summary>
    public static System.Windows.Documents.FixedDocument Document(ReceiptData d, string paper)
    {
        var element = Build(d, paper);
        var size = new Size(element.ActualWidth, element.ActualHeight);
        // The page size equals the element's own measured size, so the single page is exactly one
        // receipt long.
        var doc = new System.Windows.Documents.FixedDocument { DocumentPaginator = { PageSize = size } };
        var page = new System.Windows.Documents.FixedPage { Width = size.Width, Height = size.Height, Background = Brushes.White };
        page.Children.Add(element);
        doc.Pages.Add(new System.Windows.Documents.PageContent { Child = page });
        return doc;
    }
}

/// <summary>Prints a receipt through the system print dialog.</summary>
public sealed class WindowsReceiptPrinter : IReceiptPrinter
{
    /// <summary>Asks for the printer in the driver's own dialog, then prints the receipt; false when cancelled.</summary>
    public bool Print(ReceiptData receipt, string paper, string name)
    {
        // Page ranges are turned off because the document always has exactly one page.
        var dialog = new PrintDialog { UserPageRangeEnabled = false };
        if (dialog.ShowDialog() != true) return false;
        // The name argument becomes the print job description. A fresh element is built here for
        // each print.
        dialog.PrintDocument(Receipts.Document(receipt, paper).DocumentPaginator, name);
        return true;
    }
}
