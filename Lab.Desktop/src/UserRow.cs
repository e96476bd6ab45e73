using Lab.Application.Security;
using Lab.Desktop.Localization;

namespace Lab.Desktop;

/// <summary>One row of the PEOPLE table: the person, readable.</summary>
public sealed record UserRow(UserDto User, string RolesText, string DepartmentsText, string StatusKey, string LastLoginText)
{
    /// <summary>ACTIVE / INACTIVE / BLOCKED, already in the language shown — bound to the common STATUS style.</summary>
    public string Status => Loc.Instance[StatusKey];

    /// <summary>Only switched-ON people get the confident colour.</summary>
    public bool IsActive => User.IsActive;

    /// <summary>INACTIVE and BLOCKED show red-ish.</summary>
    public bool IsProblem => StatusKey is "StatusInactive" or "StatusLocked";
}
