/*
 * Builds the start-page figures, tax evaluations and two CSV exports from the same source data.
 * Most of them draw on the finalised invoices and invoice corrections returned by RechnungenAsync,
 * and several add open items or payment totals from ZahlungService. Every public method opens its
 * own database context from the factory and disposes it when it returns. The DATEV settings are
 * kept as a single row, and loading, exporting and saving all use the row with the lowest Id. The
 * CSV exports format amounts with a decimal comma, and dates and numbers in the DATEV header with
 * the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TorteTix.Application.Abstractions;
using TorteTix.Application.Common;
using TorteTix.Domain.Auswertungen;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Zahlungen;
using TorteTix.Application.Zahlungen;
using Microsoft.EntityFrameworkCore;

namespace TorteTix.Application.Auswertungen;

/// <summary>Dashboard-Kennzahlen und steuerliche Auswertungen.</summary>
public sealed class AuswertungService(IAppDbContextFactory dbFactory, TimeProvider zeit, ZahlungService zahlungen)
{
    /// <summary>
    /// German culture for month abbreviations, date text and the decimal comma in every amount
    /// written by Zahl and the DATEV rows.
    /// </summary>
    private static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

    /// <summary>Die Zahlen für die Startseite: Jahresumsatz je Monat, offene Forderungen und die überfälligen Posten.</summary>
    public async Task<DashboardKennzahlen> DashboardAsync(CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);
        var heute = zeit.Heute();
        var jahresbeginn = new DateOnly(heute.Year, 1, 1);

        // The query only sets a lower date bound, so receipts dated in a later year are loaded too
        // and are dropped by the year check in the monthly sums.
        var belege = await db.Belege.AsNoTracking()
            .Where(b => (b.Art == Belegart.Rechnung || b.Art == Belegart.Rechnungskorrektur) && b.Status == Belegstatus.Festgeschrieben && b.Datum >= jahresbeginn)
            .Select(b => new { b.Datum, b.SummeNetto })
            .ToListAsync(ct);

        // Always yields twelve entries, January first, and a month without receipts gets a net sum
        // of 0.
        var monate = Enumerable.Range(1, 12)
            .Select(m => new Monatsumsatz(m, De.DateTimeFormat.GetAbbreviatedMonthName(m),
                belege.Where(b => b.Datum.Month == m && b.Datum.Year == heute.Year).Sum(b => b.SummeNetto)))
            .ToList();

        var offene = await zahlungen.OffenePostenAsync(true, null, ct);
        var ueberfaellig = offene
            .Where(o => o.Stand.Status == Zahlungsstatus.Ueberfaellig).ToList();

        // Picks the current month by index, for example in March monate[2].
        var gesamtNetto = monate[heute.Month - 1].Netto;
        var gesamtJahr = monate.Sum(m => m.Netto);
        var gesamtOffen = offene.Sum(o => o.Offen);

        return new DashboardKennzahlen(
            gesamtNetto,
            gesamtJahr,
            gesamtOffen,
            offene.Count,
            ueberfaellig.Count,
            ueberfaellig.Sum(o => o.Offen),
            monate,
            ueberfaellig.Take(5).ToList());
    }

    /// <summary>Jahre mit festgeschriebenen Belegen und das laufende Jahr, absteigend.</summary>
    public async Task<IReadOnlyList<int>> JahreAsync(CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);
        // Only the dates are fetched and the years are derived in memory; appending the current
        // year means the list is never empty, even with no receipts at all.
        var jahre = await db.Belege.AsNoTracking().Where(b => b.Status == Belegstatus.Festgeschrieben).Select(b => b.Datum).ToListAsync(ct);
        return jahre.Select(d => d.Year).Append(zeit.Heute().Year).Distinct().OrderByDescending(j => j).ToList();
    }

    /// <summary>Umsatzsteuer-Auswertung nach Soll (festgeschriebene Rechnungen und Gutschriften des Zeitraums) oder
    /// Ist (im Zeitraum eingegangene Zahlungen), je Steuerfall und Satz.</summary>
    public async Task<IReadOnlyList<UstZeile>> UmsatzsteuerAsync(DateOnly von, DateOnly bis, bool istVersteuerung, CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);
        if (!istVersteuerung)
        {
            // Soll taxation uses the receipts dated in the period, with positions loaded for the
            // evaluation.
            var belege = await RechnungenAsync(db, von, bis, mitPositionen: true, ct);
            return Umsatzsteuerauswertung.Soll(belege);
        }

        // Ist taxation starts from the payments dated within the inclusive period instead of from
        // receipt dates.
        var zahlungen = await db.Zahlungen.AsNoTracking().Where(z => z.Datum >= von && z.Datum <= bis)
            .Select(z => new { z.BelegId, z.Betrag }).ToListAsync(ct);
        var ids = zahlungen.Select(z => z.BelegId).Distinct().ToList();
        // The receipts are looked up by Id alone, without the status or type filter that
        // RechnungenAsync applies.
        var zuBeleg = await db.Belege.AsNoTracking().Include(b => b.Positionen).Where(b => ids.Contains(b.Id)).ToDictionaryAsync(b => b.Id, ct);
        // Each payment is paired with its receipt, so a receipt paid in several instalments
        // contributes once per payment.
        return Umsatzsteuerauswertung.Ist(zahlungen.Select(z => (Beleg: zuBeleg[z.BelegId], z.Betrag)));
    }

    /// <summary>Kunden mit Umsatz im Jahr — netto und brutto aus festgeschriebenen Rechnungen und Gutschriften, dazu der offene Betrag.</summary>
    public async Task<IReadOnlyList<KundenUmsatz>> UmsatzJeKundeAsync(int jahr, CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);
        // Positions are not needed because only the stored totals are summed.
        var belege = await RechnungenAsync(db, new DateOnly(jahr, 1, 1), new DateOnly(jahr, 12, 31), mitPositionen: false, ct);
        // The open amount per customer covers all open items and is not limited to the chosen
        // year; a customer without open items gets 0.
        var offen = (await zahlungen.OffenePostenAsync(true, null, ct)).GroupBy(o => o.KundeId).ToDictionary(g => g.Key, g => g.Sum(o => o.Offen));
        // Since the receipts arrive sorted by ascending date, the name comes from the latest
        // receipt and the customer number from the earliest. Only plain invoices are counted, but
        // corrections enter the sums, and the result is ordered by net revenue, highest first.
        return belege.GroupBy(b => b.KundeId).Select(g => new KundenUmsatz(
                g.Key, g.OrderByDescending(b => b.Datum).First().EmpfaengerName, g.First().Kundennummer,
                g.Count(b => b.Art == Belegart.Rechnung),
                g.Sum(b => b.SummeNetto), g.Sum(b => b.SummeBrutto), offen.GetValueOrDefault(g.Key)))
            .OrderByDescending(k => k.Netto).ToList();
    }

    /// <summary>Rechnungsausgangsbuch als CSV — der Beleg für den Steuerberater, jede Rechnung mit ihrem Umsatz je Satz.</summary>
    public async Task<ExportDatei> RechnungsausgangsbuchAsync(DateOnly von, DateOnly bis, CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);
        var belege = await RechnungenAsync(db, von, bis, mitPositionen: true, ct);
        // Receipts without any payment get 0 through GetValueOrDefault.
        var bezahlt = await ZahlungService.BezahltJeBelegAsync(db, ct);
        var stand = zeit.Heute();

        var csv = new StringBuilder();
        csv.AppendLine("Nummer;Datum;Art;Kundennummer;Kunde;Steuerfall;Netto;USt 19 %;USt 7 %;USt gesamt;Brutto;Bezahlt;Offen;Status;Bezug");
        foreach (var b in belege)
        {
            // Only the 19 % and 7 % groups get their own column; tax at any other rate appears
            // only in the total.
            var gruppen = b.Summen().Gruppen;
            // Only invoices get a payment position, so corrections leave Bezahlt and Offen empty
            // and show an empty quoted status.
            var posten = b.Art == Belegart.Rechnung
                ? Zahlungsstand.Berechnen(b.SummeBrutto, b.Faellig, bezahlt.GetValueOrDefault(b.Id), b.IstStorniert, stand)
                : null;
            // The value order must match the fifteen columns of the header line above.
            csv.AppendJoin(';', [Feld(b.Nummer), b.Datum.ToString("dd.MM.yyyy", De), Feld(b.Art.Bezeichnung()),
                Feld(b.Kundennummer), Feld(b.EmpfaengerName), Feld(b.Steuerfall.Bezeichnung()),
                Zahl(b.SummeNetto),
                Zahl(gruppen.Where(g => g.Prozent == 19m).Sum(g => g.Steuer)),
                Zahl(gruppen.Where(g => g.Prozent == 7m).Sum(g => g.Steuer)),
                Zahl(b.SummeSteuer), Zahl(b.SummeBrutto),
                posten is null ? "" : Zahl(posten.Bezahlt), posten is null ? "" : Zahl(posten.Offen), Feld(posten?.StatusText ?? ""),
                Feld(b.VorgaengerNummer)]);
            csv.AppendLine();
        }
        // The UTF-8 byte order mark is prepended to the encoded text.
        var bytes = Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(csv.ToString())).ToArray();
        return new ExportDatei($"Rechnungsausgangsbuch_{von:yyyyMMdd}-{bis:yyyyMMdd}.csv", bytes);
    }

    /// <summary>Buchungsstapel für DATEV — der Export fürs Steuerbüro.
    /// Eine Zeile je Steuergruppe eines Belegs: der Bruttobetrag auf dem Debitorenkonto gegen das Erlöskonto aus den Einstellungen.
    /// Datenkategorie 21 „Buchungsstapel".</summary>
    public async Task<ExportDatei> DatevBuchungsstapelAsync(DateOnly von, DateOnly bis, CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);
        var dv = await db.DatevEinstellungen.AsNoTracking().OrderBy(x => x.Id).FirstOrDefaultAsync(ct);
        // Missing or invalid settings abort before any receipt is read.
        if (dv is null || dv.Validieren().Count > 0)
            throw new Domain.Common.ValidierungsException("Bitte zuerst Berater- und Mandantennummer unter „Einstellungen → DATEV-Export“ eintragen.");

        // Beginn des Wirtschaftsjahres, in das der Anfang des Zeitraums fällt — ein Stapel darf nur ein Wirtschaftsjahr enthalten.
        var wjBeginn = new DateOnly(von.Month >= dv.WirtschaftsjahrBeginnMonat ? von.Year : von.Year - 1, dv.WirtschaftsjahrBeginnMonat, day: 1);
        // Example with the year starting in month 7: von 15.03.2024 gives a start of 01.07.2023,
        // so bis must lie before 01.07.2024.
        if (bis >= wjBeginn.AddYears(1)) throw new Domain.Common.ValidierungsException("Ein DATEV-Stapel darf nur Buchungen aus einem Wirtschaftsjahr enthalten. Bitte den Zeitraum verkleinern.");

        var belege = await RechnungenAsync(db, von, bis, mitPositionen: true, ct);

        // EXTF-Kopfzeile (Version 700, Datenkategorie 21 „Buchungsstapel“, Formatversion 13),
        // danach die Spaltenüberschriften und die Buchungszeilen mit 14 Spalten.
        var csv = new StringBuilder();
        // The creation timestamp uses local time with milliseconds, and numeric fields and dates
        // use the invariant culture.
        csv.AppendJoin(';', ["\"EXTF\"", "700", "21", "\"Buchungsstapel\"", "13",
            zeit.GetLocalNow().ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture),
            "", "\"RE\"", "\"TorteTix\"", "\"\"",
            dv.Beraternummer.ToString(CultureInfo.InvariantCulture), dv.Mandantennummer.ToString(CultureInfo.InvariantCulture),
            wjBeginn.ToString("yyyyMMdd", CultureInfo.InvariantCulture), dv.Sachkontenlaenge.ToString(CultureInfo.InvariantCulture),
            von.ToString("yyyyMMdd", CultureInfo.InvariantCulture), bis.ToString("yyyyMMdd", CultureInfo.InvariantCulture), "\"Rechnungsausgang TorteTix\"",
            "\"\"", "1", "0", "0", "\"EUR\"", "", "\"\"", "", "", "\"\"", "", "", "\"\"", "\"\""]);
        csv.AppendLine();
        // The fourteen headings must stay in the same order as the values of each booking row.
        csv.AppendLine("Umsatz (ohne Soll/Haben-Kz);Soll/Haben-Kennzeichen;WKZ Umsatz;Kurs;Basis-Umsatz;WKZ Basis-Umsatz;Konto;Gegenkonto (ohne BU-Schlüssel);BU-Schlüssel;" +
            "Belegdatum;Belegfeld 1;Belegfeld 2;Skonto;Buchungstext");

        foreach (var b in belege)
        {
            // Debitorenkonto: die Kundennummer, wenn sie numerisch und länger als die Sachkontenlänge ist,
            // sonst der Sammeldebitor aus den Einstellungen.
            var debitor = int.TryParse(b.Kundennummer, out var nr) && nr.ToString(CultureInfo.InvariantCulture).Length > dv.Sachkontenlaenge
                ? nr : dv.Sammeldebitor;

            foreach (var g in b.Summen().Gruppen)
            {
                // Groups that sum to zero produce no row; a correction group of -119.00 is written
                // as 119,00 with the H indicator.
                var bruttoGruppe = g.Netto + g.Steuer;
                if (bruttoGruppe == 0) continue;

                // The revenue account depends on the receipt's tax case and the group's rate.
                var erloesKonto = dv.Erloeskonto(Umsatzsteuerauswertung.Kategorie(b.Steuerfall, g.Prozent));
                csv.AppendJoin(';',
                [
                    Math.Abs(bruttoGruppe).ToString("0.00", De),               // Umsatz: immer positiv, die Richtung steckt im Kennzeichen.
                    bruttoGruppe > 0 ? "\"S\"" : "\"H\"",                                // S = Soll, H = Haben.
                    "\"EUR\"",                                                 // Buchungswährung.
                    "",                                                        // Wechselkurs (nur bei Fremdwährung).
                    "",                                                        // Basis-Umsatz (nur bei Fremdwährung).
                    "",                                                        // WKZ Basis-Umsatz (nur bei Fremdwährung).
                    debitor.ToString(CultureInfo.InvariantCulture),            // Konto: das Debitorenkonto.
                    erloesKonto.ToString(CultureInfo.InvariantCulture),        // Gegenkonto (ohne BU-Schlüssel).
                    "\"\"",                                                    // BU-Schlüssel: leer — der Steuersatz steckt bereits im Erlöskonto.
                    b.Datum.ToString("ddMM", CultureInfo.InvariantCulture),    // Belegdatum im Format TTMM.
                    Feld(Kuerzen(b.Nummer, laenge: 36)),
                    "\"\"",
                    "",
                    Feld(Kuerzen(b.EmpfaengerName, laenge: 60))]);
                csv.AppendLine();
            }
        }

        // DATEV-Übergabedateien sind ANSI-kodiert (Windows-1252), nicht UTF-8.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // Characters that code page 1252 cannot represent are replaced by the encoder's default
        // fallback character.
        var bytes = Encoding.GetEncoding(1252).GetBytes(csv.ToString());
        return new ExportDatei($"EXTF_Buchungsstapel_{von:yyyyMMdd}-{bis:yyyyMMdd}.csv", bytes);
    }

    /// <summary>Einstellungen des DATEV-Buchungsstapels — liefert Standardwerte, wenn noch nichts gespeichert wurde.</summary>
    public async Task<DatevEinstellungen> DatevEinstellungenLadenAsync(CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);
        var zeile = await db.DatevEinstellungen.AsNoTracking().OrderBy(x => x.Id).FirstOrDefaultAsync(ct);
        // The default settings are returned without being stored.
        return zeile ?? new DatevEinstellungen();
    }

    /// <summary>DATEV-Stapel-Einstellungen anlegen bzw. den vorhandenen Datensatz überschreiben.</summary>
    public async Task DatevEinstellungenSpeichernAsync(DatevEinstellungen daten, CancellationToken ct = default)
    {
        // Invalid data throws before a database context is opened.
        Domain.Common.ValidierungsException.WennFehler(daten.Validieren());

        await using var db = await dbFactory.CreateAsync(ct);
        // Read with tracking, so that the values copied onto it are written by SaveChangesAsync.
        var bestand = await db.DatevEinstellungen.OrderBy(x => x.Id).FirstOrDefaultAsync(ct);
        if (bestand is null)
        {
            // A zero key lets the database assign the Id on insert.
            daten.Id = 0;
            db.DatevEinstellungen.Add(daten);
        }
        else
        {
            daten.Id = bestand.Id;
            // The stored row takes over every value of the passed object, including its Id, which
            // was set to the row's own Id first; the passed object itself is not attached.
            db.ChangeTracker.Context.Entry(bestand).CurrentValues.SetValues(daten);
        }
        await db.SaveChangesAsync(ct);
    }

    // Festgeschriebene Rechnungen und Gutschriften des Zeitraums, nach Datum und Nummer sortiert.
    private static async Task<List<Beleg>> RechnungenAsync(IAppDbContext db, DateOnly von, DateOnly bis, bool mitPositionen, CancellationToken ct)
    {
        var abfrage = db.Belege.AsNoTracking();
        if (mitPositionen) abfrage = abfrage.Include(b => b.Positionen);
        var treffer = await abfrage
            .Where(b => (b.Art == Belegart.Rechnung || b.Art == Belegart.Rechnungskorrektur) && b.Status == Belegstatus.Festgeschrieben && b.Datum >= von && b.Datum <= bis)
            .ToListAsync(ct);
        // The filter runs in the database and the sort in memory; the ordinal comparison orders
        // "R-10" before "R-9" on the same day.
        return treffer.OrderBy(b => b.Datum).ThenBy(b => b.Nummer, StringComparer.Ordinal).ToList();
    }

    /// <summary>
    /// Two decimals, decimal comma, no thousands separator: 1234.5 becomes "1234,50".
    /// </summary>
    private static string Zahl(decimal betrag) => betrag.ToString("0.00", De);
    /// <summary>
    /// Null becomes an empty quoted field, inner quotes are doubled and line breaks become spaces,
    /// for example Ab"c turns into "Ab""c".
    /// </summary>
    private static string Feld(string? text) => "\"" + (text ?? "").Replace("\"", "\"\"").ReplaceLineEndings(" ") + "\"";
    /// <summary>
    /// Keeps the first laenge characters; shorter text and null are returned unchanged.
    /// </summary>
    private static string? Kuerzen(string? text, int laenge) => text is not null && text.Length > laenge ? text[..laenge] : text;
}
