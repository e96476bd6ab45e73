using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Lab.Application.Network;

namespace Lab.Api.Network;

/// <summary>
/// The server certificate, made at first start.
/// </summary>
public sealed class ServerCertificate
{
    /// <summary>
    /// LoadOrCreate finds the kept certificate by this name. Changing it makes the next start
    /// create a new certificate, with a new fingerprint on every computer.
    /// </summary>
    public const string Subject = "CN=ShowDay Lab Server";

    /// <summary>Server Authentication.</summary>
    private const string Purpose = "1.3.6.1.5.5.7.3.1";

    /// <summary>
    /// Lazy's default mode is thread-safe, so two first callers at once still load or make only one
    /// certificate.
    /// </summary>
    private readonly Lazy<X509Certificate2> certificate;

    // The certificate is loaded or made once, the first time it is asked for;
    // everyone after that gets the same one.
    public ServerCertificate(ILogger<ServerCertificate> log)
    {
        certificate = new Lazy<X509Certificate2>(() =>
        {
            X509Certificate2 loaded = LoadOrCreate(StoreLocation.CurrentUser, DateTimeOffset.UtcNow, out bool created);
            log.LogWarning("HTTPS certificate {State}. Code to compare on each computer: {Code}  (SHA-256 {Fingerprint})",
                created ? "created" : "loaded", CertificateFingerprint.Short(CertificateFingerprint.Of(loaded)), CertificateFingerprint.Of(loaded));
            return loaded;
        });
    }

    /// <summary>The certificate already given, taken as it is and never renewed. For tests.</summary>
    public ServerCertificate(X509Certificate2 given)
    {
        certificate = new Lazy<X509Certificate2>(() => given);
    }

    public X509Certificate2 Certificate => certificate.Value;

    public string Fingerprint => CertificateFingerprint.Of(Certificate);

    public string ShortCode => CertificateFingerprint.Short(Fingerprint);

    /// <summary>
    /// The certificate already kept: the newest one of this name that still has its
    /// private part and has not run out. Otherwise one is made and kept.
    /// </summary>
    public static X509Certificate2 LoadOrCreate(StoreLocation location, DateTimeOffset now, out bool created)
    {
        using X509Store store = new(StoreName.My, location);
        store.Open(OpenFlags.ReadWrite);

        // A kept certificate must have its private key, must start no later than five minutes from
        // now, and must have more than 30 days left. One with 30 days or fewer is passed over, so
        // a new one is made.
        X509Certificate2? existing = store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, Subject, false)
            .Where(c => c.HasPrivateKey && c.NotAfter.ToUniversalTime() > now.UtcDateTime.AddDays(30) && c.NotBefore.ToUniversalTime() <= now.UtcDateTime.AddMinutes(5))
            .OrderByDescending(c => c.NotAfter)
            .FirstOrDefault();
        if (existing is not null)
        {
            created = false;
            return existing;
        }

        // PersistKeySet keeps the key after this process ends. The key goes to machine storage for
        // LocalMachine and to user storage otherwise.
        X509Certificate2 fresh = ForStore(LocalNames(), LocalAddresses(), now,
            X509KeyStorageFlags.PersistKeySet | (location == StoreLocation.LocalMachine
                ? X509KeyStorageFlags.MachineKeySet : X509KeyStorageFlags.UserKeySet));
        // The FriendlyName setter throws PlatformNotSupportedException outside Windows.
        if (OperatingSystem.IsWindows())
        {
            fresh.FriendlyName = "ShowDay Lab Server";
        }
        store.Add(fresh);
        created = true;
        return fresh;
    }

    /// <summary>New certificate and its key; the caller disposes the first one.</summary>
    public static X509Certificate2 Create(IEnumerable<string> names, IEnumerable<IPAddress> addresses, DateTimeOffset now)
    {
        using X509Certificate2 made = SelfSigned(names, addresses, now);
        // Exporting and reloading gives a certificate that holds its own copy of the key, so it
        // outlives `made` and `key`, which are both disposed here.
        return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
    }

    /// <summary>
    /// Like <see cref="Create"/>, except the password is random and the key storage
    /// flags are the caller's.
    /// </summary>
    public static X509Certificate2 ForStore(IEnumerable<string> names, IEnumerable<IPAddress> addresses,
        DateTimeOffset now, X509KeyStorageFlags flags)
    {
        using X509Certificate2 made = SelfSigned(names, addresses, now);
        // A store only takes a key through a password; this one is never written down anywhere.
        string password = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx, password), password, flags);
    }

    private static X509Certificate2 SelfSigned(IEnumerable<string> names, IEnumerable<IPAddress> addresses, DateTimeOffset now)
    {
        using ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        CertificateRequest request = new(Subject, key, HashAlgorithmName.SHA256);

        SubjectAlternativeNameBuilder sans = new();
        // Blank names are skipped and names repeated in any case appear once. For example, a
        // machine name that matches the DNS host name is added only once.
        foreach (string name in names.Where(n => !string.IsNullOrWhiteSpace(n)).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            sans.AddDnsName(name);
        }
        foreach (IPAddress address in addresses.Distinct())
        {
            sans.AddIpAddress(address);
        }
        request.CertificateExtensions.Add(sans.Build());
        // The certificate is not a CA, its key only signs, and it is only for server
        // authentication. The first two extensions are marked critical.
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
            [new Oid(Purpose)], false));

        // The clock on this computer may be running behind: the certificate must not
        // begin in a future that the first browser does not reach.
        return request.CreateSelfSigned(now.AddMinutes(-5), now.AddYears(10));
    }

    private static IEnumerable<string> LocalNames()
    {
        yield return "localhost";
        yield return Environment.MachineName;
        string? dns = null;
        try
        {
            // This is read into a variable first because C# does not allow yield return inside a
            // try block that has a catch.
            dns = Dns.GetHostName();
        }
        catch (SocketException)
        {
            // the other names still count
        }
        if (dns is not null)
        {
            yield return dns;
        }
    }

    private static IEnumerable<IPAddress> LocalAddresses()
    {
        // A computer with no address on any network still gets its names and a loopback
        // address, or nobody could open the screen, not even on that same computer.
        yield return IPAddress.Loopback;
        yield return IPAddress.IPv6Loopback;
        IEnumerable<IPAddress> real;
        try
        {
            // The list is built inside the try so any error from reading interfaces is caught
            // here. Only IPv4 addresses of interfaces that are up and not loopback are used; IPv6
            // gets only ::1.
            real = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork)
                .ToList();
        }
        catch (NetworkInformationException)
        {
            real = [];
        }
        foreach (IPAddress address in real)
        {
            yield return address;
        }
    }
}
