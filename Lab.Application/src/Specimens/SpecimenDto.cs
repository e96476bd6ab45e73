/*
 * Immutable positional record holding one specimen's detail, with its order and patient fields
 * flattened in and its tests and history nested.
 */
using System;

namespace Lab.Application.Specimens;

/// <summary>
/// Record equality compares the Tests and History arrays by reference, not by their contents.
/// </summary>
public sealed record SpecimenDto(
    Guid Id,
    string SpecimenNo,
    string SpecimenType,
    string Status,
    string Notes,
    Guid OrderId,
    string OrderNo,
    string Priority,
    Guid PatientId,
    string PatientNo,
    string PatientName,
    string PatientSex,
    int? AgeNow,
    string AgeNowUnit,
    System.DateTimeOffset CollectedAt,
    string CollectedBy,
    System.DateTimeOffset? ReceivedAt,
    string ReceivedBy,
    string Condition,
    string ConditionNote,
    System.DateTimeOffset? RejectedAt,
    string RejectedBy,
    string RejectReason,
    string RecollectOfNo,
    string RecollectedAsNo,
    SpecimenTestDto[] Tests,
    SpecimenEventDto[] History,
    uint Version);
