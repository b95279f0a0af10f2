using TorteTix.Domain.Belege;

namespace TorteTix.Application.Belege;

/// <summary>
/// Dateiname für Ausgabe und E-Mail-Anhang: aus Belegart und Nummer, damit mehrere
/// Belege in einem Ordner nicht durcheinander geraten.
/// </summary>
internal static class BelegDateinamen
{
    /// <summary>
    /// A document without a number is named as a draft, e.g. "…_Entwurf.pdf", so two drafts of the
    /// same type get the same name.
    /// </summary>
    public static string Pdf(Beleg beleg) => beleg.Art.Bezeichnung() + "_" + Sicher(beleg.Nummer ?? "Entwurf") + ".pdf";

    public static string XRechnung(Beleg beleg) => "XRechnung_" + Sicher(beleg.Nummer ?? "Entwurf") + ".xml";

    /// <summary>
    /// Each character invalid in a file name on the current platform becomes "_"; "RE/2024" becomes
    /// "RE_2024".
    /// </summary>
    private static string Sicher(string name) => string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
}
