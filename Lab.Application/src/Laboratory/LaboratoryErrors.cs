/*
 * Error codes for laboratory settings and images. Only NameRequired and NotConfigured start with
 * laboratory_. The rest are plain strings such as text_too_long, phone_invalid and image_format,
 * and no other class here uses those values.
 */
namespace Lab.Application.Laboratory;

// === Errors ================================================================

public static class LaboratoryErrors
{
    public const string NameRequired = "laboratory_name_required";
    public const string TooLong = "text_too_long";
    public const string BadPhone = "phone_invalid";
    public const string BadEmail = "email_invalid";
    public const string BadLanguage = "language_invalid";

    public const string UnknownImage = "image_kind_unknown";
    public const string ImageTooLarge = "image_too_large";
    public const string ImageFormat = "image_format";

    public const string NotConfigured = "laboratory_not_configured";
    public const string SimpleModeOff = "simple_mode_off";
}
