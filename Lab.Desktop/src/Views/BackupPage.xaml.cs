namespace Lab.Desktop;

/// <summary>The backup page; its DataContext is the BackupViewModel.</summary>
public partial class BackupPage : System.Windows.Controls.UserControl
{
    public BackupPage() => InitializeComponent();
}
