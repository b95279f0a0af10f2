using TorteTix.Application.Abstractions;
using TorteTix.Application.Common;
using TorteTix.Application.Nummernkreise;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Common;
using TorteTix.Domain.Nummernkreise;
using TorteTix.Domain.Stammdaten;
using Microsoft.EntityFrameworkCore;

namespace TorteTix.Application.Stammdaten;

/// <summary>
/// Verwaltung der Kunden: Suchen, Anlegen, Bearbeiten, L&ouml;schen &ndash;
/// und die <em>Vergabe der Kundennummer</em> aus dem Kundennummernkreis.
/// <para>
/// Frei editierbar ist sie, w&auml;hrend der Kunde "neu" ist (nicht gespeichert). Bleibt sie beim
/// Neuanlegen leer, vergibt der Dienst die n&auml;chste freie Nummer des Kreises zum heutigen Datum
/// (Jahresreset).
/// </para>
/// </summary>
/// <param name="dbFactory">Zugriff auf die Datenverwaltung.</param>
/// <param name="zeit">Liefert das Datum ("Heute") f&uuml;r die Nummernvergabe.</param>
public sealed class KundenService(IAppDbContextFactory dbFactory, TimeProvider zeit)
{
    /// <summary>Alle Kunden &ndash; optional gefiltert &uuml;ber mehrere Spalten &ndash; f&uuml;r die &Uuml;bersicht.</summary>
    /// <param name="suchtext">
    /// Optionaler Freitext: Suche &uuml;ber Name (Firma, Vor-/Nachname), Kundennummer,
    /// Ort und E-Mail. <see langword="null"/> bzw. Leerzeichen liefern alle Kunden.
    /// </param>
    /// <param name="ct">Abbruch.</param>
    public async Task<IReadOnlyList<KundeListenEintrag>> SuchenAsync(string? suchtext = null, CancellationToken ct = default)
    {
        await using IAppDbContext db = await dbFactory.CreateAsync(ct);

        // Ort = Rechnungsadresse.
        var kunden = await db.Kunden.AsNoTracking()
            .Select(k => new
            {
                k.Id, k.Kundennummer, k.Typ, k.Firmenname, k.Vorname, k.Nachname,
                Ort = k.Rechnungsadresse.Ort, k.Email,
            })
            .ToListAsync(ct);

        // Private customers show "Vorname Nachname" with blanks trimmed, so a missing part leaves
        // no stray space. Other types show the company name, or an empty string if it is null.
        IEnumerable<KundeListenEintrag> liste = kunden.Select(k => new KundeListenEintrag(
            k.Id, k.Kundennummer,
            k.Typ == KundenTyp.Privatperson ? $"{k.Vorname} {k.Nachname}".Trim() : k.Firmenname ?? string.Empty,
            k.Ort, k.Email));

        // Filtering and sorting happen in memory after the full load, so every row is read from
        // the database. Sorting uses German culture rules and ignores case.
        return liste
            .Where(e => Suche.Passt(suchtext, e.Name, e.Kundennummer, e.Ort, e.Email))
            .OrderBy(e => e.Name, StringComparer.Create(System.Globalization.CultureInfo.GetCultureInfo("de-DE"), ignoreCase: true))
            .ToList();
    }

    /// <summary>Anzahl der Kunden &ndash; f&uuml;r eine zust&auml;ndige Sperr-Meldung (ohne die ganze Liste zu laden).</summary>
    public async Task<int> AnzahlAsync(CancellationToken ct = default)
    {
        await using IAppDbContext db = await dbFactory.CreateAsync(ct);
        // Counts in the database without loading any rows.
        return await db.Kunden.CountAsync(ct);
    }

    /// <summary>Beginnt einen neuen Kunden &ndash; solange ungespeichert ist die Kundennummer frei editierbar.</summary>
    public async Task<Bearbeitung<Kunde>> NeuAsync(CancellationToken ct = default)
    {
        // The context is not disposed here. It goes into the returned Bearbeitung, which keeps it
        // for the save.
        IAppDbContext db = await dbFactory.CreateAsync(ct);
        return Erzeugen(db, new Kunde());
    }

