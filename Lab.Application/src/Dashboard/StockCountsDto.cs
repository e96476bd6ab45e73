namespace Lab.Application.Dashboard;

/// <summary>
/// Live stock counts for the dashboard.
/// </summary>
public sealed record StockCountsDto(
    int Low,
    int ExpiringSoon,
    int Expired,
    int ExpiringSoonDays);
