/*
 * Runs the owner's delete for one item: it checks the owner flag, asks for a reason through a
 * prompt the view can replace, calls the server, and turns the outcome into a localized message
 * with error and changed flags.
 */
namespace Lab.Desktop;

using Lab.Desktop.Localization;
using Lab.Desktop.Services;

/// <summary>Owner-only delete: asks for a reason, then reports whether the item was deleted or hidden.</summary>
public sealed class OwnerDeleter : Observable
{
    private LabApiClient api;
    private bool isOwner;

    public OwnerDeleter(LabApiClient api)
    {
        this.api = api;
        AskReason = _ => null;
    }

    public bool IsOwner { get => isOwner; set => Set(ref isOwner, value); }

    public Func<string, string?> AskReason { get; set; }

    /// <summary>
    /// Returns null when nothing happened, meaning the user is not the owner or the prompt was
    /// cancelled. A trimmed reason under three characters is an error and makes no server call.
    /// </summary>
    public async Task<(string Message, bool IsError, bool Changed)?> DeleteAsync(string kind, Guid id, string label)
    {
        if (!IsOwner)
        {
            return null;
        }
        var reason = AskReason(string.Format(Loc.Instance["ConfirmOwnerDelete"], label))?.Trim();
        if (reason is null)
        {
            return null;
        }
        if (reason.Length < 3)
        {
            return (Loc.Error("archive_reason_required"), true, false);
        }
        try
        {
            var result = await api.DeleteItemAsync(kind, id, reason);
            // Any outcome other than "deleted" is reported as hidden.
            return (string.Format(Loc.Instance[result.Outcome == "deleted" ? "OwnerDeleted" : "OwnerHidden"], result.Label), false, true);
        }
        catch (ApiException e)
        {
            return (Loc.Error(e.Code), true, false);
        }
    }
}
