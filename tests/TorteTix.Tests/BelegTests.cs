/*
 * Integration tests for the document lifecycle through BelegService and DokumentService: fixing
 * with numbering and stored files, the locks on fixed documents, preview, cancellation and offer
 * handling. Each test starts a fresh Umgebung with a saved company profile and one customer whose
 * Leitweg-ID must reappear in the XRechnung. No fixed clock is passed, so expected numbers use the
 * current year, and every number series starts at 0001.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using TorteTix.Application.Belege;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Common;
using TorteTix.Infrastructure.Persistence;

namespace TorteTix.Tests;

public class BelegTests : IAsyncLifetime
{
    private Umgebung _u = null!;
    private int _kundeId;
    private static readonly int Jahr = DateTime.Now.Year;
    private BelegService Belege => _u.Dienst<BelegService>();

    public async Task InitializeAsync()
    {
        _u = await Umgebung.StartenAsync();
        await _u.FirmenprofilSpeichernAsync();
        var kunde = Testdaten.Kunde();
        kunde.LeitwegId = "991-12345-06";
        _kundeId = await _u.KundeAnlegenAsync(kunde);
    }

    public Task DisposeAsync() => _u.DisposeAsync().AsTask();

    [Fact]
    public async Task Rechnung_festschreiben_vergibt_Nummer_und_speichert_PDF_und_XRechnung()
    {
        var id = await _u.BelegAnlegenAsync(Belegart.Rechnung, _kundeId);

        var beleg = await _u.BelegLadenAsync(id);
        Assert.Equal($"RE-{Jahr}-0001", beleg.Nummer);
        Assert.True(beleg.PruefsummeStimmt());
        Assert.Equal(361.67m, beleg.SummeBrutto);
        var dokumente = _u.Dienst<DokumentService>();
        var dateien = await dokumente.DateienAsync(id);
        // Fixing stores exactly two files in this order, so index 0 is the PDF and index 1 the
        // XML.
        Assert.Equal([Dateiart.Pdf, Dateiart.XRechnung], dateien.Select(d => d.Art));
        var pdf = await dokumente.DateiLadenAsync(dateien[0].Id);
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf.Inhalt, 0, 4));
        var xml = System.Text.Encoding.UTF8.GetString((await dokumente.DateiLadenAsync(dateien[1].Id)).Inhalt);
        Assert.Contains($"RE-{Jahr}-0001", xml);
        Assert.Contains("991-12345-06", xml);
    }

    [Fact]
    public async Task Unvollstaendiger_Entwurf_wird_nicht_festgeschrieben()
    {
        await using var bearbeitung = await Belege.NeuAsync(Belegart.Rechnung);
        bearbeitung.Entitaet.KundeId = _kundeId;
        // The draft is saved without positions, so only the position check can fail.
        await bearbeitung.SpeichernAsync();

        var fehler = await Assert.ThrowsAsync<ValidierungsException>(() => Belege.FestschreibenAsync(bearbeitung));

        Assert.Equal(["Der Beleg braucht mindestens eine Position."], fehler.Fehler);
        Assert.Equal(Belegstatus.Entwurf, (await _u.BelegLadenAsync(bearbeitung.Entitaet.Id)).Status);
    }

    [Fact]
    public async Task Festgeschriebene_Rechnung_ist_im_Dienst_und_in_der_Datenbank_gesperrt()
    {
        var id = await _u.BelegAnlegenAsync(Belegart.Rechnung, _kundeId);

        // Both service paths refuse a fixed invoice: saving a changed field and deleting it.
        await using (var bearbeitung = await Belege.BearbeitenAsync(id))
        {
            bearbeitung.Entitaet.Betreff = "geändert";
            await Assert.ThrowsAsync<ValidierungsException>(() => bearbeitung.SpeichernAsync());
        }
        await Assert.ThrowsAsync<ValidierungsException>(() => Belege.LoeschenAsync(id));

        // A separate context bypasses the services, yet the raw update and delete must still fail
        // inside SQLite. The update's error must mention GoBD, so the lock does not depend on
        // application code.
        await using var db = await _u.Dienst<IDbContextFactory<TorteTixDbContext>>().CreateDbContextAsync();
        var fehler = await Assert.ThrowsAsync<SqliteException>(() =>
            db.Database.ExecuteSqlRawAsync("UPDATE Beleg SET Betreff = 'geändert' WHERE Id = {0}", id));
        Assert.Contains("GoBD", fehler.Message);
        await Assert.ThrowsAsync<SqliteException>(() =>
            db.Database.ExecuteSqlRawAsync("DELETE FROM BelegPosition WHERE BelegId = {0}", id));
    }

    [Fact]
    public async Task Vorschau_eines_Entwurfs_liefert_ein_PDF_und_aendert_nichts()
    {
        // The invoice is saved only as a draft, so the preview must neither assign a number nor
        // store files.
        var id = await _u.BelegAnlegenAsync(Belegart.Rechnung, _kundeId, festschreiben: false);
        var entwurf = await _u.BelegLadenAsync(id);

        var (dateiname, inhalt) = await _u.Dienst<DokumentService>().VorschauAsync(entwurf);

        Assert.EndsWith(".pdf", dateiname);
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(inhalt, 0, 4));
        var danach = await _u.BelegLadenAsync(id);
        Assert.Equal(Belegstatus.Entwurf, danach.Status);
        Assert.Null(danach.Nummer);
        Assert.Empty(await _u.Dienst<DokumentService>().DateienAsync(id));
    }

    [Fact]
    public async Task Storno_erzeugt_festgeschriebene_Korrektur_nur_einmal()
    {
        var id = await _u.BelegAnlegenAsync(Belegart.Rechnung, _kundeId);

        // Cancelling returns the id of a new correction document, numbered in its own RK series,
        // already fixed and carrying the negated gross of 361.67.
        var stornoId = await Belege.StornierenAsync(id);

        var storno = await _u.BelegLadenAsync(stornoId);
        Assert.Equal($"RK-{Jahr}-0001", storno.Nummer);
        Assert.True(storno.IstFestgeschrieben);
        Assert.Equal(-361.67m, storno.SummeBrutto);
        // Filtering by invoice returns only the original, and its status text changes. A second
        // cancellation of it is rejected.
        var liste = await Belege.SuchenAsync([Belegart.Rechnung]);
        Assert.Equal("Storniert", Assert.Single(liste).StatusText);
        await Assert.ThrowsAsync<ValidierungsException>(() => Belege.StornierenAsync(id));
    }

    [Fact]
    public async Task Angebot_festschreiben_Status_setzen_umwandeln_kopieren_und_Entwurf_loeschen()
    {
        var angebotId = await _u.BelegAnlegenAsync(Belegart.Angebot, _kundeId);
        Assert.Equal($"AN-{Jahr}-0001", (await _u.BelegLadenAsync(angebotId)).Nummer);
        // The offer is rejected first to show that converting it afterwards still switches it to
        // accepted.
        await Belege.AngebotsstatusSetzenAsync(angebotId, Angebotsstatus.Abgelehnt);
        Assert.Equal(Angebotsstatus.Abgelehnt, (await _u.BelegLadenAsync(angebotId)).Zustand.Angebotsstatus);

        // Conversion creates a draft invoice that copies both positions and records the offer
        // number as its predecessor.
        var rechnungId = await Belege.InRechnungUmwandelnAsync(angebotId);
        var rechnung = await _u.BelegLadenAsync(rechnungId);
        Assert.Equal((Belegart.Rechnung, Belegstatus.Entwurf), (rechnung.Art, rechnung.Status));
        Assert.Equal($"AN-{Jahr}-0001", rechnung.VorgaengerNummer);
        Assert.Equal(2, rechnung.Positionen.Count);
        Assert.Equal(Angebotsstatus.Angenommen, (await _u.BelegLadenAsync(angebotId)).Zustand.Angebotsstatus);

        var kopieId = await Belege.KopierenAsync(angebotId);
        var kopie = await _u.BelegLadenAsync(kopieId);
        Assert.Equal((Belegart.Angebot, Belegstatus.Entwurf, 361.67m), (kopie.Art, kopie.Status, kopie.SummeBrutto));

        await Belege.LoeschenAsync(kopieId);
        // The copy is a draft and can be deleted, leaving the offer and the converted invoice.
        Assert.Equal(2, (await Belege.SuchenAsync([Belegart.Angebot, Belegart.Rechnung])).Count);
    }
}
