namespace Lab.Infrastructure.Licensing;

// The public key licence signatures are verified against, supplied by the host.
public sealed record LicensePublicKey(byte[] Value);
