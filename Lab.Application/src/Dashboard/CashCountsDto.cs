namespace Lab.Application.Dashboard;

/// <summary>
/// Live cash counts for the dashboard. A value is <see langword="null"/> when it is not
/// available to the current user.
/// </summary>
public sealed record CashCountsDto(
    bool? CashOpen,
    decimal? MyReceived,
    int? MyPayments,
    decimal? MyExpected,
    decimal? DayCashIn,
    decimal? DayRefundsOut,
    int? DiscountsWaiting,
    int? RefundsWaiting);
