namespace Lab.Application.Archive;

/// <summary>What the delete button actually did.</summary>
public static class ArchiveOutcome
{
    /// <summary>Nothing points at it; the row was removed and nothing is lost.</summary>
    public const string Deleted = "deleted";
    /// <summary>Something references it; it was filed away and can still be found.</summary>
    public const string Hidden = "hidden";
}
