/*
 * Tests for the domain rules, run on in-memory objects without a database: totals and tax per rate
 * group, the tax-case suggestion, locking with a checksum, mandatory-field checks, cancellation,
 * payment status, IBAN and ID checks, and number sequences. Most cases start from Testdaten and
 * change one or two fields, so each assertion pins one rule. The expected values are worked
 * results of the calculation, so changing rounding or grouping in the domain shows up here first.
 */
using TorteTix.Domain.Belege;
using TorteTix.Domain.Common;
using TorteTix.Domain.Nummernkreise;
using TorteTix.Domain.Stammdaten;
using TorteTix.Domain.Zahlungen;

namespace TorteTix.Tests;

public class DomainTests
{
    [Fact]
    public void Berechnen_rundet_je_Position_und_Steuer_je_Satzgruppe()
    {
        // Regelsatz group: 3 × 33.335 = 100.005 becomes 100.01, so the midpoint rounds away from
        // zero; with the 0.04 line the net is 100.05 and 19 % of it, 19.0095, rounds to 19.01.
        // Ermaessigt group: 17.00 × 7 % = 1.19. Total net is 100.05 + 17.00 = 117.05.
        var summen = Belegrechnung.Berechnen(
        [
            new Positionswerte(3, 33.335m, 0, Steuersatz.Regelsatz),   // 100.005 → 100.01
            new Positionswerte(1, 0.04m, 0, Steuersatz.Regelsatz),
            new Positionswerte(2, 10m, 15, Steuersatz.Ermaessigt),     // 17.00
        ], Steuerfall.Regelbesteuerung);

        // The 19 % group is expected to come before the 7 % group.
        Assert.Equal([19m, 7m], summen.Gruppen.Select(g => g.Prozent));
        Assert.Equal(100.05m, summen.Gruppen[0].Netto);
        Assert.Equal(19.01m, summen.Gruppen[0].Steuer);
        Assert.Equal(1.19m, summen.Gruppen[1].Steuer);
        Assert.Equal(117.05m, summen.Netto);
        Assert.Equal(summen.Netto + summen.Steuer, summen.Brutto);
    }

    [Fact]
    public void Berechnen_ohne_Regelbesteuerung_ergibt_eine_steuerfreie_Gruppe()
    {
        // For a Kleinunternehmer both rates fall into one group with no tax, so gross equals net:
        // 100 + 50 = 150.
        var summen = Belegrechnung.Berechnen(
            [new Positionswerte(1, 100m, 0, Steuersatz.Regelsatz), new Positionswerte(1, 50m, 0, Steuersatz.Ermaessigt)],
            Steuerfall.Kleinunternehmer);

        var gruppe = Assert.Single(summen.Gruppen);
        Assert.Equal(0m, gruppe.Steuer);
        Assert.Equal(150m, summen.Brutto);
    }

    /// <summary>
    /// The Kleinunternehmer flag wins over every customer field. Reverse charge is expected only
    /// for a company in AT that has a USt-IdNr; a private customer, a missing ID, a domestic DE
    /// customer and a CH customer all get Regelbesteuerung.
    /// </summary>
    [Theory]
    [InlineData(true, KundenTyp.Firma, "AT", "ATU12345678", Steuerfall.Kleinunternehmer)]
    [InlineData(false, KundenTyp.Firma, "AT", "ATU12345678", Steuerfall.ReverseCharge)]
    [InlineData(false, KundenTyp.Privatperson, "AT", "ATU12345678", Steuerfall.Regelbesteuerung)]
    [InlineData(false, KundenTyp.Firma, "AT", null, Steuerfall.Regelbesteuerung)]
    [InlineData(false, KundenTyp.Firma, "DE", "DE123456789", Steuerfall.Regelbesteuerung)]
    [InlineData(false, KundenTyp.Firma, "CH", "CHE123456789", Steuerfall.Regelbesteuerung)]
    public void SteuerfallVorschlag(bool kleinunternehmer, KundenTyp typ, string land, string? ustIdNr, Steuerfall erwartet)
    {
        var kunde = Testdaten.Kunde();
        kunde.Typ = typ;
        kunde.Nachname = "Huber";
        kunde.Rechnungsadresse.Land = land;
        kunde.UstIdNr = ustIdNr;

        Assert.Equal(erwartet, Belegrechnung.SteuerfallVorschlag(kleinunternehmer, kunde));
    }