    /// <summary>Oeffnet einen vorhandenen Kunden f&uuml;r die Bearbeitung (mit Ansprechpartnern).</summary>
    /// <exception cref="InvalidOperationException">Kunde mit <paramref name="id"/> existiert nicht.</exception>
    public async Task<Bearbeitung<Kunde>> BearbeitenAsync(int id, CancellationToken ct = default)
    {
        IAppDbContext db = await dbFactory.CreateAsync(ct);
        Kunde? kunde = await db.Kunden.Include(k => k.Ansprechpartner)
            .SingleOrDefaultAsync(k => k.Id == id, ct);
        if (kunde is null)
        {
            // On this failure path no Bearbeitung takes the context, so it has to be disposed here
            // before throwing.
            await db.DisposeAsync();
            throw new InvalidOperationException($"Kunde {id} wurde nicht gefunden.");
        }

        return Erzeugen(db, kunde);
    }

    /// <summary>
    /// L&ouml;scht den Kunden &ndash; aber nur, wenn er <em>keine</em> Belege (Angebote/Rechnungen) hat.
    /// <para>
    /// Die Datenbank erzwingt f&uuml;r Belege ein <c>Restrict</c>-L&ouml;schverbot ohne verwertbare
    /// Fehlermeldung; Kunden mit Belegen werden daher <em>geschont</em> statt gel&ouml;scht.
    /// </para>
    /// </summary>
    /// <exception cref="ValidierungsException">Der Kunde hat Angebote oder Rechnungen.</exception>
    public async Task LoeschenAsync(int id, CancellationToken ct = default)
    {
        await using IAppDbContext db = await dbFactory.CreateAsync(ct);
        Kunde? kunde = await db.Kunden.Include(k => k.Ansprechpartner)
            .SingleOrDefaultAsync(k => k.Id == id, ct);
        if (kunde is null)
        {
            // Deleting a customer that no longer exists is treated as success, so a repeated
            // delete does not fail.
            return; // nichts zu tun (schon geloescht)
        }

        // This check runs before Remove. Without it the database's Restrict rule would reject the
        // delete with an unhelpful error. A customer with documents leads to a readable
        // ValidierungsException instead.
        if (await db.Belege.AnyAsync(b => b.KundeId == id, ct))
        {
            throw new ValidierungsException(
                $"„{kunde.Anzeigename}“ hat bereits Angebote oder Rechnungen und kann daher nicht gelöscht werden.");
        }

        db.Kunden.Remove(kunde);
        await db.SaveChangesAsync(ct);
    }

    // ---------------------------------------------------------------------

    private Bearbeitung<Kunde> Erzeugen(IAppDbContext db, Kunde kunde) =>
        new(db, kunde, k => k.Validieren(), async (ctx, k, ct) =>
        {
            // USt-IdNr. einheitlich normalisieren;
            // leere Eingaben werden hier auch als "keine" normalisiert.
            k.UstIdNr = string.IsNullOrWhiteSpace(k.UstIdNr)
                ? null
                : Pruefungen.Normalisieren(k.UstIdNr);

            // Only an empty or whitespace number triggers a draw. A number typed in by hand is
            // kept as it is and takes nothing from the range.
            if (string.IsNullOrWhiteSpace(k.Kundennummer))
            {
                // Die Kundennummer wird vom System vergeben; bereits belegte Nummern
                // werden uebersprungen.
                string nummer;
                do
                {
                    // Draws a number and checks it against existing customers. A number already
                    // taken, for example one typed in by hand, is skipped and the next one is
                    // drawn. The loop ends only when a number is found that no customer holds.
                    nummer = await NummernkreisService.ZiehenAsync(
                        ctx, NummernkreisTyp.Kunde, zeit.Heute(), ct);
                }
                while (await ctx.Kunden.AnyAsync(x => x.Kundennummer == nummer, ct));
                // The number is set on the entity before saving, so the insert carries it. The
                // delegate returned below undoes this.
                k.Kundennummer = nummer;

                // Ruecknahme: die vergebene Nummer wieder leeren.
                return () => k.Kundennummer = string.Empty;
            }

            return null;
        });
}
