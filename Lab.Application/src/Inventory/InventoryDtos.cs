namespace Lab.Application.Inventory;

/// <summary>حصة من خطة الصرف: من تشغيلة/دفعة بكمية معيّنة.</summary>
#if false // repeats Inventory.cs's IssueLotDto, the form the service uses
public sealed record IssueLotDto(long LotId, string LotNo, string? ExpDate, decimal Quantity);
#endif
/// <summary>خطة صرف بـ FEFO — مقترح قابل للتعديل: تشغيلات مرتّبة بالأقرب انتهاءً + ما يلبّيه المخزون + العجز.</summary>
public sealed record FefoPlanDto(IssueLotDto[] Lots, decimal Usable, decimal Short);
/// <summary>تسوية مخزون يدوية بمعرفة قائد الفريق — قبول ناتج عد، إتلاف مكسور/منسكب، إرجاع تالف.</summary>
public sealed record AdjustStockRequest(string Kind, decimal Quantity, string? Reason, uint Version);
/// <summary>استبعاد/رفض تشغيلة (تالفة/منتهية) دون تغيير الأرصدة — للجودة/الاستعادة.</summary>
public sealed record RejectLotRequest(string? Reason, uint Version);
/// <summary>سطر في سجل حركات المخزون (قراءة فقط): الكمية والقيمة والقسم والمرجع والسبب ومن قام بالحركة.</summary>
public sealed record StockMovementDto(long Id, DateTimeOffset At, string Kind, string ItemCode, string ItemName, string? LotNo,
    decimal Quantity, decimal Value, string? DepartmentCode, string? Reference, string? Reason, string? By);
/// <summary>لوحة تنبيهات المخزون (قراءة فقط): نواقص/منخفض ≤ نقطة الطلب، وتشغيلات تنتهي قريباً، ومنتهية الصلاحية.</summary>
public sealed record StockAlertsDto(InventoryItemDto[] Low,
    LotDto[] ExpiringSoon, LotDto[] Expired, int ExpiringSoonDays);
/// <summary>رصيد كشف حساب مورّد (قراءة فقط): إجمالي ما استُلم منه، إجمالي ما دُفع له، والرصيد = استلام − دفع.</summary>
public sealed record SupplierBalanceDto(Guid SupplierId, string Name, decimal Received, decimal Paid, decimal Balance);
