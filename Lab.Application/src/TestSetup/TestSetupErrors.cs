namespace Lab.Application.TestSetup;

/// <summary>
/// Department codes here carry no prefix, while test-version codes start with setup_ or test_.
/// Invalid is setup_invalid, kept apart from result_invalid.
/// </summary>
public static class TestSetupErrors
{
    public const string TestNotFound = "test_not_found";
    public const string VersionNotFound = "setup_version_not_found";
    public const string NotDraft = "setup_not_draft";
    public const string DraftExists = "setup_draft_exists";
    public const string Invalid = "setup_invalid";
    /// <summary>Latin, uppercase, 2–12 — the form of the registry’s own seeded codes.</summary>
    public const string DepartmentCodeInvalid = "department_code_invalid";
    public const string DepartmentCodeTaken = "department_code_taken";
    public const string DepartmentNameRequired = "department_name_required";
    public const string DepartmentNotFound = "department_not_found";
    /// <summary>An active test still points at it; removing would strand the setup (§14.5).</summary>
    public const string DepartmentInUse = "department_in_use";
}
