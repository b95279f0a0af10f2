/*
 * Fills document texts by replacing each fixed token listed in Alle with the document's values,
 * applied as a chain of string replacements. Null or empty text returns an empty string. A missing
 * number shows "(Entwurf)", and missing dates show a dash.
 */
using System.Globalization;

namespace TorteTix.Domain.Belege;

/// <summary>
/// Platzhalter für Belegtexte. Die Tokens ({Kunde}, {Datum}, {Firma}, …) werden
/// gegen die Werte des Belegs ersetzt; unbekannte Tokens bleiben stehen.
/// </summary>
public static class Platzhalter
{
    /// <summary>
    /// A fixed German culture keeps date and currency output independent of the machine's culture,
    /// so 1234.5 becomes "1.234,50 €".
    /// </summary>
    private static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

    public static IReadOnlyList<(string Token, string Bedeutung)> Alle { get; } =
    [
        ("{Kunde}", "Name des Kunden"),
        ("{Belegart}", "Angebot, Rechnung oder Rechnungskorrektur"),
        ("{Nummer}", "Beleg- bzw. Rechnungsnummer"),
        ("{Datum}", "Belegdatum"),
        ("{Betrag}", "Gesamtbetrag"),
        ("{Faellig}", "Fälligkeitsdatum (Rechnung)"),
        ("{GueltigBis}", "Gültigkeit (Angebot)"),
        ("{Firma}", "Ihr Firmenname"),
    ];

    public static string Ersetzen(string text, Beleg beleg, string firmenname)
    {
        if (string.IsNullOrEmpty(text))
            return string.Empty;

        // The replacements run in sequence, so a customer name that itself contains a later token
        // such as {Datum} has that token replaced too. The matching is case-sensitive.
        return text
            .Replace("{Kunde}", beleg.EmpfaengerName)
            .Replace("{Belegart}", beleg.Art.Bezeichnung())
            .Replace("{Nummer}", beleg.Nummer ?? "(Entwurf)")
            .Replace("{Datum}", beleg.Datum.ToString("dd.MM.yyyy", De))
            .Replace("{Betrag}", beleg.SummeBrutto.ToString("C", De))
            .Replace("{Faellig}", beleg.Faellig?.ToString("dd.MM.yyyy", De) ?? "–")
            .Replace("{GueltigBis}", beleg.GueltigBis?.ToString("dd.MM.yyyy", De) ?? "–")
            .Replace("{Firma}", firmenname ?? string.Empty);
    }
}
