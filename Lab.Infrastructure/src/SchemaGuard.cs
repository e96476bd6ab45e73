namespace Lab.Infrastructure;

public static class SchemaGuard
{
    /// <summary>The applied migrations this build does not know, in the order they were applied.</summary>
    public static IReadOnlyList<string> Unknown(IEnumerable<string> applied, IEnumerable<string> known)
    {
        var mine = known.ToHashSet(StringComparer.Ordinal);
        return applied.Where(m => !mine.Contains(m)).ToList();
    }
}
