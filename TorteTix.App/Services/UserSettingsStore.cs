/*
 * Keeps user settings in a small JSON file in the data directory. The constructor loads them once
 * into Current, a single mutable instance that callers change directly and then persist with Save.
 * Read and write errors are logged and never thrown, so a broken file falls back to defaults.
 * Enums are stored by name.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using TorteTix.Application.Abstractions;
using Microsoft.Extensions.Logging;

namespace TorteTix.App.Services;

public enum Darstellung
{
    System,
    Hell,
    Dunkel,
}

/// <summary>
/// Darstellung und weitere Benutzereinstellungen im Datenverzeichnis, als
/// kleine JSON-Datei neben der Datenbank.
/// </summary>
public sealed class UserSettingsStore
{
    private readonly string _file;
    private readonly ILogger<UserSettingsStore> _logger;

    public UserSettingsStore(IAppPaths paths, ILogger<UserSettingsStore> logger)
    {
        _file = Path.Combine(paths.DataDirectory, "einstellungen.json");
        _logger = logger;
        Current = Load();
    }

    public UserSettings Current { get; }

    public void Save()
    {
        try
        {
            File.WriteAllText(_file, JsonSerializer.Serialize(Current, JsonOptions));
        }
        catch (Exception ausnahme)
        {
            _logger.LogWarning(ausnahme, "Einstellungen konnten nicht gespeichert werden");
        }
    }

    private UserSettings Load()
    {
        try
        {
            if (File.Exists(_file))
            {
                // A file containing only JSON null deserializes to null and is replaced by
                // defaults.
                return JsonSerializer.Deserialize<UserSettings>(File.ReadAllText(_file), JsonOptions)
                    ?? new UserSettings();
            }
        }
        catch (Exception ausnahme)
        {
            _logger.LogWarning(ausnahme, "Einstellungen konnten nicht gelesen werden, verwende Standardwerte");
        }
        // Reached for a missing file or after a read or parse error; properties absent from a
        // valid file keep their initializer values, so UpdatesBeimStartSuchen stays true.
        return new UserSettings();
    }

    /// <summary>
    /// JsonStringEnumConverter writes "Dunkel" instead of 2, and reading accepts the name.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };
}

public sealed class UserSettings
{
    /// <summary>
    /// Defaults to Darstellung.System, the enum's first member with value 0.
    /// </summary>
    public Darstellung Darstellung { get; set; }

    /// <summary>Automatische Update-Suche einmal beim Start. Standard an.</summary>
    public bool UpdatesBeimStartSuchen { get; set; } = true;
}
