/*
 * Holds the signed-in user's identity, roles, permissions and departments, and checks permissions
 * against them; AuthException carries an error code and a status, 400 unless given.
 */
using Lab.Domain;

namespace Lab.Infrastructure.Security;

public sealed record CurrentUser(
   Guid Id, Guid SessionId, string Username, string DisplayName,
   bool MustChangePassword, string[] Roles,
   HashSet<string> Permissions, HashSet<Guid> Departments)
{
   public bool Can(string permission) => Permissions.Contains(permission);

   /// <summary>
   /// Lab.Domain.Permissions is written out in full because the Permissions property hides that
   /// type here; department-scoped permissions also need departmentId in Departments, while other
   /// permissions pass on Can alone.
   /// </summary>
   public bool CanIn(string permission, Guid departmentId) =>
      Can(permission) &&
      (!Lab.Domain.Permissions.DepartmentScoped.Contains(permission) || Departments.Contains(departmentId));
}

public sealed class AuthException(string code, int status = 400) : Exception(code)
{
   public string Code { get; } = code;
   public int Status { get; } = status;
}
