namespace Lab.Desktop;

/// <summary>The audit log page; its DataContext is the AuditViewModel.</summary>
public partial class AuditPage : System.Windows.Controls.UserControl
{
    public AuditPage() => InitializeComponent();
}
