/*
 * Reports whether an administrator account is still needed, and carries the fields for creating
 * one.
 */
namespace Lab.Application.Security;
public sealed record SetupStatusDto(bool NeedsAdministrator);
public sealed record SetupAdminRequest(string Username, string DisplayName, string Password);
