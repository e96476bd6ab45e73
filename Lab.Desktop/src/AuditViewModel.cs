/*
 * Fetches audit events from the server with a limit argument of 500 and filters them in memory by
 * free text. Loading replaces the cached events and rebuilds the rows. Changing the filter or the
 * language rebuilds the rows from that cache with no server call.
 */
namespace Lab.Desktop;

using System.Collections.ObjectModel;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Windows.Input;

using Lab.Application.Security;
using Lab.Desktop.Services;

/// <summary>One event, rendered: when, what, and the best plain-language account there is of it.</summary>
public sealed record AuditRow(AuditDto Event, string Time, string Action, string Details);

public sealed class AuditViewModel : PageModel
{
    private readonly LabApiClient api;
    private List<AuditDto> events = [];
    public ObservableCollection<AuditRow> Rows { get; } = [];
    private string filter = "";

    public AuditViewModel(LabApiClient api)
    {
        this.api = api;
        Refresh = new Command(async _ => await LoadAsync());
    }

    public ICommand Refresh { get; }

    /// <summary>Free-text search across the action, actor, entity and details of each event.</summary>
    public string Filter
    {
        get => filter;
        set { if (Set(ref filter, value)) Show(); }
    }

    public Task LoadAsync() => RunAsync(async () =>
    {
        events = await api.AuditAsync(500);
        Show();
    });

    private void Show()
    {
        Rows.Clear();
        var f = Filter.Trim();
        foreach (var e in events)
        {
            var row = new AuditRow(e, e.OccurredAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"), ActionName(e.Action), Details(e));
            // The searched text holds both the localized and the raw action name, so a term in
            // either one matches.
            if (f.Length > 0 && !$"{row.Action} {e.Action} {e.Actor} {e.Entity} {e.EntityId} {row.Details}".Contains(f, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            Rows.Add(row);
        }
    }

    /// <summary>
    /// Falls back to the raw action when no Act_ key exists, instead of trusting the indexer for a
    /// missing key.
    /// </summary>
    public static string ActionName(string action)
        => Localization.Loc.Strings.ContainsKey("Act_" + action) ? Localization.Loc.Instance["Act_" + action] : action;

    private static readonly JsonSerializerOptions Readable = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static string Details(AuditDto e)
    {
        var parts = new List<string>();
        if (!string.IsNullOrEmpty(e.Reason))
        {
            parts.Add(e.Reason);
        }
        if (!string.IsNullOrEmpty(e.Changes))
        {
            // Parsing and serializing again compacts the JSON. Text that is not valid JSON is
            // shown exactly as stored.
            try { parts.Add(JsonSerializer.Serialize(JsonDocument.Parse(e.Changes).RootElement, Readable)); }
            catch (JsonException) { parts.Add(e.Changes); }
        }
        return string.Join(" · ", parts);
    }

    public void Clear()
    {
        events = [];
        Rows.Clear();
        Say();
    }

    protected override void OnLanguageChanged() => Show();
}
