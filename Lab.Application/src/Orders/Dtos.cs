
/*
 * Positional records carry order data: OrderDto holds one order in full, including its items and a
 * version number, while OrderSummaryDto keeps a subset of those fields plus a test count.
 */
namespace Lab.Application.Orders;

public sealed record OrderDto(
    Guid Id,
    string OrderNo,
    Guid PatientId,
    string PatientNo,
    string PatientName,
    Guid? DoctorId,
    string? DoctorName,
    string Priority,
    string Notes,
    string Status,
    string CancelReason,
    DateTimeOffset CreatedAt,
    string CreatedBy,
    decimal Total,
    bool HasUnpriced,
    OrderItemDto[] Items,
    uint Version)
{
}

public sealed record OrderSummaryDto(
    Guid Id,
    string OrderNo,
    string PatientNo,
    string PatientName,
    string Priority,
    string Status,
    int TestCount,
    decimal Total,
    bool HasUnpriced,
    DateTimeOffset CreatedAt)
{
}
