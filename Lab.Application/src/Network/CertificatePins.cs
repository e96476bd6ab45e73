using System.Security.Cryptography.X509Certificates;

namespace Lab.Application.Network;

/// <summary>
/// Checks incoming server certificates against a pinned fingerprint and remembers
/// the most recently seen one. Without a pin every certificate is rejected as
/// unknown; its fingerprint is kept in <see cref="Seen"/> so that it can be shown
/// for confirmation and then set as <see cref="Pinned"/>.
///
/// A change is never silently accepted. Thread-safe.
/// </summary>
public sealed class CertificatePins
{
    private readonly object gate = new();
    private string? pinned;
    private string? seen;
    private CertificateProblem problem;

    /// <summary>
    /// null = no certificate is trusted yet. Otherwise the normalized SHA-256
    /// fingerprint the server certificate must equal.
    /// </summary>
    public string? Pinned
    {
        get { lock (gate) return pinned; }
        set
        {
            lock (gate)
            {
                // A blank value removes the pin. Problem is reset, but Seen is kept, so the
                // confirmed Seen value can be pinned directly.
                pinned = string.IsNullOrWhiteSpace(value) ? null : CertificateFingerprint.Normalize(value);
                problem = CertificateProblem.None;
            }
        }
    }

    /// <summary>The most recently seen fingerprint, or null before the first connection.</summary>
    public string? Seen
    {
        get { lock (gate) return seen; }
    }

    /// <summary>Why the most recent connection attempt failed, or <see cref="CertificateProblem.None"/>.</summary>
    public CertificateProblem Problem
    {
        get { lock (gate) return problem; }
    }

    /// <summary>
    /// Check a certificate during the TLS handshake. Remembers the fingerprint
    /// and returns whether the handshake may continue.
    /// </summary>
    public bool Validate(X509Certificate2? certificate)
    {
        lock (gate)
        {
            // Seen keeps the fingerprint of the previous certificate here.
            if (certificate is null)
            {
                problem = CertificateProblem.Unknown;
                return false;
            }

            // This is recorded before any decision, so a rejected certificate's fingerprint is
            // still available to show and confirm.
            seen = CertificateFingerprint.Of(certificate);

            // Nothing pinned yet: reject and report, so the fingerprint can be confirmed.
            if (pinned is null)
            {
                problem = CertificateProblem.Unknown;
                return false;
            }

            // A pin that is not 64 hex digits never matches, so every certificate is then reported
            // as Changed.
            if (CertificateFingerprint.Same(pinned, seen))
            {
                problem = CertificateProblem.None;
                return true;
            }

            // The old pin stays in place until it is replaced through Pinned.
            problem = CertificateProblem.Changed;
            return false;
        }
    }

    public void ClearProblem()
    {
        // Only the problem is reset. The pin and Seen stay as they are.
        lock (gate) problem = CertificateProblem.None;
    }
}
