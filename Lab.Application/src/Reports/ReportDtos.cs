namespace Lab.Application.Reports;

/// <summary>申请单摘要：中性数据，不含锁定后的语言展示文本。</summary>
public sealed record ReportOrderDto(
    Guid OrderId,
    string OrderNo,
    string PatientNo,
    string PatientName,
    string PatientSex,
    int? Age,
    string AgeUnit,
    string? Doctor,
    DateTimeOffset OrderedAt,
    ReportScopeDto[] Scopes,
    ReportVersionDto[] Versions);

/// <summary>发布或查询报告版本的专业范围；部门为空表示综合报告。</summary>
public sealed record ReportScopeRequest(Guid? DepartmentId);

/// <summary>发布报告响应。新版本与幂等重复返回数据库事实。</summary>
public sealed record IssueReportDto(ReportVersionDto Report, bool Created);

/// <summary>报告输出或补打请求。Version=0 表示当前有效版本。</summary>
public sealed record ReportOutputRequest(string Kind, string Reason, uint Version);

/// <summary>已锁定的报告模板版本视图。</summary>
public sealed record ReportTemplateDto(
    Guid? DepartmentId,
    string DepartmentCode,
    int VersionNo,
    string Paper,
    string Language,
    string Title,
    string? Footer,
    bool ShowLogo,
    bool ShowStamp,
    bool ShowSignature,
    string? SavedBy,
    DateTimeOffset? SavedAt);
