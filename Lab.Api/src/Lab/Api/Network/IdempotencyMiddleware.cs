/*
 * Makes a repeated POST, PUT, DELETE or other non-GET/HEAD/OPTIONS request with the same
 * Idempotency-Key return the stored first answer instead of running again, for requests with a
 * CurrentUser only. The key is reserved by inserting an IdempotentRequest row, and a failed insert
 * means it is already taken. The pipeline is run into a memory buffer; a 2xx answer is then saved
 * on the row, otherwise the reservation is deleted. A request whose reservation fails replays the
 * first row, or is refused with 409 while it is unfinished or 422 when user, method, path or body
 * differ.
 */
using Lab.Application;
using Lab.Domain;
using Lab.Infrastructure;
using Lab.Infrastructure.Security;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;

namespace Lab.Api.Network;

public sealed class IdempotencyMiddleware(RequestDelegate next)
{
    /// <summary>
    /// Shared by every request; MinValue makes the first request run a cleanup.
    /// </summary>
    private static DateTimeOffset lastCleanup = DateTimeOffset.MinValue;

    public const string Header = "Idempotency-Key";
    public const string ReplayHeader = "Idempotent-Replay";
    /// <summary>
    /// 4 MiB, i.e. 4,194,304 bytes.
    /// </summary>
    public const int MaxKept = 4 * 1024 * 1024;

    public async Task InvokeAsync(HttpContext context, IServiceScopeFactory scopes, IClock clock)
    {
        HttpRequest request = context.Request;
        if (HttpMethods.IsGet(request.Method) || HttpMethods.IsHead(request.Method) || HttpMethods.IsOptions(request.Method)
            || !request.Headers.TryGetValue(Header, out Microsoft.Extensions.Primitives.StringValues header)
            || context.Items[typeof(CurrentUser)] is not CurrentUser user)
        {
            await next(context);
            return;
        }

        string key = header.ToString().Trim();
        // Keys must be 16 to 80 ASCII letters, digits or '-': a 36-character GUID string passes,
        // "abc" gets 400.
        if (key.Length is < 16 or > 80 || !key.All(c => char.IsAsciiLetterOrDigit(c) || c == '-'))
        {
            await Refuse(context, StatusCodes.Status400BadRequest, "idempotency_key_invalid");
            return;
        }

        // Buffering lets the body be hashed and then rewound to 0 so the endpoint can read it
        // again.
        request.EnableBuffering();
        string hash = Convert.ToHexString(await SHA256.HashDataAsync(request.Body, context.RequestAborted));
        request.Body.Position = 0;
        string path = (request.Path + request.QueryString).ToString();
        if (path.Length > 500)
        {
            path = path[..500];
        }

        await using AsyncServiceScope scope = scopes.CreateAsyncScope();
        LabDbContext db = scope.ServiceProvider.GetRequiredService<LabDbContext>();
        DateTimeOffset now = clock.UtcNow;
        await Cleanup(db, now);

        IdempotentRequest row = new()
        {
            Key = key,
            UserId = user.Id,
            Method = request.Method,
            Path = path,
            BodyHash = hash,
            CreatedAt = now,
        };
        if (!await Reserve(db, row, now, context.RequestAborted))
        {
            // Looked up by key only; user and request shape are compared in Replay. Null means the
            // row vanished after the failed insert, reported as in progress.
            IdempotentRequest? first = await db.IdempotentRequests.AsNoTracking()
                .SingleOrDefaultAsync(r => r.Key == key, context.RequestAborted);
            if (first is null)
            {
                await Refuse(context, StatusCodes.Status409Conflict, "request_in_progress");
                return;
            }
            await Replay(context, first, row);
            return;
        }

        // The endpoint writes into the buffer so its whole answer is known before deciding whether
        // to store it; the real stream is put back on both paths.
        Stream original = context.Response.Body;
        await using MemoryStream buffer = new();
        context.Response.Body = buffer;
        try
        {
            await next(context);
        }
        catch
        {
            context.Response.Body = original;
            // On an exception the reservation is removed so the same key can be tried again, then
            // the exception goes on.
            await Forget(db, row);
            throw;
        }
        context.Response.Body = original;

        int status = context.Response.StatusCode;
        // Only 2xx answers up to MaxKept are stored; a 400, or a 200 of 5 MB, releases the key so
        // a retry runs again.
        if (status is >= 200 and < 300 && buffer.Length <= MaxKept)
        {
            row.Status = status;
            string? contentType = context.Response.ContentType;
            // A content type over 200 characters is not stored, so its replay sends none.
            row.ContentType = contentType is not null && contentType.Length <= 200 ? contentType : null;
            row.Response = buffer.ToArray();
            row.CompletedAt = clock.UtcNow;
            await db.SaveChangesAsync(CancellationToken.None);
        }
        else
        {
            await Forget(db, row);
        }

        // The buffered answer is copied to the client whether or not it was stored.
        buffer.Position = 0;
        await buffer.CopyToAsync(original, context.RequestAborted);
    }

