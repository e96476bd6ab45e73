/*
 * Shows this installation's licence status from the server and activates it with a typed key.
 * Loading and activation both run through RunAsync, which sets Busy and shows either the server's
 * error code or a done message. A reply replaces Status, and its setter re-raises the four derived
 * properties.
 */
using System.Windows.Input;
using Lab.Application.Licensing;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;

namespace Lab.Desktop;

/// <summary>The licence page: the state of this installation and activation with a key.</summary>
public sealed class LicenseViewModel : PageModel
{
    private readonly LabApiClient api;
    private LicenseStatusDto? status;
    private string key = "";

    public LicenseViewModel(LabApiClient api)
    {
        this.api = api;
        Activate = new Command(async _ => await ActivateAsync());
    }

    public LicenseStatusDto? Status
    {
        get => status;
        // Retitle runs only when Set saw a change, since the derived properties have no change
        // notice of their own.
        private set { if (Set(ref status, value)) Retitle(); }
    }

    /// <summary>The machine code the key is made for; read aloud to the vendor.</summary>
    public string Machine => status?.Machine ?? "";
    public string Customer => status?.Customer ?? "";
    public bool IsExpired => status?.State == "expired";
    /// <summary>"trial", "licensed" or "expired", with the days left when there is an end.</summary>
    public string StateText => status is null ? ""
        : Loc.Instance["LicenseState_" + status.State]
          + (status.Until is { } until ? $" · {until:yyyy-MM-dd} · " + string.Format(Loc.Instance["LicenseDaysLeft"], status.DaysLeft) : "");

    public string Key { get => key; set => Set(ref key, value ?? ""); }
    public ICommand Activate { get; }

    public Task LoadAsync() => RunAsync(async () => Status = await api.LicenseAsync());

    private async Task ActivateAsync()
    {
        // A blank key never reaches the server.
        if (Key.Trim().Length == 0) { Say("license_key_required", true); return; }
        // The key is cleared only after success; on failure it stays for correction.
        if (await RunAsync(async () => Status = await api.ActivateLicenseAsync(Key.Trim()), "LicenseActivated"))
            Key = "";
    }

    public void Clear()
    {
        Status = null;
        Key = "";
        Say();
    }

    private void Retitle()
    {
        OnPropertyChanged(nameof(Machine));
        OnPropertyChanged(nameof(Customer));
        OnPropertyChanged(nameof(IsExpired));
        OnPropertyChanged(nameof(StateText));
    }

    /// <summary>
    /// Only StateText holds translated text, so only it is redrawn.
    /// </summary>
    protected override void OnLanguageChanged() => OnPropertyChanged(nameof(StateText));
}
