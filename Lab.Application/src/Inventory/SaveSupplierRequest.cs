/*
 * Immutable supplier save data; the contact fields may be null, and IsActive defaults to true.
 */
namespace Lab.Application.Inventory;

public sealed record SaveSupplierRequest(string Name, string? Phone, string? Address,
    string? Note, bool IsActive = true, uint Version = 0);
