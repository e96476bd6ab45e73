/*
 * Wrap quality and instrument DTOs as bindable rows that turn their data into display text: a
 * title, a detail line, and flags the views use to enable actions. Localized parts are read from
 * Loc.Instance each time a property is read, so after a language change each row's Retitle raises
 * the properties that contain localized text. Permission to act on a row is fixed when the row is
 * built, from the flag passed in.
 */
using System.Globalization;
using Lab.Application.Quality;
using Lab.Desktop.Localization;
using Lab.Domain;

namespace Lab.Desktop;

/// <summary>Today's QC for one test, as the bench sees it: the state they block on, and which
/// controls live there.</summary>
public sealed class QcStatusRow(QcTestStateDto dto) : Observable
{
    public QcTestStateDto Dto { get; } = dto;
    public string Key => Dto.TestCode;
    public string Title => $"{Dto.TestCode} — {Dto.TestName} · {Dto.DepartmentCode}";
    public string StateText => ResultsViewModel.QcText(Dto.State);
    public bool Blocks => QcState.Blocks(Dto.State);
    /// <summary>
    /// One line per control. A control with no latest pass reads as not run today; otherwise the
    /// line shows its latest value, pass or fail, and time. An expired note is appended when it
    /// applies. LatestValue and LatestAt are read only when LatestPass has a value.
    /// </summary>
    public string Detail =>
        string.Join(Environment.NewLine, Dto.Controls.Select(c =>
            $"{c.ComponentCode} · {c.Level} · {c.LotNo}: " +
            (c.LatestPass is not { } pass ? Loc.Instance["QcNotRunToday"]
                : $"{RangeNumber.Text(c.LatestValue.GetValueOrDefault())} — {Loc.Instance[pass ? "QcPass" : "QcFail"]} · {SpecimensViewModel.Time(c.LatestAt!.Value)}")
            + (c.Expired ? " · " + Loc.Instance["QcControlExpiredState"] : "")));
    /// <summary>
    /// Title holds no localized text, so only StateText and Detail are raised.
    /// </summary>
    public void Retitle() { OnPropertyChanged(nameof(StateText)); OnPropertyChanged(nameof(Detail)); }
}

/// <summary>One QC result. A failed run can take a corrective action, typed in its own field.</summary>
public sealed class QcRunRow : Observable
{
    /// <summary>
    /// Fixed at construction, so a change in permission needs newly built rows.
    /// </summary>
    private readonly bool canWrite;
    private string action;

    public QcRunRow(QcRunDto dto, bool canWrite)
    {
        this.canWrite = canWrite;
        Dto = dto;
        action = "";
    }

    public QcRunDto Dto { get; }
    public string Key => Dto.Id.ToString(CultureInfo.InvariantCulture);
    public string Title => $"{Dto.TestCode} · {Dto.ComponentCode} · {Dto.Level} · {Dto.LotNo}";
    public string Detail =>
        $"{SpecimensViewModel.Time(Dto.At)} · {Dto.By}" + (Dto.Note is null ? "" : " · " + Dto.Note) +
        $" · {Loc.Instance["QcRange"]} {RangeNumber.Text(Dto.Low)} – {RangeNumber.Text(Dto.High)}" +
        (Dto.CorrectiveAction is null ? "" : Environment.NewLine + $"{Loc.Instance["QcAction"]}: {Dto.CorrectiveAction} · {Dto.ActionBy}");
    public string ValueText => RangeNumber.Text(Dto.Value) + (Dto.Unit is null ? "" : " " + Dto.Unit) +
        " — " + Loc.Instance[Dto.Pass ? "QcPass" : "QcFail"];
    public bool Failed => !Dto.Pass;
    /// <summary>
    /// True only for a failed run with no corrective action yet, and only when the row was built
    /// with write access.
    /// </summary>
    public bool NeedsAction => canWrite && !Dto.Pass && Dto.CorrectiveAction is null;
    /// <summary>
    /// A null from the view is stored as an empty string.
    /// </summary>
    public string Action { get => action; set => Set(ref action, value ?? ""); }
    public void Retitle() { OnPropertyChanged(nameof(Detail)); OnPropertyChanged(nameof(ValueText)); }
}

/// <summary>One control material at one level and its lot. Stopping or starting it is for a
/// member who may manage quality.</summary>
public sealed class QcControlRow(QcControlDto dto, bool canManage) : Observable
{
    public QcControlDto Dto { get; } = dto;
    /// <summary>
    /// Joins test, component, level and lot with underscores.
    /// </summary>
    public string Key => $"{Dto.TestCode}_{Dto.ComponentCode}_{Dto.Level}_{Dto.LotNo}";
    public string Title => $"{Dto.TestCode} · {Dto.ComponentCode} · {Dto.Level} — {Dto.Material}" +
        (Dto.IsActive ? "" : " · " + Loc.Instance["Inactive"]) + (Dto.Expired ? " · " + Loc.Instance["QcControlExpiredState"] : "");
    public string Detail =>
        $"{Loc.Instance["QcLot"]} {Dto.LotNo} · {string.Format(Loc.Instance["ExpiresOn"], DayText.Of(Dto.ExpiryDate))} · {Loc.Instance["QcRange"]} {RangeNumber.Text(Dto.Low)} – {RangeNumber.Text(Dto.High)}" +
        (Dto.Unit is null ? "" : " " + Dto.Unit) + (Dto.InstrumentCode is null ? "" : " · " + Dto.InstrumentCode) + " · " + Dto.CreatedBy;
    public bool CanStop => canManage && Dto.IsActive;
    /// <summary>
    /// An expired control can still be stopped but never started again.
    /// </summary>
    public bool CanStart => canManage && !Dto.IsActive && !Dto.Expired;
    public void Retitle() { OnPropertyChanged(nameof(Title)); OnPropertyChanged(nameof(Detail)); }
}

/// <summary>A clinic's analyzer in the catalog — code, department, what it is.</summary>
public sealed class InstrumentRow(InstrumentDto dto) : Observable
{
    public InstrumentDto Dto { get; } = dto;
    public string Key => Dto.Code;
    public string Title => $"{Dto.Code} — {Dto.Name} · {Dto.DepartmentCode}" +
        (Dto.IsActive ? "" : " · " + Loc.Instance["Inactive"]);
    /// <summary>
    /// The kind label comes from the key InstrumentKind_ plus the kind code; model and serial are
    /// appended only when present.
    /// </summary>
    public string Detail => Loc.Instance["InstrumentKind_" + Dto.Kind] +
        (Dto.Model is null ? "" : " · " + Dto.Model) + (Dto.SerialNo is null ? "" : " · " + Dto.SerialNo);

    /// <summary>Recomputes every label after a language change.</summary>
    public void Retitle() { OnPropertyChanged(nameof(Title)); OnPropertyChanged(nameof(Detail)); }
}
