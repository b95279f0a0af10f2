/*
 * Integration tests for the reporting service against one data set, rebuilt before each test with
 * the clock frozen at noon UTC on 15 June 2026. InitializeAsync saves the profile and creates a
 * domestic and an Austrian customer. It then adds four invoices and one cancellation. Each test
 * queries AuswertungService and compares exact totals, so changing any setup amount, date or order
 * shifts the expected values across all tests.
 */
using System.Text;
using TorteTix.Application.Auswertungen;
using TorteTix.Application.Belege;
using TorteTix.Application.Zahlungen;
using TorteTix.Domain.Auswertungen;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Common;
using TorteTix.Domain.Stammdaten;
using TorteTix.Domain.Zahlungen;

namespace TorteTix.Tests;

/// <summary>
/// Am 15.06.2026: R1 (19 % + 7 %, Teilzahlung 100 €), R2 (storniert durch RK), R3 an einen Kunden in Österreich
/// mit Reverse Charge vom 10.05. (überfällig) und – nach dem Wechsel zur Kleinunternehmerregelung – R4.
/// </summary>
public class AuswertungTests : IAsyncLifetime
{
    private static readonly DateOnly Heute = new(2026, 6, 15);
    private Umgebung _u = null!;
    private AuswertungService Auswertung => _u.Dienst<AuswertungService>();

    public async Task InitializeAsync()
    {
        _u = await Umgebung.StartenAsync(uhr: new FesteUhr(new DateTimeOffset(2026, 6, 15, 12, 0, 0, TimeSpan.Zero)));
        await _u.FirmenprofilSpeichernAsync();
        var inland = await _u.KundeAnlegenAsync();
        var oesterreich = Testdaten.Kunde("Wiener Konditorei GmbH");
        (oesterreich.Rechnungsadresse.Land, oesterreich.Rechnungsadresse.Plz, oesterreich.UstIdNr) = ("AT", "1010", "ATU12345678");
        var ausland = await _u.KundeAnlegenAsync(oesterreich);

        var r1 = await _u.BelegAnlegenAsync(Belegart.Rechnung, inland);
        await _u.Dienst<ZahlungService>().ErfassenAsync(r1, Heute, 100m, Zahlungsart.Ueberweisung, null);
        // R2 nets 2 × 100 = 200 with 38 tax. Cancelling it creates RK-2026-0001 with the negated
        // amounts, which offsets R2 in every June total.
        var r2 = await _u.BelegAnlegenAsync(Belegart.Rechnung, inland, positionen: [(2, 100m, Steuersatz.Regelsatz)]);
        await _u.Dienst<BelegService>().StornierenAsync(r2);
        // The dates are moved into May, so on the fixed day this invoice is past its due date and
        // is counted in May, index 4 of the monthly list.
        await _u.BelegAnlegenAsync(Belegart.Rechnung, ausland, anpassen: b =>
        {
            (b.Datum, b.LeistungVon, b.Faellig) = (new DateOnly(2026, 5, 10), new DateOnly(2026, 5, 10), new DateOnly(2026, 5, 24));
            b.Steuerfall = Steuerfall.ReverseCharge;
        }, positionen: [(1, 500m, Steuersatz.Regelsatz)]);
        // The profile switch happens before R4, so R4 carries no tax and appears in the tax
        // reports only in the dash row.
        await _u.FirmenprofilSpeichernAsync(p => p.IstKleinunternehmer = true);
        await _u.BelegAnlegenAsync(Belegart.Rechnung, inland, positionen: [(1, 50m, Steuersatz.Regelsatz)]);
    }

    public Task DisposeAsync() => _u.DisposeAsync().AsTask();

