namespace Lab.Application.Archive;

/// <summary>
/// One hidden row, for the screen that puts things back.
///
/// The label is what the row says about itself, so a person choosing what to
/// bring back can tell the rows apart without opening each one.
/// </summary>
public sealed record ArchivedItemDto(
    string Kind,
    Guid Id,
    string Label,
    DateTimeOffset ArchivedAt,
    string? ArchivedBy);