    [Fact]
    public void Festschreiben_sichert_Inhalt_mit_Pruefsumme_und_sperrt_Aenderungen()
    {
        // Locking records a checksum over the content and blocks later changes made through the
        // Beleg's own methods.
        var beleg = Testdaten.FestgeschriebeneRechnung();

        Assert.True(beleg.IstFestgeschrieben);
        Assert.True(beleg.PruefsummeStimmt());
        Assert.Throws<ValidierungsException>(() => beleg.SummenAktualisieren());
        Assert.Throws<ValidierungsException>(() => beleg.EmpfaengerUebernehmen(Testdaten.Kunde()));

        // Setting a position field directly is not blocked, but the checksum no longer matches, so
        // such a change can be detected.
        beleg.Positionen[0].Einzelpreis = 1m;
        Assert.False(beleg.PruefsummeStimmt());
    }

    [Fact]
    public void PflichtangabenPruefen_meldet_alle_fehlenden_Angaben()
    {
        // A complete invoice from Testdaten passes with no messages.
        Assert.Empty(Testdaten.Rechnung().PflichtangabenPruefen(Testdaten.Firmenprofil()));

        var unvollstaendig = new Beleg { Art = Belegart.Rechnung, Datum = new DateOnly(2026, 11, 2) };
        // A Beleg without customer, profile, positions or service date, checked with a null
        // profile, gets every message at once, so the check gathers all faults instead of stopping
        // at the first.
        var fehler = unvollstaendig.PflichtangabenPruefen(null);

        Assert.Contains("Bitte einen Kunden auswählen.", fehler);
        Assert.Contains("Bitte zuerst das Firmenprofil ausfüllen – es enthält die Absenderangaben.", fehler);
        Assert.Contains("Der Beleg braucht mindestens eine Position.", fehler);
        Assert.Contains("Bitte das Leistungsdatum bzw. den Leistungszeitraum angeben (§ 14 UStG).", fehler);
    }

    [Fact]
    public void StornoErstellen_spiegelt_die_Rechnung_und_nur_einmal()
    {
        var rechnung = Testdaten.FestgeschriebeneRechnung();
        rechnung.Id = 7;

        // Cancelling a locked invoice creates a correction that refers back to it by Id and by
        // number.
        var storno = rechnung.StornoErstellen(new DateOnly(2026, 11, 20));
        // The totals are recomputed here before the gross amounts are compared.
        storno.SummenAktualisieren();

        Assert.Equal(Belegart.Rechnungskorrektur, storno.Art);
        Assert.Equal(7, storno.VorgaengerId);
        Assert.Equal("RE-2026-0001", storno.VorgaengerNummer);
        Assert.Equal(-rechnung.SummeBrutto, storno.SummeBrutto);
        // Negative quantities make the gross the exact negative of the invoice's gross.
        Assert.All(storno.Positionen, p => Assert.True(p.Menge < 0));

        // Once a cancellation Id is recorded, a second cancellation is refused; an invoice that
        // was never locked cannot be cancelled either.
        rechnung.Zustand.StorniertDurchId = 8;
        Assert.Throws<ValidierungsException>(() => rechnung.StornoErstellen(new DateOnly(2026, 11, 21)));
        Assert.Throws<ValidierungsException>(() => Testdaten.Rechnung().StornoErstellen(new DateOnly(2026, 11, 21)));
    }

    [Theory]
    [InlineData(0, false, "2026-12-31", Zahlungsstatus.Offen, 100, 0)]
    [InlineData(40, false, "2026-12-31", Zahlungsstatus.Teilbezahlt, 60, 0)]
    [InlineData(40, false, "2026-12-01", Zahlungsstatus.Ueberfaellig, 60, 13)]
    [InlineData(120, false, "2026-12-01", Zahlungsstatus.Bezahlt, -20, 0)]
    [InlineData(40, true, "2026-12-01", Zahlungsstatus.Storniert, 0, 0)]
    public void Zahlungsstand_Berechnen(decimal bezahlt, bool storniert, string faellig, Zahlungsstatus status, decimal offen, int tage)
    {
        // Gross 100 with the reference date 2026-12-14. Paying 40 leaves 60; due 2026-12-01 it is
        // 13 days overdue. Paying 120 gives −20 open and 0 days even after the due date. A
        // cancelled invoice shows 0 open whatever was paid.
        var stand = Zahlungsstand.Berechnen(100m, DateOnly.Parse(faellig), bezahlt, storniert, new DateOnly(2026, 12, 14));

        Assert.Equal(status, stand.Status);
        Assert.Equal(offen, stand.Offen);
        Assert.Equal(tage, stand.TageUeberfaellig);
    }

