/*
 * Lists, counts, deletes and edits articles, each call on its own database context from the
 * factory. Search loads every article untracked into memory, then filters it with Suche.Passt and
 * sorts by name using a case-insensitive German comparison. NeuAsync and BearbeitenAsync hand
 * their still-open context to a Bearbeitung, together with the article's own validation and a
 * pre-save hook. The hook either checks that a typed-in article number is unique or draws numbers
 * from the article number range until it finds an unused one.
 */
using System.Globalization;
using TorteTix.Application.Abstractions;
using TorteTix.Application.Common;
using TorteTix.Application.Nummernkreise;
using TorteTix.Domain.Common;
using TorteTix.Domain.Nummernkreise;
using TorteTix.Domain.Stammdaten;
using Microsoft.EntityFrameworkCore;

namespace TorteTix.Application.Stammdaten;

/// <summary>
/// Eine Zeile in der Artikelliste.
/// </summary>
public sealed record ArtikelListenEintrag(
    int Id,
    string Artikelnummer,
    string Bezeichnung,
    string EinheitCode,
    decimal Nettopreis,
    Steuersatz Steuersatz)
{
    public string Einheit => Einheiten.NameVon(EinheitCode);

    /// <summary>
    /// Joins article number, price as German currency and unit name, e.g. net price 12.5 shows as
    /// "12,50 €".
    /// </summary>
    public string Untertitel =>
        $"{Artikelnummer} · {Nettopreis.ToString("C", CultureInfo.GetCultureInfo("de-DE"))} / {Einheit}";

    public override string ToString() => Bezeichnung;
}

/// <summary>
/// Verwaltung der Artikel. Beim Anlegen vergibt der Dienst eine Artikelnummer aus dem
/// Nummernkreis „Artikelnummer”.
/// </summary>
public sealed class ArtikelService
{
    private readonly IAppDbContextFactory _dbFactory;
    private readonly TimeProvider _zeit;

    public ArtikelService(IAppDbContextFactory dbFactory, TimeProvider zeit)
    {
        _dbFactory = dbFactory;
        _zeit = zeit;
    }

    /// <summary>
    /// Lädt alle Artikel, auf Wunsch gefiltert nach Bezeichnung oder Artikelnummer, nach
    /// Bezeichnung sortiert.
    /// </summary>
    public async Task<IReadOnlyList<ArtikelListenEintrag>> SuchenAsync(string? suchtext = null, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateAsync(ct);

        var zeilen = await db.Artikel
            .AsNoTracking()
            .Select(a => new ArtikelListenEintrag(a.Id, a.Artikelnummer, a.Bezeichnung, a.EinheitCode, a.Nettopreis, a.Steuersatz))
            .ToListAsync(ct);

        // Filtering and sorting run in memory on the already loaded rows, so the search cost grows
        // with the whole article table.
        return zeilen
            .Where(a => Suche.Passt(suchtext, a.Bezeichnung, a.Artikelnummer))
            .OrderBy(a => a.Bezeichnung, StringComparer.Create(CultureInfo.GetCultureInfo("de-DE"), ignoreCase: true))
            .ToList();
    }

    public async Task<int> AnzahlAsync(CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateAsync(ct);
        return await db.Artikel.CountAsync(ct);
    }

    /// <summary>
    /// Eröffnet einen neuen Artikel. Die Artikelnummer wird erst beim Speichern vergeben –
    /// schlägt das Validieren fehl, bleibt der Nummernkreis unangetastet.
    /// </summary>
    public async Task<Bearbeitung<Artikel>> NeuAsync(CancellationToken ct = default)
    {
        // The context is not disposed here, because the returned Bearbeitung takes it over.
        var db = await _dbFactory.CreateAsync(ct);
        return Erzeugen(db, new Artikel());
    }

    public async Task<Bearbeitung<Artikel>> BearbeitenAsync(int id, CancellationToken ct = default)
    {
        var db = await _dbFactory.CreateAsync(ct);
        var artikel = await db.Artikel.SingleOrDefaultAsync(a => a.Id == id, ct);
        if (artikel is null)
        {
            // No Bearbeitung takes over the context on this path, so it must be disposed here
            // before throwing.
            await db.DisposeAsync();
            throw new InvalidOperationException($"Artikel {id} wurde nicht gefunden.");
        }

        return Erzeugen(db, artikel);
    }

    public async Task LoeschenAsync(int id, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateAsync(ct);
        // Deletes directly in the database without loading the entity; an unknown id deletes
        // nothing and raises no error.
        await db.Artikel.Where(a => a.Id == id).ExecuteDeleteAsync(ct);
    }

    private Bearbeitung<Artikel> Erzeugen(IAppDbContext db, Artikel artikel) => new(
        db,
        artikel,
        validieren: static a => a.Validieren(),
        vorDemSpeichern: async (ctx, a, ct) =>
        {
            // Trimming first makes " A-1" and "A-1" count as the same number; x.Id != a.Id keeps
            // an edited article from clashing with itself.
            a.Artikelnummer = a.Artikelnummer.Trim();
            if (a.Artikelnummer.Length > 0)
            {
                if (await ctx.Artikel.AnyAsync(x => x.Artikelnummer == a.Artikelnummer && x.Id != a.Id, ct))
                {
                    throw new ValidierungsException($"Die Artikelnummer „{a.Artikelnummer}“ ist bereits vergeben.");
                }

                // A null result means there is no undo action, since nothing was drawn from the
                // number range.
                return null;
            }

            // noch keine Nummer: nächste freie des Kreises, bereits vergebene werden übersprungen
            while (true)
            {
                // Each pass draws a fresh number; a number that some article already uses, for
                // example one typed in by hand, is skipped and the loop draws again.
                var nummer = await NummernkreisService.ZiehenAsync(ctx, NummernkreisTyp.Artikel, _zeit.Heute(), ct);
                if (!await ctx.Artikel.AnyAsync(x => x.Artikelnummer == nummer, ct))
                {
                    a.Artikelnummer = nummer;
                    // The returned action resets the article to having no number, undoing the
                    // assignment made just above.
                    return () => a.Artikelnummer = string.Empty;
                }
            }
        });
}
