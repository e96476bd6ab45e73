namespace Lab.Desktop;

/// <summary>The reports page; its DataContext is the ReportsViewModel.</summary>
public partial class ReportsPage : System.Windows.Controls.UserControl
{
    public ReportsPage() => InitializeComponent();
}
