using TorteTix.Application.Abstractions;

namespace TorteTix.Infrastructure;

/// <summary>Berechnet alle Pfade unter dem Benutzer-Datenordner.</summary>
public sealed class AppPaths : IAppPaths
{
    public const string DefaultFolderName = "TorteTixData";

    /// <summary>
    /// Without a folder, the data lives in LocalApplicationData under TorteTixData. The backup and
    /// log folders and the database file are always derived from DataDirectory.
    /// </summary>
    public AppPaths(string? dataDirectory = null)
    {
        DataDirectory = dataDirectory ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            DefaultFolderName);
        BackupDirectory = Path.Combine(DataDirectory, "Backups");
        LogDirectory = Path.Combine(DataDirectory, "Logs");
        DatabaseFile = Path.Combine(DataDirectory, "tortetix.db");
    }

    public string DataDirectory { get; }

    public string DatabaseFile { get; }

    public string BackupDirectory { get; }

    public string LogDirectory { get; }

    /// <summary>
    /// CreateDirectory does nothing for a folder that already exists, so calling this again is
    /// harmless.
    /// </summary>
    public void EnsureDirectoriesExist()
    {
        Directory.CreateDirectory(DataDirectory);
        Directory.CreateDirectory(BackupDirectory);
        Directory.CreateDirectory(LogDirectory);
    }
}
