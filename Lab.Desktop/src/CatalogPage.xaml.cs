/*
 * Wraps a patient record as a bindable row whose display texts are computed from the record each
 * time they are read. It also declares the catalogue page control, which only loads its markup.
 */
using Lab.Application;
using Lab.Desktop.Services;
using Lab.Application.Orders;

namespace Lab.Desktop;

public sealed class PatientRow(Lab.Application.Patients.PatientDto dto) : Observable
{
    public Lab.Application.Patients.PatientDto Dto { get; } = dto;
    public string PatientNo => Dto.PatientNo;
    public string FullName => Dto.FullName;
    public string Phone => Dto.Phone ?? "";
    public string AgeText => PatientsViewModel.AgeText(Dto.AgeNow, Dto.AgeNowUnit);
    public string SexText => PatientsViewModel.SexText(Dto.Sex);
    public string CreatedText => Dto.CreatedAt.ToLocalTime().ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Raises change notifications for the age and sex texts so bound views read them again through
    /// the PatientsViewModel helpers; the wrapped record is not changed.
    /// </summary>
    public void Retitle()
    {
        OnPropertyChanged(nameof(AgeText));
        OnPropertyChanged(nameof(SexText));
    }
}

/// <summary>The catalogue page; its DataContext is the CatalogViewModel.</summary>
public partial class CatalogPage : System.Windows.Controls.UserControl
{
    public CatalogPage() => InitializeComponent();
}
