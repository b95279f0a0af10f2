namespace TorteTix.Application.Abstractions;

/// <summary>
///     Stellt die Basispfade für die Datenhaltung bereit.
/// </summary>
public interface IAppPaths
{
    /// <summary>Ordner für die Anwendungsdaten.</summary>
    string DataDirectory { get; }

    /// <summary>Vollständiger Pfad der Datenbankdatei.</summary>
    string DatabaseFile { get; }

    /// <summary>Ordner für zeitgestempelte Datensicherungen.</summary>
    string BackupDirectory { get; }

    /// <summary>Ordner für laufend geschriebene Programmprotokolle.</summary>
    string LogDirectory { get; }
}
