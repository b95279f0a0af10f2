/*
 * Loads the start page's figures and exposes them as bindable properties: BeimAnzeigenAsync pulls
 * the key figures from the evaluation service, turns the monthly net totals into scaled bar
 * heights, then counts profile, customers, articles and frozen invoices to fill the status lines
 * and decide on the first-steps tiles. The commands only navigate, some after handing state to
 * another view model or to Sprungziele. Until BeimAnzeigenAsync has run, all texts are empty and
 * all lists empty.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TorteTix.App.Services;
using TorteTix.App.ViewModels.Belege;
using TorteTix.App.Views.Pages;
using TorteTix.Application.Auswertungen;
using TorteTix.Application.Belege;
using TorteTix.Application.Stammdaten;
using TorteTix.Application.Zahlungen;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Stammdaten;

namespace TorteTix.App.ViewModels;

/// <summary>
/// Die Startseite: Begrüßung, wie es läuft, ein Balkendiagramm der Umsätze, dazu die wichtigsten Arbeitsbereiche mit
/// ihrem Stand und dem Knopf für eine neue Rechnung.
/// </summary>
public partial class DashboardViewModel : ObservableObject
{
    /// <summary>
    /// The services are only read inside BeimAnzeigenAsync; the view model, Sprungziele and
    /// navigator are used only by the commands.
    /// </summary>
    private readonly FirmenprofilService firmenprofilService;
    private readonly KundenService kundenService;
    private readonly ArtikelService artikelService;
    private readonly BelegService belegService;
    private readonly AuswertungService auswertungService;
    private readonly RechnungenViewModel rechnungenViewModel;
    private readonly Sprungziele sprungziele;
    private readonly TimeProvider zeit;
    private readonly Navigator navigator;

    /// <summary>Die Höhe des größten Balkens im Diagramm.</summary>
    public const double DiagrammHoehe = 150;

    //
    // ── Der Kopf ──────────────────────────────────────────────────────────────────────────────
    //

    [ObservableProperty]
    public partial decimal UmsatzMonat { get; set; }

    [ObservableProperty]
    public partial decimal UmsatzJahr { get; set; }

    [ObservableProperty]
    public partial decimal OffenePosten { get; set; }

    /// <summary>
    /// Filled from the count of open invoices, with "1 Rechnung" for exactly one and the plural
    /// form otherwise, including zero.
    /// </summary>
    [ObservableProperty]
    public partial string OffenePostenText { get; set; }

    [ObservableProperty]
    public partial int UeberfaelligeRechnungen { get; set; }

    /// <summary>
    /// Either "keine" or the overdue amount formatted as German currency.
    /// </summary>
    [ObservableProperty]
    public partial string UeberfaelligText { get; set; }

    //
    // ── Das Diagramm ────────────────────────────────────────────────────────────────────────
    //

    [ObservableProperty]
    public partial IReadOnlyList<Monatsbalken> Monate { get; set; }

    [ObservableProperty]
    public partial string DiagrammTitel { get; set; }

    //
    // ── Was als Nächstes dran ist ───────────────────────────────────────────────────────
    //

    [ObservableProperty]
    public partial IReadOnlyList<OffenerPosten> Ueberfaellige { get; set; }

    /// <summary>
    /// Ob noch Erste-Schritte-Kacheln angezeigt werden (solange Firmenprofil, Kunden oder Rechnungen noch fehlen).
    /// </summary>
    [ObservableProperty]
    public partial bool ZeigeErsteSchritte { get; set; }

    [ObservableProperty]
    public partial string FirmenprofilStatus { get; set; }

    [ObservableProperty]
    public partial string KundenStatus { get; set; }

    [ObservableProperty]
    public partial string ArtikelStatus { get; set; }

    [ObservableProperty]
    public partial string RechnungenStatus { get; set; }

    /// <summary>
    /// Every string starts empty and every list starts empty, so bindings never see null before the
    /// first load.
    /// </summary>
    public DashboardViewModel(FirmenprofilService firmenprofil, KundenService kunden, ArtikelService artikel,
        BelegService belege, AuswertungService auswertung, RechnungenViewModel rechnungen, Sprungziele sprungziele,
        TimeProvider zeit, Navigator navigator)
    {
        firmenprofilService = firmenprofil;
        kundenService = kunden;
        artikelService = artikel;
        belegService = belege;
        auswertungService = auswertung;
        rechnungenViewModel = rechnungen;
        this.sprungziele = sprungziele;
        this.zeit = zeit;
        this.navigator = navigator;
        OffenePostenText = string.Empty;
        UeberfaelligText = string.Empty;
        Monate = [];
        DiagrammTitel = string.Empty;
        Ueberfaellige = [];
        FirmenprofilStatus = string.Empty;
        KundenStatus = string.Empty;
        ArtikelStatus = string.Empty;
        RechnungenStatus = string.Empty;
    }

    /// <summary>Die Begrüßung für die jeweilige Tageszeit.</summary>
    public string Begruessung => zeit.GetLocalNow().Hour switch
    {
        < 11 => "Guten Morgen",
        < 18 => "Guten Tag",
        _ => "Guten Abend"
    };

    /// <summary>Der laufende Monat mit Jahr.</summary>
    public string MonatJahr => zeit.GetLocalNow().ToString("MMMM yyyy", CultureInfo.GetCultureInfo("de-DE"));

    //
    // ── Beim Anzeigen ───────────────────────────────────────────────────────────────────────
    //

    /// <summary>Alles für die Startseite laden.</summary>
    public async Task BeimAnzeigenAsync()
    {
        // The properties are set only after this await, one after another, so the view may briefly
        // show a mix of old and new values.
        DashboardKennzahlen k = await auswertungService.DashboardAsync();

        UmsatzMonat = k.UmsatzMonat;
        UmsatzJahr = k.UmsatzJahr;
        OffenePosten = k.OffenGesamt;
        OffenePostenText = k.OffenAnzahl == 1 ? "1 Rechnung" : $"{k.OffenAnzahl} Rechnungen";
        UeberfaelligeRechnungen = k.UeberfaelligAnzahl;
        UeberfaelligText = k.UeberfaelligAnzahl == 0 ? "keine" : k.UeberfaelligBetrag.ToString("C", CultureInfo.GetCultureInfo("de-DE"));
        Ueberfaellige = k.Ueberfaellige;

        // Das Diagramm: die zwölf Monate des laufenden Jahres, die Säulen nach dem größten Monat skaliert.
        int jahr = zeit.GetLocalNow().Year;
        int monat = zeit.GetLocalNow().Month;
        // The floor of 1 keeps the division below from dividing by zero when every month is zero
        // or negative. Max throws on an empty sequence, so k.Monate must hold at least one month.
        decimal maximum = Math.Max(k.Monate.Max(m => m.Netto), 1m);
        // Bar height is Netto / maximum × 150, but at least 3 so small positive months stay
        // visible. With maximum 2000: 500 gives 37.5, 10 gives 0.75 which is raised to 3, and 0 or
        // a negative value gives 0. Trailing dots are trimmed from each month name, the current
        // month is flagged, and the last argument is the hover text.
        Monate = k.Monate
            .Select(m => new Monatsbalken(
                m.Name.TrimEnd('.'),
                m.Netto,
                m.Netto <= 0m ? 0 : Math.Max(3, (double)(m.Netto / maximum) * DiagrammHoehe),
                m.Monat == monat,
                $"{CultureInfo.GetCultureInfo("de-DE").DateTimeFormat.GetMonthName(m.Monat)} {jahr}: {m.Netto:C} netto"))
            .ToList();
        // Built from the same year as the bars above.
        DiagrammTitel = $"Umsatz {jahr} je Monat (netto)";

        // Wie es läuft, und die Erste-Schritte-Kacheln.
        Firmenprofil? profil = await firmenprofilService.LadenAsync();
        // Only the counts are needed here, not the records themselves.
        int anzahlKunden = await kundenService.AnzahlAsync();
        int anzahlArtikel = await artikelService.AnzahlAsync();
        // Only frozen invoices are counted, so drafts neither fill the status line
        // nor hide the first-steps tiles.
        int anzahlRechnungen = (await belegService.SuchenAsync([Belegart.Rechnung])).Count(r => r.Status == Belegstatus.Festgeschrieben);

        // A null profile counts as not set up; otherwise its company name is shown.
        FirmenprofilStatus = profil is null ? "Noch nicht eingerichtet" : $"Eingerichtet: {profil.Firmenname}";
        KundenStatus = anzahlKunden switch { 0 => "Noch keine Kunden", 1 => "1 Kunde", _ => $"{anzahlKunden} Kunden" };
        ArtikelStatus = anzahlArtikel switch { 0 => "Noch keine Artikel", 1 => "1 Artikel", _ => $"{anzahlArtikel} Artikel" };
        // Unlike customers and articles, a single invoice also gets the "Rechnung(en)" form.
        RechnungenStatus = anzahlRechnungen == 0 ? "Noch keine Rechnungen" : $"{anzahlRechnungen} Rechnung(en)";
        // The article count plays no part here: the tiles stay visible while the profile,
        // customers or frozen invoices are missing, even if articles exist.
        ZeigeErsteSchritte = profil is null || anzahlKunden == 0 || anzahlRechnungen == 0;
    }

    //
    // ── Befehle ──────────────────────────────────────────────────────────────────────────
    //

    [RelayCommand]
    private void ZumFirmenprofil() => navigator.Gehe<FirmenprofilPage>();

    /// <summary>
    /// The navigation commands switch pages and touch no state of their own.
    /// </summary>
    [RelayCommand]
    private void ZuDenKunden() => navigator.Gehe<KundenPage>();

    [RelayCommand]
    private void ZuDenArtikeln() => navigator.Gehe<ArtikelPage>();

    [RelayCommand]
    private void ZuDenOffenenPosten() => navigator.Gehe<OffenePostenPage>();

    [RelayCommand]
    private void PostenOeffnen(OffenerPosten? posten)
    {
        // A command call without an item does nothing.
        if (posten is null)
        {
            return;
        }

        // The document id is stored in the shared Sprungziele before navigating, so it is in place
        // when the open-items page is shown.
        sprungziele.OffenerPosten = posten.BelegId;
        navigator.Gehe<OffenePostenPage>();
    }

    [RelayCommand]
    private void RechnungSchreiben()
    {
        // The shared invoice view model is prepared for a new invoice before its page is shown;
        // the order matters because the page appears only after this call.
        rechnungenViewModel.BeimAnzeigenNeu();
        navigator.Gehe<RechnungenPage>();
    }
}
