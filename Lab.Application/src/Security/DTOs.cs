/*
 * Records that carry data for login, the signed-in user's profile, password changes, role and user
 * administration, and audit events; none of them holds behaviour or validation.
 */
using System;

namespace Lab.Application.Security;

/// <summary>
/// Bundles the issued token and the idle timeout in minutes with the same profile shape returned
/// for the current user.
/// </summary>
public sealed record LoginResponse(string Token, int IdleMinutes, MeDto User);

public sealed record MeDto(
  Guid Id, string Username, string? DisplayName,
  bool MustChangePassword,
  string[] Roles, string[] Permissions, Guid[] Departments);

public sealed record ChangePasswordRequest(string CurrentPassword, string NewPassword);

public sealed record RoleDto(Guid Id, string Code, string NameEn, string NameKu, string NameAr, string[] Permissions);

/// <summary>
/// Unlike MeDto, carries account state and last login time but no permission list.
/// </summary>
public sealed record UserDto(Guid Id, string Username, string? DisplayName,
  bool IsActive, bool MustChangePassword, bool IsLocked, DateTimeOffset? LastLoginAt,
  string[] Roles, Guid[] Departments);

public sealed record CreateUserRequest(string Username, string? DisplayName, string[] Roles, Guid[] Departments);

public sealed record TemporaryPasswordDto(Guid Id, string Username, string TemporaryPassword);

public sealed record UpdateUserAccessRequest(string? DisplayName, string[] Roles, Guid[] Departments);

/// <summary>One audit event; Actor is the username of whoever did it, null for the system.</summary>
public sealed record AuditDto(long Id, DateTimeOffset OccurredAt, string? Actor, string Action,
  string Entity, string? EntityId, string? Reason, string? Changes);