    [Fact]
    public void Pruefungen_erkennen_IBAN_USt_IdNr_und_Leitweg_ID()
    {
        // Spaces and lower case are accepted. Changing the last digit breaks the checksum, and
        // dropping a digit breaks the length.
        Assert.True(Pruefungen.IstGueltigeIban("de89 3704 0044 0532 0130 00"));
        Assert.False(Pruefungen.IstGueltigeIban("DE89370400440532013001"));
        Assert.False(Pruefungen.IstGueltigeIban("DE8937040044053201300"));
        // DE needs nine digits, so a letter fails; AT uses U followed by eight digits. A
        // Leitweg-ID needs its third, hyphenated part.
        Assert.True(Pruefungen.IstGueltigeUstIdNr("DE123456789"));
        Assert.False(Pruefungen.IstGueltigeUstIdNr("DE12345678X"));
        Assert.True(Pruefungen.IstGueltigeUstIdNr("ATU12345678"));
        Assert.True(Pruefungen.IstGueltigeLeitwegId("991-12345-06"));
        Assert.False(Pruefungen.IstGueltigeLeitwegId("991-12345"));
    }

    [Fact]
    public void Kunde_Validieren_verlangt_den_Namen_je_Typ()
    {
        var firma = Testdaten.Kunde();
        // A name of only whitespace counts as missing. A private customer with only a first name
        // fails on the last name.
        firma.Firmenname = " ";
        var privat = Testdaten.Kunde();
        privat.Typ = KundenTyp.Privatperson;
        privat.Vorname = "Eva";

        Assert.Contains("Bitte den Firmennamen angeben.", firma.Validieren());
        Assert.Contains("Bitte den Nachnamen angeben.", privat.Validieren());
        Assert.Empty(Testdaten.Kunde().Validieren());
    }

    [Fact]
    public void Nummernkreis_formatiert_und_setzt_jaehrlich_zurueck()
    {
        // The counter starts at 57 with 2025 as the last year used, so the first draw still lies
        // in 2025.
        var kreis = new Nummernkreis { Typ = NummernkreisTyp.Rechnung, Muster = "RE-{JJJJ}-{####}", JaehrlichZuruecksetzen = true, NaechsteNummer = 57, LetztesJahr = 2025 };

        // The first draw in 2026 resets the counter to 1. The preview for 0002 does not use up the
        // number, since the next draw takes it.
        Assert.Equal("RE-2025-0057", kreis.Ziehen(new DateOnly(2025, 12, 31)));
        Assert.Equal("RE-2026-0001", kreis.Ziehen(new DateOnly(2026, 1, 2)));
        Assert.Equal("RE-2026-0002", kreis.Vorschau(new DateOnly(2026, 1, 3)));
        // Eine rückdatierte Rechnung im Vorjahr darf das Jahr nicht zurückstellen.
        Assert.Equal("RE-2025-0002", kreis.Ziehen(new DateOnly(2025, 12, 30)));
        // The back-dated 2025 draw took 0002 from the shared counter, so the next 2026 number is
        // 0003.
        Assert.Equal("RE-2026-0003", kreis.Ziehen(new DateOnly(2026, 1, 3)));
        // Yearly reset without {JJJJ} is rejected, and so is a pattern without a counter
        // placeholder.
        Assert.NotEmpty(Nummernkreis.Validieren("Rechnungen", "RE-{####}", 1, jaehrlich: true));
        Assert.NotEmpty(Nummernkreis.Validieren("Rechnungen", "RE-{JJJJ}", 1, jaehrlich: false));
    }
}
