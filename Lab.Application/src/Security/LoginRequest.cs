/*
 * Carries login credentials plus an optional client name, which may be null.
 */
namespace Lab.Application.Security;
public sealed record LoginRequest(string Username, string Password, string? ClientName);
