namespace Lab.Desktop;

/// <summary>The doctors page; its DataContext is the DoctorsViewModel.</summary>
public partial class DoctorsPage : System.Windows.Controls.UserControl
{
    public DoctorsPage() => InitializeComponent();
}
