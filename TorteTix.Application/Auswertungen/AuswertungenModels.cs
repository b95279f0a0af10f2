/*
 * Immutable result records: net sums per month, dashboard key figures with open and overdue items,
 * per-customer totals, and a file name with its byte content.
 */
namespace TorteTix.Application.Auswertungen;

public sealed record Monatsumsatz(int Monat, string Name, decimal Netto);

/// <summary>
/// Zahlungen.OffenerPosten resolves through the enclosing TorteTix.Application namespace.
/// </summary>
public sealed record DashboardKennzahlen(decimal UmsatzMonat, decimal UmsatzJahr,
    decimal OffenGesamt, int OffenAnzahl, int UeberfaelligAnzahl, decimal UeberfaelligBetrag,
    IReadOnlyList<Monatsumsatz> Monate, IReadOnlyList<Zahlungen.OffenerPosten> Ueberfaellige);

public sealed record KundenUmsatz(int KundeId, string Kunde, string Kundennummer,
    int Rechnungen, decimal Netto, decimal Brutto, decimal Offen);

/// <summary>
/// Record equality compares Inhalt by array reference, not byte content.
/// </summary>
public sealed record ExportDatei(string Dateiname, byte[] Inhalt);
