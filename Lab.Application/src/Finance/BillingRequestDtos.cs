/*
 * Request records for billing actions: setting a line price, asking for a discount or refund, and
 * deciding; each also carries a Version.
 */
namespace Lab.Application.Finance;

public sealed record SetLinePriceRequest(decimal Price, string? Reason, uint Version);

public sealed record AskDiscountRequest(decimal Amount, string Reason, uint Version);

public sealed record AskRefundRequest(decimal Amount, string Reason, uint Version);

public sealed record DecideRequest(bool Approve, string? Note, uint Version);
