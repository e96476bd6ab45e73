namespace Lab.Desktop;

/// <summary>The specimens page; its DataContext is the SpecimensViewModel.</summary>
public partial class SpecimensPage : System.Windows.Controls.UserControl
{
    public SpecimensPage() => InitializeComponent();
}
