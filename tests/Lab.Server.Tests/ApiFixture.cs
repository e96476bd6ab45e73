using System.Net.Http.Headers;
using System.Net.Http.Json;
using Lab.Application.Security;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Npgsql;
using Xunit;

namespace Lab.Server.Tests;

/// <summary>
/// The server (Program) hosted in-process on a fresh database of its own, which it migrates at
/// start; dropped after the test class. The test host's connection has no remote address, which
/// the loopback-only first-run setup accepts as local.
/// </summary>
public sealed class ApiFixture : WebApplicationFactory<Program>, IAsyncLifetime
{
    public const string AdminPassword = "Correct-horse-2026";

    public string ConnectionString { get; } = new NpgsqlConnectionStringBuilder(DbFixture.BaseConnection)
        { Database = "lab_api_" + Guid.NewGuid().ToString("N") }.ConnectionString;

    public string BackupFolder { get; } = Directory.CreateTempSubdirectory("lab-backups-").FullName;

    /// <summary>pg_dump/pg_restore: Backup__PgBin where CI exports it, else Debian's.</summary>
    public static string PgBin =>
        Environment.GetEnvironmentVariable("Backup__PgBin") ?? "/usr/lib/postgresql/15/bin";

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // As installed: outside Development, minimal APIs answer bad input only through the server's own handler.
        builder.UseEnvironment("Production");
        builder.UseSetting("ConnectionStrings:Lab", ConnectionString);
        builder.UseSetting("Backup:Folder", BackupFolder);
        builder.UseSetting("Backup:PgBin", PgBin);
        builder.UseSetting("Backup:Schedule", "false");
        // Every test signs in; the per-minute login limit is for people.
        builder.UseSetting("Security:LoginPermitPerMinute", "1000");
        // Linux has no SMBIOS identifier for the licence to read.
        builder.UseSetting("License:MachineId", "test-machine");
    }

    public Task InitializeAsync() => Task.CompletedTask;

    async Task IAsyncLifetime.DisposeAsync()
    {
        await DisposeAsync();
        NpgsqlConnection.ClearAllPools();
        await using var c = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(DbFixture.BaseConnection) { Database = "postgres" }.ConnectionString);
        await c.OpenAsync();
        await using var cmd = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{new NpgsqlConnectionStringBuilder(ConnectionString).Database}\" WITH (FORCE)", c);
        await cmd.ExecuteNonQueryAsync();
        Directory.Delete(BackupFolder, true);
    }

    /// <summary>The first administrator ("owner", made once per database), signed in.</summary>
    public async Task<HttpClient> AdminAsync()
    {
        using var anonymous = CreateClient();
        await anonymous.PostAsJsonAsync("/api/setup/administrator",
            new SetupAdminRequest("owner", "Owner", AdminPassword));
        return await SignInAsync("owner", AdminPassword);
    }

    public async Task<HttpClient> SignInAsync(string username, string password)
    {
        var client = CreateClient();
        var response = await client.PostAsJsonAsync("/api/auth/login", new LoginRequest(username, password, "Desk1"));
        response.EnsureSuccessStatusCode();
        var login = (await response.Content.ReadFromJsonAsync<LoginResponse>())!;
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login.Token);
        return client;
    }

    /// <summary>A new user with these roles, made by the administrator; Password is the temporary one.</summary>
    public async Task<TemporaryPasswordDto> CreateUserAsync(string username, params string[] roles)
    {
        using var admin = await AdminAsync();
        var response = await admin.PostAsJsonAsync("/api/users", new CreateUserRequest(username, username, roles, []));
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<TemporaryPasswordDto>())!;
    }

    /// <summary>A new user with these roles, signed in after changing the temporary password.</summary>
    public async Task<HttpClient> UserAsync(string username, params string[] roles)
    {
        var made = await CreateUserAsync(username, roles);
        var client = await SignInAsync(username, made.TemporaryPassword);
        (await client.PostAsJsonAsync("/api/auth/change-password",
            new ChangePasswordRequest(made.TemporaryPassword, AdminPassword))).EnsureSuccessStatusCode();
        return client;
    }
}
