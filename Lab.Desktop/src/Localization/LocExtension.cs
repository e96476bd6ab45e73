using System.Windows.Data;
using System.Windows.Markup;

namespace Lab.Desktop.Localization;

/// <summary><c>{res:Loc Key}</c>: the translated text, re-read when the language changes.</summary>
[MarkupExtensionReturnType(typeof(object))]
public sealed class LocExtension(string key) : MarkupExtension
{
    public string Key { get; set; } = key;

    public override object ProvideValue(IServiceProvider serviceProvider)
        => new Binding($"[{Key}]") { Source = Loc.Instance, Mode = BindingMode.OneWay }.ProvideValue(serviceProvider);
}
