/*
 * Defines the instrument kind codes, with All listing both of them.
 */
namespace Lab.Domain;

public static class InstrumentKind
{
    public const string Analyzer = "analyzer";
    public const string Simulator = "simulator";
    public static readonly IReadOnlyList<string> All = [Analyzer, Simulator];
}
