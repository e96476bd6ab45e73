using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Lab.Desktop.Localization;

namespace Lab.Desktop;

/// <summary>True hides, false shows — and the other way for a bool the other way round.</summary>
public sealed class NotConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is not true;
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is not true;
}

/// <summary>A flow direction as it is, or true for right-to-left.</summary>
public sealed class FlowConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is FlowDirection f ? f : value is true ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
}

/// <summary>An editable box (true) on the input colour, a locked one on the page colour.</summary>
public sealed class EditableBackConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => System.Windows.Application.Current?.TryFindResource(value is true ? "Input" : "Back") as Brush ?? Brushes.Transparent;
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
}

/// <summary>An amount shown as money; typed text goes back as it was typed.</summary>
public sealed class MoneyConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is decimal d ? Money.Text(d) : value ?? "";
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value;
}

/// <summary>The hint shown beside a tab with nothing opened: tests (0) or panels (1).</summary>
public sealed class TabHintConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => Loc.Instance[value is 1 ? "PickPanelHint" : "PickTestHint"];
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
}

/// <summary>Visible when the bound value's name is the parameter (a stage or a page key).</summary>
public sealed class IsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value?.ToString() == parameter as string ? Visibility.Visible : Visibility.Collapsed;
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
}

/// <summary>The view model of the open page; its view is the DataTemplate for its type (Pages.xaml).</summary>
public sealed class PageModelConverter : IMultiValueConverter
{
    public object? Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        => values[0] is not MainViewModel vm ? null : (values[1] as string) switch
        {
            "users" => vm.Users,
            "license" => vm.License,
            "backup" => vm.Backup,
            "laboratory" => vm.Laboratory,
            "departments" => vm.Departments,
            "audit" => vm.Audit,
            "patients" => vm.Patients,
            "doctors" => vm.Doctors,
            "orders" => vm.Orders,
            "catalog" => vm.Catalog,
            "testsetup" => vm.TestSetup,
            "specimens" => vm.Specimens,
            "results" => vm.Results,
            "reports" => vm.Reports,
            "reportforms" => vm.ReportForms,
            "cashier" => vm.Cashier,
            "accounts" => vm.Accounts,
            "inventory" => vm.Inventory,
            "quality" => vm.Quality,
            "interpretations" => vm.Interpretations,
            "archive" => vm.Archive,
            "visit" => vm.Visit,
            // home, settings, outbox and about are drawn by the window itself.
            _ => null,
        };
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => [];
}
