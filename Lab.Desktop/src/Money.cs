using System.Globalization;

namespace Lab.Desktop;

/// <summary>
/// The domain's money rules plus the two the screens need for a price that may be missing. It
/// stands in for Lab.Domain.Money inside the desktop, so the domain's rules are passed through.
/// </summary>
public static class Money
{
    public static bool IsAmount(decimal value) => Domain.Money.IsAmount(value);
    public static bool IsCount(decimal value) => Domain.Money.IsCount(value);
    public static string Format(decimal value) => Domain.Money.Format(value);

    /// <summary>No price shows as nothing.</summary>
    public static string Text(decimal? value) => value is { } v ? Format(v) : "";

    /// <summary>Blank is "no price yet" (true, null); otherwise a price the domain accepts.</summary>
    public static bool TryParse(string? text, out decimal? price)
    {
        price = null;
        var typed = PatientsViewModel.Digits((text ?? "").Trim()).Replace("٫", ".").Replace("٬", ",");
        if (typed.Length == 0) return true;
        if (!decimal.TryParse(typed, NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands,
                CultureInfo.InvariantCulture, out var value) || !Domain.Price.IsValid(value)) return false;
        price = value;
        return true;
    }
}
