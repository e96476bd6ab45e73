using Lab.Application.Patients;

namespace Lab.Infrastructure.Patients;

/// <summary>
/// 保存后的患者结果
/// </summary>
public sealed record PatientSaveResult(PatientDto Saved, PatientDto[] Candidates);
