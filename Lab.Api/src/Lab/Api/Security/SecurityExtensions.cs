using Lab.Application.Security;
using Lab.Domain;
using Lab.Infrastructure.Security;
using Microsoft.AspNetCore.Authorization;

namespace Lab.Api.Security;

public static class SecurityExtensions
{
    /// <summary>Paths a user who must change their password may still call.</summary>
    private static readonly string[] OpenWhileChanging = ["/api/auth/me", "/api/auth/logout", "/api/auth/change-password"];

    /// <summary>The signed-in user set by SessionAuthenticationHandler; only for endpoints that require one.</summary>
    public static CurrentUser CurrentUser(this HttpContext http) =>
        http.Items[typeof(CurrentUser)] as CurrentUser ?? throw new AuthException("unauthorized", StatusCodes.Status401Unauthorized);

    /// <summary>The policy named after the code, registered by AddPermissionPolicies.</summary>
    public static TBuilder RequirePermission<TBuilder>(this TBuilder builder, string code)
        where TBuilder : IEndpointConventionBuilder => builder.RequireAuthorization(code);

    /// <summary>Any one of the codes is enough.</summary>
    public static TBuilder RequireAnyPermission<TBuilder>(this TBuilder builder, string[] codes)
        where TBuilder : IEndpointConventionBuilder => builder.RequireAuthorization(AnyOf(codes));

    /// <summary>One policy per permission code, each needing a signed-in user holding it.</summary>
    public static AuthorizationBuilder AddPermissionPolicies(this AuthorizationBuilder builder)
    {
        foreach (var code in Permissions.All.Keys) builder.AddPolicy(code, AnyOf([code]));
        return builder;
    }

    /// <summary>
    /// Runs between authentication and authorization: a user who must change their password gets
    /// 403 password_change_required on everything but /me, logout and change-password.
    /// </summary>
    public static WebApplication UsePasswordChangeGate(this WebApplication app)
    {
        app.Use(async (http, next) =>
        {
            if (http.Items[typeof(CurrentUser)] is CurrentUser { MustChangePassword: true }
                && !OpenWhileChanging.Any(p => http.Request.Path.Equals(p, StringComparison.OrdinalIgnoreCase)))
            {
                http.Response.StatusCode = StatusCodes.Status403Forbidden;
                await http.Response.WriteAsJsonAsync(new { code = ErrorCodes.PasswordChangeRequired });
                return;
            }
            await next(http);
        });
        return app;
    }

    private static AuthorizationPolicy AnyOf(string[] codes) => new AuthorizationPolicyBuilder()
        .RequireAuthenticatedUser().RequireClaim(SessionAuthenticationHandler.PermissionClaim, codes).Build();
}
