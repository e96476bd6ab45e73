/*
 * Helpers that the Setup steps call to decide and build things. They make random secrets, pick a
 * folder state or a free port, and write the SQL, JSON, postgresql.conf lines and task XML that
 * Setup saves. They also read sc query output and settings text, and keep a SHA-256 list of the
 * payload that Manifest writes and Verify checks. Most methods take plain strings or flags and
 * return text or a decision, so the file and process work stays with the caller. NewSecret makes
 * the hex passwords that the SQL, connection string and settings builders expect, and Manifest and
 * Verify share one line format, so neither can change without the other.
 */
namespace Lab.Setup;

using System.Security.Cryptography;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Runtime.CompilerServices;

public static class SetupPlan
{
    public const string OneFileVariable = "SHOWDAYLAB_ONEFILE";

    /// <summary>
    /// Name of the hash list at the payload root. Manifest leaves it out of the list and Verify
    /// leaves it out of the extra-file check, since the list cannot hold its own hash.
    /// </summary>
    public const string ManifestName = "payload.sha256";

    public static string NewSecret()
    {
        // 32 random bytes become 64 lower-case hex characters. That passes the hex-only check in
        // DatabaseUserSql and ResetDatabaseUserSql and needs no escaping in a connection string or
        // in JSON.
        return Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
    }

    /// <summary>Was the folder just unpacked by this single-file Setup? Only that mode
    /// can clean it up, so a shared path such as %TEMP%\ShowDayLab\install is never deleted.</summary>
    public static bool IsThrowawayUnpack(string source, string oneFile, string windowsTemp)
    {
        // With no single-file value the folder is never treated as throwaway, whatever its path
        // is.
        if (string.IsNullOrEmpty(oneFile))
        {
            return false;
        }
        // Both paths are made full and lose their trailing backslashes, and temp then gets exactly
        // one back, so C:\Windows\Temp and C:\Windows\Temp\ compare the same.
        var temp = Path.GetFullPath(windowsTemp).TrimEnd('\\') + "\\";
        var folder = Path.GetFullPath(source).TrimEnd('\\');
        // The folder must sit directly in temp and start with the fixed prefix: a folder named
        // with the prefix right under temp gives true, while a subfolder of it, or a folder
        // outside temp, gives false.
        return folder.StartsWith(temp + "ShowDayLab-Setup-", StringComparison.OrdinalIgnoreCase)
               && !folder[temp.Length..].Contains('\\');
    }

    /// <summary>Normally the folder the file is in.</summary>
    public static string WorkingFolderFor(string file, string systemFolder)
    {
        // A relative name has no folder to use, and a rooted one such as C:\ gets null from
        // GetDirectoryName, so both fall back to systemFolder.
        var folder = Path.IsPathRooted(file) ? Path.GetDirectoryName(file) : null;
        return string.IsNullOrEmpty(folder) ? systemFolder : folder;
    }

    /// <summary>What an existing database folder has to say for itself.</summary>
    public static DatabaseFolderState DatabaseFolder(
        bool hasEntries, bool hasPgVersion, bool unfinishedMark, bool hasAdminSecret)
    {
        if (!hasEntries)
        {
            return DatabaseFolderState.Empty;
        }

        // An unfinished mark wins over every other sign, so a half-made database is never reported
        // as Laboratory.
        if (unfinishedMark)
        {
            return DatabaseFolderState.Unfinished;
        }

        // Both the version file and the admin secret are needed. Either one alone counts as
        // Unknown.
        return hasPgVersion && hasAdminSecret
            ? DatabaseFolderState.Laboratory
            : DatabaseFolderState.Unknown;
    }

    /// <summary>The first port from start, not taken by our own services and not in use by another program.</summary>
    public static int FreePort(int start, Func<int, bool> inUse, params int[] taken)
    {
        // At most 200 ports are tried, and never past 65535. For example, with start 5443, taken
        // {5443} and 5444 free, the result is 5444.
        for (var port = start; port < start + 200 && port <= IPEndPoint.MaxPort; port++)
        {
            if (!taken.Contains(port) && !inUse(port))
            {
                return port;
            }
        }

        // Reaching this line means every port in the window was either taken or in use.
        throw new InvalidOperationException($"No free port found from {start}.");
    }

    public static bool PortInUse(int port)
    {
        // Only active TCP listeners on this computer count. A port held only by an outgoing
        // connection or by UDP does not.
        return IPGlobalProperties.GetIPGlobalProperties()
            .GetActiveTcpListeners()
            .Any(e => e.Port == port);
    }

