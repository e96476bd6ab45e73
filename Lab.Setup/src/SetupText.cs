/*
 * Holds every message Setup shows, in Kurdish, Arabic and English, and picks one by key and
 * language code. Callers pass a key, such as the one a SetupException carries, together with one
 * of the codes in Languages. Get returns that language's text, and RightToLeft tells the window
 * which way to lay it out. Texts is built once when the class is first used and is only read after
 * that.
 */
namespace Lab.Setup;

public static class SetupText
{
    /// <summary>
    /// These are the codes that Get and RightToLeft understand, with ku first. Get treats any other
    /// code as ku.
    /// </summary>
    public static readonly string[] Languages = ["ku", "ar", "en"];

    /// <summary>
    /// Each key maps to one tuple in ku, ar, en order, the same order as Languages. Keys use the
    /// default case-sensitive comparer, so "title" finds nothing. A new message needs all three
    /// texts, and a key missing here comes back from Get as the key itself. Several Err texts tell
    /// the user that nothing changed or that the program works as before, so they fit only failures
    /// that left the install untouched. The ServerAddress example, a bare IPv4 address, is a form
    /// SetupPlan.ServerAddress accepts, and it fills in port 5443.
    /// </summary>
    private static readonly Dictionary<string, (string Ku, string Ar, string En)> Texts = new()
    {
        ["Title"] = ("دامەزراندنی ShowDay Lab Pro", "تثبيت ShowDay Lab Pro", "ShowDay Lab Pro Setup"),
        ["Subtitle"] = ("هەموو شتێک لەم فۆڵدەرەوە دادەمەزرێت. هیچ شتێک لە ئینتەرنێتەوە دانابەزێنرێت.",
                        "يُثبَّت كل شيء من هذا المجلد. لا يُنزَّل أي شيء من الإنترنت.",
                        "Everything is installed from this folder. Nothing is downloaded from the internet."),
        ["ChooseMode"] = ("ئەم کۆمپیوتەرە چییە؟", "ما هو هذا الحاسوب؟", "What is this computer?"),
        ["ModeServer"] = ("کۆمپیوتەری سەرەکی (سێرڤەر)", "الحاسوب الرئيسي (الخادم)", "The main computer (server)"),
        ["ModeServerHelp"] = ("بنکەی زانیاری و بەرنامەی سێرڤەر لێرە دادەنرێن. تەنها یەک کۆمپیوتەر لە تاقیگەکەدا.",
                              "تُثبَّت هنا قاعدة البيانات وبرنامج الخادم. حاسوب واحد فقط في المختبر.",
                              "The database and the server program go here. Only one computer in the laboratory."),
        ["ModeComputer"] = ("کۆمپیوتەرێکی تری تاقیگە", "حاسوب آخر في المختبر", "Another laboratory computer"),
        ["ModeComputerHelp"] = ("تەنها بەرنامەکە دادەنرێت و بە سێرڤەرەوە دەبەسترێت.",
                                "يُثبَّت البرنامج فقط ويتصل بالخادم.",
                                "Only the program is installed; it connects to the server."),
        ["ServerAddress"] = ("ناوی کۆمپیوتەری سەرەکی یان ناونیشانەکەی (وەک 192.168.1.10)",
                             "اسم الحاسوب الرئيسي أو عنوانه (مثل 192.168.1.10)",
                             "The main computer's name or address (like 192.168.1.10)"),
        ["Restore"] = ("گەڕاندنەوە لە یەدەگی کۆمپیوتەرە کۆنەکە", "استعادة من نسخة احتياطية للحاسوب القديم",
                       "Restore from a backup of the old computer"),
        ["RestoreHelp"] = ("تەنها بۆ کۆمپیوتەرێکی سەرەکیی نوێ کە جێی کۆنەکە دەگرێتەوە.",
                           "فقط لحاسوب رئيسي جديد يحل محل القديم.",
                           "Only for a new main computer that replaces the old one."),
        ["BackupFile"] = ("فایلی یەدەگ (.sdlbak)", "ملف النسخة الاحتياطية (.sdlbak)", "Backup file (.sdlbak)"),
        ["Choose"] = ("هەڵبژاردن…", "اختيار…", "Choose…"),
        ["BackupPassword"] = ("وشەی نهێنیی یەدەگ", "كلمة سر النسخة الاحتياطية", "Backup password"),
        ["Install"] = ("دامەزراندن", "تثبيت", "Install"),
        ["Upgrade"] = ("نوێکردنەوە", "تحديث", "Update"),
        ["Uninstall"] = ("لابردنی بەرنامەکە", "إزالة البرنامج", "Remove the program"),
        ["UninstallHelp"] = ("بەرنامەکان لادەبرێن. زانیاریی تاقیگە و پاشەکەوتەکان دەمێننەوە.",
                             "تُزال البرامج. تبقى بيانات المختبر والنسخ الاحتياطية.",
                             "The programs are removed. The laboratory's data and backups stay."),
        ["UninstallAsk"] = ("دڵنیای لە لابردنی ShowDay Lab Pro لەم کۆمپیوتەرە؟",
                            "هل تريد إزالة ShowDay Lab Pro من هذا الحاسوب؟",
                            "Remove ShowDay Lab Pro from this computer?"),
        ["Installed"] = ("ShowDay Lab Pro پێشتر لێرە دامەزراوە. «نوێکردنەوە» زانیارییەکان دەهێڵێتەوە.",
                         "ShowDay Lab Pro مثبت هنا مسبقاً. «تحديث» يحتفظ بالبيانات.",
                         "ShowDay Lab Pro is already installed here. \"Update\" keeps the data."),
        ["Working"] = ("کار دەکات… تکایە ئەم پەنجەرەیە دامەخە.", "جارٍ العمل… لا تغلق هذه النافذة.",
                       "Working… please do not close this window."),
        ["Done"] = ("تەواو بوو.", "تم.", "Finished."),
        ["DoneServer"] = ("سێرڤەر کار دەکات. لە کۆمپیوتەرەکانی تر Setup.exe بکەرەوە و «کۆمپیوتەرێکی تری تاقیگە» هەڵبژێرە.",
                          "الخادم يعمل. شغّل Setup.exe على الحواسيب الأخرى واختر «حاسوب آخر في المختبر».",
                          "The server is running. On the other computers, run Setup.exe and choose \"Another laboratory computer\"."),
        ["DoneComputer"] = ("بەرنامەکە دامەزرا. لە یەکەم کردنەوەدا کۆدی بڕوانامەی سێرڤەر بەراورد بکە.",
                            "تم تثبيت البرنامج. عند أول تشغيل، تحقّق من رمز شهادة الخادم.",
                            "The program is installed. On first start, confirm the server's certificate code."),
        ["Open"] = ("کردنەوەی بەرنامەکە", "فتح البرنامج", "Open the program"),
        ["OpenGuides"] = ("ڕێنماییەکان", "الأدلة", "Guides"),
        ["Close"] = ("داخستن", "إغلاق", "Close"),
        ["Failed"] = ("دامەزراندن تەواو نەبوو.", "لم يكتمل التثبيت.", "Setup did not finish."),
        ["SeeLog"] = ("وردەکاری لە setup.log دایە:", "التفاصيل في setup.log:", "The details are in setup.log:"),
        ["ErrPayload"] = ("فایلەکانی Setup تەواو نین یان تێکچوون. فۆڵدەرەکە دووبارە کۆپی بکە.",
                          "ملفات الإعداد ناقصة أو تالفة. انسخ المجلد مرة أخرى.",
                          "Setup's files are missing or damaged. Copy the folder again."),
        ["ErrRuntime"] = ("Microsoft Visual C++ دانەمەزرا.", "لم يُثبَّت Microsoft Visual C++.",
                          "Microsoft Visual C++ could not be installed."),
        ["ErrShortcut"] = ("کورتەڕێ دروست نەکرا.", "تعذّر إنشاء الاختصار.", "The shortcut could not be made."),
        ["ErrAddress"] = ("ناونیشانی سێرڤەر دروست نییە.", "عنوان الخادم غير صحيح.", "The server address is not valid."),
        ["ErrRestoreOverExisting"] = ("سێرڤەر پێشتر لێرە هەیە. گەڕاندنەوە تەنها لە کۆمپیوتەرێکی بەتاڵدا دەکرێت.",
                                      "الخادم موجود هنا مسبقاً. الاستعادة فقط على حاسوب فارغ.",
                                      "A server is already here. A restore is only done on an empty computer."),
        ["ErrNewerInstalled"] = ("وەشانێکی نوێتر لەسەر ئەم کۆمپیوتەرە دامەزراوە. Setup ـی کۆنتر بەسەریدا دانانرێت. هیچ شتێک نەگۆڕا.",
                                 "نسخة أحدث مثبّتة على هذا الحاسوب. لا يُثبَّت إعداد أقدم فوقها. لم يتغيّر شيء.",
                                 "A newer version is installed on this computer. An older Setup is not installed over it. Nothing was changed."),
        ["ErrBackupBeforeUpdate"] = ("یەدەگ پێش نوێکردنەوە دروست نەبوو، بۆیە نوێکردنەوە ڕاگیرا. زانیارییەکان دەستیان لێنەدراوە. شوێنی یەدەگ بپشکنە و Setup دووبارە بکەرەوە.",
                                     "تعذّر إنشاء نسخة احتياطية قبل التحديث، فأُوقف التحديث. لم تُمسّ البيانات. افحص مكان النسخ الاحتياطي وأعد تشغيل الإعداد.",
                                     "The backup before the update could not be made, so the update stopped. The data was not touched. Check the backup place and run Setup again."),
        ["ErrIsServer"] = ("ئەم کۆمپیوتەرە سێرڤەرە. بە هەڵبژاردنی «کۆمپیوتەری سەرەکی» نوێی بکەرەوە.",
                           "هذا الحاسوب هو الخادم. حدّثه باختيار «الحاسوب الرئيسي».",
                           "This computer is the server. Update it with \"The main computer\"."),
        ["ErrDatabaseFolder"] = ("فۆڵدەری بنکەی زانیاری بەتاڵ نییە. هیچ شتێک نەسڕایەوە.", "مجلد قاعدة البيانات ليس فارغاً. لم يُحذف شيء.",
                                 "The database folder is not empty. Nothing was deleted."),
        ["ErrDatabase"] = ("بنکەی زانیاری دروست نەبوو یان دەستی پێنەکرد.", "تعذّر إنشاء قاعدة البيانات أو تشغيلها.",
                           "The database could not be created or started."),
        ["ErrDatabaseStop"] = ("بنکەی زانیاری نەوەستا، بۆیە نوێکردنەوە نەکرا. بەرنامەکە وەک خۆی کار دەکات. کۆمپیوتەرەکە Restart بکە و Setup دووبارە بکەرەوە.",
                               "لم تتوقف قاعدة البيانات، فلم يتم التحديث. البرنامج يعمل كما كان. أعد تشغيل الحاسوب ثم شغّل الإعداد مرة أخرى.",
                               "The database did not stop, so nothing was updated. The program works as before. Restart the computer and run Setup again."),
        ["ErrFileInUse"] = ("فایلێک لەلایەن بەرنامەیەکی ترەوە بەکاردێت. بەرنامەکە وەک خۆی کار دەکات. کۆمپیوتەرەکە Restart بکە و Setup دووبارە بکەرەوە.",
                            "ملف قيد الاستخدام من برنامج آخر. البرنامج يعمل كما كان. أعد تشغيل الحاسوب ثم شغّل الإعداد مرة أخرى.",
                            "A file is in use by another program. The program works as before. Restart the computer and run Setup again."),
        ["ErrPermissions"] = ("مۆڵەتی فۆڵدەرەکان دانەنران.", "تعذّر ضبط أذونات المجلدات.", "The folder permissions could not be set."),
        ["ErrRestore"] = ("گەڕاندنەوە سەرکەوتوو نەبوو. وشەی نهێنی یان فایلەکە بپشکنە.", "فشلت الاستعادة. تحقّق من كلمة السر أو الملف.",
                          "The restore failed. Check the password or the file."),
        ["ErrServer"] = ("بەرنامەی سێرڤەر وەڵامی نەدایەوە.", "برنامج الخادم لم يستجب.", "The server program did not answer."),
        ["ErrRun"] = ("بەرنامەیەکی ویندۆز نەکرایەوە.", "تعذّر تشغيل برنامج من Windows.", "A Windows program could not be started."),
        ["ErrUnexpected"] = ("هەڵەیەکی چاوەڕواننەکراو ڕوویدا.", "حدث خطأ غير متوقع.", "Something unexpected went wrong."),
        ["NeedAddress"] = ("ناوی کۆمپیوتەری سەرەکی بنووسە.", "اكتب اسم الحاسوب الرئيسي.", "Type the main computer's name."),
        ["NeedBackup"] = ("فایلی یەدەگ و وشەی نهێنییەکەی دابنێ.", "اختر ملف النسخة الاحتياطية واكتب كلمة سرها.",
                          "Choose the backup file and type its password."),
    };

    /// <summary>
    /// Get never throws for an unknown key or language. Get("Nope", "en") returns "Nope", and
    /// Get("Done", "fr") returns the Kurdish text.
    /// </summary>
    public static string Get(string key, string language)
    {
        if (!Texts.TryGetValue(key, out var text))
        {
            // Returning the key makes a missing text show up on screen rather than stop Setup.
            return key;
        }

        // Only ar and en are matched exactly. Every other code, including an empty or null one,
        // gets Kurdish, the first entry in Languages.
        return language switch
        {
            "ar" => text.Ar,
            "en" => text.En,
            _ => text.Ku,
        };
    }

    /// <summary>
    /// Tells whether Get would find a real text. Get alone cannot show a miss, because it returns a
    /// string either way.
    /// </summary>
    public static bool Has(string key)
    {
        return Texts.ContainsKey(key);
    }

    public static bool RightToLeft(string language)
    {
        // ku and ar are laid out right to left, since the Kurdish texts here are written in Arabic
        // script. en and any other code give false.
        return language is "ku" or "ar";
    }
}
