using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lab.Desktop.Services;

/// <summary>
/// Per-machine settings, stored locally.
///
/// Only what belongs to this computer lives here: which server it talks to, the language, the
/// theme and the paper sizes. No session token or password is persisted.
/// </summary>
public sealed class ClientSettings
{
    /// <summary>The machine's own server on this workstation.</summary>
    public const string DefaultServer = "http://localhost:5080";
    public const int HttpsPort = 5443;
    public const int LocalHttpPort = 5080;

    public string ServerUrl { get; set; } = DefaultServer;

    public string Language { get; set; } = "ku";

    public string Theme { get; set; } = "light";

    /// <summary>Label paper: a 50×25 mm roll by default.</summary>
    public string LabelPaper { get; set; } = "label50x25";

    /// <summary>Receipt paper: an 80 mm thermal roll.</summary>
    public string ReceiptPaper { get; set; } = "roll80";

    /// <summary>The last username remembered, so the next sign-in does not start from an empty box.</summary>
    public string? RememberedUsername { get; set; }

    /// <summary>Where the settings live: the per-user profile on a workstation.</summary>
    public static string DefaultFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TalroRo", "client.json");

    /// <summary>
    /// Not written to the file; Load sets it to the path it read from.
    /// </summary>
    [JsonIgnore]
    public string? File { get; set; }

    /// <summary>
    /// A machine-wide default, shared by every user of this computer. Only its server address is
    /// used, and only while the user has no settings file of their own.
    /// </summary>
    public static string MachineDefaultsFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ElraVanLab",
        "client-defaults.json");

    public static ClientSettings Load(string? file = null, string? machineDefaults = null)
    {
        file ??= DefaultFile;

        // The machine-wide default applies only while the user has no file of their own.
        try
        {
            // Short-circuit: the machine default path is resolved only when the user has no file
            // of their own. Only the server address is taken from it; everything else keeps its
            // defaults.
            if (!System.IO.File.Exists(file) && System.IO.File.Exists(machineDefaults ??= MachineDefaultsFile))
            {
                var defaults = JsonSerializer.Deserialize<ClientSettings>(System.IO.File.ReadAllText(machineDefaults));
                return new ClientSettings
                {
                    File = file,
                    ServerUrl = TryNormalizeServerUrl(defaults?.ServerUrl, out var normalized) ? normalized : DefaultServer,
                };
            }
        }
        catch (Exception error) when (error is JsonException or IOException or UnauthorizedAccessException)
        {
            // A damaged machine default falls through to the user's own profile.
        }

        // Only a parse error falls back to defaults here; read errors reach the caller.
        try
        {
            if (System.IO.File.Exists(file))
            {
                // A file that holds JSON null still yields default settings.
                var loaded = JsonSerializer.Deserialize<ClientSettings>(System.IO.File.ReadAllText(file)) ?? new ClientSettings();
                // The address is normalized on every load, so a hand-edited address that is
                // refused turns into DefaultServer.
                loaded.ServerUrl = TryNormalizeServerUrl(loaded.ServerUrl, out var normalized) ? normalized : DefaultServer;
                loaded.File = file;
                return loaded;
            }
        }
        catch (JsonException)
        {
            // A damaged file must never stop the client from starting.
        }

        return new ClientSettings { File = file };
    }

    public void Save(string? file = null)
    {
        file ??= File ?? DefaultFile;
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);

        // The temporary file is written first and then moved over the real one, so a write that
        // fails partway leaves the previous settings intact.
        var tmp = file + ".tmp";
        System.IO.File.WriteAllText(tmp, JsonSerializer.Serialize(this, Json));
        System.IO.File.Move(tmp, file, overwrite: true);
    }

    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

    /// <summary>
    /// The server certificate remembered for trust on first use.
    /// </summary>
    /// <remarks>
    /// Stored per server, so switching to another server makes the old pin unusable even if it
    /// was never cleared.
    /// </remarks>
    public string? PinnedServer { get; set; }
    /// <summary>
    /// PinFor compares the address ignoring case and returns null when no server was pinned.
    /// </summary>
    public string? PinnedCertificate { get; set; }

    /// <summary>The remembered certificate, but only for the address it was pinned to.</summary>
    public string? PinFor(string serverUrl) =>
        !string.Equals(PinnedServer, serverUrl, StringComparison.OrdinalIgnoreCase) ? null : PinnedCertificate;

    /// <summary>
    /// Normalizes what a user typed into the single accepted shape: an absolute URL with a
    /// scheme and a port; a missing port becomes 5080 (HTTP) or 5443 (HTTPS).
    /// </summary>
    /// <remarks>
    /// A bare address is accepted and taken as HTTPS, except a loopback address, which is this
    /// machine and uses plain HTTP. Plain HTTP to any other host is refused. Credentials, paths,
    /// queries and fragments are refused outright.
    /// </remarks>
    public static bool TryNormalizeServerUrl(string? text, out string url)
    {
        url = "";
        if (string.IsNullOrWhiteSpace(text))
            return false;

        var trimmed = text.Trim();
        var hadScheme = trimmed.Contains("://");
        if (!hadScheme)
            trimmed = "https://" + trimmed;

        if (!Uri.TryCreate(trimmed, UriKind.Absolute, out var uri))
            return false;

        if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            return false;

        if (string.IsNullOrEmpty(uri.Host) || uri.AbsolutePath != "/" || uri.Query != "" || uri.Fragment != "")
            return false;

        if (!string.IsNullOrEmpty(uri.UserInfo))
            return false;

        var loopback = uri.IsLoopback;
        // Uri.Port fills in 80 or 443 when no port was typed, so the typed authority is checked
        // instead. "[::1]" has no port here, "[::1]:5080" does.
        var portGiven = System.Text.RegularExpressions.Regex.IsMatch(
            trimmed[(trimmed.IndexOf("://", StringComparison.Ordinal) + 3)..].Split('/')[0], @":\d+$");

        var builder = new UriBuilder(uri);

        // A scheme-less loopback address is this machine and uses plain HTTP; anything else
        // scheme-less stays HTTPS. A missing port is 5080 over HTTP, 5443 over HTTPS. Plain HTTP
        // to a non-loopback host is refused.
        if (!hadScheme && loopback)
            builder.Scheme = Uri.UriSchemeHttp;

        // This comes after the scheme is chosen, so a loopback address gets the HTTP port.
        if (!portGiven)
            builder.Port = builder.Scheme == Uri.UriSchemeHttps ? HttpsPort : LocalHttpPort;

        if (builder.Scheme == Uri.UriSchemeHttp && !loopback)
            return false;

        url = builder.Uri.GetLeftPart(UriPartial.Authority);
        return true;
    }
}
