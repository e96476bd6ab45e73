using System.Globalization;

namespace Lab.Infrastructure.Reports;

/// <summary>
/// The printed report's own sentences, in all three languages.
///
/// These are not the UI's strings. The UI's locale files may be edited by anyone with the source tree
/// (and will be, by translators); the report is a legal document and can only be the running backend's
/// own words, baked in.
///
/// Kurdish uses Central Kurdish orthography — "پشکنین" (analysis). The Arabic is the modern report form.
/// A key that exists in no locale comes back unchanged, which makes a missing label obvious on the page
/// rather than hidden.
/// </summary>
public static class ReportText
{
    /// <summary>
    /// Only the exact lowercase codes "ku" and "ar" pick their column; any other code, including
    /// "KU" or null, prints English. A missing key prints as the key itself.
    /// </summary>
    public static string Get(string key, string language) =>
        Words.TryGetValue(key, out var w)
            ? language switch { "ku" => w.Kurdish, "ar" => w.Arabic, _ => w.English }
            : key;

    /// <summary>
    /// Invariant culture keeps digits and separators the same whatever the server's culture is. For
    /// example, ("Page", "en", 2, 5) gives "Page 2 of 5". Passing fewer arguments than the wording
    /// has placeholders throws FormatException. Extra arguments are ignored.
    /// </summary>
    public static string Format(string key, string language, params object[] args) =>
        string.Format(CultureInfo.InvariantCulture, Get(key, language), args);

    /// <summary>
    /// This must name the same codes that Get maps to Kurdish and Arabic. Any other code lays out
    /// left to right.
    /// </summary>
    public static bool IsRightToLeft(string language) => language is "ku" or "ar";

    /// <summary>
    /// This is re-enumerated on every access. It reads the live table, so every key appears once
    /// with all three wordings.
    /// </summary>
    public static IEnumerable<(string Key, string Ku, string Ar, string En)> All =>
        Words.Select(w => (w.Key, w.Value.Kurdish, w.Value.Arabic, w.Value.English));

