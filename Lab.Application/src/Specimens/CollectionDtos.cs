/*
 * Immutable records for specimen collection: summary rows for orders awaiting collection, and a
 * per-order view that separates tests still to collect, grouped by specimen type, from specimens
 * already recorded.
 */
using System;
using Lab.Domain;

namespace Lab.Application.Specimens;

public sealed record PendingOrderDto(
    Guid OrderId, string OrderNo, string PatientNo, string PatientName,
    string Priority, int PendingTests, DateTimeOffset CreatedAt
);
/// <summary>
/// Groups the order's tests by the specimen type they need.
/// </summary>
public sealed record CollectionGroupDto(
    string SpecimenType,
    SpecimenTestDto[] Tests
);

/// <summary>
/// AgeNow and its unit are both nullable, so the age may be absent.
/// </summary>
public sealed record CollectionDto(
    Guid OrderId, string OrderNo, string OrderStatus, string Priority, string? Notes,
    string PatientNo, string PatientName, string? PatientSex,
    int? AgeNow, string? AgeNowUnit,
    CollectionGroupDto[] Pending,       // 待採檢群組
    SpecimenSummaryDto[] Specimens      // 已有試管
);
