using Wpf.Ui.Controls;

namespace TorteTix.App.Services;

/// <summary>
/// Navigation zu Seiten über die verbundene Navigationsleiste.
/// </summary>
public sealed class Navigator
{
    private INavigationView? _navigation;

    /// <summary>
    /// Must be called once the window exists; until then navigation requests are ignored.
    /// </summary>
    public void Verbinden(INavigationView navigation) => _navigation = navigation;

    /// <summary>Navigiert zur Seite <typeparamref name="TSeite"/>; ohne
    /// verbundene <see cref="INavigationView"/> geschieht nichts.</summary>
    public void Gehe<TSeite>() => _navigation?.Navigate(typeof(TSeite));
}
