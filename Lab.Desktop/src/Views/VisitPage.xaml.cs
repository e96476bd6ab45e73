namespace Lab.Desktop;

/// <summary>The visit page (simple mode); its DataContext is the VisitViewModel.</summary>
public partial class VisitPage : System.Windows.Controls.UserControl
{
    public VisitPage() => InitializeComponent();
}
