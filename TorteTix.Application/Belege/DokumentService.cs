using System.Collections.Immutable;
using System.Text.Json;
using TorteTix.Application.Abstractions;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Common;
using Microsoft.EntityFrameworkCore;

namespace TorteTix.Application.Belege;

/// <summary>Übersicht der im Beleg gespeicherten Dateien (nur die Metadaten, ohne den Inhalt zu laden).</summary>
public sealed record BelegDateiInfo(int Id, Dateiart Art, string Dateiname, long Groesse, DateTimeOffset ErstelltAm)
{
    /// <summary>
    /// Unknown file kinds fall back to the enum name, so a newly added Dateiart still shows a
    /// label.
    /// </summary>
    public string Beschreibung => Art switch
    {
        Dateiart.Pdf => "PDF (mit eingebetteter E-Rechnung)",
        Dateiart.XRechnung => "XRechnung (XML für Behörden)",
        _ => Art.ToString(),
    };
}

/// <summary>
/// Vorschau, Erzeugung und Verwaltung der Dokumente eines Belegs (PDF/ZUGFeRD und XRechnung).
/// Das PDF und die XRechnung werden beim Festschreiben unveränderbar in der Datenbank abgelegt; diese Methoden holen
/// sie bei Bedarf hervor (und erzeugen sie für festgeschriebene Belege ohne gespeicherte Dateien einmalig nach).
/// </summary>
public sealed class DokumentService
{
    private readonly IAppDbContextFactory _dbFactory;
    private readonly IBelegDokumentErzeuger _erzeuger;
    private readonly BelegService _belege;

    public DokumentService(IAppDbContextFactory dbFactory, IBelegDokumentErzeuger erzeuger, BelegService belege)
    {
        _dbFactory = dbFactory;
        _erzeuger = erzeuger;
        _belege = belege;
    }

    /// <summary>
    /// Erzeugt das PDF (mit eingebetteter E-Rechnung) eines (auch noch unfertigen) Belegs auf Basis des aktuellen
    /// Firmenprofils. Die Daten des übergebenen Belegs werden nicht verändert.
    /// </summary>
    public async Task<(string Dateiname, byte[] Inhalt)> VorschauAsync(Beleg beleg, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateAsync(ct);
        // Ordering by Id picks the first profile deterministically when several exist; the same
        // rule is used when files are created later.
        var profil = await db.Firmenprofile.AsNoTracking().OrderBy(f => f.Id).FirstOrDefaultAsync(ct)
            ?? throw new ValidierungsException("Für die Vorschau wird das Firmenprofil (Absender) benötigt.");

        // Kopie, damit die Vorschau den Editor-Stand nicht verändert (und nicht speichert).
        var kopie = JsonSerializer.Deserialize<Beleg>(JsonSerializer.Serialize(beleg))!;
        // Finalized invoices keep their frozen recipient and totals; only drafts are refreshed
        // from the current customer and positions.
        if (!kopie.IstFestgeschrieben)
        {
            var kunde = await db.Kunden.AsNoTracking().SingleOrDefaultAsync(k => k.Id == kopie.KundeId, ct);
            // A deleted or unknown customer leaves the recipient data of the copy as it was
            // instead of failing the preview.
            if (kunde is not null)
            {
                kopie.EmpfaengerUebernehmen(kunde);
            }

            kopie.SummenAktualisieren();
        }

        // Sender data stored in the invoice wins over the current profile, so a preview of a
        // finalized invoice shows the sender as it was.
        var absender = Absender.AusJson(kopie.AbsenderDaten) ?? Absender.Aus(profil);
        var gestaltung = new Gestaltung(profil.Logo, profil.Akzentfarbe);
        // The last argument marks a draft preview, true exactly when the invoice is not finalized.
        var ergebnis = _erzeuger.Erzeugen(kopie, absender, gestaltung, !kopie.IstFestgeschrieben);
        return (BelegDateinamen.Pdf(kopie), ergebnis.Pdf);
    }

    /// <summary>Listet die unveränderbar gespeicherten Dateien eines Belegs.</summary>
    public async Task<IReadOnlyList<BelegDateiInfo>> DateienAsync(int belegId, CancellationToken ct = default)
    {
        // Runs first so finalized invoices without stored files get them before the list is read.
        await NachtraeglichErzeugenAsync(belegId, ct);
        await using var db = await _dbFactory.CreateAsync(ct);
        return await db.BelegDateien.AsNoTracking()
            .Where(d => d.BelegId == belegId)
            .OrderBy(d => d.Art)
            .Select(d => new BelegDateiInfo(d.Id, d.Art, d.Dateiname, d.Inhalt.Length, d.ErstelltAm))
            .ToListAsync(ct);
    }

    /// <summary>Lädt eine gespeicherte Datei; prüft dabei ihre Prüfsumme gegen Verfälschung.</summary>
    public async Task<BelegDatei> DateiLadenAsync(int dateiId, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateAsync(ct);
        var datei = await db.BelegDateien.AsNoTracking().SingleAsync(d => d.Id == dateiId, ct);
        // The check runs on every load, so a file whose checksum no longer matches is never handed
        // out.
        if (!datei.IstUnveraendert())
        {
            throw new ValidierungsException($"Die gespeicherte Datei „{datei.Dateiname}“ wurde verändert (Prüfsumme stimmt nicht).");
        }

        return datei;
    }

    /// <summary>Erzeugt PDF und XRechnung für einen bereits festgeschriebenen Beleg, der (noch) nicht in der DB liegt.</summary>
    private async Task NachtraeglichErzeugenAsync(int belegId, CancellationToken ct)
    {
        await using var db = await _dbFactory.CreateAsync(ct);
        // Any stored file, of any kind, counts as already created; this keeps the creation
        // one-time.
        if (await db.BelegDateien.AnyAsync(d => d.BelegId == belegId, ct))
        {
            return;
        }

        var beleg = await db.Belege.AsNoTracking().Include(b => b.Positionen).SingleOrDefaultAsync(b => b.Id == belegId, ct);
        // Drafts get no stored files; those are only written at finalization.
        if (beleg is null || !beleg.IstFestgeschrieben)
        {
            return;
        }

        var profil = await db.Firmenprofile.AsNoTracking().OrderBy(f => f.Id).FirstOrDefaultAsync(ct);
        if (profil is null)
        {
            return; // ohne Absender-Daten keine normgerechte Rechnung
        }

        // Positions come back from the database in no guaranteed order; sorting keeps the document
        // order.
        beleg.Positionen = beleg.Positionen.OrderBy(p => p.Position).ToList();
        _belege.DateienAnhaengen(db, beleg, profil);
        await db.SaveChangesAsync(ct);
    }
}