    private static async Task<bool> Reserve(LabDbContext db, IdempotentRequest row, DateTimeOffset now, CancellationToken ct)
    {
        // An unfinished reservation older than IdempotentRequest.Abandoned is deleted first, so a
        // key whose first request never completed can be reserved again.
        DateTimeOffset stale = now - IdempotentRequest.Abandoned;
        await db.IdempotentRequests
            .Where(r => r.Key == row.Key && r.CompletedAt == null && r.CreatedAt < stale)
            .ExecuteDeleteAsync(ct);

        db.IdempotentRequests.Add(row);
        try
        {
            await db.SaveChangesAsync(ct);
            return true;
        }
        catch (DbUpdateException)
        {
            // Detaching the failed row keeps a later SaveChangesAsync on this context from trying
            // to insert it again.
            db.Entry(row).State = EntityState.Detached;
            return false;
        }
    }

    private static async Task Replay(HttpContext context, IdempotentRequest first, IdempotentRequest asked)
    {
        if (first.UserId != asked.UserId || first.Method != asked.Method
            || first.Path != asked.Path || first.BodyHash != asked.BodyHash)
        {
            await Refuse(context, StatusCodes.Status422UnprocessableEntity, "idempotency_key_reused");
            return;
        }
        if (first.CompletedAt is null || first.Status is null)
        {
            await Refuse(context, StatusCodes.Status409Conflict, "request_in_progress");
            return;
        }
        context.Response.StatusCode = first.Status.Value;
        context.Response.Headers[ReplayHeader] = "true";
        if (first.ContentType is not null)
        {
            context.Response.ContentType = first.ContentType;
        }
        byte[]? body = first.Response;
        // A null or empty stored body sends only the status and headers.
        if (body is { Length: > 0 })
        {
            await context.Response.Body.WriteAsync(body, context.RequestAborted);
        }
    }

    private static async Task Forget(LabDbContext db, IdempotentRequest row)
    {
        // Clearing the tracker drops the pending reservation; the bulk delete then removes only
        // this key's unfinished row, never a completed one.
        db.ChangeTracker.Clear();
        await db.IdempotentRequests
            .Where(r => r.Key == row.Key && r.CompletedAt == null)
            .ExecuteDeleteAsync(CancellationToken.None);
    }

    private static async Task Cleanup(LabDbContext db, DateTimeOffset now)
    {
        if (now - lastCleanup < TimeSpan.FromHours(1))
        {
            return;
        }
        lastCleanup = now;
        // Every row created more than KeepDays ago is deleted, finished or not.
        DateTimeOffset before = now.AddDays(-IdempotentRequest.KeepDays);
        await db.IdempotentRequests.Where(r => r.CreatedAt < before).ExecuteDeleteAsync(CancellationToken.None);
    }

    private static async Task Refuse(HttpContext context, int status, string code)
    {
        context.Response.StatusCode = status;
        // The body is JSON of the form {"code":"..."}.
        await context.Response.WriteAsJsonAsync(new { code });
    }
}
