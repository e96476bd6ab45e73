namespace Lab.Application.Updates;

/// <summary>Whether the server has an installer staged for the computers, its version and its SHA-256.</summary>
public sealed record UpdateInfoDto(bool Available, string Version, string? Sha256);

/// <summary>Program versions as a person reads them (1.1.4), compared by number.</summary>
public static class ProgramVersion
{
    /// <summary>Null for text that is not a version; "1.2.0+abc" reads as 1.2.0.</summary>
    public static Version? Parse(string? text)
    {
        var core = text?.Split('+', '-')[0].Trim();
        if (!Version.TryParse(core, out var v)) return null;
        return new Version(v.Major, v.Minor, Math.Max(v.Build, 0));
    }

    /// <summary>"same", "newer" or "older": the server's version against this program's.</summary>
    public static string Compare(string? mine, string? server)
    {
        var mineVersion = Parse(mine);
        var serverVersion = Parse(server);
        if (mineVersion is null || serverVersion is null) return "same";
        var order = serverVersion.CompareTo(mineVersion);
        return order > 0 ? "newer" : order < 0 ? "older" : "same";
    }
}
