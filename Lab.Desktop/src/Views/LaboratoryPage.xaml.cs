namespace Lab.Desktop;

/// <summary>The laboratory page; its DataContext is the LaboratoryViewModel.</summary>
public partial class LaboratoryPage : System.Windows.Controls.UserControl
{
    public LaboratoryPage() => InitializeComponent();
}
