using System.Net;
using System.Net.Http.Json;
using Xunit;

namespace Lab.Server.Tests;

/// <summary>What the job tests ask of an answer: a success and its body, or a refusal with its status and code.</summary>
internal static class Http
{
    public static async Task<T> Ok<T>(Task<HttpResponseMessage> call)
    {
        var r = await call;
        Assert.True(r.IsSuccessStatusCode, $"{(int)r.StatusCode} {await r.Content.ReadAsStringAsync()}");
        return (await r.Content.ReadFromJsonAsync<T>())!;
    }

    public static async Task Refused(HttpStatusCode status, string code, Task<HttpResponseMessage> call)
    {
        var r = await call;
        var body = await r.Content.ReadAsStringAsync();
        Assert.True(r.StatusCode == status && body.Contains($"\"code\":\"{code}\""), $"{(int)r.StatusCode} {body}");
    }
}
