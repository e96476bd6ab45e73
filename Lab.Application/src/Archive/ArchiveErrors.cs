/*
 * Error codes for the archive, kept as string constants; every value starts with archive_, so none
 * matches a code in the other error classes.
 */
namespace Lab.Application.Archive;

public static class ArchiveErrors
{
    public const string UnknownKind = "archive_kind_unknown";
    public const string NotFound = "archive_not_found";
    public const string AlreadyHidden = "archive_already_hidden";
    public const string NotHidden = "archive_not_hidden";
    public const string ReasonRequired = "archive_reason_required";
    public const string TestInPanel = "archive_test_in_panel";
    public const string CannotDeleteSelf = "archive_cannot_delete_self";
}
