namespace Lab.Application.Results;

/// <summary>Một phiên bản kết quả. Bản nháp nhập tiếp, bản đã ban hành giữ
/// nguyên; kết quả mới là một phiên bản mới, không bao giờ ghi đè.</summary>
public sealed record ResultVersionDto(
    int VersionNo,
    string Status,
    string TestVersion,
    string? SpecimenNo,
    string? EnteredBy,
    DateTimeOffset EnteredAt,
    string[]? EditedBy,
    string? ReturnReason,
    string? ReturnedBy,
    DateTimeOffset? ReturnedAt,
    string? ReleasedBy,
    DateTimeOffset? ReleasedAt,
    string? AmendReason,
    ResultPartDto[] Parts,
    CriticalCallDto[] Calls,
    // Kết quả chạm QC đã chưa và quyết định thủ công trước khi chạy (của phiên bản này).
    string? QcState = null,
    string? QcOverrideReason = null,
    string? QcOverrideBy = null,
    // Kết luận giải nghĩa của ONE test đối với bệnh nhân này.
    ResultInterpretationDto? Interpretation = null);
