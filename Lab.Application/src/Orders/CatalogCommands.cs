/*
 * Records for the lab test catalog: an input shape for saving one test, and output shapes for
 * tests, panels and the combined catalog.
 */
namespace Lab.Application.Orders;

public sealed record SaveTestRequest(
    string Code,
    string Name,
    Guid DepartmentId,
    string SpecimenType,
    decimal? Price,
    bool IsActive = true,
    uint Version = 0);

public sealed record TestDto(
    Guid Id,
    string Code,
    string Name,
    Guid DepartmentId,
    string DepartmentCode,
    bool DepartmentActive,
    string SpecimenType,
    decimal? Price,
    bool IsActive,
    int SortOrder,
    uint Version);

/// <summary>
/// Panel membership is held only as an array of test ids, not as embedded TestDto records.
/// </summary>
public sealed record PanelDto(
    Guid Id,
    string Code,
    string Name,
    bool IsActive,
    Guid[] TestIds,
    uint Version);

public sealed record CatalogDto(TestDto[] Tests, PanelDto[] Panels);
