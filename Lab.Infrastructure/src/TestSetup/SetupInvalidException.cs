using Lab.Domain;

namespace Lab.Infrastructure.TestSetup;

/// <summary>The setup check refused a draft or its approval.</summary>
public sealed class SetupInvalidException(IReadOnlyList<SetupProblem> problems)
    : Exception("setup_invalid")
{
    /// <summary>
    /// Every problem found; the message stays the fixed code "setup_invalid".
    /// </summary>
    public IReadOnlyList<SetupProblem> Problems { get; } = problems;
}
