/*
 * Rebuilds the home page tiles from the stored dashboard reply and the backup state. Each group of
 * tiles is added only when its page or permission flag is on, and HasTiles tells the view whether
 * any tile came out.
 */
using Lab.Desktop.Localization;

namespace Lab.Desktop;

public sealed partial class MainViewModel
{
    /// <summary>
    /// The home page's tiles, from the dashboard counts the server gave this user (a null count,
    /// or a section the server leaves out, is not theirs to see) and the backup state. Pages
    /// simple mode hides get no tiles.
    /// </summary>
    private void ShowDashboard()
    {
        // Cleared first, so calling this again after new counts or a permission change never
        // duplicates tiles.
        Tiles.Clear();
        if (dashboard is { } d)
        {
            // The clinical section may be null, and its counts are then passed on as null.
            var c = d.Clinical;
            if (ShowSpecimensNav)
            {
                Tile("DashToCollect", c?.ToCollect, "specimens", "🧪");
                Tile("DashToReceive", c?.ToReceive, "specimens", "📥");
            }
            if (CanSeeResults)
            {
                Tile("DashToEnter", c?.ToEnter, "results", "✎");
                Tile("DashReturned", c?.Returned, "results", "↩", warnAbove: 0);
                Tile("DashToRelease", c?.ToRelease, "results", "✔");
                Tile("DashCritical", c?.CriticalNotCalled, "results", "☎", warnAbove: 0);
            }
            if (ShowQualityNav)
            {
                Tile("DashQcMissing", c?.QcMissing, "quality", "◎", warnAbove: 0);
                Tile("DashQcFailed", c?.QcFailed, "quality", "✖", warnAbove: 0);
            }
            if (ShowCashierNav) Tile("DashMyPayments", d.Cash?.MyPayments, "cashier", "💵");
            if (ShowAccountsNav)
            {
                Tile("DashDiscountsWaiting", d.Cash?.DiscountsWaiting, "accounts", "٪", warnAbove: 0);
                Tile("DashRefundsWaiting", d.Cash?.RefundsWaiting, "accounts", "↺", warnAbove: 0);
            }
            if (ShowInventoryNav)
            {
                Tile("DashStockLow", d.Stock?.Low, "inventory", "📦", warnAbove: 0);
                Tile("DashStockExpiring", d.Stock?.ExpiringSoon, "inventory", "⏳", warnAbove: 0,
                    hint: string.Format(Loc.Instance["DashWithinDays"], d.Stock?.ExpiringSoonDays));
                Tile("DashStockExpired", d.Stock?.Expired, "inventory", "⌛", warnAbove: 0);
            }
            if (CanManageSettings)
            {
                Tile("DashComputers", d.Admin?.Computers, "home", "🖥",
                    hint: string.Format(Loc.Instance["DashPeople"], d.Admin?.People));
                // The hint key is built from the license state; a missing state gives the key
                // "LicenseState_".
                Tile("License", d.Admin?.LicenseDaysLeft, "license", "🔑",
                    hint: Loc.Instance["LicenseState_" + d.Admin?.LicenseState]);
            }
        }
        // The backup tile does not depend on the dashboard reply, so it can appear while dashboard
        // is null; Problem yields a text key, or null when there is nothing to report.
        if (CanManageBackup && BackupViewModel.Problem(backupState, now()) is { } problem)
            Tiles.Add(new DashboardTile(Loc.Instance["Backup"], "!", Loc.Instance[problem], true, "backup", "💾"));
        HasTiles = Tiles.Count > 0;
    }
}
