namespace Lab.Api.Network;

/// <summary>
/// By default HTTPS listens on port 5443 and local plain HTTP on port 5080.
/// </summary>
public sealed class NetworkOptions
{
    /// <summary>Open with encryption. Turn off only to serve plain HTTP, for example when HTTPS already ends in a proxy.</summary>
    public bool Https { get; set; } = true;

    /// <summary>The encrypted port on the address people type.</summary>
    public int HttpsPort { get; set; } = 5443;

    /// <summary>Always-on local plain-HTTP port.</summary>
    public int LocalHttpPort { get; set; } = 5080;
}
