/*
 * Maps incoming component DTOs into domain test components, each with its reference rules, under
 * one version id; the file also defines a department rename request. Build trims required text
 * (null becomes an empty string) and turns blank optional text into null through Blank.
 */
using System.ComponentModel.DataAnnotations;

namespace Lab.Application.TestSetup;

/// <summary>Renames a department.</summary>
public sealed record RenameDepartmentRequest(
    [property: Required, MaxLength(100)] string NameEn,
    [property: Required, MaxLength(100)] string NameKu,
    [property: Required, MaxLength(100)] string NameAr);

/// <summary>
/// Converts wire DTOs into domain entities.
/// </summary>
public static class TestSetupMapping
{
    /// <summary>
    /// Components and their rules both take SortOrder from list position times ten, so the third
    /// entry gets 30.
    /// </summary>
    public static List<Lab.Domain.TestComponent> Build(
        Guid versionId,
        IReadOnlyList<ComponentDto> parts)
    {
        // Choices drop null or blank entries and join the rest with newlines, while a null or
        // empty array gives null; a rule's AgeToUnit is kept only when AgeTo has a value.
        return parts.Select((p, i) =>
        {
            // The id is made first so every rule built below can set ComponentId to its parent
            // component.
            var id = Guid.NewGuid();
            return new Lab.Domain.TestComponent
            {
                Id = id,
                VersionId = versionId,
                Code = p.Code?.Trim() ?? "",
                Name = p.Name?.Trim() ?? "",
                Section = Blank(p.Section),
                ResultType = p.ResultType?.Trim() ?? "",
                Unit = Blank(p.Unit),
                Decimals = p.Decimals,
                Choices = p.Choices is { Length: > 0 }
                    ? string.Join('\n', p.Choices.Select(x => x?.Trim()).Where(x => !string.IsNullOrEmpty(x)))
                    : null,
                SortOrder = (i + 1) * 10,
                Rules = (p.Rules ?? []).Select((r, j) => new Lab.Domain.ReferenceRule
                {
                    Id = Guid.NewGuid(),
                    ComponentId = id,
                    Kind = r.Kind?.Trim() ?? "",
                    Sex = r.Sex?.Trim() ?? "",
                    AgeFrom = r.AgeFrom,
                    AgeFromUnit = r.AgeFromUnit?.Trim() ?? "",
                    AgeTo = r.AgeTo,
                    AgeToUnit = r.AgeTo is null ? null : r.AgeToUnit?.Trim(),
                    Low = r.Low,
                    High = r.High,
                    Text = Blank(r.Text),
                    SortOrder = (j + 1) * 10,
                }).ToList(),
            };
        }).ToList();
    }

    /// <summary>
    /// Returns null for null, empty or whitespace-only text, and otherwise the trimmed text, so "
    /// mg/dL " becomes "mg/dL".
    /// </summary>
    private static string? Blank(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
