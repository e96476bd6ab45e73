/*
 * Input record for saving a doctor; IsActive defaults to true and Version to 0.
 */
namespace Lab.Application.Patients;

public sealed record SaveDoctorRequest(
    string Name,
    string Specialty,
    string Phone,
    string Workplace,
    bool IsActive = true,
    uint Version = 0);
