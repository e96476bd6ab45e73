/*
 * Hosts the main view model and gives its child view models the window-owned hooks they need: one
 * shared Yes/No confirmation, a deletion-reason prompt, clipboard copy, folder and image pickers,
 * and program shutdown. Password boxes cannot be bound, so a window-level handler copies each
 * box's text into the view-model property named by its Tag. When the main or backup view model
 * raises PasswordsCleared, a recursive walk of the visual tree empties every box. Loading starts
 * the view model, and any mouse or key press is reported as activity.
 */
using System;

namespace Lab.Desktop;

public sealed record DashboardTile(string Title, string Value, string Hint, bool Warn, string Page, string Icon);
public sealed record OutboxRow(Guid Id, string What, string When, string State, string Problem, bool Refused);
public sealed record ComputerRow(string Name, string People, string LastSeen);
public sealed record DepartmentItem(string Code, string Name, string EnglishName, bool IsActive, bool NeedsApproval);

/// <summary>
/// The window: one view per <see cref="Stage"/> and the signed-in shell. It is where dialogs
/// belong, so it hands the view models their hooks.
/// </summary>
public partial class MainWindow : System.Windows.Window
{
    private readonly MainViewModel vm;

    public MainWindow(MainViewModel vm)
    {
        this.vm = vm;
        InitializeComponent();
        DataContext = vm;
        // Returns true only when the user picks Yes. One delegate is shared by every view model,
        // so all confirmations are owned by this window and carry its title.
        Func<string, bool> confirm = text => System.Windows.MessageBox.Show(this, text, Title,
            System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes;
        vm.Confirm = vm.Update.Confirm = confirm;
        vm.Users.Confirm = vm.Backup.Confirm = vm.Departments.Confirm = vm.TestSetup.Confirm = vm.Results.Confirm
            = vm.Reports.Confirm = vm.Cashier.Confirm = vm.Accounts.Confirm = vm.Inventory.Confirm
            = vm.Quality.Confirm = vm.Visit.Confirm = confirm;
        vm.Deleter.AskReason = AskReason;
        vm.Users.CopyText = System.Windows.Clipboard.SetText;
        vm.Backup.PickFolder = () =>
        {
            var dialog = new Microsoft.Win32.OpenFolderDialog();
            // ShowDialog returns a nullable bool, so anything but an explicit true, including
            // cancelling, yields null instead of a path.
            return dialog.ShowDialog(this) == true ? dialog.FolderName : null;
        };
        vm.Laboratory.PickImage = () =>
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "PNG, JPEG|*.png;*.jpg;*.jpeg" };
            return dialog.ShowDialog(this) == true ? dialog.FileName : null;
        };
        vm.Update.CloseProgram = () => System.Windows.Application.Current.Shutdown();
        // Password boxes cannot be bound: every box's change bubbles up to here.
        AddHandler(System.Windows.Controls.PasswordBox.PasswordChangedEvent, new System.Windows.RoutedEventHandler(OnPassword));
        vm.PasswordsCleared += ClearPasswords;
        vm.Backup.PasswordsCleared += ClearPasswords;
        Loaded += async (_, _) => await vm.StartAsync();
        // Any input counts as activity for the idle lock.
        PreviewMouseDown += (_, _) => vm.RegisterActivity();
        PreviewKeyDown += (_, _) => vm.RegisterActivity();
    }

    /// <summary>
    /// Each password box names in its Tag the property of its DataContext it fills: Password,
    /// NewPassword, RepeatPassword here, and the same for the backup page's boxes.
    /// </summary>
    private static void OnPassword(object sender, System.Windows.RoutedEventArgs e)
    {
        // Both Tag and DataContext must be present or the change is ignored. An unknown name is
        // skipped because GetProperty returns null. For example, Tag "NewPassword" sets
        // model.NewPassword to the box's current text.
        if (e.OriginalSource is System.Windows.Controls.PasswordBox { Tag: string name, DataContext: { } model } box)
            model.GetType().GetProperty(name)?.SetValue(model, box.Password);
    }

    private void ClearPasswords()
    {
        foreach (var box in Boxes(this)) box.Clear();
    }

    /// <summary>
    /// Depth-first over the visual tree, so only boxes currently realised in it are found. It does
    /// not descend into a PasswordBox's own children.
    /// </summary>
    private static IEnumerable<System.Windows.Controls.PasswordBox> Boxes(System.Windows.DependencyObject parent)
    {
        for (var i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
            if (child is System.Windows.Controls.PasswordBox box) yield return box;
            else foreach (var inner in Boxes(child)) yield return inner;
        }
    }

    /// <summary>A small prompt for the reason an owner deletes something; null when cancelled.</summary>
    private string? AskReason(string question)
    {
        var text = new System.Windows.Controls.TextBox { Margin = new(0, 8, 0, 8), MinWidth = 320 };
        var ok = new System.Windows.Controls.Button { Content = Localization.Loc.Instance["Ok"], IsDefault = true, MinWidth = 80 };
        var cancel = new System.Windows.Controls.Button { Content = Localization.Loc.Instance["Cancel"], IsCancel = true, MinWidth = 80, Margin = new(8, 0, 0, 0) };
        var buttons = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        buttons.Children.Add(ok);
        buttons.Children.Add(cancel);
        var panel = new System.Windows.Controls.StackPanel { Margin = new(16) };
        panel.Children.Add(new System.Windows.Controls.TextBlock { Text = question, TextWrapping = System.Windows.TextWrapping.Wrap, MaxWidth = 420 });
        panel.Children.Add(text);
        panel.Children.Add(buttons);
        var prompt = new System.Windows.Window
        {
            Owner = this, Title = Title, Content = panel, SizeToContent = System.Windows.SizeToContent.WidthAndHeight,
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, ResizeMode = System.Windows.ResizeMode.NoResize,
            FlowDirection = FlowDirection,
        };
        // IsDefault lets Enter trigger OK. Cancel closes through IsCancel without setting true, so
        // ShowDialog then returns false.
        ok.Click += (_, _) => prompt.DialogResult = true;
        text.Focus();
        // Confirming with an empty box returns an empty string, not null; null means only that the
        // prompt was cancelled.
        return prompt.ShowDialog() == true ? text.Text : null;
    }
}
