namespace Lab.Desktop;

/// <summary>The inventory page; its DataContext is the InventoryViewModel.</summary>
public partial class InventoryPage : System.Windows.Controls.UserControl
{
    public InventoryPage() => InitializeComponent();
}
