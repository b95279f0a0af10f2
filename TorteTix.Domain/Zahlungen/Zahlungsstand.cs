/*
 * Derives a document's payment state from gross total, due date, paid sum and cancellation each
 * time it is asked, without storing it.
 */
namespace TorteTix.Domain.Zahlungen;

/// <summary>
/// Aus Bruttosumme, Fälligkeit, Zahlungen und Stornierung abgeleitet – nicht gespeichert.
/// </summary>
public sealed record Zahlungsstand(
    decimal Betrag,
    decimal Bezahlt,
    decimal Offen,
    Zahlungsstatus Status,
    int TageUeberfaellig)
{
    public static Zahlungsstand Berechnen(decimal brutto, DateOnly? faellig, decimal bezahlt, bool storniert,
        DateOnly heute)
    {
        // A cancellation wins over everything else and sets the open amount to zero, whatever was
        // paid.
        if (storniert) return new Zahlungsstand(brutto, bezahlt, 0m, Zahlungsstatus.Storniert, 0);

        var offen = brutto - bezahlt;
        // Overpayment keeps a negative open amount, e.g. 100 gross and 120 paid gives -20 and
        // Bezahlt.
        if (offen <= 0m) return new Zahlungsstand(brutto, bezahlt, offen, Zahlungsstatus.Bezahlt, 0);

        // Days count only after the due date: due on the 1st, today the 4th gives 3; due today or
        // no due date gives 0, and overdue then outranks partial payment.
        var ueberfaellig = faellig is { } fae && fae < heute ? heute.DayNumber - fae.DayNumber : 0;
        var status = ueberfaellig > 0
            ? Zahlungsstatus.Ueberfaellig
            : bezahlt == 0m ? Zahlungsstatus.Offen : Zahlungsstatus.Teilbezahlt;
        return new Zahlungsstand(brutto, bezahlt, offen, status, ueberfaellig);
    }

    /// <summary>
    /// Uses the singular only for exactly one overdue day.
    /// </summary>
    public string StatusText => Status switch
    {
        Zahlungsstatus.Offen => "Offen",
        Zahlungsstatus.Teilbezahlt => "Teilbezahlt",
        Zahlungsstatus.Bezahlt => "Bezahlt",
        Zahlungsstatus.Ueberfaellig => TageUeberfaellig == 1 ? "Überfällig (1 Tag)" : $"Überfällig ({TageUeberfaellig} Tage)",
        _ => "Storniert"
    };
}
