using System;

namespace Lab.Application.Finance;

/// <summary>หนึ่งแถวในรายการ invoice — ภาพรวม + สถานะ (รวมเคสพิเศษ)</summary>
public sealed record InvoiceRowDto(
    Guid Id,
    string InvoiceNo,
    string PatientNo,
    string PatientName,
    DateTimeOffset CreatedAt,
    decimal Net,
    decimal Paid,
    decimal Balance,
    bool HasUnpriced,
    bool OrderCancelled);

/// <summary>รายการย่อยในใบแจ้งหนี้ — ยังไม่มีราคา = Price null</summary>
public sealed record InvoiceLineDto(
    Guid Id,
    string TestCode,
    string TestName,
    string DepartmentCode,
    decimal? Price,
    string Status);

/// <summary>หนึ่งรายการใน discount inbox</summary>
public sealed record DiscountDto(
    Guid Id,
    string InvoiceNo,
    decimal InvoiceGross,
    decimal Amount,
    string Reason,
    string Status,
    string RequestedBy,
    DateTimeOffset RequestedAt,
    string? DecidedBy,
    DateTimeOffset? DecidedAt,
    string? DecisionNote,
    uint Version);
