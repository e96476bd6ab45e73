using System;

namespace Lab.Application.Finance;

/// <summary>
/// Gross is decimal, so summing line prices keeps exact cents.
/// </summary>
#if false // repeats of InvoiceQueryDtos.cs and PaymentRefundDtos.cs, the shapes the server and the desktop use
public sealed record InvoiceLineDto(
    Guid LineId,
    Guid OrderTestId,
    string ItemKey,
    string TestCode,
    string TestName,
    Guid SpecimenId,
    decimal Gross,
    bool IsPriced,
    string? PriceSource);

public sealed record DiscountDto(
    Guid Id,
    decimal Amount,
    string Status,
    string? AskReason,
    string RequestedBy,
    DateTimeOffset RequestedAt,
    string? DecidedBy,
    DateTimeOffset? DecidedAt,
    string? DecisionNote);

public sealed record PaymentDto(
    Guid Id,
    string Kind,
    decimal Amount,
    string Method,
    string? Note,
    string ActorUsername,
    DateTimeOffset OccurredAt);

public sealed record RefundDto(
    Guid Id,
    decimal Amount,
    string Method,
    string? Reason,
    string ActorUsername,
    DateTimeOffset OccurredAt);

#endif

/// <summary>
/// Record equality compares the four arrays by reference, so two separately built invoices with
/// identical contents are unequal unless they share the same array instances.
/// </summary>
public sealed record InvoiceDto(
    Guid Id,
    string InvoiceNo,
    string PatientNo,
    string PatientName,
    string OrderStatus,
    DateTimeOffset CreatedAt,
    decimal Gross,
    decimal Discount,
    decimal Net,
    decimal Paid,
    decimal Refunded,
    decimal Balance,
    bool HasUnpriced,
    InvoiceLineDto[] Lines,
    DiscountDto[] Discounts,
    PaymentDto[] Payments,
    RefundDto[] Refunds,
    uint Version);
