namespace Lab.Application.Specimens;

/// <summary>
/// Names and values differ in places: NumberInvalid is specimen_no_invalid, AlreadyRejected is
/// specimen_rejected, and AlreadyRecollected is specimen_recollected. The last two codes use an
/// order_ prefix.
/// </summary>
public static class SpecimenErrors
{
    public const string NotFound = "specimen_not_found";
    public const string NumberInvalid = "specimen_no_invalid";
    public const string NoTests = "specimen_no_tests";
    public const string TypeRequired = "specimen_type_required";
    public const string ItemNotInOrder = "specimen_item_not_in_order";
    /// <summary>
    /// This is the same cause as ResultErrors.ItemCancelled but a separate value:
    /// specimen_item_cancelled, not result_item_cancelled.
    /// </summary>
    public const string ItemCancelled = "specimen_item_cancelled";
    public const string ItemTaken = "specimen_item_taken";
    public const string NotCollected = "specimen_not_collected";
    public const string AlreadyRejected = "specimen_rejected";
    public const string NotRejected = "specimen_not_rejected";
    public const string AlreadyRecollected = "specimen_recollected";
    public const string NothingToRecollect = "specimen_nothing_to_recollect";
    public const string ConditionInvalid = "specimen_condition_invalid";
    public const string ConditionNoteRequired = "specimen_condition_note_required";
    public const string DayFull = "specimen_day_full";
    /// <summary>An open slot points at this tube; clearing it would orphan live work (§13.5 “slot-ийг орхихгүй”).</summary>
    public const string OrderItemHasSpecimen = "order_item_has_specimen";
    /// <summary>An order with a specimen is the patient’s; the whole order is wrong, not one test.</summary>
    public const string OrderHasSpecimen = "order_has_specimen";
}
