namespace Lab.Desktop.Services;

/// <summary>
/// What one queued entry says about itself — the single answer the outbox, the
/// banner, and the login check all agree on.
/// </summary>
public static class OutboxState
{
    /// <summary>Still trying — the app will send it.</summary>
    public const string Waiting = "waiting";

    /// <summary>The server will not take it — someone at the desk has to look.</summary>
    public const string Refused = "refused";
}
