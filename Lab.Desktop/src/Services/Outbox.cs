using System.IO;
using System.Text.Json;

namespace Lab.Desktop.Services;

/// <summary>One write kept while the server could not be reached.</summary>
public sealed class OutboxItem
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Server { get; set; } = "";
    public Guid Owner { get; set; }
    public string Method { get; set; } = "";
    public string Path { get; set; } = "";
    public byte[]? Body { get; set; }
    public string? ContentType { get; set; }
    /// <summary>The Idempotency-Key every attempt carries, so a write lands once.</summary>
    public string Key { get; set; } = "";
    public DateTimeOffset SavedAt { get; set; }
    public DateTimeOffset? TriedAt { get; set; }
    /// <summary><see cref="OutboxState.Waiting"/> or <see cref="OutboxState.Refused"/>.</summary>
    public string State { get; set; } = OutboxState.Waiting;
    /// <summary>The server's error code for a refused item.</summary>
    public string? Problem { get; set; }
}

/// <summary>
/// The per-machine queue of saved work, kept on disk in the order it was saved, so
/// work survives a restart and is sent when the server is back.
/// </summary>
public sealed class Outbox
{
    private readonly string file;
    private readonly List<OutboxItem> items;

    public Outbox(string? file = null)
    {
        this.file = file ?? DefaultFile;
        try
        {
            items = File.Exists(this.file)
                ? JsonSerializer.Deserialize<List<OutboxItem>>(File.ReadAllText(this.file)) ?? []
                : [];
        }
        catch (Exception e) when (e is JsonException or IOException or UnauthorizedAccessException) { items = []; }
    }

    public static string DefaultFile => System.IO.Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TalroRo", "outbox.json");

    public event Action? Changed;

    public IReadOnlyList<OutboxItem> All => items.ToArray();

    /// <summary>This server's and this owner's items, oldest first.</summary>
    public IReadOnlyList<OutboxItem> Of(string server, Guid owner)
        => items.Where(i => i.Owner == owner && string.Equals(i.Server, server, StringComparison.OrdinalIgnoreCase)).ToArray();

    public void Add(OutboxItem item) { items.Add(item); Save(); }

    public void Retry(Guid id) => Change(id, i => { i.State = OutboxState.Waiting; i.Problem = null; });

    public void Remove(Guid id) { if (items.RemoveAll(i => i.Id == id) > 0) Save(); }

    public void Tried(Guid id, DateTimeOffset at) => Change(id, i => i.TriedAt = at);

    public void Refused(Guid id, string code, DateTimeOffset at)
        => Change(id, i => { i.State = OutboxState.Refused; i.Problem = code; i.TriedAt = at; });

    private void Change(Guid id, Action<OutboxItem> change)
    {
        if (items.FirstOrDefault(i => i.Id == id) is not { } item) return;
        change(item);
        Save();
    }

    private void Save()
    {
        try
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file)!);
            // Written aside and moved over, as the settings are, so a failed write keeps the old
            // queue on disk; the work is still held for this run.
            var tmp = file + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(items));
            File.Move(tmp, file, overwrite: true);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
        Changed?.Invoke();
    }
}
