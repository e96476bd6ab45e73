namespace Lab.Desktop;

/// <summary>The printing forms page; its DataContext is the ReportFormsViewModel.</summary>
public partial class ReportFormsPage : System.Windows.Controls.UserControl
{
    public ReportFormsPage() => InitializeComponent();
}
