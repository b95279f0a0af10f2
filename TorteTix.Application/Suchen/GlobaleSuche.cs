/*
 * Runs one search text against customers, documents and articles and merges the results into one
 * flat list for display. The customer, document and article services are called one after another
 * with the untrimmed text. Each group is cut to `jeTyp` entries. The list order is customers, then
 * invoices and corrections, then offers, then articles.
 */
using TorteTix.Application.Belege;
using TorteTix.Application.Stammdaten;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Stammdaten;

namespace TorteTix.Application.Suchen;

/// <summary>Verdichteter Suchtreffer aus der globalen Suche.</summary>
public sealed record Suchtreffer(Treffertyp Typ, int Id, string Titel, string Untertitel)
{
    /// <summary>Bezeichnung der Treffer-Art für die Anzeige.</summary>
    public string TypText => Typ switch
    {
        Treffertyp.Kunde => "Kunde",
        Treffertyp.Artikel => "Artikel",
        Treffertyp.Angebot => "Angebot",
        Treffertyp.Leerergebnis => "Suche",
        _ => "Rechnung"
    };

    /// <summary>
    /// Shown as, for example, "Kunde: Titel – Untertitel". Any type not matched above, such as
    /// Rechnungskorrektur mapped to Treffertyp.Rechnung, is labelled "Rechnung".
    /// </summary>
    public override string ToString() => $"{TypText}: {Titel} – {Untertitel}";
}

/// <summary>Globale Suche über Kunden, Artikel und Belege.</summary>
public sealed class GlobaleSuche(KundenService kunden, ArtikelService artikel, BelegService belege)
{
    /// <summary>Durchsucht alle Dokument- und Stammdatenarten und liefert die besten Treffer.</summary>
    public async Task<IReadOnlyList<Suchtreffer>> SuchenAsync(string text, int jeTyp = 5, CancellationToken ct = default)
    {
        // Text that is under two characters after trimming returns an empty list without any
        // query; " a " trims to "a", so it returns nothing.
        if (string.IsNullOrWhiteSpace(text) || text.Trim().Length < 2)
            return [];

        List<Suchtreffer> treffer = [];

        IReadOnlyList<KundeListenEintrag> kundenTreffer = await kunden.SuchenAsync(text, ct);
        treffer.AddRange(kundenTreffer.Take(jeTyp).Select(k => new Suchtreffer(Treffertyp.Kunde, k.Id, k.Name, k.Untertitel)));

        // Documents are fetched in one query for all three kinds and then split by Art below.
        // Invoices and corrections share one cap of `jeTyp`, and offers get their own cap.
        IReadOnlyList<BelegListenEintrag> belegTreffer = await belege.SuchenAsync([Belegart.Rechnung, Belegart.Rechnungskorrektur, Belegart.Angebot], text, ct);
        treffer.AddRange(belegTreffer.Where(b => b.Art != Belegart.Angebot).Take(jeTyp)
            .Select(b => new Suchtreffer(Treffertyp.Rechnung, b.Id, b.Titel, $"{b.Kunde} · {b.Brutto:C} · {b.StatusText}")));
        treffer.AddRange(belegTreffer.Where(b => b.Art == Belegart.Angebot).Take(jeTyp)
            .Select(b => new Suchtreffer(Treffertyp.Angebot, b.Id, b.Titel, $"{b.Kunde} · {b.Brutto:C} · {b.StatusText}")));

        IReadOnlyList<ArtikelListenEintrag> artikelTreffer = await artikel.SuchenAsync(text, ct);
        treffer.AddRange(artikelTreffer.Take(jeTyp).Select(a => new Suchtreffer(Treffertyp.Artikel, a.Id, a.Bezeichnung, a.Untertitel)));

        return treffer;
    }
}
