namespace Lab.Application.Archive;

/// <summary>
/// The five things the archive covers: patients, orders, tests, panels and users.
///
/// They are strings, not an enum, so they travel over HTTP and into the UI as
/// plain words.
/// </summary>
public static class ArchiveKind
{
    public const string Patient = "patient";
    public const string Order = "order";
    public const string Test = "test";
    public const string Panel = "panel";
    public const string User = "user";

    /// <summary>
    /// Holds each kind once, in a fixed order. A kind added above must also be added here, or
    /// anything walking All will miss it.
    /// </summary>
    public static readonly IReadOnlyList<string> All = [Patient, Order, Test, Panel, User];
}
