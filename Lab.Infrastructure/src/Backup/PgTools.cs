/*
 * Locates PostgreSQL command-line programs and launches them against a connection's host, port and
 * user, with the password passed through the environment. Find resolves the executable path, Start
 * runs it with chosen streams redirected, and ForDatabase derives an unpooled connection for a
 * named database.
 */
using System.Diagnostics;
using System.IO;
using Lab.Infrastructure.Security;
using Npgsql;

namespace Lab.Infrastructure.Backup;

public static class PgTools
{
    public static string Find(BackupOptions options, string program)
    {
        var exe = program + (OperatingSystem.IsWindows() ? ".exe" : "");
        // An explicit PgBin is used exclusively: a missing executable there throws rather than
        // falling back to the install search.
        if (!string.IsNullOrWhiteSpace(options.PgBin))
        {
            var path = Path.Combine(options.PgBin, exe);
            if (!File.Exists(path)) throw new AuthException("backup_tool_missing", 500);
            return path;
        }
        var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "PostgreSQL");
        if (Directory.Exists(root))
        {
            // Tries the highest numeric version folder first (e.g. 16 before 15); non-numeric
            // names rank as -1, and folders without bin/exe are skipped.
            var found = Directory.GetDirectories(root)
                .Select(d => (dir: d, ver: int.TryParse(Path.GetFileName(d), out var v) ? v : -1))
                .OrderByDescending(x => x.ver)
                .Select(x => Path.Combine(x.dir, "bin", exe))
                .FirstOrDefault(File.Exists);
            if (found is not null) return found;
        }
        throw new AuthException("backup_tool_missing", 500);
    }

    public static Process Start(string exe, NpgsqlConnectionStringBuilder connection,
                                IEnumerable<string> args, bool input, bool output)
    {
        var info = new ProcessStartInfo(exe)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardInput = input,
            RedirectStandardOutput = output,
            RedirectStandardError = true,
        };
        info.ArgumentList.Add("--host=" + (connection.Host ?? "localhost"));
        info.ArgumentList.Add("--port=" + connection.Port);
        info.ArgumentList.Add("--username=" + connection.Username);
        // With --no-password the tool never prompts, so credentials come only from PGPASSWORD
        // below.
        info.ArgumentList.Add("--no-password");
        foreach (var a in args) info.ArgumentList.Add(a);
        info.Environment["PGPASSWORD"] = connection.Password ?? "";
        info.Environment["PGCONNECT_TIMEOUT"] = "15";
        return Process.Start(info) ?? throw new AuthException("backup_tool_missing", 500);
    }

    public static NpgsqlConnectionStringBuilder ForDatabase(NpgsqlConnectionStringBuilder connection, string database) =>
        new NpgsqlConnectionStringBuilder(connection.ConnectionString) { Database = database, Pooling = false };
}
