namespace Lab.Domain;

/// A stored comment a physician is handed a copy of next to a result - a tube left unused for a week, a delayed arrival, a volume too small to pipette accurately. Not a result itself.
public sealed class Interpretation : Entity
{
    /// <summary>
    /// These are the longest Name and the longest single-language text, in characters.
    /// </summary>
    public const int NameMax = 200;
    public const int TextMax = 4000;
    /// The display name shown on the pick lists, so a clerk can find one without opening all of them.
    public string Name { get; set; } = "";
    /// One text per language, stored separately.
    public string TextKu { get; set; } = "";
    public string TextAr { get; set; } = "";
    public string TextEn { get; set; } = "";
    /// An empty list means every test, not none.
    public List<Guid> TestIds { get; set; } = new();
    /// <summary>
    /// The text stays stored when inactive, so it can be turned back on.
    /// </summary>
    public bool Active { get; set; } = true;
    public Guid CreatedBy { get; set; }
    public Guid UpdatedBy { get; set; }
}
