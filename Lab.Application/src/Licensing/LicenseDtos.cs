namespace Lab.Application.Licensing;

/// <summary>
/// State is "trial", "licensed" or "expired"; an expired laboratory may read but not record.
/// DaysLeft counts to Until (the trial's or the licence's end); a licence without an end has none.
/// </summary>
public sealed record LicenseStatusDto(string State, string Machine, string? Customer, DateOnly? Until, int DaysLeft);

public sealed record ActivateLicenseRequest(string? Key);
