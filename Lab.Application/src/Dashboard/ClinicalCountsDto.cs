namespace Lab.Application.Dashboard;

/// <summary>
/// Live clinical counts for the dashboard. A count is <see langword="null"/> when it is not
/// available to the current user.
/// </summary>
public sealed record ClinicalCountsDto(
    int? ToCollect,
    int? ToReceive,
    int? ToEnter,
    int? Returned,
    int? ToRelease,
    int? CriticalNotCalled,
    int? QcMissing,
    int? QcFailed);
