/*
 * Maps document types, tax cases and offer states to German display labels, and unlisted values
 * fall back to the enum name. It also gives the mandatory notice for each tax case, which is null
 * for Regelbesteuerung and unlisted cases, so no notice is printed for them. It also tells whether
 * the customer's VAT ID is required.
 */
namespace TorteTix.Domain.Belege;

public static class BelegtypenExtensions
{
    public static string Bezeichnung(this Belegart art) => art switch
    {
        Belegart.Angebot => "Angebot",
        Belegart.Rechnung => "Rechnung",
        Belegart.Rechnungskorrektur => "Rechnungskorrektur",
        _ => art.ToString()
    };

    public static string Bezeichnung(this Steuerfall fall) => fall switch
    {
        Steuerfall.Regelbesteuerung => "Regelbesteuerung (mit Umsatzsteuer)",
        Steuerfall.Kleinunternehmer => "Kleinunternehmer (§ 19 UStG)",
        Steuerfall.ReverseCharge => "Reverse Charge – Leistung an EU-Unternehmen",
        Steuerfall.InnergemeinschaftlicheLieferung => "Innergemeinschaftliche Lieferung (Waren in die EU)",
        _ => fall.ToString()
    };

    /// <summary>Pflicht-Hinweistext auf Rechnung/Korrektur.</summary>
    public static string? Hinweistext(this Steuerfall fall) => fall switch
    {
        Steuerfall.Kleinunternehmer => "Gemäß § 19 UStG wird keine Umsatzsteuer berechnet.",
        Steuerfall.ReverseCharge => "Steuerschuldnerschaft des Leistungsempfängers (Reverse Charge).",
        Steuerfall.InnergemeinschaftlicheLieferung => "Steuerfreie innergemeinschaftliche Lieferung (§ 4 Nr. 1 Buchst. b i. V. m. § 6a UStG).",
        _ => null
    };

    /// <summary>
    /// Only the two cross-border cases require the customer's VAT ID; Regelbesteuerung and
    /// Kleinunternehmer do not.
    /// </summary>
    public static bool BrauchtUstIdNrDesKunden(this Steuerfall fall) =>
        fall is Steuerfall.ReverseCharge or Steuerfall.InnergemeinschaftlicheLieferung;

    public static string Bezeichnung(this Angebotsstatus status) => status switch
    {
        Angebotsstatus.Offen => "Offen",
        Angebotsstatus.Angenommen => "Angenommen",
        Angebotsstatus.Abgelehnt => "Abgelehnt",
        _ => status.ToString()
    };
}
