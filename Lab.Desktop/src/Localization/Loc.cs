/*
 * Serves UI text in Kurdish, Arabic or English: the indexer reads the static string table for the
 * current language, and setting Language notifies bindings so every indexed string and the layout
 * direction refresh.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Lab.Desktop.Localization;

public sealed partial class Loc : INotifyPropertyChanged
{
    public static readonly IReadOnlyList<string> Languages;
    public static readonly IReadOnlyDictionary<string, (string Ku, string Ar, string En)> Strings;

    /// <summary>
    /// Error("x") reads "Err_x", falling back to "Err_server_error" when absent.
    /// </summary>
    public static string Error(string code) => Strings.ContainsKey("Err_" + code) ? Instance["Err_" + code] : Instance["Err_server_error"];

    private string language = "ku";
    public string Language
    {
        get => language;
        set
        {
            // Unsupported values become "ku"; reassigning the current language raises nothing.
            var lang = Languages.Contains(value) ? value : "ku";
            if (lang == language)
            {
                return;
            }

            language = lang;
            // "Item[]" tells WPF every indexer value changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Language)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FlowDirection)));
        }
    }

    public FlowDirection FlowDirection => language == "en" ? FlowDirection.LeftToRight : FlowDirection.RightToLeft;

    public string this[string key] => Get(key, language);

    /// <summary>
    /// Missing keys show as "[key]"; unlisted languages read Kurdish.
    /// </summary>
    public static string Get(string key, string language)
        => Strings.TryGetValue(key, out var t) ? (language switch { "ar" => t.Ar, "en" => t.En, _ => t.Ku }) : "[" + key + "]";

    public event PropertyChangedEventHandler? PropertyChanged;
}
