/*
 * Backs a result-entry screen with bindable rows. ResultPartRow holds one typed result part, and
 * it re-validates and re-flags the value on each edit before notifying its owner through a
 * callback. ResultVersionRow turns one stored result version into localized title, detail and
 * value text. DepartmentFilter wraps a department for a filter list. Each class has a Retitle
 * method that re-raises change notifications for its localized text, so bound views can refresh
 * after a language switch.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Lab.Application.Results;
using Lab.Desktop.Localization;
using Lab.Domain;
using Loc = Lab.Desktop.Localization.Loc;
using WpfButton = System.Windows.Controls.Button;
using WpfColor = System.Windows.Media.Color;
using WpfKeyEventArgs = System.Windows.Input.KeyEventArgs;
using WpfMessageBox = System.Windows.MessageBox;
namespace Lab.Desktop;

/// <summary>One row of the result sheet.</summary>
public sealed class ResultPartRow : Observable
{
    /// <summary>
    /// Invoked only when Value really changes, and only after Flag and Problem have been
    /// recomputed.
    /// </summary>
    private readonly Action changed;
    private string value;
    private string? flag;
    private string? problem;
    public ResultPartRow(ResultPartDto dto, int index, bool editable, Action changed)
    {
        Dto = dto;
        Index = index;
        Editable = editable;
        this.changed = changed;
        // Numeric parts start from the formatted Number, and other parts start from Text, with
        // null becoming "", so value is never null.
        value = dto.ResultType == "numeric" ? RangeNumber.Text(dto.Number) : dto.Text ?? "";
        // A leading empty entry lets the user clear a choice, because a blank value recomputes to
        // no flag and no problem; other types keep an empty array.
        if (dto.ResultType == "choice") Choices = ["", .. dto.Choices];
        // Seeds Flag and Problem from the stored value without calling changed.
        Recompute();
    }

    public ResultPartDto Dto { get; }
    public int Index { get; }
    public bool Editable { get; }
    public bool ReadOnly => !Editable;
    public string Code => Dto.Code;
    public string Name => Dto.Name;
    public string? Section => Dto.Section;
    public bool HasSection => !string.IsNullOrWhiteSpace(Dto.Section);
    public bool IsNumeric => Dto.ResultType == "numeric";
    public bool IsChoice => Dto.ResultType == "choice";
    public bool IsText => Dto.ResultType == "text";
    /// <summary>
    /// True for numeric, text and any other non-choice type.
    /// </summary>
    public bool IsTyped => !IsChoice;
    public string Unit => Dto.Unit ?? "";
    public string[] Choices { get; } = [];

    /// <summary>The reference range, for the user to compare against.</summary>
    public string RangeText
    {
        get
        {
            // Text parts show no reference range, and other parts fall back to the localized
            // no-range label.
            if (IsText)
                return "";
            var range = ResultValues.RangeText(Dto.NormalLow, Dto.NormalHigh, Dto.NormalText);
            return string.IsNullOrEmpty(range) ? Loc.Instance["ResultNoRange"] : range;
        }
    }

    public string CriticalText
    {
        get
        {
            var range = ResultValues.RangeText(Dto.CriticalLow, Dto.CriticalHigh, Dto.CriticalText);
            // Yields "" when no critical limit exists, which makes HasCriticalLimit false.
            return string.IsNullOrEmpty(range) ? "" : $"{Loc.Instance["ResultCriticalLimit"]}: {range}";
        }
    }

    public bool HasCriticalLimit => CriticalText.Length > 0;

    public string Value
    {
        get => value;
        set
        {
            // Null is stored as "", and Set returning false for an unchanged value skips both the
            // recompute and the callback.
            if (!Set(ref this.value, value ?? ""))
                return;

            Recompute();
            changed();
        }
    }

    public string? Flag
    {
        get => flag;
        private set
        {
            // Dependent flag properties are raised only on an actual change.
            if (Set(ref flag, value))
                Flagged();
        }
    }

    public string? Problem
    {
        get => problem;
        private set
        {
            if (Set(ref problem, value))
                OnPropertyChanged(nameof(ProblemText));
        }
    }

    /// <summary>The problem as shown, translated for the user's language.</summary>
    public string ProblemText => problem is null ? "" : Loc.Error(problem);

    /// <summary>
    /// Only LL and HH count as critical and only L, H and A as abnormal, so N or null is neither.
    /// </summary>
    public bool IsCritical => flag is "LL" or "HH";
    public bool IsAbnormal => flag is "L" or "H" or "A";
    public string FlagText => ResultsViewModel.FlagText(flag);
    /// <summary>
    /// Whitespace-only input counts as no value, matching the blank path in Recompute and ToValue.
    /// </summary>
    public bool HasValue => value.Trim().Length > 0;
    private void Flagged()
    {
        OnPropertyChanged(nameof(IsCritical));
        OnPropertyChanged(nameof(IsAbnormal));
        OnPropertyChanged(nameof(FlagText));
    }

    /// <summary>Recompute the flag and any problem from what was typed, as the user types.</summary>
    private void Recompute()
    {
        var raw = value.Trim();
        // Cleared first so a stale problem never survives, and each branch sets Problem only on
        // failure.
        Problem = null;

        if (raw.Length == 0)
        {
            Flag = null;
            return;
        }

        // A rule is built only when at least one of its three fields is set; otherwise null
        // reaches ReferenceRules.
        var normal = Dto.NormalLow is not null || Dto.NormalHigh is not null || Dto.NormalText is not null
            ? new ReferenceRule { Kind = "normal", Low = Dto.NormalLow, High = Dto.NormalHigh, Text = Dto.NormalText } : null;
        var critical = Dto.CriticalLow is not null || Dto.CriticalHigh is not null || Dto.CriticalText is not null
            ? new ReferenceRule { Kind = "critical", Low = Dto.CriticalLow, High = Dto.CriticalHigh, Text = Dto.CriticalText } : null;

        switch (Dto.ResultType)
        {
            case "numeric":
                // A failed parse and a parse yielding null are both treated as an invalid number,
                // with no flag.
                if (!ResultValues.TryNumber(raw, out var number) || number is null)
                {
                    Problem = "result_number_invalid";
                    Flag = null;
                    return;
                }

                // Applied only when Dto.Decimals is set, and too many places leaves the row
                // unflagged.
                if (Dto.Decimals is { } places && ResultValues.DecimalsOf(number.Value) > places)
                {
                    Problem = "result_too_many_decimals";
                    Flag = null;
                    return;
                }

                Flag = ReferenceRules.Flag(number.Value, normal, critical);
                break;

            case "choice":
                // Matching ignores case, and the canonical spelling from Dto.Choices, not the
                // typed text, is what gets flagged.
                var choice = Dto.Choices.FirstOrDefault(c => string.Equals(c, raw, StringComparison.OrdinalIgnoreCase));
                if (choice is null)
                {
                    Problem = "result_not_a_choice";
                    Flag = null;
                    return;
                }

                Flag = ReferenceRules.FlagChoice(choice, normal, critical);
                break;

            default:
                // Over-long text gets a problem but keeps its value, and text results are never
                // flagged.
                if (raw.Length > ResultValues.MaxText)
                    Problem = "result_text_too_long";
                Flag = null;
                break;
        }
    }

    /// <summary>
    /// Sends the trimmed value, or null for a blank one.
    /// </summary>
    public ValueDto ToValue() => new(Code, HasValue ? value.Trim() : null);

    /// <summary>
    /// Raises only the localized texts, so a language switch refreshes them without touching Value.
    /// </summary>
    public void Retitle()
    {
        OnPropertyChanged(nameof(RangeText));
        OnPropertyChanged(nameof(CriticalText));
        OnPropertyChanged(nameof(ProblemText));
        OnPropertyChanged(nameof(FlagText));
    }
}

/// <summary>One version line in a specimen's result history.</summary>
public sealed class ResultVersionRow : Observable
{
    public ResultVersionRow(ResultVersionDto dto) => Dto = dto;
    public ResultVersionDto Dto { get; }
    /// <summary>
    /// The setup version suffix appears only when TestVersion is present.
    /// </summary>
    public string Title => $"v{Dto.VersionNo} — {Loc.Instance[$"ResultStatus_{Dto.Status}"]}" +
        (Dto.TestVersion is not null ? $" · {Loc.Instance["ResultSetupVersion"]} {Dto.TestVersion}" : "");

    public string Detail
    {
        get
        {
            // The first line is always present, and it skips empty editor names and appends the
            // specimen number only when present.
            var lines = new List<string>
            {
                $"{Loc.Instance["ResultEnteredBy"]}: {string.Join("، ", Dto.EditedBy.Where(e => e.Length > 0))} · {SpecimensViewModel.Time(Dto.EnteredAt)}"
                    + (Dto.SpecimenNo is not null ? $" · {Dto.SpecimenNo}" : ""),
            };
            if (Dto.AmendReason is not null)
                lines.Add($"{Loc.Instance["ResultAmendReason"]}: {Dto.AmendReason}");
            if (Dto.ReturnReason is not null)
                lines.Add($"{Loc.Instance["ResultReturnedBy"]}: {Dto.ReturnedBy} · {(Dto.ReturnedAt is { } r ? SpecimensViewModel.Time(r) : "")} — {Dto.ReturnReason}");
            if (Dto.ReleasedAt is { } released)
                lines.Add($"{Loc.Instance["ResultReleasedBy"]}: {Dto.ReleasedBy} · {SpecimensViewModel.Time(released)}");
            // QC state is shown only for released versions.
            if (Dto.ReleasedAt is not null && Dto.QcState is not null)
                lines.Add($"{Loc.Instance["QcLabel"]}: {ResultsViewModel.QcText(Dto.QcState)}");
            if (Dto.QcOverrideReason is not null)
                lines.Add($"{Loc.Instance["QcOverriddenBy"]}: {Dto.QcOverrideBy} — {Dto.QcOverrideReason}");
            // Each call adds its own line after the release and QC lines.
            foreach (var call in Dto.Calls)
                lines.Add(ResultsViewModel.CallText(call));
            return string.Join(Environment.NewLine, lines);
        }
    }

    /// <summary>
    /// Each part shows its number with the unit if present, otherwise its text, otherwise a dash; a
    /// flag is appended unless it is null or N.
    /// </summary>
    public string Values => string.Join(Environment.NewLine, Dto.Parts.Select(p =>
        $"{p.Name}: {(p.Number is { } n ? RangeNumber.Text(n) + (p.Unit is not null ? " " + p.Unit : "") : p.Text ?? "—")}" +
        (p.Flag is { } f && f != "N" ? " · " + ResultsViewModel.FlagText(f) : "")));

    public void Retitle()
    {
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(Detail));
        OnPropertyChanged(nameof(Values));
    }
}

/// <summary>Department as a filter item.</summary>
public sealed class DepartmentFilter(Guid? id, string code, Func<string> name) : Observable
{
    public Guid? Id { get; } = id;
    public string Code { get; } = code;
    /// <summary>
    /// Evaluated on every read, so Retitle alone refreshes the shown name.
    /// </summary>
    public string Name => name();

    public void Retitle() => OnPropertyChanged(nameof(Name));

    /// <summary>
    /// Text conversion gives the code, not the localized name.
    /// </summary>
    public override string ToString() => Code;
}
