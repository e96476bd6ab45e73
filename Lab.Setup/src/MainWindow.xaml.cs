/*
 * Drives the setup window. The constructor reads the install state from the Installer to lock the
 * mode choice. Apply rewrites every visible string for the current language. The button handlers
 * check the input and build a SetupChoice, which RunAsync hands to the installer on a worker
 * thread. RunAsync shares the working, doneKey and errorKey fields with Apply, so Apply must run
 * after each change to them for the labels to match.
 */
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace Lab.Setup;

public partial class MainWindow
{
    private readonly SetupPaths paths = SetupPaths.Default;
    private readonly Installer installer;
    /// <summary>
    /// When true, the mode choice is disabled and the install button is hidden, leaving only
    /// uninstall.
    /// </summary>
    private readonly bool uninstallOnly;
    /// <summary>
    /// Language code passed to SetupText; the constructor replaces this default with one taken from
    /// the UI culture.
    /// </summary>
    private string language = "ku";
    /// <summary>
    /// Text keys are remembered rather than translated text, so Apply can rebuild the done and
    /// error messages after a language switch.
    /// </summary>
    private string? doneKey;
    private string? errorKey;
    /// <summary>
    /// True while RunAsync is in progress; it cancels window closing and makes Apply show the
    /// Working label.
    /// </summary>
    private bool working;

    public MainWindow(bool uninstallOnly)
    {
        InitializeComponent();
        this.uninstallOnly = uninstallOnly;
        // The installer may call this callback from the Task.Run thread in RunAsync, so it goes
        // through Dispatcher.Invoke before touching the text box.
        installer = new(SetupCommand.SourceFolder, paths, line => Dispatcher.Invoke(() => LogBox.AppendText(line + Environment.NewLine)));
        var current = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        // Only Arabic and English are taken from the culture; for example an en-US system gives
        // en, while fr falls back to ku.
        language = current is "ar" or "en" ? current : "ku";
        // An existing install fixes the mode: a server install checks and locks the server option
        // and hides restore, and any other install locks in the computer option.
        if (installer.IsInstalled)
        {
            UninstallButton.Visibility = Visibility.Visible;
            InstalledCard.Visibility = Visibility.Visible;
            if (installer.IsServerInstalled)
            {
                ServerChoice.IsChecked = true;
                ComputerChoice.IsEnabled = false;
                RestorePanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                ComputerChoice.IsChecked = true;
                ServerChoice.IsEnabled = false;
            }
        }
        if (uninstallOnly)
        {
            ChoicePanel.IsEnabled = false;
            InstallButton.Visibility = Visibility.Collapsed;
        }
        Closing += (_, e) => e.Cancel = working;
        Apply();
    }

    private string T(string key) => SetupText.Get(key, language);

    private void Apply()
    {
        FlowDirection = SetupText.RightToLeft(language) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        Title = T("Title");
        TitleText.Text = T("Title");
        SubtitleText.Text = T("Subtitle");
        InstalledText.Text = uninstallOnly ? T("UninstallHelp") : T("Installed");
        ChooseModeText.Text = T("ChooseMode");
        ServerChoiceText.Text = T("ModeServer");
        ServerHelpText.Text = T("ModeServerHelp");
        ComputerChoiceText.Text = T("ModeComputer");
        ComputerHelpText.Text = T("ModeComputerHelp");
        AddressLabel.Text = T("ServerAddress");
        RestoreText.Text = T("Restore");
        RestoreHelpText.Text = T("RestoreHelp");
        BackupFileLabel.Text = T("BackupFile");
        ChooseButton.Content = T("Choose");
        BackupPasswordLabel.Text = T("BackupPassword");
        InstallButton.Content = installer.IsInstalled ? T("Upgrade") : T("Install");
        UninstallButton.Content = T("Uninstall");
        UninstallButton.ToolTip = T("UninstallHelp");
        // Shows Working during a run, then Done or Failed depending on whether RunAsync recorded
        // an errorKey; before any run errorKey is null, so the label reads Done.
        WorkingText.Text = working ? T("Working") : errorKey is null ? T("Done") : T("Failed");
        OpenButton.Content = T("Open");
        GuidesButton.Content = T("OpenGuides");
        CloseButton.Content = T("Close");
        if (doneKey is not null) DoneText.Text = T("Done") + " " + T(doneKey);
        if (errorKey is not null)
            ErrorText.Text = T(errorKey) + Environment.NewLine + T("SeeLog") + " " + paths.SetupLog;
    }

    private void Language_Click(object sender, RoutedEventArgs e)
    {
        // Each language button carries its language code in Tag; a Tag that is not a string throws
        // here.
        language = (string)((FrameworkElement)sender).Tag;
        Apply();
    }

    private void Mode_Changed(object sender, RoutedEventArgs e)
    {
        // Checked events can fire while the XAML is still loading, before these panels are
        // assigned, so null panels mean there is nothing to update yet.
        if (AddressPanel is null || RestorePanel is null) return;
        AddressPanel.IsEnabled = ComputerChoice.IsChecked is true;
        RestorePanel.IsEnabled = ServerChoice.IsChecked is true;
    }

