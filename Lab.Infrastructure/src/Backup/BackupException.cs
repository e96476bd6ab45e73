namespace Lab.Infrastructure.Backup;

/// <summary>
/// Wrong password is not a "broken" or "damaged" backup, but a password issue.
/// </summary>
public sealed class BackupPasswordException : Exception {
    /// <summary>
    /// Creates a new <see cref="BackupPasswordException" /> instance.
    /// </summary>
    public BackupPasswordException () : base("The backup password is wrong.") { }
}

/// <summary>
/// The backup is damaged.
/// </summary>
public sealed class BackupDamagedException : Exception {
    /// <summary>
    /// Creates a new <see cref="BackupDamagedException" /> instance.
    /// </summary>
    public BackupDamagedException (string why) : base (why) { }
}
