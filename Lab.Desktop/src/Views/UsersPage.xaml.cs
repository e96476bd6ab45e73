namespace Lab.Desktop;

/// <summary>The users page; its DataContext is the UsersViewModel.</summary>
public partial class UsersPage : System.Windows.Controls.UserControl
{
    public UsersPage() => InitializeComponent();
}
