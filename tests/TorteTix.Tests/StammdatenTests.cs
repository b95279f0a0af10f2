/*
 * Tests the application services for master data against a real database: company profile,
 * customers, customer groups, articles and number sequences. Editing goes through sessions from
 * NeuAsync or BearbeitenAsync. Changes are set on Entitaet and stored with SpeichernAsync, and the
 * session is disposed at the end of its using block. Several tests also check what the services
 * refuse, and that a refused save leaves the stored state unchanged.
 */
using TorteTix.Application.Belege;
using TorteTix.Application.Nummernkreise;
using TorteTix.Application.Stammdaten;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Common;
using TorteTix.Domain.Nummernkreise;
using TorteTix.Domain.Stammdaten;

namespace TorteTix.Tests;

public class StammdatenTests : IAsyncLifetime
{
    private Umgebung _u = null!;
    public async Task InitializeAsync() => _u = await Umgebung.StartenAsync();
    public Task DisposeAsync() => _u.DisposeAsync().AsTask();

    [Fact]
    public async Task Firmenprofil_wird_gespeichert_und_ein_ungueltiges_abgelehnt()
    {
        // The helper saves the profile from Testdaten; its lambda overload changes fields before
        // saving.
        await _u.FirmenprofilSpeichernAsync();

        var profil = await _u.Dienst<FirmenprofilService>().LadenAsync();
        Assert.Equal("Tortenwerk Müller", profil!.Firmenname);
        Assert.Equal("Berlin", profil.Anschrift.Ort);

        // Changing the check digits breaks the IBAN checksum. The failed save leaves the stored
        // IBAN as it was.
        var fehler = await Assert.ThrowsAsync<ValidierungsException>(() => _u.FirmenprofilSpeichernAsync(p => p.Iban = "DE00370400440532013000"));
        Assert.Contains("Die IBAN ist ungültig (Prüfsumme stimmt nicht).", fehler.Fehler);
        Assert.Equal("DE89370400440532013000", (await _u.Dienst<FirmenprofilService>().LadenAsync())!.Iban);
    }

    [Fact]
    public async Task Kunden_anlegen_suchen_bearbeiten_und_loeschen()
    {
        var kunden = _u.Dienst<KundenService>();
        await using (var neu = await kunden.NeuAsync())
        {
            var k = neu.Entitaet;
            (k.Typ, k.Firmenname, k.Rechnungsadresse) = (KundenTyp.Firma, "Café Sonne GmbH", Testdaten.Kunde().Rechnungsadresse);
            k.Ansprechpartner.Add(new Ansprechpartner { Vorname = "Eva", Nachname = "Huber" });
            await neu.SpeichernAsync();
            // The first customer receives the number 10001, and the one created next receives
            // 10002.
            Assert.Equal("10001", k.Kundennummer);
        }
        var zweiter = await _u.KundeAnlegenAsync(Testdaten.Kunde("Bäckerei Korn"));

        // The search matches part of the name regardless of case.
        var treffer = Assert.Single(await kunden.SuchenAsync("sonne gmbh"));
        Assert.Equal("10001", treffer.Kundennummer);
        await using (var bearbeitung = await kunden.BearbeitenAsync(treffer.Id))
        {
            // Contact persons are loaded with the customer for editing.
            Assert.Equal("Huber", Assert.Single(bearbeitung.Entitaet.Ansprechpartner).Nachname);
            bearbeitung.Entitaet.Firmenname = "Café Mond GmbH";
            await bearbeitung.SpeichernAsync();
        }
        Assert.Equal("Café Mond GmbH", Assert.Single(await kunden.SuchenAsync("mond")).Name);
        Assert.Equal("10002", (await kunden.SuchenAsync("Korn"))[0].Kundennummer);

        await kunden.LoeschenAsync(zweiter);
        Assert.Equal(1, await kunden.AnzahlAsync());
    }

    [Fact]
    public async Task Kunde_mit_Belegen_kann_nicht_geloescht_werden()
    {
        var kundeId = await _u.KundeAnlegenAsync();
        // A draft that was never locked is already enough to block deleting the customer.
        await _u.BelegAnlegenAsync(Belegart.Rechnung, kundeId, festschreiben: false);

        var fehler = await Assert.ThrowsAsync<ValidierungsException>(() => _u.Dienst<KundenService>().LoeschenAsync(kundeId));
        Assert.Equal("„Café Sonne GmbH“ hat bereits Angebote oder Rechnungen und kann daher nicht gelöscht werden.", fehler.Message);
    }

