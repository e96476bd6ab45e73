/*
 * Groups one day's clinical, cash, stock and admin counts into one record.
 */
namespace Lab.Application.Dashboard;

public sealed record DashboardDto(
    DateOnly Day,
    ClinicalCountsDto Clinical,
    CashCountsDto Cash,
    StockCountsDto Stock,
    AdminCountsDto Admin);
