/*
 * Exercises payment tracking, global search and the change log against a fresh environment that
 * each test starts with a saved company profile and one customer. Every test creates a finalized
 * invoice through the environment helpers and then drives one service from it: ZahlungService for
 * partial payments and open items, GlobaleSuche for lookups, ProtokollService for the log and its
 * integrity check. The log test also edits the database directly to show that the check notices
 * changes made outside the services.
 */
using Microsoft.EntityFrameworkCore;
using TorteTix.Application.Protokoll;
using TorteTix.Application.Suchen;
using TorteTix.Application.Stammdaten;
using TorteTix.Application.Zahlungen;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Common;
using TorteTix.Domain.Zahlungen;
using TorteTix.Infrastructure.Persistence;

namespace TorteTix.Tests;

public class ZahlungSucheProtokollTests : IAsyncLifetime
{
    /// <summary>
    /// Set in InitializeAsync before each test; the null-forgiving default only covers the moment
    /// before xUnit calls it.
    /// </summary>
    private Umgebung _u = null!;
    private int _kundeId;
    /// <summary>
    /// Local current date, used as the payment date for every capture.
    /// </summary>
    private static DateOnly Heute => DateOnly.FromDateTime(DateTime.Now);
    private ZahlungService Zahlungen => _u.Dienst<ZahlungService>();

    public async Task InitializeAsync()
    {
        _u = await Umgebung.StartenAsync();
        await _u.FirmenprofilSpeichernAsync();
        _kundeId = await _u.KundeAnlegenAsync();
    }

    public Task DisposeAsync() => _u.DisposeAsync().AsTask();

    [Fact]
    public async Task Teilzahlung_Rest_offene_Posten_und_Zahlung_loeschen()
    {
        var id = await _u.BelegAnlegenAsync(Belegart.Rechnung, _kundeId);

        await Zahlungen.ErfassenAsync(id, Heute, 100m, Zahlungsart.Ueberweisung, "Anzahlung");
        var stand = await Zahlungen.StandAsync(id);
        // The invoice total is 361.67, so after 100 is paid, 261.67 stays open and the status is
        // partial.
        Assert.Equal((Zahlungsstatus.Teilbezahlt, 261.67m), (stand!.Status, stand.Offen));
        Assert.Equal(261.67m, Assert.Single(await Zahlungen.OffenePostenAsync()).Offen);

        await Zahlungen.ErfassenAsync(id, Heute, 261.67m, Zahlungsart.Bar, null);
        Assert.Equal(Zahlungsstatus.Bezahlt, (await Zahlungen.StandAsync(id))!.Status);
        // With nurOffene true a settled invoice drops out of the list; with false it stays listed
        // as paid.
        Assert.Empty(await Zahlungen.OffenePostenAsync(nurOffene: true));
        Assert.Equal("Bezahlt", Assert.Single(await Zahlungen.OffenePostenAsync(nurOffene: false)).StatusKurz);

        var zahlungen = await Zahlungen.ZahlungenAsync(id);
        Assert.Equal(2, zahlungen.Count);
        await Zahlungen.LoeschenAsync(zahlungen.Single(z => z.Betrag == 100m).Id);
        // Removing the 100 payment leaves only 261.67 paid, so 100 is open again.
        Assert.Equal(100m, (await Zahlungen.StandAsync(id))!.Offen);
    }

    [Fact]
    public async Task Zahlung_auf_einen_Entwurf_wird_abgelehnt()
    {
        // festschreiben false keeps the invoice a draft, which payment capture must reject with
        // this exact message.
        var id = await _u.BelegAnlegenAsync(Belegart.Rechnung, _kundeId, festschreiben: false);

        var fehler = await Assert.ThrowsAsync<ValidierungsException>(() => Zahlungen.ErfassenAsync(id, Heute, 10m, Zahlungsart.Bar, null));
        Assert.Equal("Zahlungen können nur zu festgeschriebenen Rechnungen erfasst werden.", fehler.Message);
    }

    [Fact]
    public async Task Globale_Suche_findet_Kunde_Artikel_und_Rechnung()
    {
        await using (var artikel = await _u.Dienst<ArtikelService>().NeuAsync())
        {
            artikel.Entitaet.Bezeichnung = "Sonnenkuchen";
            await artikel.SpeichernAsync();
        }
        var id = await _u.BelegAnlegenAsync(Belegart.Rechnung, _kundeId);
        var nummer = (await _u.BelegLadenAsync(id)).Nummer!;
        var suche = _u.Dienst<GlobaleSuche>();

        // The lowercase fragment still finds the capitalised names, so matching ignores case.
        var treffer = await suche.SuchenAsync("sonne");
        Assert.Contains(treffer, t => t.Typ == Treffertyp.Kunde && t.Titel == "Café Sonne GmbH");
        Assert.Contains(treffer, t => t.Typ == Treffertyp.Artikel && t.Titel == "Sonnenkuchen");
        Assert.Contains(treffer, t => t.Typ == Treffertyp.Rechnung && t.Id == id);
        Assert.Equal(id, Assert.Single(await suche.SuchenAsync(nummer)).Id);
        // A one-character query returns no hits at all.
        Assert.Empty(await suche.SuchenAsync("s"));
    }

    [Fact]
    public async Task Protokoll_listet_Aenderungen_und_die_Pruefung_erkennt_Manipulation()
    {
        var id = await _u.BelegAnlegenAsync(Belegart.Rechnung, _kundeId);
        var protokoll = _u.Dienst<ProtokollService>();

        var zeilen = await protokoll.LadenAsync();
        Assert.Contains(zeilen, z => z.Objektart == "Kunde");
        Assert.Contains(zeilen, z => z.Objektart == "Firmenprofil");
        var bericht = await protokoll.PruefenAsync();
        Assert.True(bericht.IstInOrdnung);

        await using (var db = await _u.Dienst<IDbContextFactory<TorteTixDbContext>>().CreateDbContextAsync())
        {
            // The trigger is dropped before the raw UPDATE so the change lands on the finalized
            // row directly, bypassing the services. The next check must then detect it from the
            // stored checksum alone.
            await db.Database.ExecuteSqlRawAsync("DROP TRIGGER TR_Beleg_Festgeschrieben_Update");
            await db.Database.ExecuteSqlRawAsync("UPDATE Beleg SET SummeBrutto = '1.00' WHERE Id = {0}", id);
        }

        bericht = await protokoll.PruefenAsync();
        Assert.False(bericht.IstInOrdnung);
        Assert.Contains(bericht.Fehler, f => f.Contains("Inhalt passt nicht zur Prüfsumme"));
    }
}
