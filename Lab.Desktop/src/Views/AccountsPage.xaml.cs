namespace Lab.Desktop;

/// <summary>The accounts page; its DataContext is the AccountsViewModel.</summary>
public partial class AccountsPage : System.Windows.Controls.UserControl
{
    public AccountsPage() => InitializeComponent();
}
