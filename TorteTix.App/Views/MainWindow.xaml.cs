/*
 * Hosts the application shell: the constructor hands the theme, snackbar, dialog host and
 * navigation services the window's controls, and on load the window picks the start page from the
 * stored firm profile, reports a restored backup and checks for updates. Navigating away and
 * closing both ask the current page through IVerlassenPruefen. When the page allows it, the window
 * repeats the step with a flag set so that its own handler lets it through. The search box feeds
 * GlobaleSucheViewModel and lists hits in a drop-down, driven by Enter, Escape, Down and Ctrl+F.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TorteTix.App.Services;
using TorteTix.App.ViewModels;
using TorteTix.Application.Stammdaten;
using TorteTix.Application.Suchen;
using TorteTix.Infrastructure.Persistence;
using Wpf.Ui;
using Wpf.Ui.Controls;

namespace TorteTix.App.Views;

public partial class MainWindow : FluentWindow
{
    private readonly GlobaleSucheViewModel _suche;
    /// <summary>
    /// The page instance last reported by Navigated. Navigation, closing and the same-page check
    /// all read it.
    /// </summary>
    private object? _aktuelleSeite;
    /// <summary>
    /// Is true only while the repeated Navigate runs inside the dispatcher call, so
    /// Navigation_Navigating lets that navigation pass.
    /// </summary>
    private bool _verlassenBestaetigt;
    /// <summary>
    /// Set by SchliessenAsync, or by OnClosing once the page agrees, so the next OnClosing closes
    /// without asking again.
    /// </summary>
    private bool _schliessenBestaetigt;

    public MainWindow(
        IServiceProvider serviceProvider,
        ThemeService themeService,
        ISnackbarService snackbarService,
        IContentDialogService contentDialogService,
        Navigator navigator,
        GlobaleSucheViewModel suche,
        FirmenprofilService firmenprofil,
        DatabaseInitializer datenbank,
        UpdateDienst updates)
    {
        _suche = suche;
        InitializeComponent();

        themeService.Attach(this);
        snackbarService.SetSnackbarPresenter(SnackbarPresenter);
        contentDialogService.SetDialogHost(DialogHost);
        // The navigation view builds pages through the service provider, which supplies the view
        // models the page constructors take.
        RootNavigation.SetServiceProvider(serviceProvider);
        navigator.Verbinden(RootNavigation);

        RootNavigation.Navigated += (_, e) => _aktuelleSeite = e.Page;
        RootNavigation.Navigating += Navigation_Navigating;

        Loaded += async (_, _) =>
        {
            var profil = await firmenprofil.LadenAsync();
            // If LadenAsync returns null (no profile stored yet), setup opens first; otherwise the
            // dashboard opens.
            RootNavigation.Navigate(profil is null ? typeof(Pages.EinrichtungPage) : typeof(Pages.DashboardPage));

            if (datenbank.WurdeWiederhergestellt)
            {
                snackbarService.Show("Wiederhergestellt", "Die Datensicherung wurde zurückgespielt.",
                    ControlAppearance.Success, new SymbolIcon { Symbol = SymbolRegular.ArrowClockwise24 }, TimeSpan.FromSeconds(6));
            }

            // The update check is awaited only after the first page and any restore notice are
            // shown.
            await updates.BeimStartSuchenAsync();
        };

        // This can fire at any time after the check starts; the message reads NeueVersion when it
        // is raised.
        updates.UpdateBereit += (_, _) => snackbarService.Show(
            "Update bereit",
            $"Version {updates.NeueVersion} wird beim Beenden von TorteTix installiert.",
            ControlAppearance.Info,
            new SymbolIcon { Symbol = SymbolRegular.ArrowSync24 },
            TimeSpan.FromSeconds(8));
    }

    /// <summary>
    /// Lets the navigation pass when it is the confirmed repeat, when the current page cannot be
    /// checked, or when the target is the same instance. In every other case it cancels, asks the
    /// page, and, if allowed, navigates again by the target's type.
    /// </summary>
    private async void Navigation_Navigating(NavigationView sender, NavigatingCancelEventArgs e)
    {
        if (_verlassenBestaetigt ||
            _aktuelleSeite is not IVerlassenPruefen alteSeite ||
            ReferenceEquals(e.Page, _aktuelleSeite))
        {
            return;
        }

        // This must be set before the first await, because the navigation view reads Cancel as
        // soon as the handler returns there.
        e.Cancel = true;
        var ziel = e.Page.GetType();
        if (!await alteSeite.VerlassenErlaubtAsync())
        {
            return;
        }

        // The finally block resets the flag even if Navigate throws, so later navigations are
        // checked again.
        await Dispatcher.InvokeAsync(() =>
        {
            _verlassenBestaetigt = true;
            try
            {
                RootNavigation.Navigate(ziel);
            }
            finally
            {
                _verlassenBestaetigt = false;
            }
        });
    }

    /// <summary>Anwendung beenden, sofern keine ungespeicherte Eingabe verworfen wird.</summary>
    public async Task<bool> SchliessenAsync()
    {
        // Returns false and stays open if the page refuses; otherwise the flag makes OnClosing
        // skip a second question.
        if (_aktuelleSeite is IVerlassenPruefen pruefbareSeite && !await pruefbareSeite.VerlassenErlaubtAsync())
        {
            return false;
        }

        _schliessenBestaetigt = true;
        Close();
        return true;
    }

    protected override async void OnClosing(CancelEventArgs e)
    {
        // The base runs first so that a Cancel set by other Closing handlers is respected.
        base.OnClosing(e);
        if (e.Cancel || _schliessenBestaetigt)
        {
            return;
        }

        if (_aktuelleSeite is IVerlassenPruefen pruefbareSeite)
        {
            // Closing is cancelled before the await for the same reason as in navigation; if the
            // page refuses, the flag stays false and the window stays open.
            e.Cancel = true;
            _schliessenBestaetigt = await pruefbareSeite.VerlassenErlaubtAsync();
            if (_schliessenBestaetigt)
            {
                // Close is queued rather than called here, so it runs as a fresh closing after
                // this handler has finished.
                Dispatcher.BeginInvoke(Close);
            }
        }
    }

    private async void Suchfeld_TextChanged(object sender, TextChangedEventArgs e)
    {
        var begriff = Suchfeld.Text;
        var treffer = await _suche.SuchenAsync(begriff);
        // Results are dropped if the text changed while the search ran, so a slow, older search
        // cannot overwrite a newer one.
        if (treffer is null || begriff != Suchfeld.Text)
        {
            return;
        }

        // An empty result becomes a single placeholder with Id 0, which TrefferOeffnen ignores.
        Treffer.ItemsSource = treffer.Count <= 0
            ? new[] { new Suchtreffer(
                Treffertyp.Leerergebnis,
                0,
                $"Keine Treffer für „{begriff.Trim()}“",
                "Suchbegriff ändern") }
            : treffer;
        // The list opens only for a trimmed term of at least two characters; " a " trims to "a"
        // and keeps it closed.
        Trefferliste.IsOpen = begriff.Trim().Length >= 2;
    }

    private void Suchfeld_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter &&
            Treffer.Items.Count > 0 &&
            Suchfeld.Text.Trim().Length >= 2)
        {
            // Opens the first hit; if that is the placeholder, nothing opens but Enter is still
            // consumed.
            TrefferOeffnen(Treffer.Items[0] as Suchtreffer);
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            SucheSchliessen();
            e.Handled = true;
        }
        else if (e.Key == Key.Down && Trefferliste.IsOpen && Treffer.Items.Count > 0)
        {
            // The container can be null if it has not been generated yet, so focusing it is
            // skipped in that case.
            Treffer.SelectedIndex = 0;
            (Treffer.ItemContainerGenerator.ContainerFromIndex(0) as UIElement)?.Focus();
            e.Handled = true;
        }
    }

    private void Treffer_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            TrefferOeffnen(Treffer.SelectedItem as Suchtreffer);
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            SucheSchliessen();
            Suchfeld.Focus();
            e.Handled = true;
        }
    }

    private void Treffer_MouseUp(object sender, MouseButtonEventArgs e) =>
        TrefferOeffnen(Treffer.SelectedItem as Suchtreffer);

    private void TrefferOeffnen(Suchtreffer? treffer)
    {
        if (treffer is null || treffer.Id == 0)
        {
            return;
        }

        SucheSchliessen();
        // Clearing the text raises TextChanged again; that empty search leaves the list closed.
        Suchfeld.Text = string.Empty;
        _suche.Oeffnen(treffer);
    }

    private void SucheSchliessen() => Trefferliste.IsOpen = false;

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        // Fires only for Ctrl alone with F; the base is still called, so the event keeps routing.
        if (e.Key == Key.F &&
            Keyboard.Modifiers == ModifierKeys.Control)
        {
            Suchfeld.Focus();
            Suchfeld.SelectAll();
            e.Handled = true;
        }

        base.OnPreviewKeyDown(e);
    }
}