    /// <summary>
    /// The keys use the default ordinal, case-sensitive comparer, so "male" and "Male" would be
    /// different entries. The indexer-style initializer assigns rather than adds, so a repeated key
    /// silently replaces the earlier wording instead of throwing.
    /// </summary>
    private static readonly Dictionary<string, (string Kurdish, string Arabic, string English)> Words = new()
    {
        // Titles.
        ["LabReport"] = ("ڕاپۆرتی تاقیگە", "تقرير المختبر", "Laboratory report"),
        ["Combined"] = ("ڕاپۆرتی گشتی", "التقرير الشامل", "Combined report"),

        // Patient and order rows. Colons belong to the printer, not the words.
        ["Patient"] = ("ناوی نەخۆش", "اسم المريض", "Patient"),
        ["PatientNo"] = ("ژمارەی نەخۆش", "رقم المريض", "Patient no."),
        ["SexAge"] = ("ڕەگەز / تەمەن", "الجنس / العمر", "Sex / age"),
        ["OrderNo"] = ("ژمارەی داواکاری", "رقم الطلب", "Order no."),
        ["Doctor"] = ("پزیشکی نێردەر", "الطبيب المُحيل", "Referring doctor"),
        ["Ordered"] = ("کاتی داواکاری", "وقت الطلب", "Ordered"),

        // Test table headers.
        ["Test"] = ("پشکنین", "التحليل", "Test"),
        ["Result"] = ("ئەنجام", "النتيجة", "Result"),
        ["Unit"] = ("یەکە", "الوحدة", "Unit"),
        ["Reference"] = ("مەودای ئاسایی", "المدى المرجعي", "Reference interval"),
        ["Flag"] = ("نیشانە", "العلامة", "Flag"),

        // Specimen line and provenance.
        ["Specimen"] = ("نموونە", "العينة", "Specimen"),
        ["Collected"] = ("وەرگیرا", "سُحبت", "collected"),
        ["Received"] = ("گەیشتە تاقیگە", "استُلمت", "received"),
        ["ReleasedAt"] = ("ئازادکرا", "صدرت", "released"),
        ["By"] = ("لەلایەن", "بواسطة", "by"),
        ["Method"] = ("ڕێگا", "الطريقة", "method"),

        // States of a test with no released result.
        ["Pending"] = ("هێشتا ئامادە نییە — دواتر دەدرێت", "غير جاهزة بعد — تصدر لاحقاً", "Not ready yet — to follow"),
        ["Unreleased"] = ("ئازاد نەکراوە", "غير صادرة", "not released"),
        ["Amended"] = ("ڕاستکراوەتەوە", "مُصحّحة", "Amended"),

        ["Interpretation"] = ("لێکدانەوە", "التفسير", "Interpretation"),

        // {0} version, {1} the corrected result.
        ["AmendedNote"] = ("ئەم ئەنجامە ڕاستکراوەتەوە (وەشانی {0}): {1}",
                           "صُحّحت هذه النتيجة (النسخة {0}): {1}",
                           "This result was corrected (version {0}): {1}"),
        ["ReleasedBy"] = ("ئازادکراوە لەلایەن", "أصدرها", "Released by"),

        // Flag legend.
        ["Legend"] = ("L نزم · H بەرز · LL / HH مەترسیدار · A نائاسایی",
                      "L منخفض · H مرتفع · LL / HH حرج · A غير طبيعي",
                      "L low · H high · LL / HH critical · A abnormal"),

        // Page number. {0} current page, {1} total.
        ["Page"] = ("پەڕەی {0} لە {1}", "صفحة {0} من {1}", "Page {0} of {1}"),

        // {0} ref, {1} version, {2} issued time, {3} issuer name, {4} fingerprint.
        ["Footer"] = ("ڕاپۆرت {0} · وەشانی {1} · دەرچوو {2} لەلایەن {3} · پەنجەمۆر {4}",
                      "تقرير {0} · النسخة {1} · صدر {2} بواسطة {3} · البصمة {4}",
                      "Report {0} · version {1} · issued {2} by {3} · fingerprint {4}"),
        ["Replaces"] = ("لە جیاتی وەشانی {0}", "بدلاً من النسخة {0}", "replaces version {0}"),
        ["Draft"] = ("ڕەشنووس — بۆ بەکارهێنانی پزیشکی نییە",
                     "مسودة — ليست للاستخدام الطبي",
                     "DRAFT — not for clinical use"),
        ["DraftMark"] = ("DRAFT ڕەشنووس", "DRAFT مسودة", "DRAFT"),
        ["Sample"] = ("نموونەی فۆرم — زانیاریی دروستکراو، نەخۆشی ڕاستەقینە نییە",
                      "نموذج للشكل — بيانات مصطنعة، ليست لمريض حقيقي",
                      "FORM SAMPLE — made-up data, not a real patient"),
        ["SampleMark"] = ("SAMPLE", "SAMPLE", "SAMPLE"),
        ["Demo"] = ("زانیاریی تاقیکردنەوە (Demo) — بۆ بەکارهێنانی پزیشکی نییە",
                    "بيانات تجريبية (Demo) — ليست للاستخدام الطبي",
                    "DEMO DATA — not for clinical use"),

        // Enumerated values. Domain stores "male" etc.; the printer maps the value onto a key.
        ["male"] = ("نێر", "ذكر", "Male"),
        ["female"] = ("مێ", "أنثى", "Female"),
        ["unknown"] = ("نەزانراو", "غير معروف", "Unknown"),
        ["y"] = ("ساڵ", "سنة", "years"),
        ["m"] = ("مانگ", "شهر", "months"),
        ["d"] = ("ڕۆژ", "يوم", "days"),
        ["urgent"] = ("بەپەلە", "عاجل", "Urgent"),

        // Specimen condition, one word per flag. Keyed by the same values the UI lists.
        ["Condition"] = ("دۆخی نموونە", "حالة العينة", "specimen condition"),
        ["Condition_hemolyzed"] = ("هیمۆلایز", "متحللة (Hemolyzed)", "hemolyzed"),
        ["Condition_lipemic"] = ("چەوری زۆر (Lipemic)", "دهنية (Lipemic)", "lipemic"),
        ["Condition_icteric"] = ("زەردوویی (Icteric)", "يرقانية (Icteric)", "icteric"),
        ["Condition_clotted"] = ("مەیوو", "متخثرة", "clotted"),
        ["Condition_insufficient_volume"] = ("بڕی کەم", "كمية غير كافية", "insufficient volume"),
        ["Condition_other"] = ("تر", "أخرى", "other"),

        // What the Demo button gives the form. Synthetic throughout; nothing here identifies a
        // patient or validates a test.
        ["SamplePatient"] = ("نەخۆشی نموونەیی", "مريض نموذجي", "Sample patient"),
        ["SampleTest"] = ("پشکنینی نموونەیی", "تحليل نموذجي", "Sample test"),
    };
}
