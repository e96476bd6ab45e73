namespace Lab.Desktop;

/// <summary>The archive page; its DataContext is the ArchiveViewModel.</summary>
public partial class ArchivePage : System.Windows.Controls.UserControl
{
    public ArchivePage() => InitializeComponent();
}
