using System.Text;

namespace Lab.Domain;

/// <summary>The simulator's plain-text dialect: a test instrument that speaks the parsed
/// shape directly.</summary>
public sealed class SimulatorAdapter : IInstrumentAdapter
{
    public string Kind => "simulator";

    /// <summary>One Unreadable for every message that matched nothing, not two different
    /// sentences per failure mode.</summary>
    public const string Unreadable = "unreadable";
    public const int MaxRaw = 4000;

    /// <summary>Three lines, any order, blank lines tolerated: MSG|&lt;id&gt;,
    /// SPEC|&lt;specimen no&gt;, RES|&lt;assay&gt;|&lt;+/-&gt;. A vendor's adapter does whatever its
    /// dialect requires — reassemble records, strip framing — and lands on this shape; the
    /// simulator speaks the shape directly so there is a proven end-to-end path before one
    /// real vendor integration.</summary>
    /// <remarks>The message id is kept but deliberately not load-bearing: the simulator
    /// generates a fresh one per send, so dedup keys on the specimen's state instead — a
    /// send for a specimen that already has a result is a NO-OP, not a new version
    /// (INSTRUMENTS.md + Lab.Infrastructure.Quality.QualityService.ReceiveMessageAsync).</remarks>
    public ParsedInstrumentMessage Parse(string raw)
    {
        // Each slot is filled at most once. A second MSG, SPEC or RES line falls to default and
        // makes the whole message Unreadable. The exception is when Clean rejected the first one
        // and left the slot null.
        string? id = null, specimen = null, assay = null, value = null;
        // Carriage returns are removed so CRLF and LF input split alike. Blank and whitespace-only
        // lines are dropped. A null raw becomes empty and yields Unreadable.
        foreach (var line in (raw ?? "").Replace("\r", "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var parts = line.Split('|');
            // The tag is matched case-insensitively, so "spec|A1" is read as SPEC.
            switch (parts[0].ToUpperInvariant())
            {
                // An exact field count is required: "MSG|a|b" has three parts and is Unreadable.
                case "MSG" when parts.Length == 2 && id is null:
                    id = Clean(parts[1], 64);
                    break;
                case "SPEC" when parts.Length == 2 && specimen is null:
                    specimen = Clean(parts[1], 30);
                    break;
                // Assay codes are uppercased; the value is kept as sent.
                case "RES" when parts.Length == 3 && assay is null:
                    assay = Clean(parts[1], 30)?.ToUpperInvariant();
                    // Value is capped at 60 characters and, unlike the assay code, is not
                    // uppercased.
                    value = Clean(parts[2], 60);
                    break;
                default:
                    // Parsing stops at the first bad line. Whatever was gathered so far is still
                    // returned alongside the Problem.
                    return new(id, specimen, assay, value, Unreadable);
            }
        }
        // All four fields are required, the message id included, even though dedup does not key on
        // it.
        return id is not null && specimen is not null && assay is not null && value is not null
            ? new(id, specimen, assay, value, null)
            : new(id, specimen, assay, value, Unreadable);
    }

    /// <summary>Bounded, printable, non-empty — enough to stop a typo'd novel or a control
    /// byte from becoming a stored fact, without being a full ASTM shape check (LIS doctrine:
    /// actionable on the line that's wrong, rest posts).</summary>
    private static string? Clean(string s, int max)
    {
        var t = s.Trim();
        // Trims again and rejects empty, over-length or control-character text. For example, a
        // 31-character specimen number becomes null.
        return t.Length is 0 || t.Length > max || t.Any(char.IsControl) ? null : t;
    }

    /// <summary>Newline framing keeps the transport transparent about message boundaries.
    /// Values are assay codes and +/−/NEGATIVE — no spaces or pipes by construction, so no
    /// encoding step is needed.</summary>
    public static string Compose(string messageId, string specimenNo, string testCode, string value)
    {
        // Nothing here trims or validates. A pipe in any argument changes the field count, so
        // Parse rejects what Compose wrote.
        var sb = new StringBuilder();
        sb.Append("MSG|").Append(messageId).Append('\n');
        sb.Append("SPEC|").Append(specimenNo).Append('\n');
        sb.Append("RES|").Append(testCode).Append('|').Append(value);
        return sb.ToString();
    }
}
