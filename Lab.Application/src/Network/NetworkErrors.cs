namespace Lab.Application.Network;

/// <summary>Stable codes — the UI picks its words by these, never by this server's English.</summary>
public static class NetworkErrors
{
    /// <summary>Sent a blank or over-long <c>Idempotency-Key</c> header.</summary>
    public const string KeyInvalid = "idempotency_key_invalid";
    /// <summary>The same key arrived with a different body: a programming error, not a retry.</summary>
    public const string KeyReused = "idempotency_key_reused";
    /// <summary>A retry while the first attempt had not answered yet — wait, do not double-save.</summary>
    public const string InProgress = "request_in_progress";

    /// <summary>No computer is trusted with this address yet (first sight).</summary>
    public const string CertificateUnknown = "certificate_unknown";
    /// <summary>The computer is known but its certificate is not the one on file (possible attack).</summary>
    public const string CertificateChanged = "certificate_changed";
    /// <summary>The ask ended in any other way: offline, restarted, timed out.</summary>
    public const string SavedOffline = "saved_offline";
    /// <summary>The same step was asked a second time on one device.</summary>
    public const string AlreadySaved = "already_saved_offline";
}

/// <summary>Why a certificate from a given computer is being asked about.</summary>
public enum CertificateProblem
{
    /// <summary>
    /// This is the first member, so a default CertificateProblem is None: a value never set reads
    /// as no problem. Placing another member before it would change that default.
    /// </summary>
    None,
    /// <summary>No computer is trusted with this address yet.</summary>
    Unknown,
    /// <summary>The computer is known but its certificate is not the one on file —
    /// on a lab network this is, above all, an attack, and is said as one.</summary>
    Changed,
}
