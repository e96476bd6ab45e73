namespace Lab.Desktop;

/// <summary>The test setup page; its DataContext is the TestSetupViewModel.</summary>
public partial class TestSetupPage : System.Windows.Controls.UserControl
{
    public TestSetupPage() => InitializeComponent();
}
