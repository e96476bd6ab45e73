namespace Lab.Desktop.Localization;

/// <summary>The string table: one entry per key, in Kurdish, Arabic and English.</summary>
public sealed partial class Loc
{
    public static Loc Instance { get; } = new();

    static Loc()
    {
        Languages = ["ku", "ar", "en"];
        Strings = new Dictionary<string, (string Ku, string Ar, string En)>
        {
            // key = (Kurdish, Arabic, English)
            ["Home"] = ("سەرەکی", "الرئيسية", "Home"),
            ["Settings"] = ("ڕێکخستن", "الإعدادات", "Settings"),
            ["SignIn"] = ("چوونەژوورەوە", "تسجيل الدخول", "Sign in"),
            ["SignOut"] = ("چوونەدەرەوە", "تسجيل الخروج", "Sign out"),
            ["Err_server_error"] = ("هەڵەیەک لە ڕاژەکار ڕوویدا", "حدث خطأ في الخادم", "The server could not do that"),
        };
    }
}