    [Fact]
    public async Task Dashboard_zeigt_Umsatz_abzueglich_Storno_und_offene_Posten()
    {
        var kennzahlen = await Auswertung.DashboardAsync();

        // June is R1 309.97 + R2 200 − RK 200 + R4 50 = 359.97; the year adds R3's 500.
        Assert.Equal(359.97m, kennzahlen.UmsatzMonat);
        Assert.Equal(859.97m, kennzahlen.UmsatzJahr);
        Assert.Equal(12, kennzahlen.Monate.Count);
        Assert.Equal(500m, kennzahlen.Monate[4].Netto);
        // Open is R1 361.67 − 100 paid = 261.67, plus R3 500 and R4 50, which gives 811.67 over
        // three documents; the cancelled R2 is not counted.
        Assert.Equal((811.67m, 3), (kennzahlen.OffenGesamt, kennzahlen.OffenAnzahl));
        Assert.Equal((1, 500m), (kennzahlen.UeberfaelligAnzahl, kennzahlen.UeberfaelligBetrag));
        Assert.Equal("RE-2026-0003", Assert.Single(kennzahlen.Ueberfaellige).Nummer);
    }

    [Fact]
    public async Task Jahre_und_Umsatz_je_Kunde()
    {
        Assert.Equal([2026], await Auswertung.JahreAsync());

        var umsaetze = await Auswertung.UmsatzJeKundeAsync(2026);

        Assert.Equal(
            [("Wiener Konditorei GmbH", 1, 500m, 500m), ("Café Sonne GmbH", 3, 359.97m, 311.67m)],
            umsaetze.Select(k => (k.Kunde, k.Rechnungen, k.Netto, k.Offen)));
    }

    [Fact]
    public async Task Umsatzsteuer_nach_Soll_fuer_Monat_Quartal_und_Jahr()
    {
        var monat = await Auswertung.UmsatzsteuerAsync(new DateOnly(2026, 6, 1), new DateOnly(2026, 6, 30), istVersteuerung: false);
        var quartal = await Auswertung.UmsatzsteuerAsync(new DateOnly(2026, 4, 1), new DateOnly(2026, 6, 30), istVersteuerung: false);
        var jahr = await Auswertung.UmsatzsteuerAsync(new DateOnly(2026, 1, 1), new DateOnly(2026, 12, 31), istVersteuerung: false);

        // Kennzahl 81 holds only R1's 250, because R2's 200 and the correction's −200 offset each
        // other. The quarter adds R3's 500 with no tax, and the year equals the quarter because no
        // other month has documents.
        Assert.Equal([("81", 250m, 47.50m), ("86", 59.97m, 4.20m), ("–", 50m, 0m)], monat.Select(z => (z.Kennzahl, z.Netto, z.Steuer)));
        Assert.Equal([("81", 250m, 47.50m), ("86", 59.97m, 4.20m), ("21", 500m, 0m), ("–", 50m, 0m)],
            quartal.Select(z => (z.Kennzahl, z.Netto, z.Steuer)));
        Assert.Equal(quartal, jahr);
    }

    [Fact]
    public async Task Umsatzsteuer_nach_Ist_zaehlt_nur_bezahlte_Betraege()
    {
        var ist = await Auswertung.UmsatzsteuerAsync(new DateOnly(2026, 6, 1), new DateOnly(2026, 6, 30), istVersteuerung: true);

        // Only the 100 paid on R1 counts. Each group is scaled by 100 / 361.67, for example 250 →
        // 69.12 and 47.50 → 13.13.
        Assert.Equal([("81", 69.12m, 13.13m), ("86", 16.58m, 1.16m)], ist.Select(z => (z.Kennzahl, z.Netto, z.Steuer)));
    }

