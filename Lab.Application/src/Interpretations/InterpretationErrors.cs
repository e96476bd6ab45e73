/*
 * Error codes for interpretations, each starting with interpretation_. TooLong here is distinct
 * from LaboratoryErrors.TooLong, whose value is the plain text_too_long.
 */
namespace Lab.Application.Interpretations;

public static class InterpretationErrors
{
    public const string NameRequired = "interpretation_name_required";
    public const string TextRequired = "interpretation_text_required";
    public const string TooLong = "interpretation_too_long";
    public const string UnknownTest = "interpretation_unknown_test";
    public const string NotFound = "interpretation_not_found";
    public const string NotAllowed = "interpretation_not_allowed";
}
