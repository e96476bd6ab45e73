using Lab.Application;
using Lab.Application.Licensing;
using Lab.Domain;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;

namespace Lab.Infrastructure.Licensing;

// The manual-activation licensing model. A licence key — carrying the
// customer's machine and an optional date — is verified against the supplied
// public key and saved in the computer's shared data folder and the database.
// The app makes no network call for licensing.
public sealed class OfflineLicenseProvider : ILicenseProvider
{
    public const string InvalidKey = "license_invalid";
    public const string OtherComputer = "license_other_computer";
    public const string KeyExpired = "license_expired";
    public const string Required = "license_required";
    public const string NoMachineId = "license_no_machine_id";

    private readonly LabDbContext db;
    private readonly IClock clock;
    private readonly LicenseOptions options;
    private readonly LicensePublicKey publicKey;
    public string Machine { get; }
    /// <summary>
    /// Machine code from the Windows GUID. It is empty when MachineId is configured or the GUID
    /// cannot be read.
    /// </summary>
    private readonly string earlier;

    // The hardware UUID is the identifier of record; keys minted against the
    // Windows machine GUID are still accepted as this computer's earlier identity.
    public OfflineLicenseProvider(LabDbContext db, IClock clock,
        LicenseOptions options, LicensePublicKey publicKey)
    {
        this.db = db;
        this.clock = clock;
        this.options = options;
        this.publicKey = publicKey;
        // Order is configured MachineId, then hardware UUID, then Windows GUID. If all are empty,
        // Machine stays empty, which blocks activation and finds no saved licence.
        var source = options.MachineId ?? FirstOf(HardwareId.Read(), WindowsId());
        Machine = source is { Length: > 0 }
            ? Lab.Application.Licensing.MachineCode.From(source) : "";
        var legacy = options.MachineId is null && WindowsId() is { Length: > 0 } winId
            ? Lab.Application.Licensing.MachineCode.From(winId) : "";
        earlier = legacy;
    }

    private bool ForThisComputer(LicenseKey key) =>
        Machine.Length > 0 && (key.Machine == Machine || (earlier.Length > 0 && key.Machine == earlier));

    private static string FirstOf(string a, string b) => a.Length > 0 ? a : b;

    public async Task<LicenseStatusDto> StatusAsync(CancellationToken ct)
    {
        var (today, start) = await LicenseClockAsync(ct);
        var machine = Machine;
        var license = await SavedAsync(ct);
        return LicensePolicy.Evaluate(machine, license, today, start);
    }

    public async Task<LicenseStatusDto> ActivateAsync(Guid actor, string key, CancellationToken ct)
    {
        // A computer without an identifier is reported as a server fault, not a bad key.
        if (Machine.Length == 0)
            throw new AuthException(NoMachineId, 500);

        var license = LicenseCodec.Read(key, publicKey.Value)
            ?? throw new AuthException(InvalidKey, 400);
        if (!ForThisComputer(license))
            throw new AuthException(OtherComputer, 400);
        var (today, start) = await LicenseClockAsync(ct);
        // A key ending today is still accepted. The day used here never falls behind the latest
        // audit event.
        if (license.Until is { } until && until < today)
            throw new AuthException(KeyExpired, 400);

        // The file and the database keep this cleaned form, which SavedAsync reads back.
        var clean = LicenseCodec.Clean(key);
        // The file is written before the database save, so a failed save still leaves the key on
        // disk.
        await WriteFileAsync(clean, ct);
        db.LicenseRecords.Add(new LicenseRecord
        {
            Key = clean,
            Machine = license.Machine,
            ActivatedBy = actor,
            CreatedAt = clock.UtcNow,
            UpdatedAt = clock.UtcNow,
        });
        Audit.Add(db, clock.UtcNow, actor, "license.activated", "License", Machine, null,
            new { customer = license.Customer, until = license.Until?.ToString("yyyy-MM-dd") });
        await db.SaveChangesAsync(ct);
        return LicensePolicy.Evaluate(Machine, license, today, start);
    }

    public async Task EnsureCanRecordAsync(CancellationToken ct)
    {
        // Only the expired state blocks recording; any other state lets it proceed.
        if ((await StatusAsync(ct)).State == "expired")
            throw new AuthException(Required, 402);
    }

    // Written through a sibling file so a crash mid-save can never truncate the
    // licence away — losing it stops recording.
    private async Task WriteFileAsync(string key, CancellationToken ct)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(options.File)!);
        var temporary = options.File + ".tmp";
        await File.WriteAllTextAsync(temporary, key, ct);
        File.Move(temporary, options.File, overwrite: true);
    }

    // The licence file is tried first. Failing that, the most recent licences
    // recorded in the database are tried, and the first one for this computer
    // is written back to the file.
    private async Task<LicenseKey?> SavedAsync(CancellationToken ct)
    {
        if (Machine.Length == 0) return null;
        try
        {
            if (File.Exists(options.File) &&
                LicenseCodec.Read(await File.ReadAllTextAsync(options.File, ct), publicKey.Value) is { } own &&
                ForThisComputer(own))
                return own;
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
        // Only the fifty newest records are tried; an older licence for this computer is not
        // found.
        var recent = await db.LicenseRecords.AsNoTracking()
            .OrderByDescending(r => r.CreatedAt).Select(r => r.Key).Take(50).ToListAsync(ct);
        foreach (var key in recent)
        {
            var candidate = LicenseCodec.Read(key, publicKey.Value);
            if (candidate is null || !ForThisComputer(candidate)) continue;
            // Failing to restore the file does not withhold a valid licence.
            try { await WriteFileAsync(key, ct); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            return candidate;
        }
        return null;
    }

    // "Today" must not come from the operating-system clock alone: turning the
    // clock back would revive a finished licence. The latest recorded audit
    // event is used as a floor, and days are counted in the lab's calendar.
    private async Task<(DateOnly Today, DateOnly? LicenseStart)> LicenseClockAsync(CancellationToken ct)
    {
        // With no audit events, the current time alone is used.
        var latest = await db.AuditEvents.MaxAsync(a => (DateTimeOffset?)a.OccurredAt, ct) ?? clock.UtcNow;
        // The earliest administrator setup marks the licence start; it is null before setup.
        var setupAt = await db.AuditEvents.Where(a => a.Action == "setup.administrator")
            .MinAsync(a => (DateTimeOffset?)a.OccurredAt, ct);
        // The later time wins. A clock set back three days still yields the day of the latest
        // recorded event.
        var trusted = latest > clock.UtcNow ? latest : clock.UtcNow;
        return (LocalDay(trusted), setupAt is { } setup ? LocalDay(setup) : null);
    }

    private static DateOnly LocalDay(DateTimeOffset at) => LabCalendar.Day(at);

    // The Windows machine GUID, read through the 64-bit registry view; empty
    // where it cannot be read.
    private static string WindowsId()
    {
        if (!OperatingSystem.IsWindows()) return "";
        try
        {
            using var view = Microsoft.Win32.RegistryKey.OpenBaseKey(
                Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
            using var key = view.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            return key?.GetValue("MachineGuid") as string ?? "";
        }
        catch (Exception exception) when (exception is System.Security.SecurityException
            or UnauthorizedAccessException or IOException) { return ""; }
    }
}
