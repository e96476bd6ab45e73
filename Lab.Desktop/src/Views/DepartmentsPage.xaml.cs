namespace Lab.Desktop;

/// <summary>The departments page; its DataContext is the DepartmentsViewModel.</summary>
public partial class DepartmentsPage : System.Windows.Controls.UserControl
{
    public DepartmentsPage() => InitializeComponent();
}
