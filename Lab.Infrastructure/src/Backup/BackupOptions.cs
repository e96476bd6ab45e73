/*
 * Configures where backup tools and files live, whether backups run on a schedule, and how much
 * disk must stay free.
 */
namespace Lab.Infrastructure.Backup;

public sealed class BackupOptions
{
    public string? PgBin { get; set; }

    public string Folder { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ShowDayLab", "Backups");

    public bool Schedule { get; set; } = true;

    public long ReserveBytes { get; set; } = 200L * 1024 * 1024;

    public static long DiskFree(string folder) =>
        new DriveInfo(Path.GetPathRoot(Path.GetFullPath(folder))!).AvailableFreeSpace;

    /// <summary>
    /// Defaults to DiskFree; can be replaced to supply free space without querying a real drive.
    /// </summary>
    public Func<string, long> FreeSpace { get; set; } = DiskFree;
}
