using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media;

namespace Lab.Desktop;

/// <summary>What the app answers the front with — the same contract everywhere.</summary>
public enum Stage { Starting, Offline, Setup, Login, ChangePassword, App }

/// <summary>
/// Whether the saved accounts-database connection is healthy — its own signal,
/// separate from <see cref="Stage"/> and from whichever screen we are on. Shown
/// only while a worker is signed in; the sign-in screen must not see it.
/// </summary>
public enum Connection { Checking, Connected, DatabaseDown, Disconnected, Untrusted }

/// <summary>Device work the app needs but does not own — implemented per shell.</summary>
public interface IReportDevice
{
    /// <summary>Renders a report's PDF to page images, sharp at typical window sizes.</summary>
    Task<IReadOnlyList<ImageSource>> PagesAsync(byte[] pdf);

    /// <summary>Opens the PDF in the default viewer; true if something opened.</summary>
    Task<bool> PrintAsync(byte[] pdf, string title);

    /// <summary>Saves a digitally-signed PDF to disk — the copy behind a digitize action.</summary>
    string? SaveAs(byte[] pdf, string fileName);
}

/// <summary>Renders the specimen's sticker. The app does not touch a printer.</summary>
public interface ILabelPrinter
{
    /// <param name="copies">Labels across the copy (wrist band, file folder, deck…).</param>
    /// <param name="skip">Blanks burnt first so part-used paper is not wasted.</param>
    bool Print(IReadOnlyList<LabelData> labels, string paper, int copies, int skip);
}

/// <summary>Renders the receipt. The app builds the data and never touches a printer.</summary>
public interface IReceiptPrinter
{
    /// <summary>
    /// Unlike the label printer, this takes no copy or skip counts, only one receipt per call. The
    /// shell does all rendering and printer work from the paper and name it is given, and hands
    /// back a bool the app can act on.
    /// </summary>
    bool Print(ReceiptData receipt, string paper, string name);
}
