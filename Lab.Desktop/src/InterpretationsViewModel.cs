/*
 * Edits a library of named interpretation texts, each written in three languages and linked to any
 * chosen tests, through LabApiClient. LoadAsync refills Entries and Tests together, then refreshes
 * the form from the newly loaded copy of the selected entry. Selecting an entry or running New
 * sets the shared form fields, editingId and editingVersion. Save sends those fields and the ids
 * of the ticked tests as one request. When the save succeeds, the returned entry replaces or joins
 * the list, and its id and version are kept for the next save.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;

namespace Lab.Desktop;

/// The interpretations library — named standard texts, in three languages,
/// each attached to the tests it suits: none, or any of the chosen ones.
public sealed class InterpretationTestChoice : Observable
{
    private bool chosen;
    public InterpretationTestChoice(Guid id, string code, string name) { Id = id; Code = code; Name = name; }
    public Guid Id { get; }
    public string Code { get; }
    public string Name { get; }
    /// <summary>
    /// StartNew clears this flag and Fill sets it. SaveAsync sends the Id of every choice whose
    /// flag is set.
    /// </summary>
    public bool Chosen { get => chosen; set => Set(ref chosen, value); }
}

public sealed class InterpretationsViewModel : PageModel
{
    private readonly LabApiClient api;
    public ObservableCollection<Lab.Application.Interpretations.InterpretationDto> Entries { get; } = [];
    public ObservableCollection<InterpretationTestChoice> Tests { get; } = [];

    private Lab.Application.Interpretations.InterpretationDto? selected;
    /// <summary>
    /// Null means the form holds a new entry. The value is sent unchanged in the save request.
    /// </summary>
    private Guid? editingId;
    /// <summary>
    /// Holds the version of the entry last filled or saved, and 0 for a new one. It goes back to
    /// the server with each save.
    /// </summary>
    private uint editingVersion;

    public InterpretationsViewModel(LabApiClient api)
    {
        this.api = api;
        New = new Command(_ => StartNew());
        Save = new Command(async _ => await SaveAsync());
    }

    public Lab.Application.Interpretations.InterpretationDto? Selected
    {
        get => selected;
        // The form is filled only when Set reports a real change to a non-null entry. Clearing the
        // selection therefore leaves the form as it was, and picking the same entry again does not
        // refill it.
        set { if (Set(ref selected, value) && value is not null) Fill(value); }
    }

    private bool editing;
    public bool Editing { get => editing; private set => Set(ref editing, value); }

    private string name = "", textKu = "", textAr = "", textEn = "";
    private bool active = true;
    public string Name { get => name; set => Set(ref name, value); }
    public string TextKu { get => textKu; set => Set(ref textKu, value); }
    public string TextAr { get => textAr; set => Set(ref textAr, value); }
    public string TextEn { get => textEn; set => Set(ref textEn, value); }
    public bool Active { get => active; set => Set(ref active, value); }

    public ICommand New { get; }
    public ICommand Save { get; }

    public async Task LoadAsync()
    {
        await RunAsync(async () =>
        {
            var entries = await api.InterpretationsAsync(all: true);
            var tests = await api.TestSetupListAsync();
            Entries.Clear(); foreach (var entry in entries) Entries.Add(entry);
            Tests.Clear();
            foreach (var t in tests) Tests.Add(new InterpretationTestChoice(t.TestId, t.Code, t.Name));
        });
        // This runs after RunAsync whatever its outcome. The selected entry is matched by Id among
        // the loaded entries, so the form takes their current texts and version; if no entry
        // matches, the form is left untouched.
        var current = Selected;
        if (current is not null && Entries.FirstOrDefault(entry => entry.Id == current.Id) is { } fresh) Fill(fresh);
    }

    private void StartNew()
    {
        // The field is written directly and the change raised by hand, so the setter's Fill path
        // is skipped.
        selected = null; OnPropertyChanged(nameof(Selected));
        editingId = null; editingVersion = 0;
        Name = TextKu = TextAr = TextEn = "";
        Active = true;
        foreach (var t in Tests) t.Chosen = false;
        Editing = true;
        Say(null);
    }

    private void Fill(Lab.Application.Interpretations.InterpretationDto entry)
    {
        editingId = entry.Id; editingVersion = entry.Version;
        Name = entry.Name; TextKu = entry.TextKu; TextAr = entry.TextAr; TextEn = entry.TextEn;
        Active = entry.Active;
        foreach (var t in Tests) t.Chosen = entry.TestIds.Contains(t.Id);
        Editing = true;
        Say(null);
    }

    private async Task SaveAsync()
    {
        Lab.Application.Interpretations.InterpretationDto? saved = null;
        // The method stops if RunAsync reports failure or if no entry came back.
        if (!await RunAsync(async () =>
        {
            saved = await api.SaveInterpretationAsync(new Lab.Application.Interpretations.SaveInterpretationRequest(
                editingId, Name, TextKu, TextAr, TextEn,
                [.. Tests.Where(t => t.Chosen).Select(t => t.Id)], Active, editingVersion));
        }, "Saved") || saved is null) return;

        // A match by Id is replaced in place, keeping its position in the list. An entry saved for
        // the first time is appended instead.
        int index = Entries.ToList().FindIndex(entry => entry.Id == saved.Id);
        if (index >= 0) Entries[index] = saved; else Entries.Add(saved);
        // Writing the field skips Fill, since the form already holds what was just saved.
        selected = saved; OnPropertyChanged(nameof(Selected));
        // A second Save then updates this entry, using its new version, instead of creating
        // another.
        editingId = saved.Id; editingVersion = saved.Version;
    }
}
