namespace Lab.Domain;

/// <summary>The one row of backup settings: the kit's key pair (the private half sealed with
/// the backup password), the daily time, the second folder and how many backups are kept.</summary>
public sealed class BackupSettings : Entity
{
    public static readonly Guid SingletonId = new("6b2f1c55-2a7e-4d7b-9a8e-0c1d2b3a4f50");
    public BackupSettings() => Id = SingletonId;
    public byte[] PublicKey { get; set; } = [];
    public byte[] SealedPrivateKey { get; set; } = [];
    public string KeyId { get; set; } = "";
    public TimeOnly DailyAt { get; set; } = new(2, 0);
    public string? SecondFolder { get; set; }
    public int KeepDaily { get; set; } = 7;
    public int KeepMonthly { get; set; } = 12;
    public Guid? UpdatedBy { get; set; }
}

/// <summary>One backup run, kept after its file is thinned out.</summary>
public sealed class BackupRecord
{
    public long Id { get; set; }
    public DateTimeOffset StartedAt { get; set; }
    public DateTimeOffset? FinishedAt { get; set; }
    public DateOnly Day { get; set; }
    /// <summary>scheduled | manual</summary>
    public string Kind { get; set; } = "scheduled";
    /// <summary>ok | failed</summary>
    public string Status { get; set; } = "failed";
    public string? Problem { get; set; }
    public Guid? StartedBy { get; set; }
    public string? KeyId { get; set; }
    public string? FileName { get; set; }
    public long Bytes { get; set; }
    public string? Sha256 { get; set; }
    /// <summary>none | copied | failed</summary>
    public string SecondCopy { get; set; } = "none";
    public string? SecondProblem { get; set; }
    public DateTimeOffset? RemovedAt { get; set; }
    public DateTimeOffset? RestoreTestedAt { get; set; }
    public Guid? RestoreTestedBy { get; set; }
    public bool? RestoreTestOk { get; set; }
    public string? RestoreTestProblem { get; set; }
}
