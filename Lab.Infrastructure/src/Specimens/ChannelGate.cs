using Lab.Infrastructure.Licensing;

namespace Lab.Infrastructure.Specimens;

/// <summary>
/// Whether the installation only keeps the health data it already holds and takes in nothing new:
/// the state in which the licence blocks recording.
/// </summary>
internal static class ChannelGate
{
    public static async Task<bool> HealthDataOnlyAsync(LabDbContext db, ILicenseProvider license, CancellationToken ct) =>
        (await license.StatusAsync(ct)).State == "expired";
}
