using System.Windows;

namespace Lab.Desktop;

/// <summary>The two looks the interface has. The choice is remembered per machine —
/// it is how one bright test bench is read, not who uses it.</summary>
public static class Theme
{
    public const string Light = "light";
    public const string Dark = "dark";

    /// <summary>
    /// Swaps the palette. App.xaml merges the palette first and the type set
    /// after it, so replacing the first entry changes the colours and nothing
    /// else — every style keeps referring to the same keys.
    /// </summary>
    public static void Apply(string theme)
    {
        var app = System.Windows.Application.Current;
        // Without a running Application there are no resources to swap.
        if (app is null) return;

        // Any value other than Dark, null included, gives the light palette.
        var uri = theme == Dark ? "Themes/Dark.xaml" : "Themes/Light.xaml";
        // Index 0 must already hold the palette.
        app.Resources.MergedDictionaries[0] =
            new ResourceDictionary { Source = new Uri(uri, UriKind.Relative) };
    }
}
