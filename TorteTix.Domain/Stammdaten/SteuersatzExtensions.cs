/*
 * Maps each Steuersatz value to its percentage and to a display label.
 */
namespace TorteTix.Domain.Stammdaten;

public static class SteuersatzExtensions
{
    /// <summary>Der Umsatzsteuersatz in Prozent (§ 12 Abs. 1 und 2 UStG).</summary>
    public static decimal Prozent(this Steuersatz satz) => satz switch
    {
        Steuersatz.Regelsatz => 19m,
        Steuersatz.Ermaessigt => 7m,
        Steuersatz.Steuerfrei => 0m,
        _ => throw new ArgumentOutOfRangeException(nameof(satz)),
    };

    /// <summary>
    /// Unlike Prozent, which throws for an unknown value, this falls back to the enum name, so it
    /// can label any value without throwing.
    /// </summary>
    public static string Bezeichnung(this Steuersatz satz) => satz switch
    {
        Steuersatz.Regelsatz => "19 % (Regelsatz)",
        Steuersatz.Ermaessigt => "7 % (ermäßigt)",
        Steuersatz.Steuerfrei => "0 % (steuerfrei)",
        _ => satz.ToString(),
    };
}
