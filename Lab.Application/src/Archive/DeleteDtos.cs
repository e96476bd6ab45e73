namespace Lab.Application.Archive;

// === Archive ===============================================================
//
// Requests and results of the delete workflow.

public sealed record DeleteRequest(string Reason);

/// <summary>What a delete did, to which kind of row, and the row's label.</summary>
public sealed record DeleteResultDto(string Kind, string Outcome, string Label);
