/*
 * Builds the HTTP routing table for the whole lab API on one WebApplication. Most handlers are
 * thin: they take the signed-in user from HttpContext.CurrentUser(), pass it or its Id, along with
 * route, query and body values, to an injected application service, and wrap the reply in
 * Results.Ok or NoContent, or return it as it is. A handful of handlers work on LabDbContext
 * themselves, adding an audit entry to the same unit of work before one SaveChangesAsync. Access
 * is declared on each route or group with RequireAuthorization, RequirePermission or
 * RequireAnyPermission, and a few routes also name the "login" rate-limit policy. Every route is
 * registered when MapLabEndpoints runs once at startup; the handler bodies run later, per request.
 */
using System.Net;
using Lab.Api.Network;
using Lab.Api.Security;
using Lab.Application;
using Lab.Application.Archive;
using Lab.Api.Updates;
using Lab.Application.Finance;
using Lab.Application.Backup;
using Lab.Application.Dashboard;
using Lab.Application.Inventory;
using Lab.Application.Interpretations;
using Lab.Application.Laboratory;
using Lab.Application.Licensing;
using Lab.Application.Network;
using Lab.Application.Orders;
using Lab.Application.Patients;
using Lab.Application.Quality;
using Lab.Application.Reports;
using Lab.Application.Results;
using Lab.Application.Security;
using Lab.Application.Specimens;
using Lab.Application.TestSetup;
using Lab.Application.Updates;
using Lab.Domain;
using Lab.Infrastructure;
using Lab.Infrastructure.Archive;
using Lab.Infrastructure.Backup;
using Lab.Infrastructure.Dashboard;
using Lab.Infrastructure.Finance;
using Lab.Infrastructure.Interpretations;
using Lab.Infrastructure.Orders;
using Lab.Infrastructure.Inventory;
using Lab.Infrastructure.Laboratory;
using Lab.Infrastructure.Licensing;
using Lab.Infrastructure.TestSetup;
using Lab.Infrastructure.Patients;
using Lab.Infrastructure.Quality;
using Lab.Infrastructure.Reports;
using Lab.Infrastructure.Results;
using Lab.Infrastructure.Security;
using Lab.Infrastructure.Specimens;
using Microsoft.EntityFrameworkCore;

namespace Lab.Api;