    /// <summary>The SQL that creates the database role.</summary>
    public static string DatabaseUserSql(string password)
    {
        // Only hex digits are allowed, so the password can sit inside single quotes in the SQL
        // with no quote to escape. An empty password is refused as well.
        if (password.Length == 0 || !password.All(Uri.IsHexDigit))
        {
            throw new ArgumentException("Setup makes hex passwords only.", nameof(password));
        }

        // Setting log_min_error_statement to panic keeps PostgreSQL from writing a failing
        // statement, and with it the password, to its log if CREATE ROLE errors.
        return "SET log_min_error_statement = panic;\n" +
               $"CREATE ROLE {SetupNames.DatabaseUser} LOGIN CREATEDB PASSWORD '{password}';\n";
    }

    /// <summary>Gives the database role of a kept database a new password.</summary>
    public static string ResetDatabaseUserSql(string password)
    {
        if (password.Length == 0 || !password.All(Uri.IsHexDigit))
        {
            throw new ArgumentException("Setup makes hex passwords only.", nameof(password));
        }

        // ALTER is used rather than CREATE because the role already exists in a kept database, and
        // LOGIN is granted again along with the new password.
        return "SET log_min_error_statement = panic;\n" +
               $"ALTER ROLE {SetupNames.DatabaseUser} LOGIN PASSWORD '{password}';\n";
    }

    /// <summary>The port in the database's settings file, not the one Setup aimed at.</summary>
    public static int? PortFromPostgresSettings(string text)
    {
        // Every matching line overwrites port, so the last one in the file is returned, just as
        // PostgreSQL uses the last setting of a name. The result is null when no line matches.
        int? port = null;
        foreach (var line in text.Split('\n'))
        {
            // A commented line such as #port = 5432 does not match. "port = 5433  # note" gives
            // 5433, and a trailing \r from Windows line endings is taken up by \s*.
            var match = Regex.Match(line, @"^\s*port\s*=\s*(\d{2,5})\s*(#.*)?$");
            if (match.Success && int.TryParse(match.Groups[1].Value, out var p) && p > 0 && p <= IPEndPoint.MaxPort)
            {
                port = p;
            }
        }

        return port;
    }

    public static string Hide(string text, params string[] secrets)
    {
        // Empty secrets are skipped because string.Replace throws on an empty old value. Every
        // other secret becomes six stars, in the order given.
        return secrets
            .Where(s => s.Length > 0)
            .Aggregate(text, (t, s) => t.Replace(s, "******", StringComparison.Ordinal));
    }

    /// <summary>Whether what is installed is newer than this. An unreadable number counts as not newer.</summary>
    public static bool IsOlderThanInstalled(Version mine, string installed)
    {
        // Installed text that does not parse gives false, the same as an equal or older version.
        return Version.TryParse(installed, out var old) && Normal(old) > Normal(mine);
    }

    private static Version Normal(Version v)
    {
        return new Version(v.Major, v.Minor, Math.Max(v.Build, 0));
    }

    /// <summary>The state word from the STATE line of sc query, or "".</summary>
    public static string ServiceState(string scQuery)
    {
        // Only the first line starting with STATE is used.
        foreach (var line in scQuery.Split('\n'))
        {
            var trimmed = line.Trim();
            if (!trimmed.StartsWith("STATE", StringComparison.Ordinal))
            {
                continue;
            }

            var parts = trimmed.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A line such as "STATE : 4 RUNNING" splits into STATE, :, 4 and RUNNING, so the
            // fourth part is the state word. A shorter STATE line gives "".
            return parts.Length < 4 ? "" : parts[3];
        }

        return "";
    }

