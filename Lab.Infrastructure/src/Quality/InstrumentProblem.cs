namespace Lab.Infrastructure.Quality;

/// <summary>
/// Estable hacia afuera. Añadir códigos está bien; cambiar un valor no.
/// </summary>
public static class InstrumentProblem
{
    /// <summary>
    /// Consumers match these exact strings, so a constant may be renamed but its value never
    /// changed.
    /// </summary>
    public const string Unreadable = "unreadable";
    public const string UnknownSpecimen = "unknown_specimen";
    public const string SpecimenNotReceived = "specimen_not_received";
    public const string TestNotOrdered = "test_not_ordered";
}