    [Fact]
    public async Task Rechnungsausgangsbuch_listet_Rechnungen_und_Korrekturen_nach_Datum_und_Nummer()
    {
        var datei = await Auswertung.RechnungsausgangsbuchAsync(new DateOnly(2026, 5, 1), new DateOnly(2026, 6, 30));

        // The export is UTF-8 with a byte-order mark, which is stripped before the text is split
        // into lines.
        var zeilen = Encoding.UTF8.GetString(datei.Inhalt).TrimStart('\uFEFF').TrimEnd().Split(Environment.NewLine);
        Assert.StartsWith("Nummer;Datum;Art;", zeilen[0]);
        // Rows are sorted by date first, so the May invoice RE-2026-0003 leads. Within 15 June
        // they are sorted by number, which puts RK after all RE numbers.
        Assert.Equal(["\"RE-2026-0003\"", "\"RE-2026-0001\"", "\"RE-2026-0002\"", "\"RE-2026-0004\"", "\"RK-2026-0001\""],
            zeilen.Skip(1).Select(z => z.Split(';')[0]));
        // R1's row holds net, 19 % tax, 7 % tax, total tax, gross, paid and open, all with decimal
        // commas.
        Assert.Contains(";309,97;47,50;4,20;51,70;361,67;100,00;261,67;", zeilen[2]);
        Assert.Contains(";-200,00;-38,00;0,00;-38,00;-238,00;", zeilen[5]);
    }

    [Fact]
    public async Task Datev_Einstellungen_speichern_laden_und_pruefen()
    {
        Assert.Equal(4400, DatevEinstellungen.Vorschlag(Kontenrahmen.Skr04).Konto19);
        var einstellungen = DatevEinstellungen.Vorschlag(Kontenrahmen.Skr04);
        (einstellungen.Beraternummer, einstellungen.Mandantennummer) = (1234567, 42);

        await Auswertung.DatevEinstellungenSpeichernAsync(einstellungen);

        var geladen = await Auswertung.DatevEinstellungenLadenAsync();
        Assert.Equal((Kontenrahmen.Skr04, 1234567, 42, 4400), (geladen.Kontenrahmen, geladen.Beraternummer, geladen.Mandantennummer, geladen.Konto19));
        geladen.Beraternummer = 5;
        // Loaded settings are validated again on save, so a Beraternummer below 1001 is rejected
        // with this exact message.
        var fehler = await Assert.ThrowsAsync<ValidierungsException>(() => Auswertung.DatevEinstellungenSpeichernAsync(geladen));
        Assert.Equal("Die DATEV-Beraternummer ist 4- bis 7-stellig (ab 1001).", fehler.Message);
    }

    [Fact]
    public async Task Datev_Buchungsstapel_mit_Kopf_und_einer_Buchung_je_Beleg_und_Steuersatz()
    {
        // Without saved settings the export is refused.
        await Assert.ThrowsAsync<ValidierungsException>(() => Auswertung.DatevBuchungsstapelAsync(new DateOnly(2026, 6, 1), new DateOnly(2026, 6, 30)));
        await Auswertung.DatevEinstellungenSpeichernAsync(new DatevEinstellungen { Beraternummer = 1234567, Mandantennummer = 42 });

        var datei = await Auswertung.DatevBuchungsstapelAsync(new DateOnly(2026, 6, 1), new DateOnly(2026, 6, 30));

        // The file is Windows-1252, which .NET can only decode after this provider is registered.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var zeilen = Encoding.GetEncoding(1252).GetString(datei.Inhalt).TrimEnd().Split(Environment.NewLine);
        var kopf = zeilen[0].Split(';');
        Assert.Equal(("\"EXTF\"", "1234567", "42", "20260101", "20260601", "20260630"), (kopf[0], kopf[10], kopf[11], kopf[12], kopf[14], kopf[15]));
        Assert.Equal(
        [
            "297,50;\"S\";8400", "64,17;\"S\";8300", "238,00;\"S\";8400", "50,00;\"S\";8195", "238,00;\"H\";8400",
        ], zeilen.Skip(2).Select(z => string.Join(';', z.Split(';').Where((_, i) => i is 0 or 1 or 7))));
        Assert.All(zeilen.Skip(2), z => Assert.Equal("10001", z.Split(';')[6]));
    }
}
