using System.Collections.Generic;
using System.Threading.Tasks;
using TorteTix.App.Services;
using TorteTix.App.ViewModels.Belege;
using TorteTix.App.Views.Pages;
using TorteTix.Application.Suchen;

namespace TorteTix.App.ViewModels;

/// <summary>Die übergreifende Suche aus dem Fenster-Header.</summary>
public sealed class GlobaleSucheViewModel
{
    private readonly GlobaleSuche suche;
    private readonly KundenViewModel kunden;
    private readonly ArtikelViewModel artikel;
    private readonly RechnungenViewModel rechnungen;
    private readonly AngeboteViewModel angebote;
    private readonly Navigator navigator;
    /// <summary>
    /// Counter of started searches; only the newest run may deliver results.
    /// </summary>
    private int _lauf;

    public GlobaleSucheViewModel(GlobaleSuche suche, KundenViewModel kunden, ArtikelViewModel artikel,
        RechnungenViewModel rechnungen, AngeboteViewModel angebote, Navigator navigator)
    {
        this.suche = suche;
        this.kunden = kunden;
        this.artikel = artikel;
        this.rechnungen = rechnungen;
        this.angebote = angebote;
        this.navigator = navigator;
    }

    /// <summary>
    /// Sucht und liefert null, wenn eine neuere Eingabe die Suche schon wieder überholt hat —
    /// eine veraltete Trefferliste wäre dann falsch.
    /// </summary>
    public async Task<IReadOnlyList<Suchtreffer>?> SuchenAsync(string text)
    {
        // Each call takes a new number; if another call started while awaiting, the numbers differ
        // and the result is dropped as outdated.
        var lauf = ++_lauf;
        // At most 5 hits are requested.
        var treffer = await suche.SuchenAsync(text, 5);
        return lauf == _lauf ? treffer : null;
    }

    /// <summary>
    /// Merkt den Datensatz zum Öffnen vor und wechselt dann in den passenden Bereich.
    /// </summary>
    public void Oeffnen(Suchtreffer treffer)
    {
        // The record is queued before navigating so the target page finds it when it is shown.
        switch (treffer.Typ)
        {
            case Treffertyp.Kunde:
                kunden.BeimAnzeigenOeffnen(treffer.Id);
                navigator.Gehe<KundenPage>();
                break;
            case Treffertyp.Artikel:
                artikel.BeimAnzeigenOeffnen(treffer.Id);
                navigator.Gehe<ArtikelPage>();
                break;
            case Treffertyp.Angebot:
                angebote.BeimAnzeigenOeffnen(treffer.Id);
                navigator.Gehe<AngebotePage>();
                break;
            // Every type not listed here, including invoices, opens in the invoice area.
            default:
                rechnungen.BeimAnzeigenOeffnen(treffer.Id);
                navigator.Gehe<RechnungenPage>();
                break;
        }
    }
}
