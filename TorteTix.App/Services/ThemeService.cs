/*
 * Applies light, dark or system theme to the whole application through WPF-UI's
 * ApplicationThemeManager and stores the choice in UserSettingsStore. Attach must run before
 * system following works, because SystemThemeWatcher needs the window; _watchingSystem records
 * whether that watcher is active.
 */
using System.Windows;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;

namespace TorteTix.App.Services;

/// <summary>
/// Hell/Dunkel/System. System folgt Einstellungen &gt; Personalisierung &gt;
/// Farben live.
/// </summary>
public sealed class ThemeService
{
    private readonly UserSettingsStore _settings;
    private Window? _window;

    public ThemeService(UserSettingsStore settings)
    {
        _settings = settings;
    }

    public Darstellung Aktuell => _settings.Current.Darstellung;

    public void Attach(Window window)
    {
        _window = window;
        // persist is false because the stored value is only being reapplied, so the settings file
        // need not be rewritten.
        Apply(_settings.Current.Darstellung, persist: false);
    }

    private bool _watchingSystem;

    public void Apply(Darstellung darstellung, bool persist = true)
    {
        // Stops the previous watcher first so a fixed theme is not overridden by later system
        // changes, and System applied twice never registers two watchers.
        if (_window is not null && _watchingSystem)
        {
            SystemThemeWatcher.UnWatch(_window);
            _watchingSystem = false;
        }
        switch (darstellung)
        {
            case Darstellung.Hell:
                ApplicationThemeManager.Apply(ApplicationTheme.Light, WindowBackdropType.Mica, updateAccent: true);
                break;
            case Darstellung.Dunkel:
                ApplicationThemeManager.Apply(ApplicationTheme.Dark, WindowBackdropType.Mica, updateAccent: true);
                break;
            // Covers Darstellung.System and any value outside Hell and Dunkel.
            default:
                ApplicationThemeManager.ApplySystemTheme(updateAccent: true);
                if (_window is not null)
                {
                    // Only with an attached window is the system followed live; before Attach only
                    // the current system theme is applied.
                    SystemThemeWatcher.Watch(_window, WindowBackdropType.Mica, true);
                    _watchingSystem = true;
                }
                break;
        }
        if (persist)
        {
            _settings.Current.Darstellung = darstellung;
            _settings.Save();
        }
    }
}