    private void Restore_Changed(object sender, RoutedEventArgs e)
        => RestoreFields.Visibility = RestoreCheck.IsChecked is true ? Visibility.Visible : Visibility.Collapsed;

    private void ChooseBackup_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = "ElraVan Lab Pro backup (*.sdlbak)|*.sdlbak",
            CheckFileExists = true
        };
        if (dialog.ShowDialog(this) == true) BackupFileBox.Text = dialog.FileName;
    }

    private async void Install_Click(object sender, RoutedEventArgs e)
    {
        SetupChoice choice;
        if (ComputerChoice.IsChecked is true)
        {
            // A null result from SetupPlan.ServerAddress counts as an unusable address, and the
            // install does not start.
            if (SetupPlan.ServerAddress(AddressBox.Text) is null)
            {
                ShowError("NeedAddress");
                return;
            }
            choice = new(SetupMode.Computer, AddressBox.Text);
        }
        else if (RestoreCheck.IsChecked is true && RestorePanel.Visibility == Visibility.Visible)
        {
            // Restore needs an existing backup file and a non-empty password; it is only offered
            // while RestorePanel is visible, which the constructor prevents on an existing server
            // install.
            if (!File.Exists(BackupFileBox.Text) || BackupPasswordBox.Password.Length == 0)
            {
                ShowError("NeedBackup");
                return;
            }
            choice = new(SetupMode.Server, null, BackupFileBox.Text, BackupPasswordBox.Password);
        }
        else choice = new(SetupMode.Server);
        // The password has already been copied into choice, so the box is emptied before the
        // long-running work starts.
        BackupPasswordBox.Clear();
        await RunAsync(choice, choice.Mode == SetupMode.Server ? "DoneServer" : "DoneComputer");
    }

    private async void Uninstall_Click(object sender, RoutedEventArgs e)
    {
        // Only an explicit Yes continues; No is the default button, and right-to-left languages
        // get right-aligned RTL message text.
        if (MessageBox.Show(this, T("UninstallAsk") + Environment.NewLine + T("UninstallHelp"),
            T("Uninstall"), MessageBoxButton.YesNo, MessageBoxImage.Question,
            MessageBoxResult.No, SetupText.RightToLeft(language) ? MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading : MessageBoxOptions.None) != MessageBoxResult.Yes)
            return;
        await RunAsync(new SetupChoice(SetupMode.Uninstall), "UninstallHelp");
    }

    private async Task RunAsync(SetupChoice choice, string successKey)
    {
        working = true;
        errorKey = null;
        ErrorCard.Visibility = Visibility.Collapsed;
        ChoicePanel.Visibility = Visibility.Collapsed;
        ProgressCard.Visibility = Visibility.Visible;
        InstallButton.Visibility = UninstallButton.Visibility = Visibility.Collapsed;
        Apply();
        try
        {
            // Task.Run keeps the installer off the UI thread; after the await, execution resumes
            // on the UI thread, so the control updates below run there.
            await Task.Run(() => installer.RunAsync(choice));
            doneKey = successKey;
            DoneCard.Visibility = Visibility.Visible;
            // The open and guides buttons are shown only after an install, not after an uninstall.
            if (choice.Mode != SetupMode.Uninstall)
                OpenButton.Visibility = GuidesButton.Visibility = Visibility.Visible;
        }
        catch (Exception exception)
        {
            // Every exception is logged; a SetupException whose Key has text in SetupText shows
            // that message, and anything else shows ErrUnexpected.
            Installer.LogFailure(paths, exception);
            errorKey = exception is SetupException { Key: var key } && SetupText.Has(key) ? key : "ErrUnexpected";
            ErrorCard.Visibility = Visibility.Visible;
        }
        finally
        {
            // Runs on success and failure alike, so the window can be closed again and Apply
            // switches the label to Done or Failed.
            working = false;
            Busy.Visibility = Visibility.Collapsed;
            CloseButton.Visibility = Visibility.Visible;
            Apply();
        }
    }

    /// <summary>
    /// Used for input checks before a run; it does not set errorKey, so Apply does not rebuild this
    /// message.
    /// </summary>
    private void ShowError(string key)
    {
        ErrorText.Text = T(key);
        ErrorCard.Visibility = Visibility.Visible;
    }

    private void Open_Click(object sender, RoutedEventArgs e)
    {
        // The executable is launched through explorer.exe with its path as the argument; the
        // window closes whether or not the file exists.
        if (File.Exists(paths.DesktopExe))
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe") { ArgumentList = { paths.DesktopExe } });
        Close();
    }

    private void Guides_Click(object sender, RoutedEventArgs e)
    {
        // Opens the guides folder in Explorer only when it exists, and the window stays open.
        if (Directory.Exists(paths.Guides))
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe") { ArgumentList = { paths.Guides } });
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
