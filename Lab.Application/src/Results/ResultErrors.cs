namespace Lab.Application.Results;

/// <summary>
/// Most values start with result_, but SpecimenHasReleased and the two interpretation codes use
/// their own prefixes. Match on the constant, not on a prefix.
/// </summary>
public static class ResultErrors
{
    public const string ItemNotFound = "result_item_not_found";
    public const string NotYourDepartment = "result_not_your_department";
    public const string ItemCancelled = "result_item_cancelled";
    public const string NotReceived = "result_specimen_not_received";
    /// <summary>A new collection attempt happened while this form was open.</summary>
    public const string SpecimenChanged = "result_specimen_changed";
    public const string SetupNotApproved = "result_setup_not_approved";
    /// <summary>
    /// Released and NotReleased name opposite conditions, and their codes differ only by not_.
    /// </summary>
    public const string Released = "result_released";
    public const string NotOpen = "result_not_open";
    public const string NotReleased = "result_not_released";
    public const string Returned = "result_returned";
    /// <summary>Value fails the test's type contract: obviously wrong, loose numeric, empty qualitative.</summary>
    public const string Invalid = "result_invalid";
    /// <summary>
    /// Empty (result_empty) is a separate code from Invalid (result_invalid), even though an empty
    /// qualitative value falls under Invalid.
    /// </summary>
    public const string Empty = "result_empty";
    /// <summary>A mandatory parameter has no value — the whole sheet is rejected at once.</summary>
    public const string Missing = "result_missing_values";
    /// <summary>Senior validation of an own result — always a second person (ux §8.3).</summary>
    public const string OwnResult = "result_release_own";
    public const string CriticalNotCalled = "result_critical_not_called";
    public const string NoCritical = "result_no_critical";
    public const string CallPersonRequired = "result_call_person_required";
    public const string CallMethodInvalid = "result_call_method_invalid";
    public const string ReadBackRequired = "result_read_back_required";
    /// <summary>Collecting one more attempt or rejecting the sample would strand released results.</summary>
    public const string SpecimenHasReleased = "specimen_has_released_result";
    public const string InterpretationNotFound = "interpretation_not_found";
    public const string InterpretationTooLong = "interpretation_too_long";
}
