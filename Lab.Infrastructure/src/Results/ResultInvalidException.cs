using Lab.Application.Results;

namespace Lab.Infrastructure.Results;

/// <summary>Validation rejected one or more committed values.</summary>
public sealed class ResultInvalidException(IReadOnlyList<ValueProblemDto> problems)
    : Exception("result_invalid")
{
    /// <summary>
    /// Every rejected value; the message stays the fixed code "result_invalid".
    /// </summary>
    public IReadOnlyList<ValueProblemDto> Problems { get; } = problems;
}
