/*
 * Starts the lab web server, or runs a one-off restore or backup command instead. Restore is
 * checked before any service is registered and needs only configuration. Backup runs after the
 * container is built, so it can use every registered service. A normal start registers services
 * and options from configuration, sets up the listeners, session authentication and a per-address
 * login limit. It then checks the schema before migrating and builds the pipeline.
 * HandleExceptionAsync is the pipeline's error handler and turns known exception types into JSON
 * error codes.
 */
using System.Reflection;
using Lab.Api;
using Lab.Api.Backup;
using Lab.Api.Network;
using Lab.Api.Security;
using Lab.Application.Licensing;
using Lab.Application.TestSetup;
using Lab.Infrastructure;
using Lab.Infrastructure.Archive;
using Lab.Infrastructure.Backup;
using Lab.Infrastructure.Dashboard;
using Lab.Infrastructure.Finance;
using Lab.Infrastructure.Interpretations;
using Lab.Infrastructure.Inventory;
using Lab.Infrastructure.Laboratory;
using Lab.Infrastructure.Licensing;
using Lab.Infrastructure.Orders;
using Lab.Infrastructure.Patients;
using Lab.Infrastructure.Quality;
using Lab.Infrastructure.Reports;
using Lab.Infrastructure.Results;
using Lab.Infrastructure.Security;
using Lab.Infrastructure.Specimens;
using Lab.Infrastructure.TestSetup;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography.X509Certificates;
using System.Threading.RateLimiting;

