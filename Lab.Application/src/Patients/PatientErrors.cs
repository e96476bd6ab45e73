/*
 * Error codes for patient records and the doctors linked to them, with no two values alike.
 * NameRequired here is patient_name_required, which is a separate code from both
 * DoctorNameRequired and the NameRequired members of other classes.
 */
namespace Lab.Application.Patients;

public static class PatientErrors
{
    public const string NameRequired = "patient_name_required";
    public const string BirthOrAge = "birth_or_age_required";
    public const string BirthAndAge = "birth_and_age_both";
    public const string BirthDateInvalid = "birth_date_invalid";
    public const string AgeInvalid = "age_invalid";
    public const string SexInvalid = "sex_invalid";
    public const string PossibleDuplicate = "possible_duplicate";
    public const string NotFound = "patient_not_found";

    public const string DoctorNameRequired = "doctor_name_required";
    public const string DoctorNotFound = "doctor_not_found";
    public const string DoctorExists = "doctor_exists";
}
