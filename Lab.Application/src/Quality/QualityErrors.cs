/*
 * Quality-control error codes, kept as string constants and grouped by comments into instruments,
 * control materials, runs and the instrument outbox. Most instrument codes start with instrument_,
 * the two maintenance codes with maintenance_, and the control-material, run and department codes
 * with qc_. Because they are const, each value is compiled into every caller, so changing a string
 * means rebuilding those callers.
 */
namespace Lab.Application.Quality;

public static class QualityErrors
{
    // instruments
    public const string InstrumentNotFound = "instrument_not_found";
    public const string InstrumentFieldsRequired = "instrument_fields_required";
    public const string InstrumentCodeTaken = "instrument_code_taken";
    public const string InstrumentKindInvalid = "instrument_kind_invalid";
    public const string InstrumentInactive = "instrument_inactive";
    /// <summary>
    /// The qc_ prefix keeps this value apart from InventoryErrors.DepartmentNotFound, whose value
    /// is department_not_found.
    /// </summary>
    public const string DepartmentNotFound = "qc_department_not_found";
    public const string NotYourDepartment = "qc_not_your_department";
    public const string MaintenanceKindInvalid = "maintenance_kind_invalid";
    public const string DescriptionRequired = "maintenance_description_required";

    // control materials
    public const string TestNotFound = "qc_test_not_found";
    public const string ComponentNotNumeric = "qc_component_not_numeric";
    public const string ControlFieldsRequired = "qc_control_fields_required";
    /// <summary>
    /// FinanceErrors.RangeInvalid is a separate code with the value date_range_invalid.
    /// </summary>
    public const string RangeInvalid = "qc_range_invalid";
    public const string ControlTaken = "qc_control_taken";
    public const string ControlNotFound = "qc_control_not_found";
    public const string ControlInactive = "qc_control_inactive";
    public const string ControlExpired = "qc_control_expired";
    /// <summary>
    /// This value starts with qc_ even though the member name starts with Instrument.
    /// </summary>
    public const string InstrumentOtherDepartment = "qc_instrument_other_department";

    // runs
    public const string ValueInvalid = "qc_value_invalid";
    public const string RunNotFound = "qc_run_not_found";
    public const string RunPassed = "qc_run_passed";
    public const string ActionAlreadyWritten = "qc_action_already_written";
    public const string ActionRequired = "qc_action_required";
    public const string QcNotValid = "qc_not_valid";
    public const string OverrideNotAllowed = "qc_override_not_allowed";

    // the instrument outbox
    public const string NotSimulator = "instrument_not_simulator";
    /// <summary>
    /// The outbox codes go back to the instrument_ prefix instead of qc_.
    /// </summary>
    public const string MessageTooLong = "instrument_message_too_long";
    public const string MessageUnreadable = "instrument_message_unreadable";
}
