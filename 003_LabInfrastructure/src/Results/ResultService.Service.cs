using System.Linq.Expressions;
using Lab.Application.Results;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Lab.Domain;
using Lab.Infrastructure.Laboratory;
using Lab.Infrastructure.Licensing;
using Lab.Infrastructure.Quality;
using Lab.Infrastructure.Security;
using Lab.Application;
using IClock = Lab.Application.IClock;

namespace Lab.Infrastructure.Results;

public sealed partial class ResultService(LabDbContext db, IClock clock, ILicenseProvider license)
{
    // results.enter / review / release / amend all need to see a department's
    // worklist, so any of them opens the screen.
    private static readonly string[] Bench =
        ["results.enter", "results.review", "results.release", "results.amend", "critical.notify"];

    /// <summary>
    /// Any one bench permission in the department is enough to see its worklist; this decides only
    /// which refusal is reported, never what may be done.
    /// </summary>
    private static bool CanSee(CurrentUser user, Guid department)
        => Bench.Any(p => user.CanIn(p, department));

    /// <summary>
    /// One answer for "what to do with this": nothing arrived yet, arrived and
    /// waiting, being written or waiting for review, an amendment under way,
    /// or released.
    /// </summary>
    private static string Work(string? specimenStatus, string? resultStatus, int? released)
    {
        // A released status wins over everything else, whatever the specimen now says.
        if (resultStatus == "released") return "released";
        // No result row yet, so the specimen decides between waiting and not received.
        if (resultStatus is null) return specimenStatus == "received" ? "waiting" : "not_received";
        // A released version number alongside an open status means an amendment of a released
        // result; otherwise the open status passes through as it is, such as "entered" or
        // "returned".
        return released is null ? resultStatus : "amending";
    }

    /// <summary>
    /// Null only when all three languages are blank; a language left out comes back as an empty
    /// string.
    /// </summary>
    private static ResultInterpretationDto? InterpretationOf(ResultVersion v)
        => v.InterpretationKu is null && v.InterpretationAr is null && v.InterpretationEn is null
            ? null
            : new(v.InterpretationId, v.InterpretationKu ?? "", v.InterpretationAr ?? "", v.InterpretationEn ?? "");

    /// <summary>
    /// The words that follow the values — Sorani, Arabic, English, any one or
    /// all, and a specific wording is the one they go through review with;
    /// picking none clears it. Whoever can write a result can write next to it
    /// too, and an amendment starts from the words of the one it is changing.
    /// </summary>
    private async Task SetInterpretationAsync(ResultVersion open, ResultInterpretationDto? chosen, CancellationToken ct)
    {
        var ku = Norm(chosen?.Ku);
        var ar = Norm(chosen?.Ar);
        var en = Norm(chosen?.En);
        // Measured after trimming and turning line ends into single newlines, so a CRLF text
        // counts one character per break.
        if (new[] { ku, ar, en }.Any(t => t?.Length > 4000))
            throw new AuthException("interpretation_too_long", 400);

        Guid? pick = null;
        // A wording id is kept only while some text goes with it; blank texts or a null choice
        // clear the id too.
        if ((ku is not null || ar is not null || en is not null) && chosen?.Id is { } chosenId)
        {
            if (!await db.Interpretations.AnyAsync(i => i.Id == chosenId, ct))
                throw new AuthException("interpretation_not_found", 404);
            pick = chosenId;
        }
        open.InterpretationId = pick;
        open.InterpretationKu = ku;
        open.InterpretationAr = ar;
        open.InterpretationEn = en;
    }

    /// <summary>Trims the text and normalises its line ends; blank text is null.</summary>
    internal static string? Norm(string? text)
        => string.IsNullOrWhiteSpace(text)
            ? null
            : text.Trim().ReplaceLineEndings("\n");
}
