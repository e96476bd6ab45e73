/*
 * Checks how ClientSettings normalises a typed server address and how LabApiClient with an Outbox
 * behaves while offline. The fake Server handler either throws as if unreachable or answers 204
 * and records each request's Idempotency-Key header. This lets the offline test show that a queued
 * write is stored on disk and sent once, with the same key, when the server returns.
 */
using System.Net;
using Lab.Desktop.Services;
using Xunit;

namespace Lab.Desktop.Tests;

public class DesktopServicesTests
{
    [Fact]
    public void Server_address_is_normalised_and_plain_http_stays_on_this_computer()
    {
        // A bare address becomes https on 5443 and localhost plain http on 5080; explicit http to
        // another machine and a URL with a path are refused.
        Assert.True(ClientSettings.TryNormalizeServerUrl("192.168.1.5", out var lan));
        Assert.Equal("https://192.168.1.5:5443", lan);
        Assert.True(ClientSettings.TryNormalizeServerUrl("localhost", out var local));
        Assert.Equal("http://localhost:5080", local);
        Assert.False(ClientSettings.TryNormalizeServerUrl("http://192.168.1.5", out _));
        Assert.False(ClientSettings.TryNormalizeServerUrl("https://lab/api", out _));
    }

    private sealed class Server : HttpMessageHandler
    {
        /// <summary>
        /// Toggled by the test; while false every request fails as if the server were unreachable.
        /// </summary>
        public bool Up;
        public List<string?> Keys { get; } = [];
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            if (!Up) throw new HttpRequestException("down");
            Keys.Add(request.Headers.TryGetValues("Idempotency-Key", out var k) ? k.Single() : null);
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NoContent));
        }
    }

    [Fact]
    public async Task A_write_made_offline_is_kept_on_disk_and_sent_once_with_its_key_when_the_server_is_back()
    {
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        var server = new Server();
        // A fresh temporary path, so the queue starts empty.
        var api = new LabApiClient("http://localhost:5080", server) { Outbox = new Outbox(file), Owner = Guid.NewGuid() };
        api.UseToken("token");

        var kept = await Assert.ThrowsAsync<ApiException>(() => api.SetActiveAsync(Guid.NewGuid(), false));
        Assert.Equal("kept_offline", kept.Code);
        // Backup calls may not wait: the failure is said and nothing is kept.
        var refused = await Assert.ThrowsAsync<ApiException>(() => api.SaveBackupSettingsAsync(null!));
        Assert.Equal("offline", refused.Code);
        // A second Outbox reads the same file, showing the write was persisted and not only held
        // in memory.
        var item = Assert.Single(new Outbox(file).All);
        Assert.Equal("POST", item.Method);

        server.Up = true;
        // One item is sent; its key matches the stored one, and the outbox is empty afterwards.
        Assert.Equal(1, await api.SendSavedAsync());
        Assert.Equal(item.Key, Assert.Single(server.Keys));
        Assert.Empty(api.Outbox.All);
        File.Delete(file);
    }
}
