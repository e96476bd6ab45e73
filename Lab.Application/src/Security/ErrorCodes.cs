namespace Lab.Application.Security;

/// <summary>
/// Unlike the other error classes, these values carry no area prefix. CannotChangeSelf maps to
/// cannot_change_own_access and ApprovalRequired to specialist_approval_required.
/// </summary>
public static class ErrorCodes
{
    public const string InvalidLogin = "invalid_login";
    public const string AccountLocked = "account_locked";
    public const string PasswordChangeRequired = "password_change_required";

    public const string SetupDone = "setup_already_done";
    public const string SetupLocalOnly = "setup_local_only";

    public const string UsernameTaken = "username_taken";
    public const string UnknownRole = "unknown_role";
    public const string UnknownDepartment = "unknown_department";
    public const string WrongCurrentPassword = "wrong_current_password";
    public const string CannotChangeSelf = "cannot_change_own_access";
    /// <summary>
    /// LastAdministrator and LastOwner are distinct codes for the two separate grants.
    /// </summary>
    public const string LastAdministrator = "last_administrator";
    /// <summary>Handing the administrative grant needs the site owner — a single administrator cannot just promote another.</summary>
    public const string OwnerOnly = "owner_only";
    public const string LastOwner = "last_owner";
    /// <summary>Assigning the test-setup privilege needs the main assistant's approval (та зөвшөөрөл).</summary>
    public const string ApprovalRequired = "specialist_approval_required";
}