    /// <summary>Whether these two files hold the same bytes. They are opened with full sharing,
    /// so that files in use can still be read.</summary>
    public static bool SameFile(string a, string b)
    {
        var fileA = new FileInfo(a);
        var fileB = new FileInfo(b);
        // Missing files or different lengths are never the same. Equal lengths also keep the reads
        // below in step, so each right-hand read meets exactly the count the left one got.
        if (!fileA.Exists || !fileB.Exists || fileA.Length != fileB.Length)
        {
            return false;
        }

        try
        {
            using var left = new FileStream(a, FileMode.Open, FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete);
            using var right = new FileStream(b, FileMode.Open, FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete);
            var bufferLeft = new byte[81920];
            var bufferRight = new byte[81920];
            while (true)
            {
                // The left file fills the whole buffer except at its end. The right file is asked
                // for that same count, and a shorter read means the files differ.
                var count = left.ReadAtLeast(bufferLeft, bufferLeft.Length, throwOnEndOfStream: false);
                if (right.ReadAtLeast(bufferRight, count, throwOnEndOfStream: false) != count)
                {
                    return false;
                }

                // Zero bytes from both sides means both files ended together and every block was
                // equal.
                if (count == 0)
                {
                    return true;
                }

                if (!bufferLeft.AsSpan(0, count).SequenceEqual(bufferRight.AsSpan(0, count)))
                {
                    return false;
                }
            }
        }
        catch (IOException)
        {
            return false;         // Could not be read, so it is not said to be unchanged.
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
    }

    public static string ConnectionString(int port, string password)
    {
        // Host is always localhost, which matches listen_addresses in PostgresSettings. The
        // password is inserted as is, which works for the hex form that NewSecret makes.
        return $"Host=localhost;Port={port};Database={SetupNames.Database};Username={SetupNames.DatabaseUser};Password={password}";
    }

    /// <summary>The server's settings file: its database connection, network ports, backup tools and the backup folder setup prepares.</summary>
    public static string ServerSettings(int databasePort, string password, string pgBin, string backups, int httpsPort, int httpPort)
    {
        // PortsOf reads the Network keys back from this layout, so a key renamed here must be
        // renamed there too.
        var root = new JsonObject
        {
            ["ConnectionStrings"] = new JsonObject { ["Lab"] = ConnectionString(databasePort, password) },
            ["Network"] = new JsonObject
            {
                ["Https"] = true,
                ["HttpsPort"] = httpsPort,
                ["LocalHttpPort"] = httpPort,
            },
            ["Backup"] = new JsonObject { ["PgBin"] = pgBin, ["Folder"] = backups },
        };

        return root.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
    }

    /// <summary>The ports the server's own settings file asks for now, or the usual ones.</summary>
    public static (int https, int plain) PortsOf(string settingsJson)
    {
        // A missing Network section or key falls back to 5443 for HTTPS and 5080 for local HTTP.
        // Text that is not JSON makes JsonNode.Parse throw.
        var network = JsonNode.Parse(settingsJson)?["Network"];
        return (
            network?["HttpsPort"]?.GetValue<int>() ?? 5443,
            network?["LocalHttpPort"]?.GetValue<int>() ?? 5080);
    }

    /// <summary>The client's defaults as JSON; ServerUrl is its only key.</summary>
    public static string ClientDefaults(string serverUrl)
    {
        var root = new JsonObject
        {
            ["ServerUrl"] = serverUrl,
        };
        return root.ToJsonString();
    }

    /// <summary>What the head computer's address box will accept. A bare host means the usual port;
    /// anything with a path, query or user part is no good.</summary>
    public static string? ServerAddress(string text)
    {
        // Null input is treated as empty, and empty text gives null.
        var address = (text ?? "").Trim();
        if (address.Length == 0)
        {
            return null;
        }

        if (!address.Contains("://"))
        {
            address = "https://" + address;
        }

        if (!Uri.TryCreate(address, UriKind.Absolute, out var uri)
            || uri.Scheme != Uri.UriSchemeHttps
            || string.IsNullOrEmpty(uri.Host)
            || uri.AbsolutePath != "/"
            || !string.IsNullOrEmpty(uri.Query)
            || !string.IsNullOrEmpty(uri.UserInfo))
        {
            return null;
        }

        // A port is kept only when one was typed; otherwise the usual one.
        var typed = address[(address.IndexOf("://", StringComparison.Ordinal) + 3)..].Split('/')[0];
        var port = Regex.IsMatch(typed, @":\d+$") ? uri.Port : 5443;
        return $"https://{uri.Host}:{port}";
    }

    /// <summary>The lines added to postgresql.conf: the given port, local connections only.</summary>
    public static string PostgresSettings(int port)
    {
        // The text starts with a newline so it begins on its own line when appended. Because the
        // last port line wins, this port overrides any earlier one, and PortFromPostgresSettings
        // reads it back the same way.
        return $"\n# ShowDay Lab Pro: only the server program on this computer talks to the database.\n" +
               $"listen_addresses = 'localhost'\nport = {port}";
    }

    public static string ServerTaskXml(string exe, string workingDirectory)
    {
        // The task uses the Task Scheduler 1.2 schema. It starts exe at boot under the service
        // account SID with least privilege, ignores a second start while one is running, has no
        // time limit (PT0S), and after a failure restarts every minute up to 999 times.
        XNamespace ns = "http://schemas.microsoft.com/windows/2004/02/mit/task";
        var doc = new XDocument(
            new XElement(ns + "Task", new XAttribute("version", "1.2"),
                new XElement(ns + "RegistrationInfo",
                    new XElement(ns + "Author", "ShowDay Lab Pro Setup"),
                    new XElement(ns + "Description", "Starts the ShowDay Lab Pro server when Windows starts.")),
                new XElement(ns + "Triggers", new XElement(ns + "BootTrigger", new XElement(ns + "Enabled", "true"))),
                new XElement(ns + "Principals", new XElement(ns + "Principal", new XAttribute("id", "Server"),
                    new XElement(ns + "UserId", SetupNames.ServiceAccountSid), new XElement(ns + "RunLevel", "LeastPrivilege"))),
                new XElement(ns + "Settings",
                    new XElement(ns + "MultipleInstancesPolicy", "IgnoreNew"),
                    new XElement(ns + "DisallowStartIfOnBatteries", "false"),
                    new XElement(ns + "StopIfGoingOnBatteries", "false"),
                    new XElement(ns + "AllowHardTerminate", "true"),
                    new XElement(ns + "StartWhenAvailable", "true"),
                    new XElement(ns + "RunOnlyIfNetworkAvailable", "false"),
                    new XElement(ns + "IdleSettings", new XElement(ns + "StopOnIdleEnd", "false"), new XElement(ns + "RestartOnIdle", "false")),
                    new XElement(ns + "AllowStartOnDemand", "true"),
                    new XElement(ns + "Enabled", "true"),
                    new XElement(ns + "Hidden", "false"),
                    new XElement(ns + "RunOnlyIfIdle", "false"),
                    new XElement(ns + "WakeToRun", "false"),
                    new XElement(ns + "ExecutionTimeLimit", "PT0S"),
                    new XElement(ns + "Priority", "5"),
                    new XElement(ns + "RestartOnFailure", new XElement(ns + "Interval", "PT1M"), new XElement(ns + "Count", "999"))),
                new XElement(ns + "Actions", new XAttribute("Context", "Server"),
                    new XElement(ns + "Exec", new XElement(ns + "Command", exe), new XElement(ns + "WorkingDirectory", workingDirectory)))));
        // Root.ToString leaves out the XML declaration, so it is added by hand. The declaration
        // names UTF-16, so the text must be saved in that encoding for the two to agree.
        return "<?xml version=\"1.0\" encoding=\"UTF-16\"?>\r\n" + doc.Root!.ToString();
    }

    public static string Manifest(string root)
    {
        // Ordinal sorting makes the list come out the same on every run for the same files.
        var files = Directory.GetFiles(root, "*", SearchOption.AllDirectories)
            .Order(StringComparer.Ordinal);

        var text = new System.Text.StringBuilder();
        foreach (var path in files)
        {
            // Forward slashes keep the names in sha256sum form, and Verify turns them back into
            // local separators.
            var relative = Path.GetRelativePath(root, path).Replace('\\', '/');
            if (relative == ManifestName)
            {
                continue;
            }

            // " *" is the binary-mode form that sha256sum writes.
            text.Append(Hash(path)).Append(" *").Append(relative).Append('\n');
        }

        return text.ToString();
    }

    /// <summary>Every file in the folder against the list in payload.sha256: what is changed or missing,
    /// and what is not on the list. Empty means everything matches.</summary>
    public static List<string> Verify(string root)
    {
        var bad = new List<string>();
        var manifest = Path.Combine(root, ManifestName);
        if (!File.Exists(manifest))
        {
            // With no list at all, the only entry returned is the list's own name, and no file is
            // checked.
            return [ManifestName];
        }

        // Names compare without regard to case, as Windows paths do, both in the lookup below and
        // for duplicates.
        var known = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var line in File.ReadAllLines(manifest))
        {
            var separator = line.IndexOf(" *", StringComparison.Ordinal);
            // A well-formed line has 64 hex characters and then " *". Any other line is reported
            // under the list's name, once per bad line, and the file it names is not made known.
            if (separator != 64)
            {
                bad.Add(ManifestName);
                continue;
            }

            var name = line[(separator + 2)..];
            known.Add(name);
            var path = Path.Combine(root, name.Replace('/', Path.DirectorySeparatorChar));
            // A listed file that is gone, or whose hash differs apart from letter case, is
            // reported by its listed name.
            if (!File.Exists(path) || !string.Equals(Hash(path), line[..64], StringComparison.OrdinalIgnoreCase))
            {
                bad.Add(name);
            }
        }

        // Files on disk that the list does not name count too.
        foreach (var path in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
        {
            var relative = Path.GetRelativePath(root, path).Replace('\\', '/');
            // The list itself is never reported as an extra file.
            if (relative != ManifestName && !known.Contains(relative))
            {
                bad.Add(relative);
            }
        }

        return bad;
    }

    /// <summary>The file's SHA-256 in the same lower-case form sha256sum writes</summary>
    static string Hash(string file)
    {
        // The file is hashed from a stream, so a large file is never loaded whole into memory.
        using var stream = File.OpenRead(file);
        return Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
    }
}
