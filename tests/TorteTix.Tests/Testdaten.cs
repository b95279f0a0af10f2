/*
 * Builds complete master data and invoices the way a user would enter them, so domain and service
 * tests share one valid starting point. Rechnung produces a draft with two positions at different
 * rates and current totals, and FestgeschriebeneRechnung locks that draft with a number, the
 * sender from the profile and a fixed timestamp.
 */
using TorteTix.Domain.Belege;
using TorteTix.Domain.Stammdaten;

namespace TorteTix.Tests;

/// <summary>Vollständige Stammdaten und Belege, wie sie ein Nutzer anlegt.</summary>
internal static class Testdaten
{
    public static Firmenprofil Firmenprofil() => new()
    {
        Firmenname = "Tortenwerk Müller",
        Inhaber = "Anna Müller",
        Anschrift = new Adresse { Strasse = "Backstraße 1", Plz = "10115", Ort = "Berlin", Land = "DE" },
        Steuernummer = "30/123/45678",
        UstIdNr = "DE123456789",
        Bankname = "Testbank",
        Iban = "DE89370400440532013000",
        Bic = "COBADEFFXXX",
        Telefon = "030 123456",
        Email = "info@tortenwerk.example",
    };

    /// <summary>
    /// A company in DE with a name and address passes validation unchanged; the tests change single
    /// fields to test one rule at a time.
    /// </summary>
    public static Kunde Kunde(string firma = "Café Sonne GmbH") => new()
    {
        Typ = KundenTyp.Firma,
        Firmenname = firma,
        Rechnungsadresse = new Adresse { Strasse = "Hauptstraße 5", Plz = "80331", Ort = "München", Land = "DE" },
        Email = "einkauf@cafe-sonne.example",
    };

    /// <summary>Rechnungsentwurf mit zwei Positionen (19 % und 7 %).</summary>
    public static Beleg Rechnung(Kunde? kunde = null)
    {
        var beleg = new Beleg { Art = Belegart.Rechnung, Datum = new DateOnly(2026, 11, 2), LeistungVon = new DateOnly(2026, 10, 30) };
        // Due 14 days after the invoice date, on 2026-11-16.
        beleg.Faellig = beleg.Datum.AddDays(14);
        // The recipient is set while the Beleg is still a draft; after locking this call throws.
        beleg.EmpfaengerUebernehmen(kunde ?? Kunde());
        beleg.KundeId = 1;
        beleg.Positionen.Add(new BelegPosition { Bezeichnung = "Hochzeitstorte", Menge = 1, Einzelpreis = 250m, Steuersatz = Steuersatz.Regelsatz });
        // 250 at 19 % gives 47.50 tax. 3 × 19.99 = 59.97 at 7 % gives 4.1979, rounded to 4.20, for
        // a gross of 361.67.
        beleg.Positionen.Add(new BelegPosition { Bezeichnung = "Kuchenbuffet", Menge = 3, Einzelpreis = 19.99m, Steuersatz = Steuersatz.Ermaessigt });
        // The totals are updated after both positions are added so they include both.
        beleg.SummenAktualisieren();
        return beleg;
    }

    public static Beleg FestgeschriebeneRechnung(string nummer = "RE-2026-0001")
    {
        var beleg = Rechnung();
        // The timestamp is fixed so the locked content is the same on every run.
        beleg.Festschreiben(nummer, Absender.Aus(Firmenprofil()), new DateTimeOffset(2026, 11, 2, 10, 0, 0, TimeSpan.Zero));
        return beleg;
    }
}
