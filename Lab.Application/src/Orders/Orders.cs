/*
 * Immutable records carrying data for saving test panels, creating orders, adding order items and
 * cancelling, plus an order item view; they hold no logic.
 */
namespace Lab.Application.Orders;

/// <summary>
/// Callers may omit IsActive and Version, which then default to true and 0.
/// </summary>
public sealed record SavePanelRequest(
    string Code,
    string Name,
    Guid[] TestIds,
    bool IsActive = true,
    uint Version = 0);

public sealed record CreateOrderRequest(
    Guid IdempotencyKey,
    Guid PatientId,
    Guid? DoctorId,
    string Priority,
    string? Notes,
    Guid[] TestIds,
    Guid[] PanelIds);

public sealed record AddOrderItemsRequest(Guid[] TestIds, Guid[] PanelIds, uint Version);
public sealed record CancelRequest(string Reason, uint Version);

public sealed record OrderItemDto(
    Guid Id, Guid TestId, string TestCode, string TestName,
    string? DepartmentCode, string? PanelName,
    decimal? Price, string Status, string? CancelReason);
