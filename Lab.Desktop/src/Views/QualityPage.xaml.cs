namespace Lab.Desktop;

/// <summary>The quality page; its DataContext is the QualityViewModel.</summary>
public partial class QualityPage : System.Windows.Controls.UserControl
{
    public QualityPage() => InitializeComponent();
}
