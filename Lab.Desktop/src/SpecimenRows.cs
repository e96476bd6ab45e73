using Lab.Application.Specimens;
using Lab.Desktop.Localization;
using Lab.Domain;
using System.Collections.ObjectModel;

namespace Lab.Desktop;

// One order still waiting for specimens: who it is for, how urgent it is, and how many
// tests are pending.
public sealed class PendingOrderRow(PendingOrderDto dto) : Observable
{
    public PendingOrderDto Dto { get; } = dto;
    public string OrderNo => Dto.OrderNo;
    public string PatientNo => Dto.PatientNo;
    public string PatientName => Dto.PatientName;
    /// <summary>
    /// The priority must equal "urgent" exactly, case included.
    /// </summary>
    public bool IsUrgent => Dto.Priority == "urgent";
    public string PriorityText => OrdersViewModel.PriorityText(Dto.Priority);
    public int PendingTests => Dto.PendingTests;
    public string CreatedText => SpecimensViewModel.Time(Dto.CreatedAt);

    /// <summary>
    /// Called after a language change so the priority text is read again.
    /// </summary>
    public void Retitle() => OnPropertyChanged(nameof(PriorityText));
}

// One specimen in the list.

public sealed class SpecimenRow(SpecimenSummaryDto dto) : Observable
{
    public SpecimenSummaryDto Dto { get; } = dto;

    public string SpecimenNo => Dto.SpecimenNo;
    public string SpecimenType => Dto.SpecimenType;
    public string OrderNo => Dto.OrderNo;
    public string PatientText => $"{Dto.PatientNo} — {Dto.PatientName}";
    public bool IsUrgent => Dto.Priority == "urgent";
    public int TestCount => Dto.TestCount;
    public string StatusText => SpecimensViewModel.StatusText(Dto.Status);

    public bool IsRejected => Dto.Status == "rejected";
    public bool IsReceived => Dto.Status == "received";
    public string CollectedText => SpecimensViewModel.Time(Dto.CollectedAt);
    public void Retitle() => OnPropertyChanged(nameof(StatusText));
}

// One test of a collect group. Tests are checked by default.
public sealed class CollectTest : Observable
{
    private bool isSelected;

    public CollectTest(SpecimenTestDto dto)
    {
        Dto = dto;
        isSelected = true;
    }

    public SpecimenTestDto Dto { get; }
    public string Code => Dto.TestCode;
    public string Name => Dto.TestName;
    public string Department => Dto.DepartmentCode;

    public bool IsSelected { get => isSelected; set => Set(ref isSelected, value); }
}

// One specimen to take: check the tests, set the type, and take them all at once.
public sealed class CollectGroup : Observable
{
    /// <summary>
    /// Null until the first successful BuildRequest.
    /// </summary>
    private Guid? key;

    // What the carried key was minted for (order + type + test ids).
    private string keyFor = "";
    private string specimenType;

    public CollectGroup(CollectionGroupDto dto, int index)
    {
        Index = index;
        specimenType = dto.SpecimenType;
        foreach (var t in dto.Tests)
            Tests.Add(new(t));
    }

    public int Index { get; }

    /// <summary>The tests of this group, each checked by default.</summary>
    public ObservableCollection<CollectTest> Tests { get; } = [];

    /// <summary>The specimen type; editable.</summary>
    public string SpecimenType { get => specimenType; set => Set(ref specimenType, value ?? ""); }

    /// <summary>The collect request for the TICKED tests — or why there is nothing to take.</summary>
    public (CollectRequest? Request, string? ErrorKey) BuildRequest(Guid orderId)
    {
        // Only ticked tests are sent. Unticking every test gives specimen_no_tests.
        var ids = Tests.Where(t => t.IsSelected).Select(t => t.Dto.OrderItemId).ToArray();
        if (ids.Length == 0)
            return (null, "specimen_no_tests");
        var type = SpecimenType.Trim();
        if (type.Length == 0)
            return (null, "specimen_type_required");

        // Same tests, same type, same key; another test means a new one.
        var fingerprint = string.Join("|", orderId, type, string.Join(",", ids.Order()));
        // Only the last fingerprint is remembered. A retry with no change resends the same key,
        // while switching away and back mints a new one.
        if (key is null || keyFor != fingerprint)
        {
            key = Guid.NewGuid();
            keyFor = fingerprint;
        }
        // The trimmed type is sent, not the typed text.
        return (new(key.Value, orderId, ids, type, null), null);
    }
}

/// <summary>
/// A choice whose Code stays fixed while Name is looked up on every read. Retitle refreshes Name
/// after a language change, and ToString gives the Code.
/// </summary>
public sealed class NamedChoice(string code, string key) : Observable
{
    public string Code { get; } = code;
    public string Name => Loc.Instance[key];

    public void Retitle() => OnPropertyChanged(nameof(Name));
    public override string ToString() => Code;
}
