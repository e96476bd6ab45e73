using System.Net.Http;
using System.Text.Json;
using Lab.Application.Patients;

namespace Lab.Desktop.Services;

/// <summary>
/// A request that failed. Code is a key the UI translates, so the desktop never shows a raw
/// exception message.
/// </summary>
public sealed class ApiException : Exception
{
    public const string Offline = "offline";

    /// <summary>
    /// The base message is the code itself, so Message is always a translatable key. Status and
    /// Body keep the server's raw reply.
    /// </summary>
    public ApiException(string code, int status, string? body = null)
        : base(code)
    {
        Code = code;
        Status = status;
        Body = body;
    }

    public string Code { get; }
    public int Status { get; }
    public string? Body { get; }
}

public sealed record PatientSaveOutcome(PatientDto Saved, PatientDto[] Candidates);

public sealed partial class LabApiClient
{
    /// One request with the client's rules: the body goes as JSON (content as it is), and a write
    /// that may wait is kept in the outbox when the server cannot be reached.
    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, object? body = null,
        bool raiseSessionEnded = true, TimeSpan? wait = null, bool keepOffline = true)
    {
        byte[]? bytes = null;
        string? type = null;
        if (body is HttpContent content)
        {
            bytes = await content.ReadAsByteArrayAsync();
            type = content.Headers.ContentType?.ToString();
        }
        else if (body is not null)
        {
            bytes = JsonSerializer.SerializeToUtf8Bytes(body, JsonSerializerOptions.Web);
            type = "application/json; charset=utf-8";
        }
        // A write that may wait carries its key from the first attempt, so a replay of one that
        // did land is not done twice.
        var mayWait = method != HttpMethod.Get && MayWait(path);
        var key = mayWait ? Guid.NewGuid().ToString("N") : null;
        try { return await SendRawAsync(method, path, bytes, type, key, raiseSessionEnded, wait); }
        catch (ApiException e) when (e.Code == ApiException.Offline && mayWait && keepOffline
            && Outbox is { } outbox && Owner is { } owner && token is not null)
        {
            outbox.Add(new OutboxItem
            {
                Server = server, Owner = owner, Method = method.Method, Path = path,
                Body = bytes, ContentType = type, Key = key!, SavedAt = DateTimeOffset.UtcNow,
            });
            throw new ApiException("kept_offline", 0);
        }
    }
}
