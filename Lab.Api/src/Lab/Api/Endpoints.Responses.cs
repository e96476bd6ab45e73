/*
 * Shapes endpoint responses: PDF bytes go out as an uncached file, and a patient save result
 * becomes either 200 with the saved record or 409 with possible duplicate candidates.
 */
using Lab.Application.Patients;
using Lab.Application.Orders;
using Lab.Infrastructure.Patients;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace Lab.Api;

public static partial class Endpoints
{
    private static IResult Pdf(HttpContext http, byte[] pdf)
    {
        http.Response.Headers.CacheControl = "no-store";
        return Results.File(pdf, "application/pdf");
    }

    private static IResult Saved(PatientSaveResult result)
    {
        var saved = result.Saved;
        // A null Saved is the only case that yields the 409, with the fixed code
        // "possible_duplicate" and the result's Candidates in the body.
        return saved is null
            ? Results.Json(new PossibleDuplicateDto("possible_duplicate", result.Candidates), statusCode: StatusCodes.Status409Conflict)
            : Results.Ok(saved);
    }
}
