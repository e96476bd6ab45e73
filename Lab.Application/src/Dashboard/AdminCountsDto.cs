namespace Lab.Application.Dashboard;

/// <summary>
/// Live administration counts for the dashboard: active workstations and users, and the
/// licence state. <see cref="LicenseUntil"/> is <see langword="null"/> when there is no licence date.
/// </summary>
public sealed record AdminCountsDto(
    int Computers,
    int People,
    string LicenseState,
    int LicenseDaysLeft,
    DateOnly? LicenseUntil);
