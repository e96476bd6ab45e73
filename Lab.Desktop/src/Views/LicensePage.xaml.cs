namespace Lab.Desktop;

/// <summary>The licence page; its DataContext is the LicenseViewModel.</summary>
public partial class LicensePage : System.Windows.Controls.UserControl
{
    public LicensePage() => InitializeComponent();
}
