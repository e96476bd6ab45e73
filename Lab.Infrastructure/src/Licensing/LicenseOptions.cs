namespace Lab.Infrastructure.Licensing;

public sealed class LicenseOptions
{
    // CommonApplicationData resolves to C:\ProgramData even when the service
    // logs on as SYSTEM, unlike literal or environment-dependent paths.
    public string File { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ShowDayLab", "license.key");
    /// <summary>
    /// When set, this replaces both detected identifiers and turns off the earlier-identity
    /// fallback.
    /// </summary>
    public string? MachineId { get; set; }
}
