namespace Lab.Desktop;

/// <summary>The orders page; its DataContext is the OrdersViewModel.</summary>
public partial class OrdersPage : System.Windows.Controls.UserControl
{
    public OrdersPage() => InitializeComponent();
}
