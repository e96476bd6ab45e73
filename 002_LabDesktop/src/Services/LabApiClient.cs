using Lab.Application.Patients;

namespace Lab.Desktop.Services;

/// <summary>
/// A request that failed. Code is a key the UI translates, so the desktop never shows a raw
/// exception message.
/// </summary>
public sealed class ApiException : Exception
{
    public const string Offline = "offline";

    /// <summary>
    /// The base message is the code itself, so Message is always a translatable key. Status and
    /// Body keep the server's raw reply.
    /// </summary>
    public ApiException(string code, int status, string? body = null)
        : base(code)
    {
        Code = code;
        Status = status;
        Body = body;
    }

    public string Code { get; }
    public int Status { get; }
    public string? Body { get; }
}

public sealed record PatientSaveOutcome(PatientDto Saved, PatientDto[] Candidates);
