/*
 * Represents a payment booked on a Beleg and validates its amount; a static helper turns the
 * payment method into its German label.
 */
using TorteTix.Domain.Common;

namespace TorteTix.Domain.Zahlungen;

/// <summary>Eine Zahlung auf einen Beleg.</summary>
public class Zahlung : Entity
{
    /// <summary>Der Beleg, auf den gezahlt wird.</summary>
    public int BelegId { get; set; }

    public DateOnly Datum { get; set; }

    public decimal Betrag { get; set; }

    public Zahlungsart Zahlungsart { get; set; }

    public string? Notiz { get; set; }

    public DateTimeOffset ErfasstAm { get; set; }

    public IReadOnlyList<string> Validieren()
    {
        var fehler = new List<string>();
        // Only zero is rejected; negative amounts pass this check.
        if (Betrag == 0m) fehler.Add("Bitte einen Betrag angeben.");
        // Allows at most cents: 12.345 differs from its rounded value and is reported, while 12.34
        // passes.
        if (decimal.Round(Betrag, 2) != Betrag) fehler.Add("Der Betrag darf höchstens 2 Nachkommastellen haben.");
        return fehler;
    }
}

public static class ZahlungsartExtensions
{
    /// <summary>
    /// Any value not listed, e.g. an undefined number cast to the enum, yields "Sonstige".
    /// </summary>
    public static string Bezeichnung(this Zahlungsart art) => art switch
    {
        Zahlungsart.Ueberweisung => "Überweisung",
        Zahlungsart.Lastschrift => "Lastschrift",
        Zahlungsart.Bar => "Bar",
        Zahlungsart.Karte => "Karte",
        Zahlungsart.PayPal => "PayPal",
        _ => "Sonstige"
    };
}
