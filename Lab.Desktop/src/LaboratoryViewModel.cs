/*
 * Holds the laboratory page state, which is loaded and saved through LabApiClient. Every server
 * reply passes through Show: a load, a save, going live or a simple-mode switch. Show copies the
 * reply into the editable fields and refreshes the properties computed from it. It raises
 * SimpleModeChanged only when simple mode actually flipped. Pictures live in one
 * LaboratoryImageRow per kind, only LoadAsync fetches them, and uploads are checked locally for
 * format and size before they are sent.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Lab.Application.Laboratory;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;

namespace Lab.Desktop;

/// <summary>One of the laboratory's pictures (logo, stamp, signature) as the reports use it.</summary>
public sealed class LaboratoryImageRow(string kind) : Observable
{
    private ImageSource? image;
    public string Kind { get; } = kind;
    /// <summary>
    /// Read from Loc on every get, so Retitle only has to raise a change notice for bindings to
    /// show the new language.
    /// </summary>
    public string Name => Loc.Instance["Image_" + Kind];
    /// <summary>
    /// HasImage is computed from the field, so its notice is raised only when Set reports that the
    /// picture really changed.
    /// </summary>
    public ImageSource? Image { get => image; set { if (Set(ref image, value)) OnPropertyChanged(nameof(HasImage)); } }
    public bool HasImage => image is not null;
    public void Retitle() => OnPropertyChanged(nameof(Name));
}

/// <summary>
/// The laboratory page: its name and contacts, its pictures, going live and simple mode. The
/// summary (simple mode) is loaded at sign-in for every user, since the navigation follows it.
/// </summary>
public sealed class LaboratoryViewModel : PageModel
{
    private readonly LabApiClient api;
    private LaboratoryDto? laboratory;
    private bool isOwner;
    /// <summary>
    /// These values let bindings and Trim work before anything is loaded; "ku" is also what
    /// DefaultLanguage falls back to on null.
    /// </summary>
    private string name = "", nameEn = "", nameAr = "", address = "", phone = "", email = "", defaultLanguage = "ku";

    public LaboratoryViewModel(LabApiClient api)
    {
        this.api = api;
        Save = new Command(async _ => await SaveAsync());
        GoLive = new Command(async _ => await SetLiveAsync());
        // The value sent is the opposite of SimpleMode as last reported by the server, read when
        // the command runs and not when it was built.
        ToggleSimpleMode = new Command(async _ => await SetSimpleModeAsync(!SimpleMode));
        ChooseImage = new Command(async p => { if (p is LaboratoryImageRow row) await ChooseImageAsync(row); });
        RemoveImage = new Command(async p => { if (p is LaboratoryImageRow row) await RemoveImageAsync(row); });
        // The rows are made once here and kept for the life of the model; loads and Clear only
        // swap their pictures.
        foreach (var kind in Domain.LaboratoryImage.Kinds) Images.Add(new LaboratoryImageRow(kind));
    }

    /// <summary>Simple mode changed on the server's word; the shell redraws its navigation.</summary>
    public event Action? SimpleModeChanged;

    /// <summary>Picks a PNG or JPEG file; set by the window.</summary>
    public Func<string?> PickImage { get; set; } = () => null;

    public bool IsOwner { get => isOwner; set => Set(ref isOwner, value); }
    /// <summary>
    /// Both read false while no laboratory is loaded, as after Clear.
    /// </summary>
    public bool SimpleMode => laboratory?.SimpleMode == true;
    public bool IsLive => laboratory?.LiveSince is not null;
    /// <summary>
    /// The LiveSince instant is turned into a local day by LabCalendar.Local and shown as
    /// yyyy-MM-dd inside the localised text; with no LiveSince the not-live text is used.
    /// </summary>
    public string LiveText => laboratory?.LiveSince is { } since
        ? string.Format(Loc.Instance["LaboratoryLiveSince"], Domain.LabCalendar.Local(since).ToString("yyyy-MM-dd"))
        : Loc.Instance["LaboratoryNotLive"];

    /// <summary>
    /// Null is stored as "", so the Trim calls in SaveAsync never meet a null.
    /// </summary>
    public string Name { get => name; set => Set(ref name, value ?? ""); }
    public string NameEn { get => nameEn; set => Set(ref nameEn, value ?? ""); }
    public string NameAr { get => nameAr; set => Set(ref nameAr, value ?? ""); }
    public string Address { get => address; set => Set(ref address, value ?? ""); }
    public string Phone { get => phone; set => Set(ref phone, value ?? ""); }
    public string Email { get => email; set => Set(ref email, value ?? ""); }
    public string DefaultLanguage { get => defaultLanguage; set => Set(ref defaultLanguage, value ?? "ku"); }
    public IReadOnlyList<string> Languages => Loc.Languages;

    public ObservableCollection<LaboratoryImageRow> Images { get; } = [];

    public ICommand Save { get; }
    public ICommand GoLive { get; }
    public ICommand ToggleSimpleMode { get; }
    public ICommand ChooseImage { get; }
    public ICommand RemoveImage { get; }

    /// <summary>At sign-in: only the settings, no pictures.</summary>
    public async Task LoadSummaryAsync()
    {
        // An API failure is ignored so sign-in goes on; the previously shown state, simple mode
        // included, stays as it was.
        try { Show(await api.LaboratoryAsync()); }
        catch (ApiException) { }
    }

    public async Task LoadAsync()
    {
        // Pictures are fetched only when the settings loaded; each kind is fetched in turn, and a
        // failure for one clears that row without stopping the rest.
        if (!await RunAsync(async () => Show(await api.LaboratoryAsync()))) return;
        foreach (var row in Images)
        {
            try { row.Image = Picture(await api.LaboratoryImageAsync(row.Kind)); }
            catch (ApiException) { row.Image = null; }
        }
    }

    private async Task SaveAsync()
    {
        // The request carries the Version of the copy last shown; Show then stores the reply, so
        // the next save sends the reply's Version.
        if (laboratory is null || Busy) return;
        // A blank name is refused here and nothing is sent; the other fields may be empty.
        if (Name.Trim().Length == 0) { Say("laboratory_name_required", true); return; }
        var request = new UpdateLaboratoryRequest(Name.Trim(), NameEn.Trim(), NameAr.Trim(), Address.Trim(),
            Phone.Trim(), Email.Trim(), DefaultLanguage, laboratory.Version);
        await RunAsync(async () => Show(await api.SaveLaboratoryAsync(request)), "Saved");
    }

    private async Task SetLiveAsync()
    {
        // Only true is ever sent, and only by the owner while the lab is not live yet, so this
        // page can start live status but never end it.
        if (laboratory is null || !IsOwner || IsLive || Busy) return;
        await RunAsync(async () => Show(await api.SetLaboratoryLiveAsync(true)), "LaboratoryWentLive");
    }

    private async Task SetSimpleModeAsync(bool on)
    {
        if (laboratory is null || !IsOwner || Busy) return;
        await RunAsync(async () => Show(await api.SetSimpleModeAsync(on)), "Saved");
    }

    private async Task ChooseImageAsync(LaboratoryImageRow row)
    {
        // PickImage returns null on cancel and by default, so nothing happens until the window
        // sets it and the user picks a file.
        if (Busy || PickImage() is not { } file) return;
        byte[] data;
        try { data = await File.ReadAllBytesAsync(file); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { Say("image_unreadable", true); return; }
        // Sniff judges the format from the bytes, not the file name, and the format is checked
        // before the size.
        if (Domain.LaboratoryImage.Sniff(data) is null) { Say("image_not_supported", true); return; }
        if (data.Length > Domain.LaboratoryImage.MaxBytes) { Say("image_too_large", true); return; }
        // The preview is built from the local bytes only after the upload succeeded, so a failed
        // upload keeps the old picture.
        if (await RunAsync(() => api.SetLaboratoryImageAsync(row.Kind, data), "Saved")) row.Image = Picture(data);
    }

    private async Task RemoveImageAsync(LaboratoryImageRow row)
    {
        if (Busy || !row.HasImage) return;
        if (await RunAsync(() => api.RemoveLaboratoryImageAsync(row.Kind), "Saved")) row.Image = null;
    }

    private void Show(LaboratoryDto dto)
    {
        // Read before laboratory is replaced, since SimpleMode is computed from it.
        var simpleBefore = SimpleMode;
        laboratory = dto;
        Name = dto.Name;
        NameEn = dto.NameEn;
        NameAr = dto.NameAr;
        Address = dto.Address;
        Phone = dto.Phone;
        Email = dto.Email;
        DefaultLanguage = dto.DefaultLanguage;
        // These three are computed from laboratory and have no setter, so their change notices are
        // raised by hand.
        OnPropertyChanged(nameof(SimpleMode));
        OnPropertyChanged(nameof(IsLive));
        OnPropertyChanged(nameof(LiveText));
        // Example: a first load with simple mode on goes from false (nothing loaded) to true and
        // fires the event; a later save that leaves it on does not.
        if (simpleBefore != SimpleMode) SimpleModeChanged?.Invoke();
    }

    private static ImageSource? Picture(byte[]? data)
    {
        if (data is null || data.Length == 0) return null;
        var image = new BitmapImage();
        image.BeginInit();
        // OnLoad reads the whole stream during EndInit, and Freeze makes the bitmap read-only so
        // it can be shared across threads.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = new MemoryStream(data);
        image.EndInit();
        image.Freeze();
        return image;
    }

    /// <summary>Called on sign-out: the next user loads their own copy.</summary>
    public void Clear()
    {
        // Setting laboratory to null turns SimpleMode off, so the shell is told only if it was on.
        var simpleBefore = SimpleMode;
        laboratory = null;
        Name = NameEn = NameAr = Address = Phone = Email = "";
        foreach (var row in Images) row.Image = null;
        OnPropertyChanged(nameof(SimpleMode));
        OnPropertyChanged(nameof(IsLive));
        Say();
        if (simpleBefore) SimpleModeChanged?.Invoke();
    }

    protected override void OnLanguageChanged()
    {
        // Both texts come from Loc, so they are re-read after a language switch.
        OnPropertyChanged(nameof(LiveText));
        foreach (var row in Images) row.Retitle();
    }
}
