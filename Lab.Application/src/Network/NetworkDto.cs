namespace Lab.Application.Network;

/// <summary>
/// Fingerprint and ShortCode may be null, so consumers must handle both being absent.
/// </summary>
public sealed record NetworkDto(
    bool Https,
    int HttpsPort,
    string? Fingerprint,
    string? ShortCode,
    ComputerDto[] Computers);

/// <summary>A computer seen in the last sessions: how many people signed in there, and when last.</summary>
public sealed record ComputerDto(string Name, int People, DateTimeOffset LastSeen);
