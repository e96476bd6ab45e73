namespace Lab.Desktop;

/// <summary>The cashier page; its DataContext is the CashierViewModel (CashierViewModel.cs).</summary>
public partial class CashierView : System.Windows.Controls.UserControl
{
    public CashierView() => InitializeComponent();
}
