using System;

namespace Lab.Application.Laboratory;

/// <summary>
/// Latest interchange shape for the laboratory's global settings (incl. optimistic-lock Version).
/// </summary>
public sealed record LaboratoryDto(
    string Name,
    string NameEn,
    string NameAr,
    string Address,
    string Phone,
    string Email,
    string DefaultLanguage,
    string Currency,
    string TimeZone,
    bool Configured,
    string[] Images,
    uint Version,
    DateTimeOffset? LiveSince = null,
    bool SimpleMode = false);

/// <summary>
/// Request for updating the identity-ish subset (Name/NameEn/NameAr/Address/Phone/Email/DefaultLanguage) on the Laboratory row.
/// </summary>
public sealed record UpdateLaboratoryRequest(
    string Name,
    string NameEn,
    string NameAr,
    string Address,
    string Phone,
    string Email,
    string DefaultLanguage,
    uint Version);

/// <summary>Request the simple-mode flip.</summary>
public sealed record SetSimpleModeRequest(bool On);

/// <summary>Request the live-mode flip.</summary>
public sealed record SetLiveRequest(bool Live);