    [Fact]
    public async Task Kundengruppe_gibt_ihren_Rabatt_weiter_und_ihr_Loeschen_loest_die_Zuordnung()
    {
        var gruppen = _u.Dienst<KundengruppenService>();
        // Id 0 marks a new group.
        await gruppen.SpeichernAsync([new KundengruppeDaten(0, "Gastronomie", 10m)]);
        var gruppe = Assert.Single(await gruppen.LadenAsync());
        var kundeId = await _u.KundeAnlegenAsync();
        await using (var bearbeitung = await _u.Dienst<KundenService>().BearbeitenAsync(kundeId))
        {
            bearbeitung.Entitaet.KundengruppeId = gruppe.Id;
            await bearbeitung.SpeichernAsync();
        }
        // A customer without its own discount takes the group's 10 %.
        Assert.Equal(10m, (await _u.Dienst<BelegService>().KundeLadenAsync(kundeId))!.EffektiverRabatt);

        // Saving an empty list removes every group; the customer's link becomes null and its
        // discount falls back to 0.
        await gruppen.SpeichernAsync([]);

        var kunde = await _u.Dienst<BelegService>().KundeLadenAsync(kundeId);
        Assert.Null(kunde!.KundengruppeId);
        Assert.Equal(0m, kunde.EffektiverRabatt);
    }

    [Fact]
    public async Task Artikel_anlegen_suchen_bearbeiten_und_loeschen()
    {
        var artikel = _u.Dienst<ArtikelService>();
        await using (var neu = await artikel.NeuAsync())
        {
            (neu.Entitaet.Bezeichnung, neu.Entitaet.Nettopreis, neu.Entitaet.Steuersatz) = ("Sachertorte", 38.5m, Steuersatz.Ermaessigt);
            await neu.SpeichernAsync();
        }

        // The first article gets the number A0001, and the search finds it by name and by number.
        var eintrag = Assert.Single(await artikel.SuchenAsync("sacher"));
        Assert.Equal("A0001", eintrag.Artikelnummer);
        await using (var bearbeitung = await artikel.BearbeitenAsync(eintrag.Id))
        {
            bearbeitung.Entitaet.Nettopreis = 42m;
            await bearbeitung.SpeichernAsync();
        }
        Assert.Equal(42m, (await artikel.SuchenAsync("A0001"))[0].Nettopreis);

        await artikel.LoeschenAsync(eintrag.Id);
        // Called without a term, the search lists every article, so an empty result means the
        // article is gone.
        Assert.Empty(await artikel.SuchenAsync());
    }

    [Fact]
    public async Task Nummernkreise_speichern_und_eine_vergebene_Nummer_ablehnen()
    {
        var dienst = _u.Dienst<NummernkreisService>();
        // The arguments set the pattern, 7 as the next number, and yearly reset.
        await dienst.SpeichernAsync([new NummernkreisEinstellung(NummernkreisTyp.Rechnung, "R{JJJJ}-{###}", 7, true)]);
        var kreis = (await dienst.LadenAsync()).Single(k => k.Typ == NummernkreisTyp.Rechnung);
        Assert.Equal(("R{JJJJ}-{###}", 7), (kreis.Muster, kreis.NaechsteNummer));

        // The profile is saved first because the mandatory-field check reports a missing profile.
        // Locking the invoice then uses number 7.
        await _u.FirmenprofilSpeichernAsync();
        await _u.BelegAnlegenAsync(Belegart.Rechnung, await _u.KundeAnlegenAsync());

        // Setting the next number back to a number already issued is refused.
        var fehler = await Assert.ThrowsAsync<ValidierungsException>(() =>
            dienst.SpeichernAsync([new NummernkreisEinstellung(NummernkreisTyp.Rechnung, "R{JJJJ}-{###}", 7, true)]));
        Assert.Contains("ist bereits vergeben", fehler.Message);
    }
}