public static partial class Endpoints
{
    /// <summary>
    /// Called once while the app starts. The version string is captured by two closures: the health
    /// check echoes it, and UpdateFile is built with it. Handler parameters are bound by
    /// minimal-API rules: Guid and long values come from constrained route segments, simple types
    /// such as string?, int?, bool? and DateOnly? come from the query string, request records come
    /// from the JSON body, and services, HttpContext and CancellationToken are injected.
    /// </summary>
    public static void MapLabEndpoints(this WebApplication app, string version)
    {
        // No authorization call is chained on this route, so it answers before anyone has signed
        // in. It opens a database connection on every call, which makes it a real liveness probe
        // rather than a fixed reply.
        app.MapGet("/api/health", async (LabDbContext db, Lab.Application.IClock clock, CancellationToken ct) =>
        {
            // Starts false and becomes true only when CanConnectAsync completes and returns true.
            // Every other path, including the catch, leaves it false.
            var ok = false;
            try
            {
                // CanConnectAsync only shows that a connection opens; it says nothing about
                // whether the schema is up to date. It runs inside the retrying strategy, which
                // with the database down would take about a minute: five seconds bound it, well
                // inside the desktop's wait.
                using var soon = CancellationTokenSource.CreateLinkedTokenSource(ct);
                // The linked source cancels on whichever comes first: the caller's token or this
                // five-second timer. If the caller disconnects after one second, the check stops
                // then and does not wait out the rest.
                soon.CancelAfter(TimeSpan.FromSeconds(5));
                ok = await db.Database.CanConnectAsync(soon.Token);
            }
            catch
            {
                // Any failure, including cancellation when the five seconds pass or the caller
                // goes away, becomes "degraded" instead of an exception, so this handler never
                // lets one out.
                ok = false;
            }

            // One DTO shape serves both outcomes. For example, ok=false produces status
            // "degraded", a false flag, the running version and the clock's current UTC time. The
            // clock is the injected IClock, not the system time read directly.
            var health = new HealthDto(ok ? "ok" : "degraded", ok, version, clock.UtcNow);
            // The body is the same on both branches; only the status code differs, 200 or 503. A
            // client that checks only the status code and a client that reads the JSON therefore
            // reach the same verdict.
            return ok ? Results.Ok(health) : Results.Json(health, statusCode: StatusCodes.Status503ServiceUnavailable);
        });

        // The group itself has no authorization, so both setup routes are reachable without a
        // session. The status route needs nothing more; the administrator route adds its own
        // loopback check.
        var setup = app.MapGroup("/api/setup");

        // Lets the client decide whether to show the admin-creation screen
        // before anyone has logged in.
        setup.MapGet("/status", async (AuthService auth, CancellationToken ct) =>
        {
            // The boolean from the service goes out wrapped in SetupStatusDto and is serialized as
            // a 200 JSON response.
            return new SetupStatusDto(await auth.NeedsAdministratorAsync(ct));
        });

        // The very first administrator, and only from localhost: on someone's
        // network this must not be a way in.
        setup.MapPost("/administrator", async (SetupAdminRequest request, HttpContext http,
                AuthService auth, CancellationToken ct) =>
            {
                // Only a remote address that is present and not loopback is refused. When
                // RemoteIpAddress is null, as it can be on some hosting transports, the request
                // goes on to the service.
                if (http.Connection.RemoteIpAddress is not null
                    && !IPAddress.IsLoopback(http.Connection.RemoteIpAddress))
                {
                    // The handler rejects by throwing rather than returning a result, so this path
                    // never reaches SetupAdministratorAsync and writes nothing.
                    throw new AuthException("setup_local_only", StatusCodes.Status403Forbidden);
                }

                // The literal "setup" goes to the service next to the request body, where the
                // other user-creating routes pass the current user instead, since no one is signed
                // in at this point.
                return Results.Ok(await auth.SetupAdministratorAsync(request, "setup", ct));
            })
            .RequireRateLimiting("login");

        // Sign-in routes. Login is anonymous; me, logout and change-password each carry their own
        // RequireAuthorization, because the group has none.
        var accounts = app.MapGroup("/api/auth");

        // Anonymous and limited by the same named "login" policy that the setup, change-password
        // and licence-activation routes use.
        accounts.MapPost("/login", async (
            LoginRequest request,
            AuthService service,
            CancellationToken ct) =>
        {
            // Whatever LoginAsync returns is sent back with 200. A failed login has to surface
            // from the service as an exception, since this handler has no other branch.
            return Results.Ok(await service.LoginAsync(request, ct));
        }).RequireRateLimiting("login");

        // Synchronous: it converts the user already attached to the request into a DTO and makes
        // no database call. The result can therefore lag behind changes made since that user
        // object was loaded, which is why change-password reloads it.
        accounts.MapGet("/me", (HttpContext http) => AuthService.ToDto(http.CurrentUser()))
            .RequireAuthorization();

        accounts.MapPost("/logout", async (HttpContext http, AuthService service, CancellationToken ct) =>
        {
            // The whole user object is passed, not just the Id, so the service can see which
            // session to end; the user carries a SessionId, as change-password shows.
            await service.LogoutAsync(http.CurrentUser(), ct);
            return Results.NoContent();
        }).RequireAuthorization();

        // Requires a session and is also rate-limited under "login", so repeated tries of the
        // current password are throttled the same way as logins.
        accounts.MapPost("/change-password", async (
                ChangePasswordRequest request,
                HttpContext http,
                AuthService service,
                CancellationToken ct) =>
            {
                // If the service throws, for example on a wrong current password, the reload below
                // never runs and nothing is returned.
                await service.ChangePasswordAsync(http.CurrentUser(), request, ct);

                // The session is unchanged, but re-reading the profile keeps
                // "must change password" honest.
                var user = http.CurrentUser();
                // Reloads by the same user and session ids, so the reply reflects the state the
                // password change just wrote, not the user object captured when the request began.
                var refreshed = await service.LoadAsync(user.Id, user.SessionId, ct);
                return Results.Ok(AuthService.ToDto(refreshed));
            }).RequireAuthorization()
            .RequireRateLimiting("login");

        // Any signed-in user may list departments. AsNoTracking is used because these rows are
        // only read and projected.
        app.MapGet("/api/departments", async (LabDbContext db, CancellationToken ct) =>
        {
            // Sorted by SortOrder, with NameEn breaking ties. For example, two departments both at
            // SortOrder 1 appear in alphabetical order of their English name.
            var rows = await db.Departments.AsNoTracking()
                .OrderBy(d => d.SortOrder).ThenBy(d => d.NameEn)
                .ToListAsync(ct);
            // The DTO is built in memory after ToListAsync. The same ten-field DepartmentDto
            // projection is written out again in the create and rename handlers, so a new field
            // has to be added in all three places.
            return rows.Select(d => new DepartmentDto(
                d.Id, d.Code, d.NameEn, d.NameKu, d.NameAr,
                d.SortOrder, d.IsActive, d.RequiresSpecialistApproval, d.ApprovedBy, d.ApprovedAt)).ToList();
        }).RequireAuthorization();

        app.MapPost("/api/departments", async (CreateDepartmentRequest request, HttpContext http,
            TestSetupService service, CancellationToken ct) =>
        {
            // Only the caller's Id reaches the service. Validation of code and names, and any
            // auditing, happen there; this handler only maps the returned entity.
            var d = await service.CreateDepartmentAsync(http.CurrentUser().Id, request, ct);
            return Results.Ok(new DepartmentDto(d.Id, d.Code, d.NameEn, d.NameKu, d.NameAr,
                d.SortOrder, d.IsActive, d.RequiresSpecialistApproval, d.ApprovedBy, d.ApprovedAt));
        }).RequirePermission("departments.manage");

        app.MapPut("/api/departments/{id:guid}", async (Guid id, RenameDepartmentRequest request,
            HttpContext http, TestSetupService service, CancellationToken ct) =>
        {
            // The route id picks the department and the body carries the new names. The reply is
            // the updated entity in the same DTO shape as the list.
            var d = await service.RenameDepartmentAsync(http.CurrentUser().Id, id, request, ct);
            return Results.Ok(new DepartmentDto(d.Id, d.Code, d.NameEn, d.NameKu, d.NameAr,
                d.SortOrder, d.IsActive, d.RequiresSpecialistApproval, d.ApprovedBy, d.ApprovedAt));
        }).RequirePermission("departments.manage");

        app.MapDelete("/api/departments/{id:guid}", async (Guid id, HttpContext http,
            TestSetupService service, CancellationToken ct) =>
        {
            // Returns 204 with no body. Failures such as an unknown id must come back from the
            // service as exceptions, since the handler has no branch for them.
            await service.DeleteDepartmentAsync(http.CurrentUser().Id, id, ct);
            return Results.NoContent();
        }).RequirePermission("departments.manage");

        // Unlike create, rename and delete, activation runs here against LabDbContext directly: it
        // loads the entity, calls its Activate method, adds an audit row and saves, all in one
        // request.
        app.MapPost("/api/departments/{id:guid}/activate", async (Guid id,
            ActivateDepartmentRequest request, HttpContext http, LabDbContext db,
            Lab.Application.IClock clock, CancellationToken ct) =>
        {
            // SingleOrDefaultAsync loads the entity with tracking, so the changes Activate makes
            // are picked up by the SaveChangesAsync below.
            var d = await db.Departments.SingleOrDefaultAsync(d => d.Id == id, ct);
            // An unknown id ends here with 404, before any validation of the body.
            if (d is null) return Results.NotFound();

            // The length is measured after trimming, and a null ApprovedBy yields null, which
            // compares as not greater than 120 and passes. For example, 121 characters that
            // include a trailing space trim to 120 and are accepted.
            if (request.ApprovedBy?.Trim().Length > 120)
                throw new AuthException("text_too_long", StatusCodes.Status400BadRequest);

            // The domain method decides whether an approver is needed. Any DomainException it
            // raises is turned into a 400 carrying the fixed code specialist_approval_required,
            // whatever the domain's own message was.
            try { d.Activate(request.ApprovedBy, clock.UtcNow); }
            catch (Lab.Domain.DomainException)
            {
                throw new AuthException("specialist_approval_required",
                    StatusCodes.Status400BadRequest);
            }

            // The audit row is added before saving, so the state change and its audit entry go out
            // in one SaveChangesAsync. It records d.ApprovedBy as the entity holds it after
            // Activate, not the raw request value.
            Audit.Add(db, clock.UtcNow, http.CurrentUser().Id, "department.activated",
                "Department", d.Code, null, new { approvedBy = d.ApprovedBy });
            // The only write in this handler. If it fails, neither the activation nor the audit
            // row is stored.
            await db.SaveChangesAsync(ct);
            return Results.NoContent();
        }).RequirePermission("departments.manage");

        app.MapPost("/api/departments/{id:guid}/deactivate", async (Guid id,
            HttpContext http, LabDbContext db, Lab.Application.IClock clock, CancellationToken ct) =>
        {
            // Loaded with tracking, like in activate, so Deactivate's change is saved below.
            var d = await db.Departments.SingleOrDefaultAsync(d => d.Id == id, ct);
            if (d is null) return Results.NotFound();
            // Nothing is caught here, unlike activate, so any exception from Deactivate propagates
            // unchanged.
            d.Deactivate();

            // The audit entry carries no reason and no change payload, only the action name, the
            // entity type and the department code.
            Audit.Add(db, clock.UtcNow, http.CurrentUser().Id, "department.deactivated",
                "Department", d.Code, null, null);
            await db.SaveChangesAsync(ct);
            return Results.NoContent();
        }).RequirePermission("departments.manage");

        // The permission is set on the group, so every route below, including the plain list,
        // requires users.manage without repeating it.
        var users = app.MapGroup("/api/users").RequirePermission("users.manage");

        // Returns the service's task directly, and minimal APIs serialize its result as 200 JSON.
        users.MapGet("/", (UserService service, CancellationToken ct) => service.ListAsync(ct));

        users.MapPost("/", async (CreateUserRequest request, HttpContext http,
                UserService service, CancellationToken ct) =>
            {
                // The whole current user is passed, not just the Id, so the service can compare
                // the caller with the account being created.
                return Results.Ok(await service.CreateAsync(http.CurrentUser(), request, ct));
            });

        users.MapPut("/{id:guid}/access", async (Guid id, UpdateUserAccessRequest request,
                HttpContext http, UserService service, CancellationToken ct) =>
            {
                // Updates the access of the user named by the route. The caller is passed so the
                // service knows who is acting on whom.
                return Results.Ok(await service.UpdateAccessAsync(http.CurrentUser(), id, request, ct));
            });

        users.MapPost("/{id:guid}/reset-password", async (Guid id, HttpContext http,
                UserService service, CancellationToken ct) =>
            {
                // The reply comes back with 200 and a body, unlike deactivate and reactivate,
                // which return 204.
                return Results.Ok(await service.ResetPasswordAsync(http.CurrentUser(), id, ct));
            });

        users.MapPost("/{id:guid}/deactivate", async (Guid id, HttpContext http,
                UserService service, CancellationToken ct) =>
            {
                // Deactivate and reactivate share one service method, told apart only by the
                // isActive flag.
                await service.SetActiveAsync(http.CurrentUser(), id, isActive: false, ct);
                return Results.NoContent();
            });

        users.MapPost("/{id:guid}/reactivate", async (Guid id, HttpContext http,
                UserService service, CancellationToken ct) =>
            {
                await service.SetActiveAsync(http.CurrentUser(), id, isActive: true, ct);
                return Results.NoContent();
            });

        // The role catalogue: handing a role to someone is itself a
        // users.manage action.
        app.MapGet("/api/roles", (UserService service, CancellationToken ct) => service.RolesAsync(ct))
            .RequirePermission("users.manage");

        // The business's own details. Every user reads this, but only an
        // administrator changes it.
        app.MapGet("/api/laboratory", (LaboratoryService service, CancellationToken ct) => service.GetAsync(ct))
            .RequireAuthorization();

        // The body is validated and applied by the service. The reply is the updated record, and
        // only settings.manage may call it.
        app.MapPut("/api/laboratory", async (UpdateLaboratoryRequest request, HttpContext http,
                LaboratoryService service, CancellationToken ct) =>
            {
                return Results.Ok(await service.UpdateAsync(http.CurrentUser().Id, request, ct));
            })
            .RequirePermission("settings.manage");

        // Going live must be a deliberate act.
        app.MapPut("/api/laboratory/live", async (SetLiveRequest request, HttpContext http,
                LaboratoryService service, CancellationToken ct) =>
            {
                // Unlike the other laboratory writes, this route asks only for sign-in and hands
                // the whole user to the service, with request.Live as the target state.
                return Results.Ok(await service.SetLiveAsync(http.CurrentUser(), request.Live, ct));
            })
            .RequireAuthorization();

        // ----- Archive and delete -------------------------------------------
        // One service does this for several record types, told apart by kind.

        app.MapGet("/api/archive", async (HttpContext http, ArchiveService service, CancellationToken ct) =>
            Results.Ok(await service.ListAsync(http.CurrentUser(), ct)))
            .RequireAuthorization();

        // kind is an unconstrained route string. Which record types it names, and what an unknown
        // kind does, are decided in ArchiveService. This route asks only for sign-in and passes
        // the caller on.
        app.MapPost("/api/archive/{kind}/{id:guid}/delete",
                async (string kind, Guid id, DeleteRequest request, HttpContext http,
                    ArchiveService service, CancellationToken ct) =>
                {
                    // Delete answers with the service's result as 200 JSON, while restore below
                    // answers 204.
                    return Results.Ok(await service.DeleteAsync(http.CurrentUser(), kind, id, request, ct));
                })
            .RequireAuthorization();

        // Has the same shape as delete but no body, and asks only for sign-in at this layer.
        app.MapPost("/api/archive/{kind}/{id:guid}/restore", async (string kind, Guid id, HttpContext http,
                ArchiveService service, CancellationToken ct) =>
            {
                await service.RestoreAsync(http.CurrentUser(), kind, id, ct);
                return Results.NoContent();
            })
            .RequireAuthorization();

        // Like the live switch, this asks only for sign-in and passes the whole user with the
        // requested on or off state.
        app.MapPut("/api/laboratory/simple-mode", async (SetSimpleModeRequest request, HttpContext http,
                LaboratoryService service, CancellationToken ct) =>
            {
                return Results.Ok(await service.SetSimpleModeAsync(http.CurrentUser(), request.On, ct));
            })
            .RequireAuthorization();

        // Served as image bytes, not base64 in JSON; the size is capped on
        // upload instead.
        app.MapGet("/api/laboratory/images/{kind}", async (string kind, LaboratoryService service, CancellationToken ct) =>
            {
                // image is null when nothing is stored for that kind, and the route then answers
                // 404. Otherwise the stored bytes are sent with the stored content type, not with
                // one inferred from the kind.
                var image = await service.ImageAsync(kind, ct);
                return image is null
                    ? Results.NotFound()
                    : Results.File(image.Data, image.ContentType);
            })
            .RequireAuthorization();

        // The raw request body is read instead of being bound from JSON, so the route takes plain
        // image bytes. The content type is not checked here.
        app.MapPut("/api/laboratory/images/{kind}", async (string kind, HttpContext http,
                LaboratoryService service, CancellationToken ct) =>
            {
                // Buffered and capped before it reaches the service: a large
                // body uploaded only to be rejected afterwards is the same
                // resource attack as not stopping it.
                using var buffer = new MemoryStream();
                // An 80 KB read buffer. Each read fills at most this much, so the running total
                // grows by at most that amount per pass.
                var chunk = new byte[81920];
                int read;
                // A return of 0 from ReadAsync means the body has ended, which is the only normal
                // way out of the loop.
                while ((read = await http.Request.Body.ReadAsync(chunk, ct)) > 0)
                {
                    buffer.Write(chunk, 0, read);
                    // The cap is tested after each write, so at most one chunk past
                    // LaboratoryImage.MaxBytes is held before the request is rejected with 413 and
                    // the service is never called.
                    if (buffer.Length > LaboratoryImage.MaxBytes)
                        throw new AuthException("image_too_large", StatusCodes.Status413PayloadTooLarge);
                }

                // ToArray copies the buffered bytes into a new array sized to the actual total,
                // which is what the service receives.
                await service.SetImageAsync(http.CurrentUser().Id, kind, buffer.ToArray(), ct);
                return Results.NoContent();
            })
            .RequirePermission("settings.manage");

        app.MapDelete("/api/laboratory/images/{kind}", async (string kind, HttpContext http,
                LaboratoryService service, CancellationToken ct) =>
            {
                // Removes the stored image for that kind and answers 204.
                await service.RemoveImageAsync(http.CurrentUser().Id, kind, ct);
                return Results.NoContent();
            })
            .RequirePermission("settings.manage");

        // ----- Licence ------------------------------------------------------

        // Every signed-in user may read it.
        app.MapGet("/api/license", (ILicenseProvider license, CancellationToken ct) =>
            license.StatusAsync(ct))
            .RequireAuthorization();

        app.MapPost("/api/license/activate", async (ActivateLicenseRequest request, HttpContext http,
            ILicenseProvider license, CancellationToken ct) =>
        {
            // A missing or null key is sent to the provider as an empty string rather than null.
            // The route is rate-limited under "login" because it takes a secret-like value.
            var status = await license.ActivateAsync(http.CurrentUser().Id, request.Key ?? "", ct);
            return Results.Ok(status);
        }).RequirePermission("settings.manage")
          .RequireRateLimiting("login");

        // ----- Patients -----------------------------------------------------

        var patients = app.MapGroup("/api/patients");

        // Both query values are optional and passed through as they are; what a null q or take
        // means is decided by the service.
        patients.MapGet("/", (string? q, int? take, PatientService service, CancellationToken ct) =>
                service.SearchAsync(q, take, ct))
            .RequirePermission("patients.read");

        // The guid constraint means a non-guid segment never matches this route.
        patients.MapGet("/{id:guid}", (Guid id, PatientService service, CancellationToken ct) =>
                service.GetAsync(id, ct))
            .RequirePermission("patients.read");

        // Create and update share SaveAsync: a null id here means a new patient, and the PUT below
        // passes the route id. Both replies go through the Saved helper rather than Results.Ok.
        patients.MapPost("/", async (SavePatientRequest request, HttpContext http, PatientService service, CancellationToken ct) =>
                Saved(await service.SaveAsync(http.CurrentUser().Id, null, request, ct)))
            .RequirePermission("patients.write");

        // The same request body as create; only the id argument differs.
        patients.MapPut("/{id:guid}", async (Guid id, SavePatientRequest request, HttpContext http,
                PatientService service, CancellationToken ct) =>
                Saved(await service.SaveAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("patients.write");

        var doctors = app.MapGroup("/api/doctors");

        // Every user searches doctors while taking an order, whether or not
        // they may edit the list.
        doctors.MapGet("/", (string? q, bool? all, PatientService service, CancellationToken ct) =>
                service.DoctorsAsync(q, all == true, ct))
            .RequirePermission("patients.read");

        // Like patients, a null id creates a doctor and a route id updates one. Doctor writes fall
        // under patients.write.
        doctors.MapPost("/", async (SaveDoctorRequest request, HttpContext http, PatientService service, CancellationToken ct) =>
                Results.Ok(await service.SaveDoctorAsync(http.CurrentUser().Id, null, request, ct)))
            .RequirePermission("patients.write");

        doctors.MapPut("/{id:guid}", async (Guid id, SaveDoctorRequest request, HttpContext http,
                PatientService service, CancellationToken ct) =>
                Results.Ok(await service.SaveDoctorAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("patients.write");

        // ----- Catalogue ----------------------------------------------------

        var catalog = app.MapGroup("/api/catalog");

        // The full catalogue is readable by any signed-in user; its writes need catalog.manage.
        catalog.MapGet("/", (CatalogService service, CancellationToken ct) => service.GetAsync(ct))
            .RequireAuthorization();

        // Tests and panels follow the same pattern: POST passes a null id to create, PUT passes
        // the route id to update.
        catalog.MapPost("/tests", async (SaveTestRequest request, HttpContext http, CatalogService service, CancellationToken ct) =>
                Results.Ok(await service.SaveTestAsync(http.CurrentUser().Id, null, request, ct)))
            .RequirePermission("catalog.manage");

        catalog.MapPut("/tests/{id:guid}", async (Guid id, SaveTestRequest request, HttpContext http,
                CatalogService service, CancellationToken ct) =>
                Results.Ok(await service.SaveTestAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("catalog.manage");

        catalog.MapPost("/panels", async (SavePanelRequest request, HttpContext http, CatalogService service, CancellationToken ct) =>
                Results.Ok(await service.SavePanelAsync(http.CurrentUser().Id, null, request, ct)))
            .RequirePermission("catalog.manage");

        catalog.MapPut("/panels/{id:guid}", async (Guid id, SavePanelRequest request, HttpContext http,
                CatalogService service, CancellationToken ct) =>
                Results.Ok(await service.SavePanelAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("catalog.manage");

        // ----- Orders -------------------------------------------------------

        var orders = app.MapGroup("/api/orders");

        // All three filters are optional query values; patientId narrows the search to one patient
        // when given.
        orders.MapGet("/", (string? q, Guid? patientId, int? take, OrderService service, CancellationToken ct) =>
                service.SearchAsync(q, patientId, take, ct))
            .RequirePermission("patients.read");

        orders.MapGet("/{id:guid}", (Guid id, OrderService service, CancellationToken ct) =>
                service.GetAsync(id, ct))
            .RequirePermission("patients.read");

        // The reply is whatever CreateAsync returns, sent as 200 JSON.
        orders.MapPost("/", async (CreateOrderRequest request, HttpContext http, OrderService service, CancellationToken ct) =>
                Results.Ok(await service.CreateAsync(http.CurrentUser().Id, request, ct)))
            .RequirePermission("orders.write");

        // Adds items to the order named by the route.
        orders.MapPost("/{id:guid}/items", async (Guid id, AddOrderItemsRequest request, HttpContext http,
                OrderService service, CancellationToken ct) =>
                Results.Ok(await service.AddItemsAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("orders.write");

        // The whole order is cancelled with a CancelRequest body. The item route below uses the
        // same body type but also names the item.
        orders.MapPost("/{id:guid}/cancel", async (Guid id, CancelRequest request, HttpContext http,
                OrderService service, CancellationToken ct) =>
                Results.Ok(await service.CancelAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("orders.write");

        // Both the order id and the item id come from the route, so the service can check that the
        // item belongs to that order.
        orders.MapPost("/{id:guid}/items/{itemId:guid}/cancel", async (Guid id, Guid itemId, CancelRequest request,
                HttpContext http, OrderService service, CancellationToken ct) =>
                Results.Ok(await service.CancelItemAsync(http.CurrentUser().Id, id, itemId, request, ct)))
            .RequirePermission("orders.write");

        // ----- Specimens ----------------------------------------------------

        var specimens = app.MapGroup("/api/specimens");

        // status is a free query string, read by the service rather than constrained here.
        specimens.MapGet("/", (string? q, string? status, int? take, SpecimenService service, CancellationToken ct) =>
                service.SearchAsync(q, status, take, ct))
            .RequirePermission("patients.read");

        // The literal segment "pending" takes precedence over the {id:guid} route, and the guid
        // constraint would not match it anyway, so there is no clash.
        specimens.MapGet("/pending", (int? take, SpecimenService service, CancellationToken ct) =>
                service.PendingAsync(take, ct))
            .RequirePermission("patients.read");

        specimens.MapGet("/collection/{orderId:guid}", (Guid orderId, SpecimenService service, CancellationToken ct) =>
                service.CollectionAsync(orderId, ct))
            .RequirePermission("patients.read");

        // Looks a specimen up by the number its barcode carries.
        specimens.MapGet("/by-number/{number}", (string number, SpecimenService service, CancellationToken ct) =>
                service.ByNumberAsync(number, ct))
            .RequirePermission("patients.read");

        // Only guid-shaped segments reach this route; by-number handles the barcode text.
        specimens.MapGet("/{id:guid}", (Guid id, SpecimenService service, CancellationToken ct) =>
                service.GetAsync(id, ct))
            .RequirePermission("patients.read");

        // Records one collected specimen from the request body.
        specimens.MapPost("/", async (CollectRequest request, HttpContext http, SpecimenService service, CancellationToken ct) =>
                Results.Ok(await service.CollectAsync(http.CurrentUser().Id, request, ct)))
            .RequirePermission("specimens.write");

        // Take every sample on the order in one go.
        specimens.MapPost("/take-all/{orderId:guid}", async (Guid orderId, HttpContext http,
                SpecimenService service, CancellationToken ct) =>
                Results.Ok(await service.TakeAllAsync(http.CurrentUser().Id, orderId, ct)))
            .RequirePermission("specimens.write");

        // Receive, reject, recollect and printed are each a POST on one specimen. Each passes the
        // caller's Id and answers with the service's result.
        specimens.MapPost("/{id:guid}/receive", async (Guid id, ReceiveRequest request, HttpContext http,
                SpecimenService service, CancellationToken ct) =>
                Results.Ok(await service.ReceiveAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("specimens.write");

        specimens.MapPost("/{id:guid}/reject", async (Guid id, RejectRequest request, HttpContext http,
                SpecimenService service, CancellationToken ct) =>
                Results.Ok(await service.RejectAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("specimens.write");

        specimens.MapPost("/{id:guid}/recollect", async (Guid id, RecollectRequest request, HttpContext http,
                SpecimenService service, CancellationToken ct) =>
                Results.Ok(await service.RecollectAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("specimens.write");

        // Has no body: the route itself records that the label was printed.
        specimens.MapPost("/{id:guid}/printed", async (Guid id, HttpContext http,
                SpecimenService service, CancellationToken ct) =>
                Results.Ok(await service.LabelPrintedAsync(http.CurrentUser().Id, id, ct)))
            .RequirePermission("specimens.write");

        // ----- Test authoring ------------------------------------------------

        var testSetup = app.MapGroup("/api/test-setup");

        // Read-only: any signed-in user.
        testSetup.MapGet("/", (TestSetupService service, CancellationToken ct) =>
                service.ListAsync(ct))
            .RequireAuthorization();

        // One test's setup. Read-only: any signed-in user.
        testSetup.MapGet("/tests/{testId:guid}", (Guid testId, TestSetupService service, CancellationToken ct) =>
                service.GetAsync(testId, ct))
            .RequireAuthorization();

        // A single version, reachable by id. Read-only.
        testSetup.MapGet("/versions/{id:guid}", (Guid id, TestSetupService service, CancellationToken ct) =>
                service.VersionAsync(id, ct))
            .RequireAuthorization();

        // Starts a draft version for a test; the editing and approval routes then work on the
        // version id, not the test id.
        testSetup.MapPost("/tests/{testId:guid}/draft", async (Guid testId, HttpContext http,
                TestSetupService service, CancellationToken ct) =>
                Results.Ok(await service.CreateDraftAsync(http.CurrentUser().Id, testId, ct)))
            .RequirePermission("tests.setup");

        // Saves changes into an existing version by its id.
        testSetup.MapPut("/versions/{id:guid}", async (Guid id, SaveDraftRequest request, HttpContext http,
                TestSetupService service, CancellationToken ct) =>
                Results.Ok(await service.SaveDraftAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("tests.setup");

        // The privileged act, behind the same tests.setup permission.
        testSetup.MapPost("/versions/{id:guid}/approve", async (Guid id, ApproveRequest request, HttpContext http,
                TestSetupService service, CancellationToken ct) =>
                Results.Ok(await service.ApproveAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("tests.setup");

        // Discard takes an ApproveRequest body, the same type as approve.
        testSetup.MapPost("/versions/{id:guid}/discard", async (Guid id, ApproveRequest request, HttpContext http,
                TestSetupService service, CancellationToken ct) =>
                Results.Ok(await service.DiscardDraftAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("tests.setup");

        // ----- Version and update check -------------------------------------
        var update = new UpdateFile(app.Configuration["Update:File"] ?? UpdateFile.DefaultPath,
            version);

        // Any signed-in user may read the update information.
        app.MapGet("/api/update", () => update.Info())
            .RequireAuthorization();

        // The installer itself, which the client machines update from; 404
        // when none is staged.
        app.MapGet("/api/update/setup", () => File.Exists(update.Path)
                ? Results.File(update.Path, "application/octet-stream", "ElraVanLab-Setup.exe",
                    enableRangeProcessing: true)
                : Results.NotFound())
            .RequireAuthorization();

        // ----- Interpretations (test setup) ---------------------------------
        // Reading is an everyday need; saving needs tests.setup, the same
        // gate as the rest of setup.

        var interpretations = app.MapGroup("/api/interpretations").RequireAuthorization();

        // all == true maps a missing flag to false; test is an optional filter. The caller is
        // passed so the service can shape the list for that user.
        interpretations.MapGet("/", (Guid? test, bool? all, HttpContext http,
                InterpretationService service, CancellationToken ct) =>
                service.ListAsync(http.CurrentUser(), test, all == true, ct));

        interpretations.MapPut("/", async (SaveInterpretationRequest request, HttpContext http,
                InterpretationService service, CancellationToken ct) =>
                Results.Ok(await service.SaveAsync(http.CurrentUser(), request, ct)))
            .RequirePermission("tests.setup");

        // ----- Results worklist and report -----------------------------------
        // The group only needs a signed-in user; each action is checked by the
        // service against the caller.

        var results = app.MapGroup("/api/results").RequireAuthorization();

        // All filters are optional query values and the caller goes with them, so the service can
        // scope the worklist to that user.
        results.MapGet("/worklist", (Guid? department, string? status, string? q, int? take,
                HttpContext http, ResultService service, CancellationToken ct) =>
                service.WorklistAsync(http.CurrentUser(), department, status, q, take, ct));

        results.MapGet("/items/{id:guid}", (Guid id, HttpContext http,
                ResultService service, CancellationToken ct)
            => service.ItemAsync(http.CurrentUser(), id, ct));

        // Each results action below passes the full user and the item id, and answers with the
        // service's result as 200.
        results.MapPut("/items/{id:guid}", async (Guid id, SaveResultRequest request, HttpContext http,
                ResultService service, CancellationToken ct) =>
                Results.Ok(await service.SaveAsync(http.CurrentUser(), id, request, ct)));

        results.MapPost("/items/{id:guid}/return", async (Guid id, ReturnResultRequest request,
                HttpContext http, ResultService service, CancellationToken ct) =>
                Results.Ok(await service.ReturnAsync(http.CurrentUser(), id, request, ct)));

        // Records that a critical value was reported, with the details in the request body.
        results.MapPost("/items/{id:guid}/critical-call", async (Guid id, CriticalCallRequest request,
                HttpContext http, ResultService service, CancellationToken ct) =>
                Results.Ok(await service.CriticalCallAsync(http.CurrentUser(), id, request, ct)));

        results.MapPost("/items/{id:guid}/release", async (Guid id, ReleaseRequest request,
                HttpContext http, ResultService service, CancellationToken ct) =>
                Results.Ok(await service.ReleaseAsync(http.CurrentUser(), id, request, ct)));

        // Amend is a separate route from save, so changing a result after release is its own
        // action.
        results.MapPost("/items/{id:guid}/amend", async (Guid id, AmendRequest request,
                HttpContext http, ResultService service, CancellationToken ct) =>
                Results.Ok(await service.AmendAsync(http.CurrentUser(), id, request, ct)));

        // ----- Reports ------------------------------------------------------
        // Draft and final are one document with two states, not two screens.

        var reports = app.MapGroup("/api/reports");

        // Every report route, including the template routes below, needs reports.print or
        // settings.manage; none relies on group-level authorization.
        reports.MapGet("/orders", (string? q, int? take, ReportService service, CancellationToken ct) =>
                service.OrdersAsync(q, take, ct))
            .RequirePermission("reports.print");

        // Returns the report data for one order, read without a user.
        reports.MapGet("/orders/{id:guid}", (Guid id, ReportService service, CancellationToken ct) =>
                service.OrderAsync(id, ct))
            .RequirePermission("reports.print");

        // The department scope is optional: not sending one means every
        // result on the order.
        reports.MapPost("/orders/{id:guid}/draft", async (Guid id, ReportScopeRequest request,
                HttpContext http, ReportService service, CancellationToken ct) =>
            {
                // The draft PDF is built for the caller and sent through the Pdf helper. A null
                // DepartmentId covers the whole order.
                return Pdf(http, await service.DraftAsync(http.CurrentUser(), id, request.DepartmentId, ct));
            })
            .RequirePermission("reports.print");

        // Issuing takes the same scope body as draft but answers with JSON rather than a PDF.
        reports.MapPost("/orders/{id:guid}/issue", async (Guid id, ReportScopeRequest request,
                HttpContext http, ReportService service, CancellationToken ct) =>
                Results.Ok(await service.IssueAsync(http.CurrentUser(), id, request.DepartmentId, ct)))
            .RequirePermission("reports.print");

        // The bytes that were issued.
        reports.MapGet("/versions/{id:guid}/pdf", async (Guid id, HttpContext http,
                ReportService service, CancellationToken ct) =>
            {
                // Fetches by report version id, not order id, and sends the bytes through the same
                // Pdf helper as the draft.
                return Pdf(http, await service.PdfAsync(http.CurrentUser(), id, ct));
            })
            .RequirePermission("reports.print");

        // Records how a report went out to the patient or the doctor.
        reports.MapPost("/versions/{id:guid}/output", async (Guid id, ReportOutputRequest request,
                HttpContext http, ReportService service, CancellationToken ct) =>
                Results.Ok(await service.OutputAsync(http.CurrentUser(), id, request, ct)))
            .RequirePermission("reports.print");

        // ----- Report design (DOCX templates) -------------------------------

        reports.MapGet("/templates", (ReportService service, CancellationToken ct) =>
                service.TemplatesAsync(ct))
            .RequirePermission("settings.manage");

        // Saves a template under settings.manage, the same permission as reading them.
        reports.MapPut("/templates", async (SaveReportTemplateRequest request, HttpContext http,
                ReportService service, CancellationToken ct) =>
                Results.Ok(await service.SaveTemplateAsync(http.CurrentUser().Id, request, ct)))
            .RequirePermission("settings.manage");

        // Preview the active template.
        reports.MapGet("/templates/sample", async (Guid? department, HttpContext http,
                ReportService service, CancellationToken ct) =>
            {
                // The department query value is optional, and only the caller's Id is passed, not
                // the whole user.
                return Pdf(http, await service.SampleAsync(http.CurrentUser().Id, department, ct));
            })
            .RequirePermission("settings.manage");

        // ----- Billing ------------------------------------------------------

        var finance = app.MapGroup("/api/finance");

        // Reading invoices is gated on the invoices flag.
        finance.MapGet("/invoices", (string? q, bool? owing, int? take, FinanceService service, CancellationToken ct) =>
                service.InvoicesAsync(q, owing == true, take, ct))
            .RequirePermission("invoices.write");

        finance.MapGet("/invoices/{id:guid}", (Guid id, FinanceService service, CancellationToken ct) =>
                service.GetAsync(id, ct))
            .RequirePermission("invoices.write");

        // Both the invoice id and the line id come from the route, so the service can check that
        // the line belongs to that invoice.
        finance.MapPut("/invoices/{id:guid}/lines/{lineId:guid}/price",
                async (Guid id, Guid lineId, SetLinePriceRequest request, HttpContext http,
                    FinanceService service, CancellationToken ct) =>
                    Results.Ok(await service.SetLinePriceAsync(http.CurrentUser().Id, id, lineId, request, ct)))
            .RequirePermission("invoices.write");

        // This only asks for a discount; deciding on it is a separate route that needs
        // discounts.approve.
        finance.MapPost("/invoices/{id:guid}/discounts", async (Guid id, AskDiscountRequest request,
                HttpContext http, FinanceService service, CancellationToken ct) =>
                Results.Ok(await service.AskDiscountAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("invoices.write");

        // Payments need payments.write rather than invoices.write, so being able to work on
        // invoices does not on its own allow taking money.
        finance.MapPost("/invoices/{id:guid}/payments", async (Guid id, PayRequest request, HttpContext http,
                FinanceService service, CancellationToken ct) =>
                Results.Ok(await service.PayAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("payments.write");

        // Asking for a refund needs refunds.write; deciding on it needs refunds.approve.
        finance.MapPost("/invoices/{id:guid}/refunds", async (Guid id, AskRefundRequest request, HttpContext http,
                FinanceService service, CancellationToken ct) =>
                Results.Ok(await service.AskRefundAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("refunds.write");

        // Reading a receipt is gated on payments.write, the same permission as taking the payment.
        finance.MapGet("/payments/{id:guid}/receipt", (Guid id, FinanceService service, CancellationToken ct) =>
                service.ReceiptAsync(id, ct))
            .RequirePermission("payments.write");

        // Marks a payment's receipt as printed.
        finance.MapPost("/payments/{id:guid}/printed", async (Guid id, HttpContext http,
                FinanceService service, CancellationToken ct) =>
                Results.Ok(await service.PrintedAsync(http.CurrentUser().Id, id, ct)))
            .RequirePermission("payments.write");

        // Approval is its own switch, so a till that may ask for discounts is
        // still not one that may give them.
        finance.MapGet("/discounts", (string? status, int? take, FinanceService service, CancellationToken ct) =>
                service.DiscountsAsync(status, take, ct))
            .RequirePermission("discounts.approve");

        // Approves or rejects a discount request under the approval permission alone.
        finance.MapPost("/discounts/{id:guid}/decide", async (Guid id, DecideRequest request,
                HttpContext http, FinanceService service, CancellationToken ct) =>
                Results.Ok(await service.DecideDiscountAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("discounts.approve");

        // Either refund switch may read the list.
        finance.MapGet("/refunds", (string? status, int? take, FinanceService service, CancellationToken ct) =>
                service.RefundsAsync(status, take, ct))
            .RequireAnyPermission(new[] { "refunds.write", "refunds.approve" });

        // Deciding on a refund needs refunds.approve alone.
        finance.MapPost("/refunds/{id:guid}/decide", async (Guid id, DecideRequest request, HttpContext http,
                FinanceService service, CancellationToken ct) =>
                Results.Ok(await service.DecideRefundAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("refunds.approve");

        // version is a uint with no route segment, so it binds from the query string. A negative or
        // non-numeric value fails binding with 400 before the service runs, while 0 reaches
        // PayRefundAsync.
        finance.MapPost("/refunds/{id:guid}/pay", async (Guid id, uint version, HttpContext http,
                FinanceService service, CancellationToken ct) =>
                Results.Ok(await service.PayRefundAsync(id, http.CurrentUser().Id, version, ct)))
            .RequirePermission("refunds.write");

        // ----- Cash session -------------------------------------------------
        // A person's cash, so reading and writing it share the one permission.

        finance.MapGet("/cash/current", (HttpContext http, FinanceService service, CancellationToken ct) =>
                service.CurrentCashAsync(http.CurrentUser().Id, ct))
            .RequirePermission("cash.manage");

        // Opening and closing act on the caller's session and share cash.manage with reading it.
        finance.MapPost("/cash/open", async (OpenCashRequest request, HttpContext http,
                FinanceService service, CancellationToken ct) =>
                Results.Ok(await service.OpenCashAsync(http.CurrentUser().Id, request, ct)))
            .RequirePermission("cash.manage");

        finance.MapPost("/cash/close", async (CloseCashRequest request, HttpContext http,
                FinanceService service, CancellationToken ct) =>
                Results.Ok(await service.CloseCashAsync(http.CurrentUser().Id, request, ct)))
            .RequirePermission("cash.manage");

        // Reading every session is a finance report, not cash.manage. from and to are optional,
        // and a value that does not parse as a date fails binding with 400.
        finance.MapGet("/cash/sessions", (DateOnly? from, DateOnly? to, FinanceService service, CancellationToken ct) =>
                service.SessionsAsync(from, to, ct))
            .RequirePermission("finance.reports");

        // ----- Expenditure --------------------------------------------------

        finance.MapGet("/expense-categories", (FinanceService service, CancellationToken ct) =>
                service.ExpenseCategoriesAsync(ct))
            .RequirePermission("expenses.write");

        // A null id creates a category, and the PUT below passes the route id to update one.
        finance.MapPost("/expense-categories", async (SaveExpenseCategoryRequest request, HttpContext http,
                FinanceService service, CancellationToken ct) =>
                Results.Ok(await service.SaveCategoryAsync(http.CurrentUser().Id, null, request, ct)))
            .RequirePermission("expenses.write");

        finance.MapPut("/expense-categories/{id:guid}", async (Guid id, SaveExpenseCategoryRequest request,
                HttpContext http, FinanceService service, CancellationToken ct) =>
                Results.Ok(await service.SaveCategoryAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("expenses.write");

        // Recording a spend needs writing; reading the ledger does not, since
        // a manager reviewing expenses should not also have to record one.
        finance.MapGet("/expenses", (DateOnly? from, DateOnly? to, FinanceService service, CancellationToken ct) =>
                service.ExpensesAsync(from, to, ct))
            .RequireAnyPermission(new[] { "expenses.write", "finance.reports" });

        // The argument order differs from the other finance writes: the request comes first, then
        // the user Id.
        finance.MapPost("/expenses", async (RecordExpenseRequest request, HttpContext http,
                FinanceService service, CancellationToken ct) =>
                Results.Ok(await service.RecordExpenseAsync(request, http.CurrentUser().Id, ct)))
            .RequirePermission("expenses.write");

        // ----- Finance reports ----------------------------------------------
        // One permission covers the lot.

        finance.MapGet("/reports/summary", (DateOnly? from, DateOnly? to, FinanceService service, CancellationToken ct) =>
                service.SummaryAsync(from, to, ct))
            .RequirePermission("finance.reports");

        // Takes no filters at all.
        finance.MapGet("/reports/outstanding", (FinanceService service, CancellationToken ct) =>
                service.OutstandingAsync(ct))
            .RequirePermission("finance.reports");

        // take is optional, and its limit, if any, is applied by the service.
        finance.MapGet("/journal", (DateOnly? from, DateOnly? to, int? take, FinanceService service, CancellationToken ct) =>
                service.JournalAsync(from, to, take, ct))
            .RequirePermission("finance.reports");

        // ----- Periods ------------------------------------------------------

        // Either permission reads the list.
        finance.MapGet("/periods", (FinanceService service, CancellationToken ct) =>
                service.PeriodLockListAsync(ct))
            .RequireAnyPermission(new[] { "finance.reports", "periods.close" });

        // Locks a period from the request body under periods.close.
        finance.MapPost("/periods/lock", async (LockPeriodRequest request, HttpContext http,
                FinanceService service, CancellationToken ct) =>
                Results.Ok(await service.LockPeriodAsync(http.CurrentUser().Id, request, ct)))
            .RequirePermission("periods.close");

        // ----- Inventory ----------------------------------------------------

        var inventory = app.MapGroup("/api/inventory");

        // Suppliers: running the store, or settling what it owes.
        inventory.MapGet("/suppliers", (InventoryService service, CancellationToken ct) =>
                service.SuppliersAsync(ct))
            .RequireAnyPermission(new[] { "inventory.manage", "suppliers.pay" });

        // A null id creates a supplier, and the PUT below passes the route id to update one.
        inventory.MapPost("/suppliers", async (SaveSupplierRequest request, HttpContext http,
                InventoryService service, CancellationToken ct) =>
                Results.Ok(await service.SaveSupplierAsync(http.CurrentUser().Id, null, request, ct)))
            .RequirePermission("inventory.manage");

        inventory.MapPut("/suppliers/{id:guid}", async (Guid id, SaveSupplierRequest request, HttpContext http,
                InventoryService service, CancellationToken ct) =>
                Results.Ok(await service.SaveSupplierAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("inventory.manage");

        // active == true means a missing flag lists every item; passing true keeps only active
        // ones.
        inventory.MapGet("/items", (bool? active, InventoryService service, CancellationToken ct) =>
                service.ItemsAsync(active == true, ct))
            .RequirePermission("inventory.manage");

        inventory.MapPost("/items", async (SaveInventoryItemRequest request, HttpContext http,
                InventoryService service, CancellationToken ct) =>
                Results.Ok(await service.SaveItemAsync(http.CurrentUser().Id, null, request, ct)))
            .RequirePermission("inventory.manage");

        inventory.MapPut("/items/{id:guid}", async (Guid id, SaveInventoryItemRequest request, HttpContext http,
                InventoryService service, CancellationToken ct) =>
                Results.Ok(await service.SaveItemAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("inventory.manage");

        // Where a dispensing will come from, shown before the operator commits.
        inventory.MapGet("/items/{id:guid}/fefo", (Guid id, decimal quantity,
                InventoryService service, CancellationToken ct) =>
                service.PlanAsync(id, quantity, ct))
            .RequirePermission("inventory.manage");

        // itemId narrows the lots; all == true defaults to false when absent.
        inventory.MapGet("/lots", (Guid? itemId, bool? all, InventoryService service, CancellationToken ct) =>
                service.LotsAsync(itemId, all == true, ct))
            .RequirePermission("inventory.manage");

        // Adjust and reject both act on one lot named by the route.
        inventory.MapPost("/lots/{id:guid}/adjust", async (Guid id, AdjustStockRequest request,
                HttpContext http, InventoryService service, CancellationToken ct) =>
                Results.Ok(await service.AdjustAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("inventory.manage");

        inventory.MapPost("/lots/{id:guid}/reject", async (Guid id, RejectLotRequest request,
                HttpContext http, InventoryService service, CancellationToken ct) =>
                Results.Ok(await service.RejectLotAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("inventory.manage");

        inventory.MapGet("/alerts", (InventoryService service, CancellationToken ct) =>
                service.AlertsAsync(ct))
            .RequirePermission("inventory.manage");

        inventory.MapGet("/movements", (Guid? itemId, DateOnly? from, DateOnly? to,
                InventoryService service, CancellationToken ct) =>
                service.MovementsAsync(itemId, from, to, ct))
            .RequirePermission("inventory.manage");

        // status is an optional free string read by the service.
        inventory.MapGet("/purchases", (string? status, InventoryService service, CancellationToken ct) =>
                service.PurchasesAsync(status, ct))
            .RequirePermission("inventory.manage");

        inventory.MapGet("/purchases/{id:guid}", (Guid id, InventoryService service, CancellationToken ct) =>
                service.PurchaseAsync(id, ct))
            .RequirePermission("inventory.manage");

        // Purchases are created, cancelled and received as separate POSTs, each on the purchase
        // named by the route.
        inventory.MapPost("/purchases", async (CreatePurchaseRequest request, HttpContext http,
                InventoryService service, CancellationToken ct) =>
                Results.Ok(await service.CreatePurchaseAsync(http.CurrentUser().Id, request, ct)))
            .RequirePermission("inventory.manage");

        inventory.MapPost("/purchases/{id:guid}/cancel", async (Guid id, CancelPurchaseRequest request,
                HttpContext http, InventoryService service, CancellationToken ct) =>
                Results.Ok(await service.CancelPurchaseAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("inventory.manage");

        inventory.MapPost("/purchases/{id:guid}/receive", async (Guid id, ReceiveGoodsRequest request,
                HttpContext http, InventoryService service, CancellationToken ct) =>
                Results.Ok(await service.ReceiveAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("inventory.manage");

        // Stock handed out of the store.
        inventory.MapGet("/issues", (DateOnly? from, DateOnly? to, InventoryService service, CancellationToken ct) =>
                service.IssuesAsync(from, to, ct))
            .RequirePermission("inventory.manage");

        // Records stock handed out, from the request body.
        inventory.MapPost("/issues", async (IssueStockRequest request, HttpContext http,
                InventoryService service, CancellationToken ct) =>
                Results.Ok(await service.IssueAsync(http.CurrentUser().Id, request, ct)))
            .RequirePermission("inventory.manage");

        // ----- Suppliers: what the lab owes them ---------------------------

        inventory.MapGet("/supplier-balances", (InventoryService service, CancellationToken ct) =>
                service.BalancesAsync(ct))
            .RequireAnyPermission(new[] { "inventory.manage", "suppliers.pay" });

        // Both supplier reads accept either permission; making a payment needs suppliers.pay
        // alone.
        inventory.MapGet("/supplier-payments", (DateOnly? from, DateOnly? to, InventoryService service, CancellationToken ct) =>
                service.PaymentsAsync(from, to, ct))
            .RequireAnyPermission(new[] { "inventory.manage", "suppliers.pay" });

        inventory.MapPost("/supplier-payments", async (PaySupplierRequest request, HttpContext http,
                InventoryService service, CancellationToken ct) =>
                Results.Ok(await service.PayAsync(http.CurrentUser().Id, request, ct)))
            .RequirePermission("suppliers.pay");

        // ----- Quality: Westgard and instruments ---------------------------
        // Doing a run, logging maintenance and marking the corrective action
        // are qc.run's; designing controls is qc.manage's, and the instrument
        // list is instruments.manage's.

        var quality = app.MapGroup("/api/quality");
        // One array is shared by every quality read route that uses it, so adding a permission
        // here widens all of them at once.
        var qcReaders = new[] { "qc.run", "qc.manage", "instruments.manage" };
        // A narrower set than qcReaders: instruments.manage alone cannot read raw instrument
        // messages.
        var qcMessageReaders = new[] { "qc.run", "qc.manage" };

        // The caller is passed so the service can see who is reading.
        quality.MapGet("/instruments", (HttpContext http, QualityService service, CancellationToken ct) =>
                service.InstrumentsAsync(http.CurrentUser(), ct))
            .RequireAnyPermission(qcReaders);

        // Creating and editing instruments need instruments.manage.
        quality.MapPost("/instruments", async (SaveInstrumentRequest request, HttpContext http,
                QualityService service, CancellationToken ct) =>
                Results.Ok(await service.SaveInstrumentAsync(http.CurrentUser().Id, null, request, ct)))
            .RequirePermission("instruments.manage");

        quality.MapPut("/instruments/{id:guid}", async (Guid id, SaveInstrumentRequest request, HttpContext http,
                QualityService service, CancellationToken ct) =>
                Results.Ok(await service.SaveInstrumentAsync(http.CurrentUser().Id, id, request, ct)))
            .RequirePermission("instruments.manage");

        quality.MapGet("/instruments/{id:guid}/log", (Guid id, HttpContext http,
                QualityService service, CancellationToken ct) =>
                service.LogAsync(http.CurrentUser(), id, ct))
            .RequireAnyPermission(qcReaders);

        // The log can be read with any permission in qcReaders but written only with qc.run, so
        // instruments.manage alone cannot add to it.
        quality.MapPost("/instruments/{id:guid}/log", async (Guid id, AddMaintenanceRequest request,
                HttpContext http, QualityService service, CancellationToken ct) =>
                Results.Ok(await service.AddLogAsync(http.CurrentUser(), id, request, ct)))
            .RequirePermission("qc.run");

        // Raw instrument packets.
        quality.MapGet("/messages", (Guid? instrumentId, string? status, HttpContext http,
                QualityService service, CancellationToken ct) =>
                service.MessagesAsync(http.CurrentUser(), instrumentId, status, ct))
            .RequireAnyPermission(qcMessageReaders);

        // Posting an instrument message needs qc.run, while reading them accepts either permission
        // in qcMessageReaders.
        quality.MapPost("/instruments/{id:guid}/messages", async (Guid id, ReceiveInstrumentMessageRequest request,
                HttpContext http, QualityService service, CancellationToken ct) =>
                Results.Ok(await service.ReceiveMessageAsync(http.CurrentUser(), id, request, ct)))
            .RequirePermission("qc.run");

        // testId is optional and all defaults to false; readable with any permission in qcReaders.
        quality.MapGet("/controls", (Guid? testId, bool? all, HttpContext http,
                QualityService service, CancellationToken ct) =>
                service.ControlsAsync(http.CurrentUser(), testId, all == true, ct))
            .RequireAnyPermission(qcReaders);

        // Designing a control needs qc.manage, even though any qcReaders permission can read
        // controls.
        quality.MapPost("/controls", async (SaveQcControlRequest request, HttpContext http,
                QualityService service, CancellationToken ct) =>
                Results.Ok(await service.SaveControlAsync(http.CurrentUser(), request, ct)))
            .RequirePermission("qc.manage");

        // Turns one control on or off from the request body.
        quality.MapPost("/controls/{id:guid}/active", async (Guid id, SetQcControlActiveRequest request,
                HttpContext http, QualityService service, CancellationToken ct) =>
                Results.Ok(await service.SetControlActiveAsync(http.CurrentUser(), id, request, ct)))
            .RequirePermission("qc.manage");

        // Optional dates and control filter; readable with any permission in qcReaders.
        quality.MapGet("/runs", (DateOnly? from, DateOnly? to, Guid? controlId, HttpContext http,
                QualityService service, CancellationToken ct) =>
                service.RunsAsync(http.CurrentUser(), from, to, controlId, ct))
            .RequireAnyPermission(qcReaders);

        // A QC result is an everyday need; the control setup is qc.manage's.
        quality.MapPost("/runs", async (AddQcRunRequest request, HttpContext http,
                QualityService service, CancellationToken ct) =>
                Results.Ok(await service.AddRunAsync(http.CurrentUser(), request, ct)))
            .RequirePermission("qc.run");

        // Runs are keyed by a long in the route, not a guid, so a non-numeric segment does not
        // match this route.
        quality.MapPost("/runs/{id:long}/action", async (long id, CorrectiveActionRequest request,
                HttpContext http, QualityService service, CancellationToken ct) =>
                Results.Ok(await service.ActionAsync(http.CurrentUser(), id, request, ct)))
            .RequirePermission("qc.run");

        // day is optional; what a null day means is decided by StatusAsync.
        quality.MapGet("/status", (DateOnly? day, HttpContext http,
                QualityService service, CancellationToken ct) =>
                service.StatusAsync(http.CurrentUser(), day, ct))
            .RequireAnyPermission(qcReaders);

        // ----- Dashboard ----------------------------------------------------

        app.MapGet("/api/dashboard", (HttpContext http, DashboardService service, CancellationToken ct) =>
                service.GetAsync(http.CurrentUser(), ct))
            .RequireAuthorization();

        // Which computers have connected, and the server certificate's
        // fingerprint so a computer can tell it is talking to the right one.
        app.MapGet("/api/network", async (NetworkOptions options, ServerCertificate certificate,
                DashboardService service, CancellationToken ct) =>
            {
                // Plain HTTP has no certificate, and a failure to read one
                // must not take the whole screen down.
                string? fingerprint = null;
                // The certificate is read only when HTTPS is on. Over plain HTTP the fingerprint
                // stays null, and so does its short form.
                if (options.Https)
                {
                    // A CryptographicException while reading the certificate leaves the
                    // fingerprint null, so the computer list is still returned. Other exception
                    // types are not caught.
                    try { fingerprint = certificate.Fingerprint; }
                    catch (System.Security.Cryptography.CryptographicException) { fingerprint = null; }
                }

                // Called whether or not a fingerprint was found.
                var computers = await service.ComputersAsync(ct);
                // The short form is computed only from a non-null fingerprint. Both forms are
                // therefore either present together or absent together.
                return new NetworkDto(
                    options.Https, options.HttpsPort, fingerprint,
                    fingerprint is null ? null : CertificateFingerprint.Short(fingerprint),
                    computers.ToArray());
            })
            .RequireAnyPermission(new[] { "settings.manage", "users.manage" });

        // ----- Backups ------------------------------------------------------

        var backups = app.MapGroup("/api/backup").RequirePermission("backup.manage");

        // The empty pattern maps the group root itself, so this answers GET /api/backup.
        backups.MapGet("", (BackupService service, CancellationToken ct) => service.StatusAsync(ct));

        backups.MapPost("/password", async (SetBackupPasswordRequest request, HttpContext http,
                BackupService service, CancellationToken ct) =>
            {
                // Sets the backup password and answers 204, so nothing about the password is
                // echoed back.
                await service.SetPasswordAsync(http.CurrentUser().Id, request, ct);
                return Results.NoContent();
            });

        backups.MapPut("/settings", async (SaveBackupSettingsRequest request, HttpContext http,
                BackupService service, CancellationToken ct) =>
            {
                await service.SaveSettingsAsync(http.CurrentUser().Id, request, ct);
                return Results.NoContent();
            });

        backups.MapPost("/run", async (HttpContext http, BackupService service, CancellationToken ct) =>
            {
                // The literal "manual" marks this run as started by hand. The result of the run is
                // returned as JSON.
                return Results.Ok(await service.RunAsync(http.CurrentUser().Id, "manual", ct));
            });

        // The backup is named by a long id in the route, and the caller's Id and the request body
        // go with it.
        backups.MapPost("/{id:long}/test-restore",
            async (long id, TestRestoreRequest request, HttpContext http, BackupService service, CancellationToken ct) =>
            {
                return Results.Ok(await service.TestRestoreAsync(http.CurrentUser().Id, id, request, ct));
            });

        app.MapGet("/api/audit", async (int? limit, LabDbContext db, CancellationToken ct) =>
        {
            // Clamped, because the audit table grows forever: an unbounded
            // request here is a cheap way to make the dashboard time out.
            var take = Math.Clamp(limit ?? 50, 1, 200);

            // Newest first, cut to take rows before the projection, so at most 200 rows are ever
            // read.
            var rows = await db.AuditEvents.AsNoTracking()
                .OrderByDescending(a => a.OccurredAt)
                .Take(take)
                .Select(a => new { a, Actor = db.Users.Where(u => u.Id == a.ActorUserId).Select(u => u.Username).FirstOrDefault() })
                .ToListAsync(ct);

            // The DTO is built in memory from the projected rows, with Actor in third place
            // between the timestamp and the action.
            return rows.Select(x => new AuditDto(
                x.a.Id, x.a.OccurredAt, x.Actor, x.a.Action, x.a.Entity, x.a.EntityId, x.a.Reason, x.a.Changes)).ToList();
        }).RequirePermission("audit.read");
    }
}
