using System.Linq;
using System.Numerics;
using System.Text.RegularExpressions;

namespace TorteTix.Domain.Common;

/// <summary>
/// Formatprüfungen, wie sie über mehrere Aggregate hinweg gebraucht werden.
/// </summary>
public static partial class Pruefungen
{
    /// <summary>
    /// Also treats whitespace-only input as empty, so "   " counts as not filled.
    /// </summary>
    public static bool IstLeer(string? wert) => string.IsNullOrWhiteSpace(wert);

    [GeneratedRegex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$")]
    private static partial Regex EmailRegex();

    /// <summary>
    /// Checks shape only: one @, no spaces, and a dot after the @; outer spaces are ignored.
    /// </summary>
    public static bool IstGueltigeEmail(string email) => EmailRegex().IsMatch(email.Trim());

    /// <summary>
    /// Format und Prüfsumme (ISO 7064, Mod 97); Leerzeichen und Groß-/Kleinschreibung
    /// bleiben außen vor.
    /// </summary>
    public static bool IstGueltigeIban(string iban)
    {
        var wert = Normalisieren(iban);
        if (wert.Length is < 15 or > 34 || !IbanRegex().IsMatch(wert))
        {
            return false;
        }
        // Die DE-IBAN ist immer 22 Zeichen lang.
        if (wert.StartsWith("DE") && wert.Length != 22)
        {
            return false;
        }
        // Mod-97 check: the first four characters go to the end and letters become 10–35 (A=10). A
        // valid IBAN leaves remainder 1.
        var umgestellt = wert[4..] + wert[..4];
        var zahl = string.Concat(umgestellt.Select(c => char.IsLetter(c) ? (c - 'A' + 10).ToString() : c.ToString()));
        // BigInteger because up to 34 characters with letters expanded is far beyond the range of
        // long.
        return BigInteger.Parse(zahl) % 97 == 1;
    }

    [GeneratedRegex(@"^[A-Z]{2}[0-9]{2}[A-Z0-9]+$")]
    private static partial Regex IbanRegex();

    [GeneratedRegex(@"^[A-Z]{6}[A-Z0-9]{2}([A-Z0-9]{3})?$")]
    private static partial Regex BicRegex();

    /// <summary>
    /// Whitespace and case are ignored, as with the IBAN: 6 letters, 2 characters, and an optional
    /// 3-character branch code.
    /// </summary>
    public static bool IstGueltigeBic(string bic) => BicRegex().IsMatch(Normalisieren(bic));

    [GeneratedRegex(@"^DE[0-9]{9}$")]
    private static partial Regex DeUstIdRegex();

    [GeneratedRegex(@"^[A-Z]{2}[A-Z0-9+*]{2,13}$")]
    private static partial Regex UstIdRegex();

    /// <summary>
    /// Deutsche USt-IdNr.: DE + 9 Ziffern. Andere Staaten: 2 Buchstaben + 2–13 Zeichen.
    /// </summary>
    public static bool IstGueltigeUstIdNr(string ustIdNr)
    {
        var wert = Normalisieren(ustIdNr);
        // The DE prefix decides the stricter rule, so a German ID never falls back to the looser
        // general pattern.
        if (wert.StartsWith("DE"))
        {
            return DeUstIdRegex().IsMatch(wert);
        }
        return UstIdRegex().IsMatch(wert);
    }

    [GeneratedRegex(@"^[0-9]{2,12}(-[A-Za-z0-9]{1,30})?-[0-9]{2}$")]
    private static partial Regex LeitwegIdRegex();

    /// <summary>
    /// Leitweg-ID: Grobadressierung (2–12 Ziffern), optionale Feinadressierung (1–30 Zeichen),
    /// zweistellige Prüfziffer; Leerzeichen am Rand bleiben außen vor.
    /// </summary>
    public static bool IstGueltigeLeitwegId(string leitwegId) => LeitwegIdRegex().IsMatch(leitwegId.Trim());

    [GeneratedRegex(@"^[0-9]{5}$")]
    private static partial Regex DePlzRegex();

    public static bool IstGueltigeDeutschePlz(string plz) => DePlzRegex().IsMatch(plz.Trim());

    /// <summary>
    /// Removes all whitespace, including inside the value, then converts to upper case: "de 12 3"
    /// becomes "DE123".
    /// </summary>
    public static string Normalisieren(string wert) =>
        new string([.. wert.Where(c => !char.IsWhiteSpace(c))]).ToUpperInvariant();
}
