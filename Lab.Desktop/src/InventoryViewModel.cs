/*
 * Runs the inventory screen's four sections: stock, issue, purchases and suppliers. Each section
 * loads DTOs through LabApiClient into private arrays, then rebuilds observable row collections
 * from those arrays, so a language change can redraw labels without calling the server. The
 * constructor builds commands that send UI actions to async methods. Those methods check the text
 * fields locally, ask Confirm where the action changes stock or an order, call the server inside
 * RunAsync, and on success clear the inputs and reload the section. Versions taken from loaded
 * DTOs go back with each save, adjust, reject, receive or cancel, and a stock issue carries a
 * client-made key that is kept across retries until one succeeds.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Lab.Application;
using Lab.Application.Inventory;
using Lab.Desktop.Localization;
using Lab.Desktop.Services;
using Lab.Domain;

namespace Lab.Desktop;

/// <summary>الصندوق والمشتريات — الأداة الأولى التي تتحرّك بها الأرقام،
/// ثم الصرف، ثم المشتريات التي تغذّيها.
///
/// العرض يعرض والخادم يقرر؛ هنا إدخال واضح وتحقق محلي بدهي ثم النداء.</summary>
public sealed class InventoryViewModel : PageModel
{
	readonly LabApiClient api;
	/// <summary>
	/// Source of the current time. Today is derived from it, so a fixed clock controls the movement
	/// window and the expired-lot check on receipt.
	/// </summary>
	readonly Func<DateTimeOffset> clock;

	/// <summary>
	/// The last list passed to SetDepartments, inactive entries included. ShowDepartments filters
	/// it each time it rebuilds the choices.
	/// </summary>
	IReadOnlyList<DepartmentDto> departments = [];

	/// <summary>
	/// Asked before adjusting, rejecting, issuing, receiving or cancelling. The default always
	/// answers no, so those actions stop at the question until a view assigns a real prompt.
	/// </summary>
	public Func<string, bool> Confirm { get; set; } = _ => false;

	/// <summary>
	/// One entry per code in ItemKind.All, titled by the key "ItemKind_" plus the code.
	/// OnLanguageChanged retitles each entry.
	/// </summary>
	public ObservableCollection<NamedChoice> Kinds { get; } = [];
	public ObservableCollection<IdChoice> DepartmentChoices { get; } = [];
	/// <summary>
	/// The active departments plus a leading Guid.Empty entry, which the item editor uses for a
	/// store shared by the whole lab.
	/// </summary>
	public ObservableCollection<IdChoice> ItemDepartmentChoices { get; } = [];
	public ObservableCollection<IdChoice> ItemChoices { get; } = [];
	public ObservableCollection<IdChoice> SupplierChoices { get; } = [];

	public InventoryViewModel(LabApiClient api, Func<DateTimeOffset>? clock = null)
	{
		this.api = api;
		// Without a clock argument the local wall clock is used.
		this.clock = clock ?? (() => DateTimeOffset.Now);
		foreach (var k in ItemKind.All) Kinds.Add(new(k, "ItemKind_" + k));

		// Each command checks the bound parameter's type and does nothing when it does not match,
		// so a wrong binding is ignored instead of throwing.
		Show = new Command(async p => { if (p is string s) await ShowSectionAsync(s); });
		SelectItem = new Command(async p => { if (p is ItemRow i) await SelectItemAsync(i); });
		EditItem = new Command(p => { if (p is ItemRow i) FillItem(i.Dto); });
		NewItem = new Command(_ => FillItem(null));
		SaveItem = new Command(async _ => await SaveItemAsync());
		WasteLot = new Command(async p => { if (p is LotRow l) await AdjustAsync(l, "waste"); });
		ExpireLot = new Command(async p => { if (p is LotRow l) await AdjustAsync(l, "expired"); });
		CountLot = new Command(async p => { if (p is LotRow l) await AdjustAsync(l, "count"); });
		RejectLot = new Command(async p => { if (p is LotRow l) await RejectAsync(l); });

		PlanIssue = new Command(async _ => await PlanAsync());
		Issue = new Command(async _ => await IssueAsync());
		AddDraftLine = new Command(_ => AddDraft());
		RemoveDraftLine = new Command(p => { if (p is DraftLine l) DraftLines.Remove(l); });
		CreatePurchase = new Command(async _ => await CreatePurchaseAsync());
		OpenPurchase = new Command(async p => { if (p is PurchaseRow r) await OpenPurchaseAsync(r.Dto.Id); });
		// Closing only drops the open order. The draft lines and the order list stay as they are.
		ClosePurchase = new Command(_ => Current = null);
		ReceiveGoods = new Command(async _ => await ReceiveAsync());
		CancelPurchase = new Command(async _ => await CancelPurchaseAsync());

		EditSupplier = new Command(p => { if (p is SupplierRow r) FillSupplier(r.Dto); });
		NewSupplier = new Command(_ => FillSupplier(null));
		SaveSupplier = new Command(async _ => await SaveSupplierAsync());
	}

	/// <summary>اختيارات الأقسام تُملأ من النافذة التي جلبتها.</summary>
	public void SetDepartments(IReadOnlyList<DepartmentDto> list)
	{
		departments = list;
		// Rebuilt straight away so the issue department is kept if it is still active.
		ShowDepartments();
	}

	/// <summary>— أو جميع الأقسام معاً، لمخزن مشترك لا يخص قسماً واحداً.</summary>
	void ShowDepartments()
	{
		// Both selections are saved before the collections are cleared so they can be put back
		// after the rebuild.
		var issue = IssueDepartmentId;
		var item = ItemDepartmentId;
		DepartmentChoices.Clear();
		foreach (var d in departments.Where(d => d.IsActive))
			DepartmentChoices.Add(new(d.Id, $"{d.Code} — {MainViewModel.LocalName(d, Loc.Instance.Language)}"));
		ItemDepartmentChoices.Clear();
		ItemDepartmentChoices.Add(new(Guid.Empty, Loc.Instance["AnyDepartment"]));
		foreach (var d in DepartmentChoices) ItemDepartmentChoices.Add(d);
		// The issue department is kept only if it is still among the active choices. Otherwise it
		// moves to the first choice, or to null when no department is active.
		IssueDepartmentId = issue is { } v && DepartmentChoices.Any(d => d.Id == v)
			? issue : DepartmentChoices.FirstOrDefault()?.Id;
		// The item editor's department is put back as it was saved.
		ItemDepartmentId = item;
	}

	public ICommand Show { get; }
	public ICommand SelectItem { get; }
	public ICommand EditItem { get; }
	public ICommand NewItem { get; }
	public ICommand SaveItem { get; }
	public ICommand WasteLot { get; }
	public ICommand ExpireLot { get; }
	public ICommand CountLot { get; }
	public ICommand RejectLot { get; }
	public ICommand PlanIssue { get; }
	public ICommand Issue { get; }
	public ICommand AddDraftLine { get; }
	public ICommand RemoveDraftLine { get; }
	public ICommand CreatePurchase { get; }
	public ICommand OpenPurchase { get; }
	public ICommand ClosePurchase { get; }
	public ICommand ReceiveGoods { get; }
	public ICommand CancelPurchase { get; }
	public ICommand EditSupplier { get; }
	public ICommand NewSupplier { get; }
	public ICommand SaveSupplier { get; }

	/// <summary>
	/// Set only by ShowSectionAsync and Clear. A real change raises all four Is flags together, so
	/// at most one section view is visible and none when the value is empty.
	/// </summary>
	public string Section
	{
		get => section;
		private set
		{
			if (!Set(ref section, value)) return;
			foreach (var n in new[]
			{
				nameof(IsStock), nameof(IsIssue), nameof(IsPurchases), nameof(IsSuppliers)
			})
				OnPropertyChanged(n);
		}
	}
	/// <summary>
	/// Empty means no section has been shown yet or Clear ran. LoadAsync then opens stock.
	/// </summary>
	string section = "";

	public bool IsStock => section == "stock";
	public bool IsIssue => section == "issue";
	public bool IsPurchases => section == "purchases";
	public bool IsSuppliers => section == "suppliers";

	/// <summary>
	/// Reopening goes back to the last section shown. The first load, and any load after Clear,
	/// opens stock.
	/// </summary>
	public Task LoadAsync() => ShowSectionAsync(section.Length > 0 ? section : "stock");

	/// <summary>إعادة الفتح ترجع إلى الشاشة نفسها، لا الصندوق دائماً.</summary>
	public async Task ShowSectionAsync(string s)
	{
		// An unknown name leaves the section and the message as they are.
		if (s is not ("stock" or "issue" or "purchases" or "suppliers"))
			return;
		Section = s;
		// Resets the status message before the new section loads.
		Say(null, false);
		switch (s)
		{
			case "stock": await LoadStockAsync(); break;
			case "issue": await LoadIssueAsync(); break;
			case "purchases": await LoadPurchasesAsync(); break;
			case "suppliers": await LoadSuppliersAsync(); break;
		}
	}

	/// <summary>اليوم المحلّي.</summary>
	DateOnly Today => LabCalendar.Day(clock());

	/// <summary>الأصناف مرة واحدة معاً مع اختياراتها، ويبقى الاختيار القائم إن كان لا يزال موجوداً.</summary>
	async Task LoadItemsAsync()
	{
		// Both item selections are remembered before the fetch so they can survive the reload.
		var issueId = IssueItemId;
		var draftId = DraftItemId;

		// All items are fetched, inactive ones too, because the stock table lists them all. Only
		// active items become choices for issuing and for drafts.
		items = await api.InventoryItemsAsync(activeOnly: false);
		ItemChoices.Clear();
		foreach (var i in items.Where(i => i.IsActive))
			ItemChoices.Add(new(i.Id, $"{i.Code} — {i.Name} ({i.Unit})"));
		// If the remembered id is no longer an active item, the selection moves to the first
		// choice, or to null when there are none. The same rule applies to the draft item below.
		IssueItemId = issueId is { } v && ItemChoices.Any(c => c.Id == v)
			? issueId : ItemChoices.FirstOrDefault()?.Id;
		DraftItemId = draftId is { } d && ItemChoices.Any(c => c.Id == d)
			? draftId : ItemChoices.FirstOrDefault()?.Id;
	}

	/// <summary>
	/// Uses the same restore rule for the purchase supplier. The full supplier list is kept for the
	/// suppliers table, and only active suppliers become choices.
	/// </summary>
	async Task LoadSupplierChoicesAsync()
	{
		var id = PurchaseSupplierId;
		suppliers = await api.SuppliersAsync();
		SupplierChoices.Clear();
		foreach (var s in suppliers.Where(s => s.IsActive))
			SupplierChoices.Add(new(s.Id, s.Name));
		PurchaseSupplierId = id is { } v && SupplierChoices.Any(c => c.Id == v)
			? id : SupplierChoices.FirstOrDefault()?.Id;
	}

	// ═══════════════ الصندوق ═══════════════

	InventoryItemDto[] items = [];
	/// <summary>
	/// Null until the first alerts fetch succeeds. ShowStock then leaves the three alert lists
	/// empty.
	/// </summary>
	StockAlertsDto? alerts;

	public ObservableCollection<ItemRow> Items { get; } = [];
	public ObservableCollection<FigureRow> LowRows { get; } = [];
	public ObservableCollection<FigureRow> ExpiringRows { get; } = [];
	public ObservableCollection<FigureRow> ExpiredRows { get; } = [];
	public ObservableCollection<LotRow> Lots { get; } = [];
	public ObservableCollection<FigureRow> Movements { get; } = [];

	/// <summary>حركات الصنف المختار كما وردت، تُعاد عرضها عند تغيير اللغة.</summary>
	StockMovementDto[] lastMovements = [];

	/// <summary>
	/// Computed from the alert lists, so ShowStock and Clear raise it by hand after changing them.
	/// </summary>
	public bool HasAlerts => LowRows.Count + ExpiringRows.Count + ExpiredRows.Count > 0;
	public bool HasLow => LowRows.Count > 0;
	public bool HasExpiring => ExpiringRows.Count > 0;
	public bool HasExpired => ExpiredRows.Count > 0;

	/// <summary>
	/// The RunAsync result is ignored here. If a fetch fails, the arrays keep what they last held
	/// and the tables are redrawn from that.
	/// </summary>
	async Task LoadStockAsync()
	{
		await RunAsync(async () =>
		{
			await LoadItemsAsync();
			alerts = await api.StockAlertsAsync();
		});
		// Rows are rebuilt before the selected item is refreshed, so the fresh DTO is looked up in
		// the newly loaded items.
		ShowStock();
		// الصنف المختار يُعاد جلب دفعاته وحركاته بعد إعادة تحميل الأصناف
		if (SelectedItem is { } sel && items.FirstOrDefault(i => i.Id == sel.Dto.Id) is { } fresh)
			await SelectItemAsync(new ItemRow(fresh));
	}

	/// <summary>يُعاد من نتيجة آخر جلب، فتغيير اللغة يعيد ترجمة الصف من النصوص الأصلية.</summary>
	void ShowStock()
	{
		// Rebuilds every row from stored DTOs and never fetches, which is why OnLanguageChanged
		// can call it.
		Items.Clear();
		foreach (var i in items) Items.Add(new(i));

		LowRows.Clear();
		ExpiringRows.Clear();
		ExpiredRows.Clear();
		if (alerts is { } a)
		{
			foreach (var i in a.Low)
				LowRows.Add(new FigureRow(i.Code,
					$"{i.Code} — {i.Name}",
					string.Format(Loc.Instance["LowFigure"], QuantityText.Of(i.Usable), QuantityText.Of(i.MinQuantity), i.Unit),
					false));
			// ExpiryDate is read with the null-forgiving operator, so the expiring and expired
			// lists are expected to hold only dated lots.
			foreach (var l in a.ExpiringSoon)
				ExpiringRows.Add(new FigureRow(l.ItemCode + "_" + l.LotNo,
					$"{l.ItemCode} — {l.ItemName} · {l.LotNo}",
					$"{DayText.Of(l.ExpiryDate!.Value)} · {QuantityText.Of(l.Remaining)} {l.Unit}",
					false));
			foreach (var l in a.Expired)
				ExpiredRows.Add(new FigureRow(l.ItemCode + "_" + l.LotNo,
					$"{l.ItemCode} — {l.ItemName} · {l.LotNo}",
					$"{DayText.Of(l.ExpiryDate!.Value)} · {QuantityText.Of(l.Remaining)} {l.Unit}",
					false));
		}
		// These flags are computed from the collections, and filling the collections does not
		// raise them.
		foreach (var n in new[] { nameof(HasAlerts), nameof(HasLow), nameof(HasExpiring), nameof(HasExpired) })
			OnPropertyChanged(n);
	}

	/// <summary>
	/// Set only after the selected item's lots and movements have loaded. A failed fetch therefore
	/// keeps the previous selection.
	/// </summary>
	public ItemRow? SelectedItem
	{
		get => selectedItem;
		private set { if (Set(ref selectedItem, value)) OnPropertyChanged(nameof(HasSelectedItem)); }
	}
	ItemRow? selectedItem;

	public bool HasSelectedItem => selectedItem is not null;
	/// <summary>
	/// True only when an item is selected and it has no lots. SelectItemAsync raises it by hand
	/// after refilling Lots.
	/// </summary>
	public bool NoLots => selectedItem is not null && Lots.Count == 0;

	public string LotQuantity
	{
		get => lotQuantity;
		set => Set(ref lotQuantity, value ?? "");
	}
	string lotQuantity = "";

	public string LotReason
	{
		get => lotReason;
		set => Set(ref lotReason, value ?? "");
	}
	string lotReason = "";

	/// <summary>
	/// Fetches the item's lots with all set to false, then its movements from 90 days before today
	/// through today. The view changes only if both calls succeed.
	/// </summary>
	async Task SelectItemAsync(ItemRow row)
	{
		// Read once so both ends of the window use the same day.
		var to = Today;
		LotDto[] lots = [];
		if (!await RunAsync(async () =>
		{
			lots = await api.LotsAsync(row.Dto.Id, all: false);
			lastMovements = await api.StockMovementsAsync(row.Dto.Id, to.AddDays(-90), to);
		}))
			return;
		SelectedItem = row;
		Lots.Clear();
		foreach (var l in lots) Lots.Add(new(l));
		OnPropertyChanged(nameof(NoLots));
		ShowMovements();
	}

	/// <summary>
	/// The sign comes from Quantity: above zero shows "+", and zero or below shows "−". The
	/// quantity and value are then shown as absolute values, so a movement of −4 worth −12 reads
	/// "−4 · 12" in AmountText form.
	/// </summary>
	void ShowMovements()
	{
		Movements.Clear();
		// Department code and reason are added only when the DTO has them, and the user is always
		// last.
		foreach (var m in lastMovements)
			Movements.Add(new(
				m.Id.ToString(System.Globalization.CultureInfo.InvariantCulture),
				$"{SpecimensViewModel.Time(m.At)} · {Loc.Instance["Movement_" + m.Kind]} · {m.LotNo} · {m.Reference}"
					+ (m.DepartmentCode is null ? "" : " · " + m.DepartmentCode)
					+ (m.Reason is null ? "" : " · " + m.Reason)
					+ " · " + m.By,
				(m.Quantity > 0 ? "+" : "−") + QuantityText.Of(Math.Abs(m.Quantity)) + " · " + AmountText.Of(Math.Abs(m.Value)),
				false));
	}

	/// <summary>
	/// kind is "waste", "expired" or "count". It is sent to the server and also picks the Movement_
	/// label in the prompt. The reason must be at least three characters after trimming, and the
	/// zero flag is set only for a count.
	/// </summary>
	async Task AdjustAsync(LotRow lot, string kind)
	{
		var reason = LotReason.Trim();
		if (reason.Length < 3) { Say("reason_required", true); return; }
		if (!QuantityText.TryParse(LotQuantity, out var quantity, zero: kind == "count"))
		{ Say("quantity_invalid", true); return; }

		// الإتلاف والانتهاء تخفيضان؛ الجرد يضبط إلى العدّ، فالتأكيد يميّزهما
		// بوضوح قبل الإرسال.
		var question = kind == "count"
			? string.Format(Loc.Instance["ConfirmCount"], lot.Dto.LotNo, QuantityText.Of(lot.Dto.Remaining),
				QuantityText.Of(quantity), lot.Dto.Unit)
			: string.Format(Loc.Instance["ConfirmWriteOff"], QuantityText.Of(quantity), lot.Dto.Unit,
				lot.Dto.LotNo, Loc.Instance["Movement_" + kind]);
		// The count prompt shows the lot's current remaining next to the counted figure. The
		// write-off prompt shows only the amount removed and the kind.
		if (!Confirm(question)) return;

		// Sends the Version the lot had when it was listed.
		if (!await RunAsync(async () => await api.AdjustLotAsync(lot.Dto.Id,
			new(kind, quantity, reason, lot.Dto.Version))))
			return;
		// The inputs are cleared only after success, so a failed call leaves the typed values for
		// a retry.
		LotQuantity = LotReason = "";
		// Reloading stock also refetches the selected item's lots and movements, so the adjusted
		// lot's new figures appear.
		await LoadStockAsync();
		Say("StockAdjusted");
	}

	/// <summary>رفض دفعة وارد خاطئ مع سبب مكتوب.</summary>
	async Task RejectAsync(LotRow lot)
	{
		// Uses the same three-character reason rule as adjustments. No quantity is read, and only
		// the reason is cleared afterwards.
		var reason = LotReason.Trim();
		if (reason.Length < 3) { Say("reason_required", true); return; }
		if (!Confirm(string.Format(Loc.Instance["ConfirmRejectLot"], lot.Dto.LotNo, lot.Dto.ItemCode))) return;

		if (!await RunAsync(async () => await api.RejectLotAsync(lot.Dto.Id,
			new(reason, lot.Dto.Version))))
			return;
		LotReason = "";
		await LoadStockAsync();
		Say("LotRejectedDone");
	}

	// ─── تعريف الصنف ───
	public string ItemCode
	{
		get => itemCode;
		set => Set(ref itemCode, value ?? "");
	}
	string itemCode = "";

	public string ItemName
	{
		get => itemName;
		set => Set(ref itemName, value ?? "");
	}
	string itemName = "";

	public string ItemUnit
	{
		get => itemUnit;
		set => Set(ref itemUnit, value ?? "");
	}
	string itemUnit = "";

	public string ItemMin
	{
		get => itemMin;
		set => Set(ref itemMin, value ?? "");
	}
	/// <summary>
	/// Starts at "0" so a new item parses to a zero minimum without typing.
	/// </summary>
	string itemMin = "0";

	public string ItemKindCode
	{
		get => itemKind;
		// Any value outside ItemKind.All, null included, is stored as "reagent".
		set => Set(ref itemKind, ItemKind.All.Contains(value ?? "") ? value! : "reagent");
	}
	string itemKind = "reagent";

	/// <summary>قسم الصنف — المعرّف الصفر يعني مخزناً مشتركاً للمختبر كله،
	/// ويُرسل إلى الخادم بلا قسم.</summary>
	public Guid? ItemDepartmentId
	{
		get => itemDepartmentId;
		set => Set(ref itemDepartmentId, value);
	}
	Guid? itemDepartmentId;

	public bool ItemTracksExpiry
	{
		get => itemTracksExpiry;
		set => Set(ref itemTracksExpiry, value);
	}
	bool itemTracksExpiry = true;

	public bool ItemActive
	{
		get => itemActive;
		set => Set(ref itemActive, value);
	}
	bool itemActive = true;

	/// <summary>
	/// Null means the editor holds a new item. The value is passed as the id to
	/// SaveInventoryItemAsync.
	/// </summary>
	Guid? itemId;
	/// <summary>An existing item is open in the editor (not a new one).</summary>
	public bool EditingItem => itemId is not null;
	/// <summary>
	/// Zero for a new item, otherwise the Version of the item that was opened.
	/// </summary>
	uint itemVersion;

	/// <summary>
	/// With null, the editor resets to new-item defaults: kind reagent, shared department, expiry
	/// tracked and active. EditingItem is raised by name because its value comes from itemId.
	/// </summary>
	void FillItem(InventoryItemDto? i)
	{
		itemId = i?.Id;
		itemVersion = i?.Version ?? 0;
		ItemCode = i?.Code ?? "";
		ItemName = i?.Name ?? "";
		ItemUnit = i?.Unit ?? "";
		ItemMin = QuantityText.Of(i?.MinQuantity ?? 0);
		ItemKindCode = i?.Kind ?? "reagent";
		// An item with no department maps to Guid.Empty, which matches the shared-store choice in
		// ItemDepartmentChoices.
		ItemDepartmentId = i?.DepartmentId ?? Guid.Empty;
		ItemTracksExpiry = i?.TracksExpiry ?? true;
		ItemActive = i?.IsActive ?? true;
		OnPropertyChanged("EditingItem");
		Say(null);
	}

	async Task SaveItemAsync()
	{
		// Code, name and unit must each be non-blank after trimming. The minimum may be zero.
		if (ItemCode.Trim().Length == 0 || ItemName.Trim().Length == 0 || ItemUnit.Trim().Length == 0)
		{ Say("item_fields_required", true); return; }
		if (!QuantityText.TryParse(ItemMin, out var min, zero: true))
		{ Say("quantity_invalid", true); return; }
		// الصفر في النموذج المختار يعني مخزناً مشتركاً، والخادم يقبل null لا الصفر
		var department = ItemDepartmentId is { } d && d != Guid.Empty ? (Guid?)d : null;

		var request = new SaveInventoryItemRequest(ItemCode.Trim(), ItemName.Trim(), ItemUnit.Trim(),
			ItemKindCode, department, min, ItemTracksExpiry, ItemActive, itemVersion);
		if (!await RunAsync(async () => await api.SaveInventoryItemAsync(itemId, request)))
			return;
		// The editor is reset before the reload, so the next save starts as a new item.
		FillItem(null);
		await LoadStockAsync();
		Say("ItemSaved");
	}

	// ═══════════════ الصرف ═══════════════

	public Guid? IssueItemId
	{
		get => issueItemId;
		// Changing the item drops the current preview.
		set { if (Set(ref issueItemId, value)) ClearPlan(); }
	}
	Guid? issueItemId;

	public Guid? IssueDepartmentId
	{
		get => issueDepartmentId;
		// The department does not clear the preview, because PlanAsync asks the server with only
		// the item and the quantity.
		set => Set(ref issueDepartmentId, value);
	}
	Guid? issueDepartmentId;

	public string IssueQuantity
	{
		get => issueQuantity;
		set { if (Set(ref issueQuantity, value ?? "")) ClearPlan(); }
	}
	string issueQuantity = "";

	public string IssueNote
	{
		get => issueNote;
		set => Set(ref issueNote, value ?? "");
	}
	string issueNote = "";

	/// <summary>نتيجة المعاينة لا تنجز شيئاً؛ تُعرض قبل الموافقة والإرسال.</summary>
	public ObservableCollection<FigureRow> PlanRows { get; } = [];

	/// <summary>
	/// With Usable 3 and Short 2, the FefoShort text is filled with "3" and "2". With Short at zero
	/// or below, FefoReady is shown.
	/// </summary>
	public string PlanText => plan is null ? "" : plan.Short > 0
		? string.Format(Loc.Instance["FefoShort"], QuantityText.Of(plan.Usable), QuantityText.Of(plan.Short))
		: Loc.Instance["FefoReady"];

	public bool PlanShort => plan is not null && plan.Short > 0;

	FefoPlanDto? plan;

	/// <summary>
	/// The key of an issue that has not yet succeeded. It is reused while the signature stays the
	/// same.
	/// </summary>
	Guid? issueKey;
	/// <summary>
	/// Item, department and quantity of the pending key, joined by "|".
	/// </summary>
	string? issueSignature;

	/// <summary>تغيُّر الصنف أو الكمية يُسقط المعاينة القديمة.</summary>
	void ClearPlan()
	{
		// Both derived texts are raised because they read plan directly.
		plan = null;
		PlanRows.Clear();
		OnPropertyChanged(nameof(PlanText));
		OnPropertyChanged(nameof(PlanShort));
	}

	public ObservableCollection<FigureRow> IssueRows { get; } = [];

	StockIssueDto[] lastIssues = [];

	/// <summary>
	/// Checks item, then department, then quantity, and reports only the first failure. On failure
	/// the out values are Guid.Empty and zero.
	/// </summary>
	bool ReadIssue(out Guid item, out Guid department, out decimal quantity)
	{
		item = department = Guid.Empty;
		quantity = 0;
		if (IssueItemId is not { } it) { Say("item_not_found", true); return false; }
		if (IssueDepartmentId is not { } dep) { Say("department_not_found", true); return false; }
		if (!QuantityText.TryParse(IssueQuantity, out quantity)) { Say("quantity_invalid", true); return false; }
		item = it; department = dep; return true;
	}

	async Task PlanAsync()
	{
		// The department is read only for validation. The preview depends on item and quantity.
		if (!ReadIssue(out var item, out _, out var quantity)) return;
		FefoPlanDto? p = null;
		if (!await RunAsync(async () => p = await api.FefoPlanAsync(item, quantity))) return;
		// Shows the lots the server plans to use, without changing any stock.
		ShowPlan(p!);
	}

	/// <summary>مُعاد عند تغيّر اللغة؛ دفعة بلا تاريخ انتهاء تُعرض «بلا تاريخ».</summary>
	void ShowPlan(FefoPlanDto p)
	{
		// plan is stored so OnLanguageChanged can redraw the preview from it.
		plan = p;
		PlanRows.Clear();
		foreach (var l in p.Lots)
			PlanRows.Add(new(l.LotNo, l.LotNo + " · " + (l.ExpiryDate is { } e
					? string.Format(Loc.Instance["ExpiresOn"], DayText.Of(e))
					: Loc.Instance["NoExpiry"]),
				QuantityText.Of(l.Quantity), false));
		OnPropertyChanged(nameof(PlanText));
		OnPropertyChanged(nameof(PlanShort));
	}

	async Task IssueAsync()
	{
		if (!ReadIssue(out var item, out var department, out var quantity)) return;
		// Labels for the prompt. They fall back to empty when the id is not among the current
		// choices.
		var itemName = ItemChoices.FirstOrDefault(c => c.Id == item)?.Name ?? "";
		var departmentName = DepartmentChoices.FirstOrDefault(c => c.Id == department)?.Name ?? "";
		if (!Confirm(string.Format(Loc.Instance["ConfirmIssue"],
			QuantityText.Of(quantity), itemName, departmentName))) return;
		var note = IssueNote.Trim();

		// مفتاح واحد لكل معاملة: أي إعادة إرسال أو تعليق شبكي على الخادم لا يصرف مرتين
		var signature = $"{item}|{department}|{quantity.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
		// A new key is made only when none is pending or the item, department or quantity changed.
		// If issuing 2.5 of an item fails, pressing Issue again resends the same key. Changing the
		// quantity to 3 makes a new key, and changing only the note keeps the old one. The
		// quantity is formatted with the invariant culture so the signature does not depend on the
		// UI language.
		if (issueKey is null || issueSignature != signature)
		{
			issueKey = Guid.NewGuid();
			issueSignature = signature;
		}
		var key = issueKey.Value;

		StockIssueDto? done = null;
		if (!await RunAsync(async () => done = await api.IssueStockAsync(
			new IssueStockRequest(key, item, department, quantity, null, note.Length == 0 ? null : note))))
			return;

		// The key is dropped only after the server accepts the issue.
		issueKey = null;
		issueSignature = null;
		// Clearing IssueQuantity also clears the preview through its setter.
		IssueQuantity = IssueNote = "";
		await LoadIssueAsync();
		Say("StockIssued");
		// Shows the server's result, including the lots it actually used.
		IssueDone = done;
	}

	public StockIssueDto? IssueDone
	{
		get => issueDone;
		// IssueDoneText is raised on every assignment because its value comes from issueDone.
		private set { Set(ref issueDone, value); OnPropertyChanged(nameof(IssueDoneText)); }
	}
	StockIssueDto? issueDone;

	/// <summary>نعيد من الخادم لا ما أسقطناه نحن، ليرى الموظف الدفعات التي بلغها
	/// الطلب فعلاً.</summary>
	public string IssueDoneText => issueDone is null ? "" :
		string.Format(Loc.Instance["IssueDoneLine"], issueDone.IssueNo,
			string.Join(", ", issueDone.Lots.Select(l => l.LotNo + " ×" + QuantityText.Of(l.Quantity))));

	/// <summary>
	/// Loads only today's issues, with today as both the start and the end, and reloads items so
	/// the choices stay current.
	/// </summary>
	async Task LoadIssueAsync()
	{
		var today = Today;
		await RunAsync(async () =>
		{
			await LoadItemsAsync();
			lastIssues = await api.StockIssuesAsync(today, today);
		});
		ShowIssues();
	}

	/// <summary>
	/// Each row lists the lots used, as "lot ×quantity" separated by commas, followed by the
	/// optional note and the user who issued the stock.
	/// </summary>
	void ShowIssues()
	{
		IssueRows.Clear();
		foreach (var i in lastIssues)
			IssueRows.Add(new(i.IssueNo,
				$"{i.IssueNo} · {i.ItemCode} — {i.ItemName} → {i.DepartmentCode} · "
					+ string.Join(", ", i.Lots.Select(l => l.LotNo + " ×" + QuantityText.Of(l.Quantity)))
					+ (i.Note is null ? "" : " · " + i.Note)
					+ " · " + i.IssuedBy,
				$"{QuantityText.Of(i.Quantity)} {i.Unit} · {AmountText.Of(i.Value)}", false));
	}

	// ═══════════════ المشتريات ═══════════════

	/// <summary>المورد والصنف المرشَّحان للطلب الجديد والإضافة إليه، كل واحد بمعرّفه.</summary>
	public Guid? PurchaseSupplierId
	{
		get => purchaseSupplierId;
		set => Set(ref purchaseSupplierId, value);
	}
	Guid? purchaseSupplierId;

	public Guid? DraftItemId
	{
		get => draftItemId;
		set => Set(ref draftItemId, value);
	}
	Guid? draftItemId;

	public string DraftQuantity
	{
		get => draftQuantity;
		set => Set(ref draftQuantity, value ?? "");
	}
	string draftQuantity = "";

	public string PurchaseNote
	{
		get => purchaseNote;
		set => Set(ref purchaseNote, value ?? "");
	}
	string purchaseNote = "";

	/// <summary>أصناف الطلب تبقى مسودة في الواجهة حتى تُرسل مرة واحدة.</summary>
	public ObservableCollection<DraftLine> DraftLines { get; } = [];
	public ObservableCollection<ReceiveLine> ReceiveLines { get; } = [];
	public ObservableCollection<PurchaseRow> Purchases { get; } = [];
	public ObservableCollection<FigureRow> ReceiptRows { get; } = [];

	PurchaseOrderDto[] purchases = [];
	PurchaseOrderDto? current;

	/// <summary>
	/// Items, supplier choices and orders are fetched in one RunAsync. If a step fails, the later
	/// arrays keep their previous contents.
	/// </summary>
	async Task LoadPurchasesAsync()
	{
		await RunAsync(async () =>
		{
			await LoadItemsAsync();
			await LoadSupplierChoicesAsync();
			purchases = await api.PurchasesAsync();
		});
		ShowPurchases();
	}

	/// <summary>المفتوحة أولاً، والباقي بالأحدث — الأمين يريدها في الأعلى لا متفرقة
	/// بين سنوات من طلبات مكتملة.</summary>
	void ShowPurchases()
	{
		Purchases.Clear();
		// Sorts on the key Status != "open", and false sorts before true, so open orders come
		// first. Each group is then ordered newest first by CreatedAt.
		foreach (var p in purchases.OrderBy(p => p.Status != "open").ThenByDescending(p => p.CreatedAt))
			Purchases.Add(new(p));
	}

	/// <summary>
	/// The item must be among the active choices, the quantity must parse, and the item must not
	/// already be drafted. A duplicate is refused, not merged. The line's name is the choice label.
	/// </summary>
	void AddDraft()
	{
		if (DraftItemId is not { } item || ItemChoices.FirstOrDefault(c => c.Id == item) is not { } choice)
		{ Say("item_not_found", true); return; }
		if (!QuantityText.TryParse(DraftQuantity, out var quantity)) { Say("quantity_invalid", true); return; }
		// Refuses a second line for the same item, so each item appears once per order.
		if (DraftLines.Any(l => l.ItemId == item)) { Say("purchase_item_twice", true); return; }
		DraftLines.Add(new(item, choice.Name, quantity));
		DraftQuantity = "";
		Say(null);
	}

	async Task CreatePurchaseAsync()
	{
		if (PurchaseSupplierId is not { } supplier) { Say("supplier_not_found", true); return; }
		// An order needs at least one drafted line before anything is sent.
		if (DraftLines.Count == 0) { Say("purchase_empty", true); return; }
		var note = PurchaseNote.Trim();

		PurchaseOrderDto? made = null;
		if (!await RunAsync(async () => made = await api.CreatePurchaseAsync(new(supplier,
			note.Length == 0 ? null : note,
			DraftLines.Select(l => new PurchaseLineRequest(l.ItemId, l.Quantity)).ToArray()))))
			return;
		// Drafts are cleared only after the server creates the order.
		DraftLines.Clear();
		PurchaseNote = "";
		await LoadPurchasesAsync();
		// The order returned by the create call is opened, not one taken from the reloaded list.
		ShowCurrent(made!);
		Say("PurchaseCreated");
	}

	public PurchaseOrderDto? Current
	{
		get => current;
		// All three derived properties read current, so they are raised on every assignment.
		private set { Set(ref current, value); foreach (var n in new[] { nameof(HasCurrent), nameof(CurrentTitle), nameof(CurrentOpen) }) OnPropertyChanged(n); }
	}
	public bool HasCurrent => current is not null;
	/// <summary>
	/// Receiving and cancelling are offered only while the order's status is "open".
	/// </summary>
	public bool CurrentOpen => current?.Status == "open";
	public string CurrentTitle => current is null ? ""
		: $"{current.OrderNo} — {current.SupplierName} · {Loc.Instance["PurchaseStatus_" + current.Status]}"
			+ (current.CancelReason is null ? "" : " · " + current.CancelReason);

	public string SupplierInvoiceNo
	{
		get => supplierInvoiceNo;
		set => Set(ref supplierInvoiceNo, value ?? "");
	}
	string supplierInvoiceNo = "";

	public string CancelReason
	{
		get => cancelReason;
		set => Set(ref cancelReason, value ?? "");
	}
	string cancelReason = "";

	async Task OpenPurchaseAsync(Guid id)
	{
		PurchaseOrderDto? p = null;
		if (!await RunAsync(async () => p = await api.PurchaseAsync(id))) return;
		ShowCurrent(p!);
	}

	/// <summary>
	/// Only lines still short are offered for receiving, so a line ordered 10 with 10 received is
	/// left out. The invoice and cancel-reason inputs are cleared for the newly shown order.
	/// </summary>
	void ShowCurrent(PurchaseOrderDto p)
	{
		Current = p;
		ReceiveLines.Clear();
		foreach (var l in p.Lines.Where(l => l.Received < l.Quantity))
			ReceiveLines.Add(new(l));
		ShowReceipts();
		SupplierInvoiceNo = CancelReason = "";
	}

	/// <summary>مُعاد عند تغيّر اللغة مع الطلب المفتوح.</summary>
	void ShowReceipts()
	{
		// With no open order the list is left empty.
		ReceiptRows.Clear();
		if (current is null) return;
		foreach (var r in current.Receipts)
			ReceiptRows.Add(new(r.ReceiptNo, $"{r.ReceiptNo} · {SpecimensViewModel.Time(r.At)} · {r.ReceivedBy}"
					+ (r.SupplierInvoiceNo is null ? "" : " · " + r.SupplierInvoiceNo)
					+ " · " + string.Join(", ", r.Lines.Select(l => $"{l.ItemCode} {l.LotNo} ×{QuantityText.Of(l.Quantity)}"
						+ (l.ExpiryDate is { } e ? " " + DayText.Of(e) : ""))),
				AmountText.Of(r.Total), false));
	}

	/// <summary>
	/// Lines with a blank quantity are skipped. The others are checked in order, and the first bad
	/// field stops the whole receipt with nothing sent. The quantity may not exceed the line's
	/// Left, and each line needs a lot number.
	/// </summary>
	async Task ReceiveAsync()
	{
		if (current is not { } order) return;
		var lines = new List<ReceiveLineRequest>();
		foreach (var line in ReceiveLines)
		{
			if (line.Quantity.Trim().Length == 0) continue;
			if (!QuantityText.TryParse(line.Quantity, out var qty)) { Say("quantity_invalid", true); return; }
			if (qty > line.Left) { Say("more_than_ordered", true); return; }
			if (line.LotNo.Trim().Length == 0) { Say("lot_no_required", true); return; }
			DateOnly? expiry = null;
			if (line.Expiry.Trim().Length > 0)
			{
				if (!DayText.TryParse(line.Expiry, out var e)) { Say("expiry_required", true); return; }
				// A date equal to today passes, and only earlier days are refused. A blank date is
				// allowed unless the line needs an expiry.
				if (e < Today) { Say("lot_already_expired", true); return; }
				expiry = e;
			}
			else if (line.NeedsExpiry) { Say("expiry_required", true); return; }
			// A blank cost is sent as zero. A typed cost must parse and pass Money.IsCount.
			decimal cost = 0;
			if (line.Cost.Trim().Length > 0)
			{
				if (!AmountText.TryParse(line.Cost, out cost) || !Money.IsCount(cost)) { Say("cost_invalid", true); return; }
			}
			lines.Add(new(line.Line.Id, qty, line.LotNo.Trim(), expiry, cost));
		}
		// Fails when every line was blank.
		if (lines.Count == 0) { Say("purchase_empty", true); return; }
		// The prompt shows the line count and the sum of the entered costs, so costs of 5 and 7.5
		// show as 12.5 in Dinars form.
		if (!Confirm(string.Format(Loc.Instance["ConfirmReceive"], lines.Count, order.OrderNo,
			AmountText.Dinars(lines.Sum(l => l.Cost))))) return;

		var invoice = SupplierInvoiceNo.Trim();
		// The id is captured before the await. The Version is read from current when the request
		// is built.
		var id = current.Id;
		PurchaseOrderDto? after = null;
		if (!await RunAsync(async () => after = await api.ReceiveGoodsAsync(id, new(
			invoice.Length == 0 ? null : invoice,
			lines.ToArray(),
			Version: current.Version))))
			return;
		// The list is reloaded, then the order is shown from the server's reply so its remaining
		// lines and receipts are current.
		await LoadPurchasesAsync();
		ShowCurrent(after!);
		Say("GoodsReceived");
	}

	async Task CancelPurchaseAsync()
	{
		if (current is not { } order) return;
		var reason = CancelReason.Trim();
		// Cancelling needs a reason of at least three characters after trimming.
		if (reason.Length < 3) { Say("reason_required", true); return; }
		if (!Confirm(string.Format(Loc.Instance["ConfirmCancelPurchase"], order.OrderNo))) return;

		var id = current.Id;
		PurchaseOrderDto? after = null;
		if (!await RunAsync(async () => after = await api.CancelPurchaseAsync(id,
			new(reason, current.Version))))
			return;
		// After cancelling, the reloaded list and the returned order show the new status and
		// reason.
		await LoadPurchasesAsync();
		ShowCurrent(after!);
		Say("PurchaseCancelled");
	}

	// ═══════════════ الموردون ═══════════════

	SupplierDto[] suppliers = [];
	/// <summary>
	/// Received, paid and balance figures per supplier, kept so rows can be rebuilt when the
	/// language changes.
	/// </summary>
	SupplierBalanceDto[] balances = [];

	public ObservableCollection<SupplierRow> Suppliers { get; } = [];
	public ObservableCollection<FigureRow> Balances { get; } = [];

	/// <summary>التوريد والدفع والمتبقي في صف واحد، يُعاد بناؤه عند تغيير اللغة.</summary>
	public static FigureRow SupplierBalanceRow(SupplierBalanceDto b) =>
		new(b.Name,
			b.Name + " · " + string.Format(Loc.Instance["SupplierReceivedPaid"],
				AmountText.Of(b.Received), AmountText.Of(b.Paid)),
			AmountText.Of(b.Balance),
			b.Balance > 0);

	public string SupplierName
	{
		get => supplierName;
		set => Set(ref supplierName, value ?? "");
	}
	string supplierName = "";

	public string SupplierPhone
	{
		get => supplierPhone;
		set => Set(ref supplierPhone, value ?? "");
	}
	string supplierPhone = "";

	public string SupplierAddress
	{
		get => supplierAddress;
		set => Set(ref supplierAddress, value ?? "");
	}
	string supplierAddress = "";

	public string SupplierNote
	{
		get => supplierNote;
		set => Set(ref supplierNote, value ?? "");
	}
	string supplierNote = "";

	public bool SupplierActive
	{
		get => supplierActive;
		set => Set(ref supplierActive, value);
	}
	bool supplierActive = true;

	/// <summary>
	/// Null means a new supplier. The value is passed as the id to SaveSupplierAsync.
	/// </summary>
	Guid? supplierId;
	/// <summary>An existing supplier is open in the editor (not a new one).</summary>
	public bool EditingSupplier => supplierId is not null;
	/// <summary>
	/// Zero for a new supplier, otherwise the Version of the supplier that was opened.
	/// </summary>
	uint supplierVersion;

	/// <summary>
	/// Loads supplier choices and balances in one RunAsync. The tables are rebuilt from whatever
	/// the arrays hold afterwards.
	/// </summary>
	async Task LoadSuppliersAsync()
	{
		await RunAsync(async () =>
		{
			await LoadSupplierChoicesAsync();
			balances = await api.SupplierBalancesAsync();
		});
		ShowSuppliers();
	}

	/// <summary>
	/// Balance rows are marked when the balance is above zero.
	/// </summary>
	void ShowSuppliers()
	{
		Suppliers.Clear();
		foreach (var s in suppliers) Suppliers.Add(new(s));

		Balances.Clear();
		foreach (var b in balances) Balances.Add(SupplierBalanceRow(b));
	}

	/// <summary>
	/// With null, the editor resets to a blank, active new supplier. EditingSupplier is raised by
	/// name because its value comes from supplierId.
	/// </summary>
	void FillSupplier(SupplierDto? s)
	{
		supplierId = s?.Id;
		supplierVersion = s?.Version ?? 0;
		SupplierName = s?.Name ?? "";
		SupplierPhone = s?.Phone ?? "";
		SupplierAddress = s?.Address ?? "";
		SupplierNote = s?.Note ?? "";
		SupplierActive = s?.IsActive ?? true;
		OnPropertyChanged("EditingSupplier");
		Say(null);
	}

	/// <summary>اسم المورد وحده إلزامي، وما فارغ يُرسل بلا قيمة.</summary>
	async Task SaveSupplierAsync()
	{
		// Only the name is checked. Phone, address and note pass through Blank, so whitespace
		// becomes null.
		if (SupplierName.Trim().Length == 0) { Say("supplier_name_required", true); return; }
		var request = new SaveSupplierRequest(SupplierName.Trim(),
			Blank(SupplierPhone), Blank(SupplierAddress), Blank(SupplierNote), SupplierActive,
			supplierVersion);
		if (!await RunAsync(async () => await api.SaveSupplierAsync(supplierId, request)))
			return;
		// The editor is reset before the reload, so the next save starts as a new supplier.
		FillSupplier(null);
		await LoadSuppliersAsync();
		Say("SupplierSaved");
	}

	/// <summary>
	/// Redraws every section from stored DTOs in the new language without calling the server,
	/// including the preview and the open order's receipts.
	/// </summary>
	protected override void OnLanguageChanged()
	{
		foreach (var k in Kinds) k.Retitle();
		ShowDepartments();
		ShowStock();
		foreach (var l in Lots) l.Retitle();
		ShowMovements();
		ShowIssues();
		// المعاينة لا تُترجم من نفسها بل تُرسم من مصدرها في اللغة الجديدة
		if (plan is not null) ShowPlan(plan);
		OnPropertyChanged(nameof(IssueDoneText));
		foreach (var p in Purchases) p.Retitle();
		foreach (var l in ReceiveLines) l.Retitle();
		OnPropertyChanged(nameof(CurrentTitle));
		ShowReceipts();
		ShowSuppliers();
	}

	/// <summary>
	/// Returns the view model to a fresh state without calling the server. The department list and
	/// its choices are left as they are.
	/// </summary>
	public void Clear()
	{
		items = [];
		alerts = null;
		suppliers = [];
		balances = [];
		purchases = [];
		lastIssues = [];
		lastMovements = [];
		Items.Clear();
		ItemChoices.Clear();
		SupplierChoices.Clear();
		LowRows.Clear();
		ExpiringRows.Clear();
		ExpiredRows.Clear();
		Lots.Clear();
		Movements.Clear();
		SelectedItem = null;
		IssueRows.Clear();
		ClearPlan();
		IssueDone = null;
		// A pending issue key is dropped along with its signature, so the next issue starts a new
		// transaction.
		issueKey = null;
		issueSignature = null;
		Purchases.Clear();
		DraftLines.Clear();
		Current = null;
		ReceiveLines.Clear();
		ReceiptRows.Clear();
		Suppliers.Clear();
		Balances.Clear();
		FillItem(null);
		FillSupplier(null);
		LotQuantity = LotReason = IssueQuantity = IssueNote = DraftQuantity = PurchaseNote =
			SupplierInvoiceNo = CancelReason = "";
		// Setting IssueItemId to null also runs ClearPlan again through its setter.
		IssueItemId = DraftItemId = PurchaseSupplierId = null;
		// An empty section makes the next LoadAsync open stock.
		Section = "";
		Say(null);
		// Raised because the alert lists were emptied without going through ShowStock.
		OnPropertyChanged(nameof(HasAlerts));
	}

	/// <summary>
	/// Trims the text and returns null when nothing is left, so "  x " becomes "x" and "   "
	/// becomes null.
	/// </summary>
	internal static string? Blank(string v) => v.Trim().Length == 0 ? null : v.Trim();
}
