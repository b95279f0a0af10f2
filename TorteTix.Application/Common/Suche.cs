using System.Globalization;

namespace TorteTix.Application.Common;

/// <summary>
/// Normalisierte Suche in Kundendaten: Unabhängig von Groß- und Kleinschreibung,
/// Teil eines Wortes in einem beliebigen Feld genügt ("maier hamb" findet
/// "Maier & Söhne, Hamburg").
/// </summary>
internal static class Suche
{
    /// <summary>
    /// IgnoreNonSpace ignores diacritics under German comparison rules, so "muller" matches
    /// "Müller".
    /// </summary>
    private static readonly CompareInfo Vergleich = CultureInfo.GetCultureInfo("de-DE").CompareInfo;

    /// <summary>
    /// Ob der Suchtext auf einen Kunden passt. <c>felder</c> sind ein oder mehrere Werte,
    /// den Kunden aus seinen Daten zusammensetzen. Null-Werte in <c>felder</c> werden wie
    /// leere Zeichenfolgen behandelt.
    /// </summary>
    public static bool Passt(string? suchtext, params string?[] felder)
    {
        // An empty or whitespace-only search matches every customer.
        if (string.IsNullOrWhiteSpace(suchtext))
        {
            return true;
        }
        // Every word must occur in some field, though words may match different fields; "maier
        // hamb" needs both "maier" and "hamb".
        return suchtext.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .All(b => felder.Any(f => f is not null && Vergleich.IndexOf(f, b,
                CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0));
    }
}
