/*
 * Computes document totals. Each line's net is rounded to the cent, and the lines are grouped by
 * the tax rate their tax case yields. Tax is rounded once per group, and the groups add up to net,
 * tax and gross. It also suggests a tax case from the customer's country, customer type and VAT
 * ID.
 */
using TorteTix.Domain.Stammdaten;

namespace TorteTix.Domain.Belege;

/// <summary>
/// Rechenkern für Belege.
/// </summary>
public static class Belegrechnung
{
    /// <summary>Kaufmännische Rundung auf den Cent, wie im Beleg ausgewiesen.</summary>
    public static decimal Runden(decimal betrag) =>
        Math.Round(betrag, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// The discount is a percentage of the line: 3 × 9.99 at 10 % gives 26.973, rounded to 26.97.
    /// </summary>
    public static decimal Positionsnetto(decimal menge, decimal einzelpreis, decimal rabattProzent) =>
        Runden(menge * einzelpreis * (1 - rabattProzent / 100m));

    /// <summary>Steuersatz in Prozent für einen Satz unter dem gewählten <paramref name="fall"/>.</summary>
    public static decimal SteuerProzent(Steuersatz satz, Steuerfall fall) =>
        fall == Steuerfall.Regelbesteuerung
            ? satz.Prozent()
            : 0m;

    /// <summary>
    /// Tax is rounded per rate group, not per line: two 0.05 lines at 19 % give 0.10 net and 0.019
    /// tax, rounded to 0.02. Outside Regelbesteuerung every line falls into one 0 % group. Groups
    /// are sorted highest rate first, and empty input yields no groups and zero totals.
    /// </summary>
    public static Belegsummen Berechnen(IEnumerable<Positionswerte> positionen, Steuerfall fall)
    {
        List<Steuergruppe> gruppen = positionen
            .GroupBy(p => SteuerProzent(p.Steuersatz, fall))
            .OrderByDescending(g => g.Key)
            .Select(g =>
            {
                decimal netto = g.Sum(p => Positionsnetto(p.Menge, p.Einzelpreis, p.RabattProzent));
                decimal steuer = Runden(netto * g.Key / 100m);
                return new Steuergruppe(g.Key, netto, steuer);
            })
            .ToList();

        decimal netto = gruppen.Sum(g => g.Netto);
        decimal steuer = gruppen.Sum(g => g.Steuer);
        return new Belegsummen(gruppen, netto, steuer, netto + steuer);
    }

    /// <summary>
    /// Welcher Steuerfall für den Kunden voreingestellt wird.
    /// </summary>
    public static Steuerfall SteuerfallVorschlag(bool istKleinunternehmer, Kunde kunde)
    {
        if (istKleinunternehmer)
            return Steuerfall.Kleinunternehmer;

        // Reverse charge needs a known EU country other than Germany, a company customer and a
        // non-blank VAT ID; an unknown country code falls through to Regelbesteuerung.
        Land? land = Laender.Finden(kunde.Rechnungsadresse.Land);
        if (land is { IstEu: true, Code: not Laender.Deutschland }
            && kunde.Typ == KundenTyp.Firma
            && !string.IsNullOrWhiteSpace(kunde.UstIdNr))
            return Steuerfall.ReverseCharge;

        return Steuerfall.Regelbesteuerung;
    }
}
