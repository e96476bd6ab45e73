namespace Lab.Application.Results;

/// <summary>Nhật ký gọi báo giá trị nguy cấp của một bản ghi.</summary>
public sealed record CriticalCallDto(
    string Person,
    string Method,
    bool ReadBack,
    string Note,
    string RecordedBy,
    DateTimeOffset RecordedAt,
    bool CoversCurrent);
