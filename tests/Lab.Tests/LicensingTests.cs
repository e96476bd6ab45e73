/*
 * Checks licence evaluation and licence-key decoding. Policy tests move the current day relative
 * to a fixed setup day, while codec tests sign a payload with a throwaway P-256 key and show that
 * Read returns null for any key that fails parsing or signature checks.
 */
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using Lab.Application.Licensing;
using Xunit;

namespace Lab.Tests;

public class LicensingTests
{
    private static readonly DateOnly Setup = new(2026, 1, 1);

    [Fact]
    public void Policy_gives_trial_from_setup_then_expired_and_a_licence_decides_alone()
    {
        // Ten days after setup leaves 20 days of a 30-day trial, which ends at setup plus 30.
        var trial = LicensePolicy.Evaluate("M", null, Setup.AddDays(10), Setup);
        Assert.Equal(("trial", 20, Setup.AddDays(30)), (trial.State, trial.DaysLeft, trial.Until));
        // Day 31 is past the trial end.
        Assert.Equal("expired", LicensePolicy.Evaluate("M", null, Setup.AddDays(31), Setup).State);

        var late = Setup.AddDays(400);
        // Long after the trial, a key expiring in 5 days alone decides the state: licensed with 5
        // days left.
        var licensed = LicensePolicy.Evaluate("M", new LicenseKey("M", "Lab", late.AddDays(5)), late, Setup);
        Assert.Equal(("licensed", 5, "Lab"), (licensed.State, licensed.DaysLeft, licensed.Customer));
        // A null expiry never runs out.
        Assert.Equal("licensed", LicensePolicy.Evaluate("M", new LicenseKey("M", "Lab", null), late, Setup).State);
        Assert.Equal("expired", LicensePolicy.Evaluate("M", new LicenseKey("M", "Lab", late.AddDays(-1)), late, Setup).State);
    }

    [Fact]
    public void Codec_reads_only_untampered_keys_signed_for_the_given_public_key()
    {
        using var vendor = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        using var other = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var payload = Encoding.UTF8.GetBytes("ABCD-EF01-2345-6789\nLab\n2027-01-31");
        // Key format is base64url payload, a dot, then base64url of the SHA-256 ECDSA signature
        // over the payload bytes.
        var key = Base64Url.EncodeToString(payload) + "." + Base64Url.EncodeToString(vendor.SignData(payload, HashAlgorithmName.SHA256));

        // A leading space and an inserted newline are tolerated, and the payload's three lines
        // become key id, customer and expiry.
        Assert.Equal(new LicenseKey("ABCD-EF01-2345-6789", "Lab", new DateOnly(2027, 1, 31)),
            LicenseCodec.Read(" " + key[..20] + "\n" + key[20..], vendor.ExportSubjectPublicKeyInfo()));
        // A changed payload kept with the old signature fails verification.
        var tampered = Base64Url.EncodeToString(Encoding.UTF8.GetBytes("ABCD-EF01-2345-6789\nLab\n2099-01-31")) + key[key.IndexOf('.')..];
        Assert.Null(LicenseCodec.Read(tampered, vendor.ExportSubjectPublicKeyInfo()));
        Assert.Null(LicenseCodec.Read(key, other.ExportSubjectPublicKeyInfo()));
        // The built-in public key did not sign this key, so it is rejected.
        Assert.Null(LicenseCodec.Read(key, LicenseCodec.PublicKey));
        Assert.Null(LicenseCodec.Read("garbage", LicenseCodec.PublicKey));
    }
}
