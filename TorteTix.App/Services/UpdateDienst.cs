/*
 * Wraps Velopack as a small state machine whose observable properties drive the update UI. The
 * constructor chooses NichtInstalliert or Bereit; SuchenAsync moves from Bereit, Aktuell or Fehler
 * to Sucht, then either to Aktuell or through LaedtHerunter to Heruntergeladen, and to Fehler on
 * any exception. _update holds the found release between searching and BeimBeendenInstallieren,
 * which hands it to Velopack when the app exits.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Velopack;
using Velopack.Locators;

namespace TorteTix.App.Services;

public enum UpdateZustand
{
    /// <summary>Start aus dem Entwicklungslauf — Velopack kann dort nicht prüfen.</summary>
    NichtInstalliert,
    Bereit,
    Sucht,
    Aktuell,
    LaedtHerunter,
    Heruntergeladen,
    Fehler,
}

/// <summary>
/// Updates prüfen, herunterladen und beim Beenden installieren (Velopack).
/// </summary>
public sealed partial class UpdateDienst : ObservableObject
{
    private readonly UserSettingsStore _settings;
    private readonly ILogger<UpdateDienst> _logger;
    private readonly UpdateManager? _manager;
    private UpdateInfo? _update;

    public UpdateDienst(UserSettingsStore settings, ILogger<UpdateDienst> logger)
    {
        _settings = settings;
        _logger = logger;
        try
        {
            // The manager is kept only when the app runs as a Velopack installation; otherwise,
            // and when construction throws, _manager stays null.
            var manager = new UpdateManager(Quelle);
            _manager = manager.IsInstalled ? manager : null;
        }
        catch (Exception ausnahme)
        {
            _logger.LogWarning(ausnahme, "Update-Manager konnte nicht erzeugt werden");
        }
        Zustand = _manager is null ? UpdateZustand.NichtInstalliert : UpdateZustand.Bereit;
    }

    /// <summary>Velopack-Aktualisierungsquelle.</summary>
    private const string Quelle = AppInfo.UpdateQuelle;

    /// <summary>
    /// Each change of Zustand also raises change notifications for Statustext, KannSuchen and
    /// KannNeuStarten, which are computed from it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Statustext), nameof(KannSuchen), nameof(KannNeuStarten))]
    public partial UpdateZustand Zustand { get; private set; }

    /// <summary>Fortschritt und neue Version kommen vom Downloader
    /// (<c>DownloadUpdatesAsync</c>-Callback), nicht aus den Kanalmetadaten.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Statustext))]
    public partial int Fortschritt { get; private set; }

    /// <summary>
    /// NeueVersion raises no notification of its own; Statustext picks it up because it is set
    /// before Zustand changes.
    /// </summary>
    public string? NeueVersion { get; private set; }

    /// <summary>Nach dem Update neu starten oder nur installieren.</summary>
    public bool NeustartGewuenscht { get; set; }

    /// <summary>Update-Suche einmal beim Start. Standard an; wird in der
    /// Benutzerdatei gemerkt.</summary>
    public bool BeimStartSuchen
    {
        get => _settings.Current.UpdatesBeimStartSuchen;
        set
        {
            // An unchanged value neither rewrites the settings file nor raises PropertyChanged.
            if (_settings.Current.UpdatesBeimStartSuchen == value)
            {
                return;
            }
            _settings.Current.UpdatesBeimStartSuchen = value;
            _settings.Save();
            OnPropertyChanged(nameof(BeimStartSuchen));
        }
    }

    /// <summary>
    /// Excludes Sucht and LaedtHerunter so no second search starts, and Heruntergeladen and
    /// NichtInstalliert, where searching makes no sense.
    /// </summary>
    public bool KannSuchen => Zustand is UpdateZustand.Bereit or UpdateZustand.Aktuell or UpdateZustand.Fehler;
    public bool KannNeuStarten => Zustand == UpdateZustand.Heruntergeladen;

    public event EventHandler? UpdateBereit;

    public string Statustext => Zustand switch
    {
        UpdateZustand.NichtInstalliert => "Updates sind nur in der installierten Version verfügbar.",
        UpdateZustand.Sucht => "Suche nach Updates …",
        UpdateZustand.Aktuell => "TorteTix ist auf dem neuesten Stand.",
        UpdateZustand.LaedtHerunter => $"Version {NeueVersion} wird heruntergeladen … {Fortschritt} %",
        UpdateZustand.Heruntergeladen => $"Version {NeueVersion} ist bereit und wird beim Beenden installiert.",
        UpdateZustand.Fehler => "Der Update-Server ist nicht erreichbar. Bitte später erneut versuchen.",
        _ => string.Empty,
    };

    public Task BeimStartSuchenAsync() => BeimStartSuchen ? SuchenAsync() : Task.CompletedTask;

    public async Task SuchenAsync()
    {
        // Without a manager, or while a search or download runs, the call returns without doing
        // anything.
        if (_manager is null || !KannSuchen)
        {
            return;
        }
        Zustand = UpdateZustand.Sucht;
        try
        {
            // Null means no newer release is available.
            _update = await _manager.CheckForUpdatesAsync();
            if (_update is null)
            {
                Zustand = UpdateZustand.Aktuell;
                return;
            }
            NeueVersion = _update.TargetFullRelease.Version.ToString();
            _logger.LogInformation("Update auf Version {Version} gefunden, lade herunter", NeueVersion);
            // Progress is reset before the state change so the status text starts at 0 % rather
            // than the previous run's value.
            Fortschritt = 0;
            Zustand = UpdateZustand.LaedtHerunter;
            // The progress callback can come from a worker thread, so the value is marshalled to
            // the UI dispatcher; if Application.Current is null, the update is skipped.
            await _manager.DownloadUpdatesAsync(
                _update,
                progress => System.Windows.Application.Current?.Dispatcher.BeginInvoke(() => Fortschritt = progress));
            _logger.LogInformation("Update auf Version {Version} heruntergeladen", NeueVersion);
            Zustand = UpdateZustand.Heruntergeladen;
            // UpdateBereit is raised only after a completed download.
            UpdateBereit?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ausnahme)
        {
            _logger.LogWarning(ausnahme, "Updatesuche fehlgeschlagen");
            // Clearing _update together with the Fehler state keeps BeimBeendenInstallieren from
            // applying anything.
            _update = null;
            Zustand = UpdateZustand.Fehler;
        }
    }

    /// <summary>Übergibt das heruntergeladene Update an Velopack: es wartet auf
    /// das Beenden der Anwendung, installiert still und startet auf Wunsch
    /// neu.</summary>
    public void BeimBeendenInstallieren()
    {
        // Applies only after a successful download with an installed manager.
        if (_manager is null || _update is null || Zustand != UpdateZustand.Heruntergeladen)
        {
            return;
        }
        try
        {
            _logger.LogInformation(
                "Installiere Version {Version} nach dem Beenden (Neustart: {Neustart})",
                NeueVersion,
                NeustartGewuenscht);
            // The restart arguments carry Neustart.Argument for the new instance; failures are
            // logged, not thrown, so the exit continues.
            _manager.WaitExitThenApplyUpdates(
                _update.TargetFullRelease,
                silent: true,
                restart: NeustartGewuenscht,
                restartArgs: [Neustart.Argument]);
        }
        catch (Exception ausnahme)
        {
            _logger.LogError(ausnahme, "Update konnte nicht zur Installation übergeben werden");
        }
    }
}
