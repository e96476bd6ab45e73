using System.Diagnostics;
using System.Security.Cryptography;
using Lab.Application.Updates;

namespace Lab.Api.Updates;

/// <summary>
/// The installer that setup stages beside the server for the computers to update from.
/// </summary>
public sealed class UpdateFile(string path, string serverVersion)
{
    /// <summary>
    /// Where setup copies it: &lt;ProgramRoot&gt;\Updates\ElraVanLab-Setup.exe, the server itself
    /// running from &lt;ProgramRoot&gt;\Server.
    /// </summary>
    public static readonly string DefaultPath =
        System.IO.Path.GetFullPath(System.IO.Path.Combine(AppContext.BaseDirectory, "..", "Updates", "ElraVanLab-Setup.exe"));

    public string Path { get; } = path;

    /// <summary>
    /// Setup writes no version beside the installer: its own file version tells, and where it
    /// cannot be read it is the setup that installed this server, so the server's version.
    /// </summary>
    public UpdateInfoDto Info()
    {
        if (!File.Exists(Path)) return new(false, serverVersion, null);
        var version = ProgramVersion.Parse(FileVersionInfo.GetVersionInfo(Path).ProductVersion)?.ToString(3)
            ?? serverVersion;
        using var file = File.OpenRead(Path);
        return new(true, version, Convert.ToHexStringLower(SHA256.HashData(file)));
    }
}
