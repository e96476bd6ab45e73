namespace Lab.Domain;

/// <summary>Where a received message stands. One bad line or one bad value must never poison
/// an interface (LIS: reject the line and carry on), so a message this system cannot apply is
/// Quarantined rather than dropped or rolled back, keeping the evidence the vendor needs.</summary>
public static class InstrumentMessageStatus
{
    /// <summary>Values were posted (or would have been, under a preview).</summary>
    public const string Matched = "matched";
    /// <summary>Rejected whole for the reason in Problem — nothing posted.</summary>
    public const string Quarantined = "quarantined";

    /// <summary>
    /// The only two statuses a message can take. There is no pending state between receiving and
    /// applying.
    /// </summary>
    public static readonly IReadOnlyList<string> All = [Matched, Quarantined];
}

/// <summary>One message received from an instrument, as the adapter saw it. Raw is kept
/// whether or not the message parsed — GeneXpert's QC/reagent/cartridge sub-messages were the
/// riskiest surprise in recon and arrive as data rather than errors, and a quarantined row is
/// how a problem is fixed: adapter, enrolment or assay, then replay (see INSTRUMENTS.md).</summary>
public sealed class InstrumentMessage
{
    /// <summary>BIGSERIAL in Postgres — the one place a surrogate id is BIGINT: a message is a
    /// write-once fact, never a Guid-keyed entity (Lab.Infrastructure.LabDbContext).</summary>
    public long Id { get; set; }
    public Guid InstrumentId { get; set; }
    /// <summary>The instrument's own id for the message (ASTM's H-7, a GeneXpert "46 MSG_ID").
    /// Empty is legal — a vendor that never sets it is matched on Raw; the dedup rule then
    /// ignores the empty id rather than treating one instrument's blanks as one message.</summary>
    public string MessageId { get; set; } = "";
    /// <summary>
    /// Kept verbatim and defaulting to empty, so even an unparseable message keeps its evidence.
    /// </summary>
    public string Raw { get; set; } = "";
    /// <summary>The adapter's extraction, stored whether or not the message matched: quarantined
    /// rows are worked by specimen number and assay code, not by re-opening Raw.</summary>
    public string? SpecimenNo { get; set; }
    /// <summary>
    /// The assay code as the adapter extracted it. The simulator uppercases it, so matching against
    /// it is on the uppercased form.
    /// </summary>
    public string? TestCode { get; set; }
    /// <summary>The value exactly as received — read-back, and what a criticality call is later
    /// recorded against the same way a result's is (INSTRUMENTS.md, critical values).</summary>
    public string? ValueText { get; set; }
    /// <summary>
    /// Defaults to Quarantined, so a message counts as Matched only when something explicitly marks
    /// it so.
    /// </summary>
    public string Status { get; set; } = InstrumentMessageStatus.Quarantined;
    /// <summary>Why the message was quarantined; null when it matched.</summary>
    public string? Problem { get; set; }
    /// <summary>The order item this message posted to — null until one exists (a quarantined
    /// message, or one for a specimen with no result row yet).</summary>
    public Guid? OrderItemId { get; set; }
    /// <summary>The instrument's service clock at receive.</summary>
    public DateTimeOffset ReceivedAt { get; set; }
    public Guid ReceivedBy { get; set; }
}

/// <summary>What an adapter extracted from one raw message; Problem is set when the message
/// could not be read.</summary>
public sealed record ParsedInstrumentMessage(
    string? MessageId, string? SpecimenNo, string? TestCode, string? ValueText,
    string? Problem);
