using TorteTix.Domain.Belege;

namespace TorteTix.Application.Belege;

/// <summary>
/// Zentrale Entscheidungsregeln für die E-Rechnung – eine Quelle der Wahrheit für Erzeugung, Anzeige und Export.
/// </summary>
public static class ERechnungRegeln
{
    /// <summary>
    /// Kann für diesen Beleg eine separate XRechnung erzeugt werden? Sonst gibt es sie nur als eingebettete E-Rechnung im PDF.
    /// Voraussetzung: Im Firmenprofil und beim Kunden ist jeweils eine E-Mail-Adresse hinterlegt.
    /// </summary>
    public static bool XRechnungMoeglich(Beleg beleg, Absender absender)
        => beleg.Art != Belegart.Angebot && FehlendeAngabe(beleg, absender) is null;

    /// <summary>
    /// Warum keine XRechnung erzeugt wurde – oder null, wenn alles in Ordnung ist
    /// (z.B. ein Proforma-Beleg, der ohnehin nur das PDF bekommt).
    /// </summary>
    public static string? XRechnungFehltGrund(Beleg beleg, Absender absender)
    {
        // Quotes never get a separate XRechnung, so this is expected and no reason is
        // reported.
        if (beleg.Art == Belegart.Angebot)
        {
            return null;
        }

        var fehlt = FehlendeAngabe(beleg, absender);
        // Null means nothing is missing; the text is built from the phrase of FehlendeAngabe, e.g.
        // "im Firmenprofil".
        return fehlt is null
            ? null
            : $"Keine separate XRechnung erzeugt, weil {fehlt} keine E-Mail-Adresse hinterlegt war – das XRechnung-Format "
              + "verlangt sie. Die E-Rechnung ist trotzdem im PDF enthalten (ZUGFeRD). Für künftige Rechnungen bitte die "
              + "E-Mail-Adresse ergänzen.";
    }

    private static string? FehlendeAngabe(Beleg beleg, Absender absender)
    {
        // Whitespace-only addresses count as missing, the same as null or empty.
        var absenderOhneEmail = string.IsNullOrWhiteSpace(absender.Email);
        var kundeOhneEmail = string.IsNullOrWhiteSpace(beleg.EmpfaengerEmail);
        // Reports both places when both lack an address, otherwise only the one that does; null
        // when both are present.
        return (absenderOhneEmail, kundeOhneEmail) switch
        {
            (true, true) => "im Firmenprofil und beim Kunden",
            (true, _) => "im Firmenprofil",
            (_, true) => "beim Kunden",
            _ => null,
        };
    }
}
