using System;

namespace Lab.Application.Inventory;

/// <summary>
/// Latest interchange shape for a Supplier aggregate (incl. optimistic-lock Version).
/// </summary>
public sealed record SupplierDto(
    Guid    Id,
    string  Name,
    string? Phone,
    string? Address,
    string? Note,
    bool    IsActive,
    uint    Version);
