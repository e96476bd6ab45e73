/*
 * Tests the setup planning helpers: parsing a typed server address, checking an install folder
 * against its manifest, classifying an existing database folder, choosing a free port, and writing
 * server settings JSON that the server's own option classes bind. Apart from the manifest test,
 * which builds and deletes a temporary folder, each case calls a static SetupPlan method with
 * fixed inputs.
 */
using System.Text;
using Lab.Api.Network;
using Lab.Infrastructure.Backup;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Lab.Setup.Tests;

public class SetupPlanTests
{
    /// <summary>
    /// A bare host gets https and port 5443; surrounding spaces and a trailing slash are dropped;
    /// plain http, a path, a query, user info or an empty string give null.
    /// </summary>
    [Theory]
    [InlineData("lab-pc", "https://lab-pc:5443")]
    [InlineData(" https://lab-pc:6000/ ", "https://lab-pc:6000")]
    [InlineData("http://lab-pc", null)]
    [InlineData("lab-pc/path", null)]
    [InlineData("lab-pc?x=1", null)]
    [InlineData("user@lab-pc", null)]
    [InlineData("", null)]
    public void ServerAddressTakesOnlyAPlainHttpsHost(string typed, string? expected)
        => Assert.Equal(expected, SetupPlan.ServerAddress(typed));

    [Fact]
    public void VerifyFindsChangedMissingAndExtraFiles()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(root, "Server"));
        File.WriteAllText(Path.Combine(root, "Setup.exe"), "setup");
        File.WriteAllText(Path.Combine(root, "Server", "Lab.Api.exe"), "server");
        // The manifest is computed before it is written into root, yet the first Verify reports
        // nothing, so the manifest file itself is not reported as extra.
        File.WriteAllText(Path.Combine(root, SetupPlan.ManifestName), SetupPlan.Manifest(root));
        Assert.Empty(SetupPlan.Verify(root));

        File.WriteAllText(Path.Combine(root, "Setup.exe"), "changed");
        File.Delete(Path.Combine(root, "Server", "Lab.Api.exe"));
        File.WriteAllText(Path.Combine(root, "extra.txt"), "");
        // The changed, deleted and added files are each reported once by relative path with
        // forward slashes; the ordinal sort makes the check independent of Verify's order.
        Assert.Equal(["Server/Lab.Api.exe", "Setup.exe", "extra.txt"], SetupPlan.Verify(root).Order(StringComparer.Ordinal));
        Directory.Delete(root, true);
    }

    /// <summary>
    /// No entries gives Empty; unfinished gives Unfinished even when all else holds; Laboratory
    /// needs entries, pgVersion and secret without unfinished; any other mix is Unknown.
    /// </summary>
    [Theory]
    [InlineData(false, false, false, false, DatabaseFolderState.Empty)]
    [InlineData(true, true, true, true, DatabaseFolderState.Unfinished)]
    [InlineData(true, true, false, true, DatabaseFolderState.Laboratory)]
    [InlineData(true, true, false, false, DatabaseFolderState.Unknown)]
    [InlineData(true, false, false, true, DatabaseFolderState.Unknown)]
    public void DatabaseFolderIsKeptOnlyWhenItIsTheLaboratorys(bool entries, bool pgVersion, bool unfinished, bool secret,
        DatabaseFolderState expected)
        => Assert.Equal(expected, SetupPlan.DatabaseFolder(entries, pgVersion, unfinished, secret));

    /// <summary>
    /// Starting at 5443: 5443 is our own port (third argument) and 5444 is in use, so 5445 is
    /// returned.
    /// </summary>
    [Fact]
    public void FreePortSkipsOurOwnAndPortsInUse()
        => Assert.Equal(5445, SetupPlan.FreePort(5443, port => port == 5444, 5443));

    [Fact]
    public void ServerSettingsBindToTheServersOwnOptions()
    {
        // The settings use port 5433 for the connection string, 5444 for https and 5081 for local
        // http, as the assertions below read back.
        var json = SetupPlan.ServerSettings(5433, "ab12", @"C:\pgsql\bin", @"C:\ProgramData\ElraVanLab\Backups", 5444, 5081);
        var configuration = new ConfigurationBuilder().AddJsonStream(new MemoryStream(Encoding.UTF8.GetBytes(json))).Build();
        var network = configuration.GetSection("Network").Get<NetworkOptions>()!;
        var backup = new BackupOptions();
        configuration.GetSection("Backup").Bind(backup);

        Assert.Equal((true, 5444, 5081), (network.Https, network.HttpsPort, network.LocalHttpPort));
        Assert.Equal((@"C:\pgsql\bin", @"C:\ProgramData\ElraVanLab\Backups"), (backup.PgBin, backup.Folder));
        Assert.Equal("Host=localhost;Port=5433;Database=showday_lab;Username=showday_app;Password=ab12",
            configuration.GetConnectionString("Lab"));
        // PortsOf reads the https and local http ports back from the same JSON.
        Assert.Equal((5444, 5081), SetupPlan.PortsOf(json));
    }
}
