/*
 * Manages quotes, invoices and cancellation invoices, from opening and editing drafts through
 * finalizing, cancelling, copying, converting and deleting. Each public method opens its own
 * database context. NeuAsync and BearbeitenAsync hand their context to a Bearbeitung built by
 * Erzeugen, so it stays open for the whole editing session. FestschreibenAsync and StornierenAsync
 * follow the same order: check, snapshot the recipient, recompute sums, check mandatory fields,
 * then save, draw a number, finalize and attach the generated files inside one transaction.
 * NummerZiehenAsync and DateienAnhaengen are the shared steps of that sequence.
 */
using TorteTix.Application.Abstractions;
using TorteTix.Application.Common;
using TorteTix.Application.Nummernkreise;
using TorteTix.Application.Zahlungen;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Common;
using TorteTix.Domain.Nummernkreise;
using TorteTix.Domain.Stammdaten;
using TorteTix.Domain.Zahlungen;
using Microsoft.EntityFrameworkCore;

namespace TorteTix.Application.Belege;

/// <summary>
/// Geschäftslogik von Angeboten und Rechnungen: Entwurf bearbeiten, GoBD-Festschreiben
/// (Nummer ziehen + Snapshot + unveränderliche Dateien), Stornieren, Kopieren und
/// Angebot-in-Rechnung-Umwandeln. Geldlogik liegt vollständig im Domänen-Aggregat.
/// </summary>
/// <param name="dbFactory">Datenbankkontext-Fabrik.</param>
/// <param name="zeit">Zeitquelle (Datum, Zeitstempel im Festschreibe-Protokoll).</param>
/// <param name="dokumente">Dokumentenerzeuger (Beleg-DTO + PDF/A-3). Pflicht — das Festschreiben ohne
/// automatisch erzeugte, unveränderliche Dateien wäre ein GoBD-Datenloch.</param>
public sealed class BelegService(IAppDbContextFactory dbFactory, TimeProvider zeit,
    IBelegDokumentErzeuger dokumente)
{
    /// <summary>Standard-Vor- und Nachtext vorbelegt.</summary>
    public static (string Vortext, string Nachtext) StandardTexte(Belegart art) => art switch
    {
        Belegart.Angebot => ("Vielen Dank für Ihre Anfrage. Gerne unterbreiten wir Ihnen folgendes Angebot:",
            "Dieses Angebot ist gültig bis {GueltigBis}. Wir freuen uns auf Ihren Auftrag."),
        _ => ("Vielen Dank für Ihren Auftrag. Wir berechnen Ihnen folgende Leistungen:",
            "Bitte überweisen Sie den Rechnungsbetrag bis zum {Faellig} unter Angabe der Rechnungsnummer.")
    };

    /// <summary>Belege abfragen (Übersichtsliste).</summary>
    /// <param name="arten">Zu zeigende Belegarten.</param>
    /// <param name="suchtext">Optionaler Freitext-Filter.</param>
    public async Task<IReadOnlyList<BelegListenEintrag>> SuchenAsync(
        IReadOnlyCollection<Belegart> arten, string? suchtext = null, CancellationToken ct = default)
    {
        // The context lives only for this call. All rows of the requested types are loaded as an
        // anonymous projection, and the text filter and sorting then run in memory.
        await using var db = await dbFactory.CreateAsync(ct);
        var daten = await db.Belege.AsNoTracking()
            .Where(b => arten.Contains(b.Art))
            .Select(b => new
            {
                b.Id, b.Art, b.Status, b.Nummer, b.Datum, b.Faellig,
                b.EmpfaengerName, b.Kundennummer, b.Betreff, b.SummeBrutto,
                b.Zustand.Angebotsstatus, b.Zustand.StorniertDurchNummer
            })
            .ToListAsync(ct);

        // Paid amounts per document id for the payment state. An invoice without payments gets the
        // dictionary's default value through GetValueOrDefault.
        var bezahlt = await ZahlungService.BezahltJeBelegAsync(db, ct);
        var heute = zeit.Heute();
        // Sorting on a bool descending puts drafts (true) first, then newest date. The highest Id
        // breaks ties between documents with the same date.
        return [.. daten
            .Where(b => Suche.Passt(suchtext,
                b.Nummer, b.EmpfaengerName, b.Kundennummer, b.Betreff))
            .OrderByDescending(b => b.Status == Belegstatus.Entwurf)
            .ThenByDescending(b => b.Datum)
            .ThenByDescending(b => b.Id)
            .Select(b => new BelegListenEintrag(
                b.Id, b.Art, b.Status, b.Nummer, b.Datum, b.EmpfaengerName, b.SummeBrutto,
                b.Angebotsstatus, b.StorniertDurchNummer,
                // Zahlungsstand nur für festgeschriebene Rechnungen: ein Entwurf hat noch keine Zahlfrist.
                b.Art == Belegart.Rechnung && b.Status == Belegstatus.Festgeschrieben
                    ? Zahlungsstand.Berechnen(b.SummeBrutto, b.Faellig,
                        bezahlt.GetValueOrDefault(b.Id), b.StorniertDurchNummer != null, heute)
                    : null))];
    }

    /// <summary>Neuen Beleg als Entwurf öffnen. Kleinunternehmer (§ 19 UStG) werden direkt
    /// mit Steuerfall „§ 19" angelegt; auf Rechnungen wird das Zahlungsziel aus dem Profil
    /// übernommen.</summary>
    public async Task<Bearbeitung<Beleg>> NeuAsync(Belegart art, CancellationToken ct = default)
    {
        // Correction documents only come from StornierenAsync, which builds them from an existing
        // invoice.
        if (art == Belegart.Rechnungskorrektur)
            throw new ArgumentException("Rechnungskorrekturen entstehen nur durch Stornieren einer Rechnung.",
                nameof(art));

        // The context is deliberately not disposed here; Erzeugen passes it to the Bearbeitung
        // that the caller keeps for editing.
        var db = await dbFactory.CreateAsync(ct);
        // The profile with the lowest Id counts as the company profile. When there is none, the
        // code falls back to regular taxation and a 14-day payment term.
        var profil = await db.Firmenprofile.AsNoTracking().OrderBy(f => f.Id).FirstOrDefaultAsync(ct);
        var heute = zeit.Heute();
        var (vortext, nachtext) = StandardTexte(art);

        // The placeholders {GueltigBis} and {Faellig} from StandardTexte stay in the texts
        // unreplaced.
        var beleg = new Beleg
        {
            Art = art,
            Datum = heute,
            Steuerfall = profil?.IstKleinunternehmer == true
                ? Steuerfall.Kleinunternehmer
                : Steuerfall.Regelbesteuerung,
            Kopftext = vortext,
            Fusstext = nachtext
        };
        if (art == Belegart.Angebot)
        {
            // A quote dated today is valid for 30 days, so a quote created today shows today plus
            // 30 days.
            beleg.GueltigBis = heute.AddDays(30);
        }
        else
        {
            beleg.LeistungVon = heute;
            // With a profile term of 10 days the due date is today plus 10; without a profile or
            // term it is today plus 14.
            beleg.Faellig = heute.AddDays(profil?.StandardZahlungszielTage ?? 14);
        }

        return Erzeugen(db, beleg);
    }

    /// <summary>Offenen Beleg (Entwurf) zur Bearbeitung laden.</summary>
    public async Task<Bearbeitung<Beleg>> BearbeitenAsync(int id, CancellationToken ct = default)
    {
        // On success this context belongs to the returned Bearbeitung. It is disposed explicitly
        // on the not-found path because no one else would own it.
        var db = await dbFactory.CreateAsync(ct);
        var beleg = await db.Belege.Include(b => b.Positionen).SingleOrDefaultAsync(b => b.Id == id, ct);
        if (beleg == null)
        {
            await db.DisposeAsync();
            throw new InvalidOperationException($"Beleg {id} wurde nicht gefunden.");
        }

        // Positions are reordered by their Position number so the editor shows them in document
        // order regardless of load order.
        beleg.Positionen = [.. beleg.Positionen.OrderBy(p => p.Position)];
        return Erzeugen(db, beleg);
    }

    /// <summary>Kunden für die Kundenzuordnung abfragen.</summary>
    public async Task<Kunde?> KundeLadenAsync(int kundeId, CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);
        return await db.Kunden.AsNoTracking().Include(k => k.Kundengruppe)
            .SingleOrDefaultAsync(k => k.Id == kundeId, ct);
    }

    /// <summary>Artikel für die Positionserfassung abfragen.</summary>
    public async Task<Artikel?> ArtikelLadenAsync(int artikelId, CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);
        return await db.Artikel.AsNoTracking().SingleOrDefaultAsync(a => a.Id == artikelId, ct);
    }

    /// <summary>
    /// Beleg festschreiben (GoBD): Nummer ziehen, Empfänger-/Absender-Snapshot einfrieren
    /// und die unveränderlichen Dateien (PDF/A-3; bei Rechnung zusätzlich
    /// das XRechnung-XML) erzeugen. Danach ist der Beleg unveränderlich.
    /// </summary>
    public async Task FestschreibenAsync(Bearbeitung<Beleg> bearbeitung, CancellationToken ct = default)
    {
        // The draft check runs before any database access, so an invalid draft fails without
        // opening a context.
        var beleg = bearbeitung.Entitaet;
        ValidierungsException.WennFehler(beleg.EntwurfPruefen());

        Firmenprofil? profil;
        // A short-lived separate context is used only to read the profile and customer, and it is
        // closed before the transaction starts. If the customer no longer exists, the recipient
        // data already on the draft is kept.
        await using (var db = await dbFactory.CreateAsync(ct))
        {
            profil = await db.Firmenprofile.AsNoTracking().OrderBy(f => f.Id).FirstOrDefaultAsync(ct);
            var kunde = await db.Kunden.AsNoTracking().SingleOrDefaultAsync(k => k.Id == beleg.KundeId, ct);
            if (kunde != null)
                beleg.EmpfaengerUebernehmen(kunde);
        }
        // Sums are recomputed after the recipient update so the mandatory-field check sees the
        // final totals.
        beleg.SummenAktualisieren();
        ValidierungsException.WennFehler(beleg.PflichtangabenPruefen(profil));

        // Saving the draft first gives a new draft its database Id before file rows referencing
        // beleg.Id are created. The number draw, finalizing and file creation all run in this same
        // transaction.
        await bearbeitung.InTransaktionAsync(async (db, b, rueckgaengig, c) =>
        {
            await bearbeitung.SpeichernSchrittAsync(db, b, rueckgaengig, c);

            var nummer = await NummerZiehenAsync(db, b.Art, c);
            // The sender snapshot is taken from the profile read above, and the finalize timestamp
            // comes from the injected time source.
            b.Festschreiben(nummer, Absender.Aus(profil), zeit.GetUtcNow());
            DateienAnhaengen(db, b, profil);
            await db.SaveChangesAsync(c);
        }, ct);
    }

    /// <summary>
    /// Erzeugt die unveränderlichen Dateien (PDF/A-3 immer, XRechnung sofern erzeugt)
    /// und hängt sie als <see cref="BelegDatei"/> an.
    /// </summary>
    internal void DateienAnhaengen(IAppDbContext db, Beleg beleg, Firmenprofil? profil)
    {
        // The sender snapshot stored on the document takes precedence over the current profile, so
        // files match what was frozen at finalizing.
        var absender = Absender.AusJson(beleg.AbsenderDaten) ?? Absender.Aus(profil);
        // E-Rechnung hängt am Snapshot, nicht am laufenden Profil.
        var erzeugt = dokumente.Erzeugen(beleg, absender,
            new Gestaltung(profil.Logo, profil.Akzentfarbe), false);
        // One timestamp is shared by the PDF and the XML so both files carry the same creation
        // time.
        var erstelltUm = zeit.GetUtcNow();
        db.BelegDateien.Add(BelegDatei.Erstellen(beleg.Id, Dateiart.Pdf, BelegDateinamen.Pdf(beleg),
            "application/pdf", erzeugt.Pdf, erstelltUm));
        // The XML file is only added when the generator returned one; the PDF row is always added.
        if (erzeugt.XRechnung != null)
            db.BelegDateien.Add(BelegDatei.Erstellen(beleg.Id, Dateiart.XRechnung,
                BelegDateinamen.XRechnung(beleg), "application/xml", erzeugt.XRechnung, erstelltUm));
    }

    /// <summary>
    /// Eine festgeschriebene Rechnung stornieren (§ 14 UStG): legt eine Stornorechnung an
    /// (negierte Positionen), vergibt eine neue Rechnungsnummer und markiert das Original.
    /// </summary>
    public async Task<int> StornierenAsync(int rechnungId, CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);
        // SingleAsync throws if the invoice id does not exist.
        var original = await db.Belege.Include(b => b.Positionen).SingleAsync(b => b.Id == rechnungId, ct);
        var profil = await db.Firmenprofile.AsNoTracking().OrderBy(f => f.Id).FirstOrDefaultAsync(ct);

        // The cancellation document is built and checked before the transaction opens, so a
        // failing check leaves the database untouched.
        var storno = original.StornoErstellen(zeit.Heute());
        storno.SummenAktualisieren();
        // Eine Storno-Rechnung folgt denselben Pflichten wie jede andere Rechnung.
        ValidierungsException.WennFehler(storno.PflichtangabenPruefen(profil));

        // The transaction spans inserting the cancellation document, drawing its number, marking
        // the original and attaching files. Commit happens only at the end, so an exception before
        // CommitAsync leaves nothing committed.
        var transaktion = await db.Database.BeginTransactionAsync(ct);
        await using (transaktion)
        {
            db.Belege.Add(storno);
            // This first save assigns storno.Id, which the original's link and the file rows below
            // depend on.
            await db.SaveChangesAsync(ct);

            var nummer = await NummerZiehenAsync(db, storno.Art, ct);
            storno.Festschreiben(nummer, Absender.Aus(profil), zeit.GetUtcNow());
            // Setting StorniertDurchNummer is what SuchenAsync shows in the list and passes on as
            // "cancelled" to the payment state.
            original.Zustand.StorniertDurchId = storno.Id;
            original.Zustand.StorniertDurchNummer = nummer;
            DateienAnhaengen(db, storno, profil);
            await db.SaveChangesAsync(ct);
            await transaktion.CommitAsync(ct);

            return storno.Id;
        }
    }

    /// <summary>Aus einem Angebot eine Rechnung anlegen (Positionen übernommen, Zahlungsziel
    /// vom Kunden bzw. aus dem Profil); das Angebot wird als in Rechnung gestellt markiert.</summary>
    public async Task<int> InRechnungUmwandelnAsync(int angebotId, CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);
        var angebot = await db.Belege.Include(b => b.Positionen).SingleAsync(b => b.Id == angebotId, ct);
        var profil = await db.Firmenprofile.AsNoTracking().OrderBy(f => f.Id).FirstOrDefaultAsync(ct);
        var kunde = await db.Kunden.AsNoTracking().SingleOrDefaultAsync(k => k.Id == angebot.KundeId, ct);
        // With a customer, the customer's effective term applies with the profile term (or 14) as
        // fallback. Without one, the profile term or 14 is used directly.
        var faellig = kunde == null
            ? profil?.StandardZahlungszielTage ?? 14
            : kunde.EffektivesZahlungsziel(profil?.StandardZahlungszielTage ?? 14);

        var (vortext, nachtext) = StandardTexte(Belegart.Rechnung);
        var rechnung = angebot.InRechnungUmwandeln(zeit.Heute(), faellig, vortext, nachtext);
        if (kunde != null)
            rechnung.EmpfaengerUebernehmen(kunde);
        rechnung.SummenAktualisieren();

        db.Belege.Add(rechnung);
        // The quote's status change and the new invoice are written by the same SaveChangesAsync.
        angebot.Zustand.Angebotsstatus = Angebotsstatus.Angenommen;
        await db.SaveChangesAsync(ct);
        return rechnung.Id;
    }

    /// <summary>Kopie eines Angebots/einer Rechnung als neuer Entwurf erstellen.</summary>
    public async Task<int> KopierenAsync(int belegId, CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);
        // The source is read without tracking, so only the copy is inserted and the original stays
        // unchanged.
        var beleg = await db.Belege.Include(b => b.Positionen).AsNoTracking()
            .SingleAsync(b => b.Id == belegId, ct);
        var kunde = await db.Kunden.AsNoTracking().SingleOrDefaultAsync(k => k.Id == beleg.KundeId, ct);

        var kopie = beleg.Kopieren(zeit.Heute());
        if (kunde != null)
            kopie.EmpfaengerUebernehmen(kunde);
        kopie.SummenAktualisieren();

        db.Belege.Add(kopie);
        await db.SaveChangesAsync(ct);
        return kopie.Id;
    }

    /// <summary>Angebotsstatus eines Angebots setzen.</summary>
    public async Task AngebotsstatusSetzenAsync(
        int angebotId, Angebotsstatus status, CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);
        var beleg = await db.Belege.SingleAsync(b => b.Id == angebotId, ct);
        // Guards against setting a quote status on invoices or correction documents.
        if (beleg.Art != Belegart.Angebot)
            throw new InvalidOperationException("Kein Angebot.");
        beleg.Zustand.Angebotsstatus = status;
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Beleg löschen — aber nur, solange er noch ein Entwurf ist (festgeschrieben → GoBD-Fehler).
    /// </summary>
    public async Task LoeschenAsync(int belegId, CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);
        var beleg = await db.Belege.Include(b => b.Positionen).SingleOrDefaultAsync(b => b.Id == belegId, ct);
        // An unknown id is a silent no-op, so deleting twice does not fail.
        if (beleg == null)
            return;
        // Finalized documents can only be cancelled, never deleted.
        if (beleg.IstFestgeschrieben)
            throw new ValidierungsException(
                "Festgeschriebene Belege können nicht gelöscht werden (GoBD). Verwenden Sie stattdessen „Stornieren“.");
        // Positions were loaded with the document so they are tracked when it is removed.
        db.Belege.Remove(beleg);
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Builds the editing session from the draft check and a save step. The save step reloads the
    /// customer, copies the recipient data and recomputes sums before each save. It throws when the
    /// customer has been deleted in the meantime and otherwise returns null.
    /// </summary>
    private Bearbeitung<Beleg> Erzeugen(IAppDbContext db, Beleg beleg) => new(
        db,
        beleg,
        b => b.EntwurfPruefen(),
        async (ctx, b, c) =>
        {
            var kunde = await ctx.Kunden.AsNoTracking().SingleOrDefaultAsync(k => k.Id == b.KundeId, c)
                ?? throw new ValidierungsException("Der ausgewählte Kunde existiert nicht mehr.");
            b.EmpfaengerUebernehmen(kunde);
            b.SummenAktualisieren();
            return null;
        });

    /// <summary>
    /// Nummer aus dem passenden Nummernkreis ziehen und auf Dublette prüfen.
    /// </summary>
    private async Task<string> NummerZiehenAsync(IAppDbContext db, Belegart art, CancellationToken ct)
    {
        // Every type that is neither quote nor invoice, i.e. correction documents, draws from the
        // correction number range.
        var typ = art switch
        {
            Belegart.Angebot => NummernkreisTyp.Angebot,
            Belegart.Rechnung => NummernkreisTyp.Rechnung,
            _ => NummernkreisTyp.Rechnungskorrektur
        };
        var nummer = await NummernkreisService.ZiehenAsync(db, typ, zeit.Heute(), ct);
        // The duplicate check runs across all documents of every type. When called inside the
        // transactions above, the exception stops the finalizing before any commit.
        if (await db.Belege.AnyAsync(b => b.Nummer == nummer, ct))
            throw new ValidierungsException(
                $"Die Nummer {nummer} ist bereits vergeben. Bitte den Nummernkreis in den Einstellungen prüfen.");
        return nummer;
    }
}
