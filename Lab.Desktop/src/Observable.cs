using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;

namespace Lab.Desktop;

/// <summary>The base of every row and view model the screens bind to.</summary>
public abstract class Observable : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    /// <summary>True when the value changed (and the change was raised).</summary>
    protected bool Set<T>(ref T field, T value, [CallerMemberName] string name = "")
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(name);
        return true;
    }
}

/// <summary>A button's action; every command is always enabled.</summary>
public sealed class Command : ICommand
{
    private readonly Func<object?, Task> run;

    public Command(Action<object?> action) => run = p => { action(p); return Task.CompletedTask; };
    public Command(Func<object?, Task> action) => run = action;

    public event EventHandler? CanExecuteChanged { add { } remove { } }
    public bool CanExecute(object? parameter) => true;
    public async void Execute(object? parameter) => await run(parameter);
}

/// <summary>A page: a busy flag, one message line, and requests that say their own failures.</summary>
public abstract class PageModel : Observable
{
    private bool busy;
    private string? messageKey;
    private string? messageText;
    private bool messageIsError;

    protected PageModel() => Loc.Instance.PropertyChanged += (_, e) =>
    {
        // Loc raises three names per switch; the texts are redrawn once.
        if (e.PropertyName != nameof(Loc.Language)) return;
        OnPropertyChanged(nameof(Message));
        OnLanguageChanged();
    };

    public bool Busy { get => busy; private set => Set(ref busy, value); }

    /// <summary>Composed text wins over a key; a key with a translation is shown translated, any other goes through Loc.Error.</summary>
    public string Message => messageText ?? (messageKey is not null
        ? Loc.Strings.ContainsKey(messageKey) ? Loc.Instance[messageKey] : Loc.Error(messageKey)
        : "");

    public bool MessageIsError => messageIsError;

    protected void Say(string? key = null, bool error = false)
    {
        messageText = null;
        messageKey = key;
        messageIsError = error;
        OnPropertyChanged(nameof(Message));
        OnPropertyChanged(nameof(MessageIsError));
    }

    protected void SayText(string text, bool error)
    {
        Say(null, error);
        messageText = text;
        OnPropertyChanged(nameof(Message));
    }

    /// <summary>Runs one request; false (and the error said) when it failed, else says <paramref name="doneKey"/>.</summary>
    protected async Task<bool> RunAsync(Func<Task> work, string? doneKey = null)
    {
        Busy = true;
        try { await work(); }
        catch (ApiException ex) { Say(ex.Code, true); return false; }
        finally { Busy = false; }
        Say(doneKey);
        return true;
    }

    protected virtual void OnLanguageChanged() { }
}

/// <summary>A tickable role or department in the user editor.</summary>
public sealed class Choice(string key, Guid id, string name, bool isChecked) : Observable
{
    private bool isChecked = isChecked;
    public string Key { get; } = key;
    public Guid Id { get; } = id;
    public string Name { get; } = name;
    public bool IsChecked { get => isChecked; set => Set(ref isChecked, value); }
}
