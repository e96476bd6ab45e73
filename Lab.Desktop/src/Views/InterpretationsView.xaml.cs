namespace Lab.Desktop;

/// <summary>The interpretations page; its DataContext is the InterpretationsViewModel.</summary>
public partial class InterpretationsView : System.Windows.Controls.UserControl
{
    public InterpretationsView() => InitializeComponent();
}
