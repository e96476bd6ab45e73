namespace Lab.Desktop;

/// <summary>The results page; its DataContext is the ResultsViewModel.</summary>
public partial class ResultsPage : System.Windows.Controls.UserControl
{
    public ResultsPage() => InitializeComponent();
}
