using System.Globalization;
using System.Linq;
using Lab.Desktop.Localization;
using Lab.Application.Finance;
using Lab.Domain;

namespace Lab.Desktop;

/// <summary>Amounts are typed digit by digit, like prices everywhere else:
/// ASCII digits, an optional thousands mark Arabic writes, and big enough for a whole day's till.</summary>
public static class AmountText
{
    public static bool TryParse(string? text, out decimal amount)
    {
        amount = 0;
        // After Digits, commas, the Arabic thousands mark and spaces are removed before the digit
        // check.
        var part = PatientsViewModel.Digits((text ?? "").Trim()).Replace(",", "").Replace("٬", "").Replace(" ", "");
        // Only 1 to 13 ASCII digits pass, so a decimal point or sign fails and leaves amount at 0.
        if (part.Length is 0 or > 13 || !part.All(char.IsAsciiDigit)) return false;
        amount = decimal.Parse(part, NumberStyles.None, CultureInfo.InvariantCulture);
        return true;
    }

    public static string Of(decimal amount) => Money.Format(amount);

    /// <summary>An amount followed by the name of its currency.</summary>
    public static string Dinars(decimal amount) => Money.Format(amount) + " " + Loc.Instance["Dinar"];
}
