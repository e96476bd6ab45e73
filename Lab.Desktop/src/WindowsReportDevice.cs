using System.Diagnostics;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace Lab.Desktop;

/// <summary>
/// Reports on Windows: the PDF's pages as pictures for the preview (rendered with PDFium),
/// the PDF opened in the default viewer to print, and a copy saved where the clerk says.
/// </summary>
public sealed class WindowsReportDevice : IReportDevice
{
    /// <summary>Sharp at typical window sizes without holding huge bitmaps.</summary>
    private const int Dpi = 144;

    public Task<IReadOnlyList<ImageSource>> PagesAsync(byte[] pdf) => Task.Run(() =>
    {
        var pages = new List<ImageSource>();
        foreach (var bitmap in PDFtoImage.Conversion.ToImages(pdf, options: new(Dpi: Dpi)))
        {
            using (bitmap)
            using (var png = bitmap.Encode(SKEncodedImageFormat.Png, 100))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(png.ToArray());
                image.EndInit();
                // Frozen so the pictures made on this worker thread can be shown on the screen's.
                image.Freeze();
                pages.Add(image);
            }
        }
        return (IReadOnlyList<ImageSource>)pages;
    });

    public Task<bool> PrintAsync(byte[] pdf, string title)
    {
        var name = string.Concat(title.Split(Path.GetInvalidFileNameChars()));
        var file = Path.Combine(Path.GetTempPath(), name + ".pdf");
        File.WriteAllBytes(file, pdf);
        try { return Task.FromResult(Process.Start(new ProcessStartInfo(file) { UseShellExecute = true }) is not null); }
        catch (System.ComponentModel.Win32Exception) { return Task.FromResult(false); }
    }

    /// <summary>The path saved to, or null when the clerk cancelled.</summary>
    public string? SaveAs(byte[] pdf, string fileName)
    {
        var dialog = new Microsoft.Win32.SaveFileDialog { FileName = fileName, DefaultExt = ".pdf", Filter = "PDF|*.pdf" };
        if (dialog.ShowDialog() != true) return null;
        File.WriteAllBytes(dialog.FileName, pdf);
        return dialog.FileName;
    }
}