public class Program
{
    private static async Task Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);

        // Restore the data from a backup kit instead of serving; the command
        // sets its own exit code.
        if (RestoreCommand.Wanted(args))
        {
            System.Environment.ExitCode = await RestoreCommand.RunAsync(args, builder.Configuration);
            return;
        }

        // The connection string named "Lab" is read from configuration and passed to the
        // infrastructure registration as it is.
        builder.Services.AddInfrastructure(builder.Configuration.GetConnectionString("Lab"));

        // Get returns null when the section is absent, so defaults are used then. The same
        // instance is also captured by the rate limiter below.
        var security = builder.Configuration.GetSection("Security").Get<SecurityOptions>() ?? new SecurityOptions();
        builder.Services.AddSingleton(security);
        builder.Services.AddScoped<AuthService>();
        builder.Services.AddScoped<UserService>();
        builder.Services.AddScoped<ArchiveService>();
        builder.Services.AddScoped<LaboratoryService>();
        builder.Services.AddScoped<PatientService>();
        builder.Services.AddScoped<CatalogService>();
        builder.Services.AddScoped<OrderService>();
        builder.Services.AddScoped<SpecimenService>();
        builder.Services.AddScoped<TestSetupService>();
        builder.Services.AddScoped<ResultService>();
        builder.Services.AddScoped<InterpretationService>();
        // Binding into a new instance keeps the class defaults for any key the section leaves out.
        // The one instance is shared by every request scope.
        var reports = new ReportOptions();
        builder.Configuration.GetSection("Reports").Bind(reports);
        builder.Services.AddSingleton(reports);
        builder.Services.AddScoped<ReportService>();
        builder.Services.AddScoped<FinanceService>();
        builder.Services.AddScoped<InventoryService>();
        builder.Services.AddScoped<QualityService>();

        var license = new LicenseOptions();
        builder.Configuration.GetSection("License").Bind(license);
        builder.Services.AddSingleton(license);

        // Licences are verified offline against the codec's public key.
        builder.Services.AddSingleton(new LicensePublicKey(LicenseCodec.PublicKey));
        builder.Services.AddScoped<ILicenseProvider, OfflineLicenseProvider>();

        builder.Services.AddScoped<DashboardService>();

        // Backup settings, the backup service and its scheduled loop.
        var backup = new BackupOptions();
        builder.Configuration.GetSection("Backup").Bind(backup);
        builder.Services.AddSingleton(backup);
        builder.Services.AddScoped<BackupService>();
        builder.Services.AddHostedService<BackupScheduler>();

        // A missing Network section falls back to defaults, as the Security section does. The
        // values are read immediately below to choose the listeners.
        var network = builder.Configuration.GetSection("Network").Get<NetworkOptions>() ?? new NetworkOptions();
        builder.Services.AddSingleton(network);
        // The certificate wrapper is a singleton, resolved once Kestrel applies its settings, not
        // at registration.
        builder.Services.AddSingleton<ServerCertificate>();

        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            // A port of zero or less turns the plain HTTP listener off. When on, it binds both the
            // IPv4 and IPv6 loopback addresses, so only this machine reaches it without TLS.
            if (network.LocalHttpPort > 0)
            {
                kestrel.Listen(System.Net.IPAddress.Loopback, network.LocalHttpPort);
                kestrel.Listen(System.Net.IPAddress.IPv6Loopback, network.LocalHttpPort);
            }

            if (network.Https)
            {
                // The certificate comes from the built container, which is available here because
                // Kestrel runs this callback after the services are built. ListenAnyIP then binds
                // every interface on HttpsPort.
                var certificate = kestrel.ApplicationServices.GetRequiredService<ServerCertificate>().Certificate;
                kestrel.ListenAnyIP(network.HttpsPort, listen => listen.UseHttps(certificate));
            }
        });

        // "Session" is the default scheme, so every request is authenticated by
        // SessionAuthenticationHandler.
        builder.Services.AddAuthentication("Session")
            .AddScheme<Microsoft.AspNetCore.Authentication.AuthenticationSchemeOptions, SessionAuthenticationHandler>("Session", null);
        builder.Services.AddAuthorizationBuilder().AddPermissionPolicies();

        // Login attempts are limited per caller address in a fixed one-minute
        // window, with no queue.
        builder.Services.AddRateLimiter(o =>
        {
            o.RejectionStatusCode = StatusCodes.Status429TooManyRequests;
            // Callers whose remote address is unknown all share the single "local" bucket. With a
            // PermitLimit of 5, a sixth attempt from one address within the same minute gets 429
            // at once.
            o.AddPolicy("login", http => RateLimitPartition.GetFixedWindowLimiter(
                http.Connection.RemoteIpAddress?.ToString() ?? "local",
                _ => new FixedWindowRateLimiterOptions
                {
                    PermitLimit = security.LoginPermitPerMinute,
                    Window = TimeSpan.FromMinutes(1), QueueLimit = 0,
                }));
        });

        builder.Services.AddProblemDetails();
        // Minimal APIs throw BadHttpRequestException for a body or parameter they can't read only
        // when this is on (by default only in Development); HandleExceptionAsync answers it.
        builder.Services.Configure<RouteHandlerOptions>(o => o.ThrowOnBadRequest = true);

        // The backup check sits after Build because the command takes the built service provider.
        var app = builder.Build();

        // Create a backup kit from this server's database and exit with the
        // command's code.
        if (BackupCommand.Wanted(args))
        {
            System.Environment.ExitCode = await BackupCommand.RunAsync(app.Services);
            return;
        }

        // Migrate at boot so the deployment initialises itself on a fresh machine.
        if (app.Configuration.GetValue("Database:MigrateOnStartup", true))
        {
            // Applied migrations this build does not know mean the database was
            // made by a newer version: refuse to start before touching it.
            using var scope = app.Services.CreateScope();
            // The scope keeps the context and its connection alive only for the check and the
            // migration.
            var database = scope.ServiceProvider.GetRequiredService<LabDbContext>().Database;
            var applied = await database.GetAppliedMigrationsAsync();
            // The result is treated as applied migrations this build lacks, and its last entry is
            // the one named in the log. Exit code 4 marks this refusal.
            var unknown = SchemaGuard.Unknown(applied, database.GetMigrations());
            if (unknown.Count > 0)
            {
                app.Logger.LogCritical("The database was made by a newer version of ShowDay Lab Pro ({Migration}). Install that version or newer; this one will not start.", unknown[^1]);
                System.Environment.ExitCode = 4;
                return;
            }

            // Pending migrations are applied only after the guard passes. The whole step runs when
            // Database:MigrateOnStartup is absent, since its default is true.
            await database.MigrateAsync();
        }

        // Each exception type listed below has its own branch in HandleExceptionAsync. A type
        // added to one list without the other is either logged needlessly or answered as a 500.
        app.UseExceptionHandler(new ExceptionHandlerOptions
        {
            // Expected refusals are answered by the handler and not logged as
            // unhandled errors.
            SuppressDiagnosticsCallback = c =>
                c.Exception is SetupInvalidException or ResultInvalidException or AuthException
                    or Microsoft.EntityFrameworkCore.DbUpdateConcurrencyException
                    or Microsoft.AspNetCore.Http.BadHttpRequestException,
            ExceptionHandler = HandleExceptionAsync,
        });

        app.UseRateLimiter();
        // Authentication runs before the password-change gate and authorization, so both see the
        // user the session handler established.
        app.UseAuthentication();
        app.UsePasswordChangeGate();
        app.UseAuthorization();
        // Idempotency handling comes after authorization, so only authorized requests reach it.
        app.UseMiddleware<IdempotencyMiddleware>();

        // Build metadata after '+' is dropped, so "2.3.1+abc123" becomes "2.3.1". "1.0.0" is used
        // when the attribute is missing.
        var version = (Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "1.0.0").Split('+')[0];
        app.MapLabEndpoints(version);

        app.Run();
    }

    /// <summary>
    /// Checks the captured error against each known type in turn, and the first match sets the
    /// status and JSON body. Anything else, including a missing error, falls through to a 500.
    /// </summary>
    internal static async Task HandleExceptionAsync(HttpContext context)
    {
        var error = context.Features.Get<IExceptionHandlerFeature>()?.Error;
        if (error is SetupInvalidException setup)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            // The exception message serves as the machine-readable code, sent with its list of
            // problems.
            await context.Response.WriteAsJsonAsync(new { code = setup.Message, problems = setup.Problems });
            return;
        }
        if (error is ResultInvalidException result)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            await context.Response.WriteAsJsonAsync(new { code = result.Message, problems = result.Problems });
            return;
        }
        if (error is AuthException auth)
        {
            // Each AuthException carries its own status, so one type can answer for several
            // refusal kinds.
            context.Response.StatusCode = auth.Status;
            await context.Response.WriteAsJsonAsync(new { code = auth.Code });
            return;
        }
        // A second valuation of a draft, or an edit between read and write.
        // Not a server failure: the client is asked to reload rather than retry.
        if (error is Microsoft.EntityFrameworkCore.DbUpdateConcurrencyException)
        {
            context.Response.StatusCode = StatusCodes.Status409Conflict;
            await context.Response.WriteAsJsonAsync(new { code = "changed_by_someone_else" });
            return;
        }
        if (error is Microsoft.AspNetCore.Http.BadHttpRequestException)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            await context.Response.WriteAsJsonAsync(new { code = "bad_request" });
            return;
        }
        // Only a generic code is written, so no exception detail reaches the client.
        context.Response.StatusCode = StatusCodes.Status500InternalServerError;
        await context.Response.WriteAsJsonAsync(new { code = "server_error" });
    }
}
