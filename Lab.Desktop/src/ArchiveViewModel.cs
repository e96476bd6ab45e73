/*
 * Lists the items the server reports as archived and restores them one at a time. The list and an
 * empty-state flag follow each successful server call. Each row wraps a server record and formats
 * its kind, time and archiver for display. A language change refreshes only the kind text.
 * SizeText turns byte counts into KB, MB or GB text.
 */
namespace Lab.Desktop;

using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using Lab.Application.Archive;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;

/// <summary>One hidden item, localized.</summary>
public sealed class ArchivedRow : Observable
{
    public ArchivedRow(ArchivedItemDto dto) => Dto = dto;
    public ArchivedItemDto Dto { get; }

    /// <summary>
    /// The kind is used as a resource key, so a kind K reads the key ArchiveKind_K.
    /// </summary>
    public string KindText => Loc.Instance["ArchiveKind_" + Dto.Kind];
    public string Label => Dto.Label;
    public string AtText => Dto.ArchivedAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
    public string By => Dto.ArchivedBy ?? "";

    /// <summary>
    /// Only KindText depends on the language, so only it is raised again.
    /// </summary>
    public void Retitle() => OnPropertyChanged(nameof(KindText));
}

/// <summary>
/// The owner's restore surface: everything hidden, one button to bring it back.
/// </summary>
public sealed class ArchiveViewModel : PageModel
{
    private readonly LabApiClient api;
    private bool loaded;

    public ObservableCollection<ArchivedRow> Rows { get; } = [];

    public ArchiveViewModel(LabApiClient api)
    {
        this.api = api;
        Reload = new Command(async _ => await LoadAsync());
        Restore = new Command(async p => { if (p is ArchivedRow r) await RestoreAsync(r); });
    }

    public ICommand Reload { get; }
    public ICommand Restore { get; }

    /// <summary>
    /// Stays false until a load succeeds, so a page that has not loaded never claims that nothing
    /// is hidden.
    /// </summary>
    public bool NothingHidden => loaded && Rows.Count == 0;

    public Task LoadAsync() => RunAsync(async () =>
    {
        var data = await api.ArchivedAsync();
        Rows.Clear();
        foreach (var d in data)
        {
            Rows.Add(new ArchivedRow(d));
        }
        loaded = true;
        OnPropertyChanged(nameof(NothingHidden));
    });

    private async Task RestoreAsync(ArchivedRow row)
    {
        if (!await RunAsync(() => api.RestoreItemAsync(row.Dto.Kind, row.Dto.Id)))
        {
            return;
        }
        // The row is dropped locally, without a reload, and only after the server call reports
        // success.
        _ = Rows.Remove(row);
        OnPropertyChanged(nameof(NothingHidden));
        Say("ArchiveRestored");
    }

    /// <summary>Called on logout.</summary>
    public void Clear()
    {
        Rows.Clear();
        loaded = false;
        Say();
    }

    protected override void OnLanguageChanged()
    {
        foreach (var row in Rows)
        {
            row.Retitle();
        }
    }
}

/// <summary>
/// A byte count as KB, MB or GB.
/// </summary>
public static class SizeText
{
    /// <summary>
    /// Anything under 1 MiB shows as KB, even tiny values: 512 bytes gives 0.5 KB, 1536 gives 1.5
    /// KB, and 3 GiB gives 3 GB with up to two decimals.
    /// </summary>
    public static string Of(long bytes)
        => bytes switch
        {
            < 1024L * 1024 => (bytes / 1024d).ToString("0.#", CultureInfo.InvariantCulture) + " KB",
            < 1024L * 1024 * 1024 => (bytes / (1024d * 1024)).ToString("0.#", CultureInfo.InvariantCulture) + " MB",
            _ => (bytes / (1024d * 1024 * 1024)).ToString("0.##", CultureInfo.InvariantCulture) + " GB"
        };
}
