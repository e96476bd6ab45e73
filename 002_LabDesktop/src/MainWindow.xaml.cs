using System;

namespace Lab.Desktop;

public sealed record DashboardTile(string Title, string Value, string Hint, bool Warn, string Page, string Icon);
/// <summary>
/// Record equality compares every field, so two entries with one Id can differ.
/// </summary>
public sealed record OutboxRow(Guid Id, string What, string When, string State, string Problem, bool Refused);
public sealed record ComputerRow(string Name, string People, string LastSeen);
public sealed record DepartmentItem(string Code, string Name, string EnglishName, bool IsActive, bool NeedsApproval);
