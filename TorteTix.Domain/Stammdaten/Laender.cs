namespace TorteTix.Domain.Stammdaten;

/// <summary>
/// Ein Eintrag der im Programm gepflegten Länderliste.
/// </summary>
public sealed record Land(string Code, string Name, bool IstEu)
{
    /// <summary>
    /// Returns the name so that lists and combo boxes show the country name rather than the record
    /// text.
    /// </summary>
    public override string ToString() => Name;
}

/// <summary>
/// Die Länderliste des Programms.
/// </summary>
public static class Laender
{
    public const string Deutschland = "DE";

    /// <summary>Das Land zu einem Code, oder <c>null</c>, wenn der Code nicht bekannt ist.</summary>
    public static Land? Finden(string code) =>
        Alle.FirstOrDefault(l => string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Alle Länder, in der Reihenfolge, in der das Programm sie anbietet.
    /// </summary>
    public static IReadOnlyList<Land> Alle { get; } =
    [
        new("DE", "Deutschland", true),
        new("AT", "Österreich", true),
        new("CH", "Schweiz", false),
        new("BE", "Belgien", true),
        new("BG", "Bulgarien", true),
        new("CY", "Zypern", true),
        new("CZ", "Tschechien", true),
        new("DK", "Dänemark", true),
        new("EE", "Estland", true),
        new("ES", "Spanien", true),
        new("FI", "Finnland", true),
        new("FR", "Frankreich", true),
        new("GB", "Vereinigtes Königreich", false),
        new("GR", "Griechenland", true),
        new("HR", "Kroatien", true),
        new("HU", "Ungarn", true),
        new("IE", "Irland", true),
        new("IT", "Italien", true),
        new("LI", "Liechtenstein", false),
        new("LT", "Litauen", true),
        new("LU", "Luxemburg", true),
        new("LV", "Lettland", true),
        new("MT", "Malta", true),
        new("NL", "Niederlande", true),
        new("NO", "Norwegen", false),
        new("PL", "Polen", true),
        new("PT", "Portugal", true),
        new("RO", "Rumänien", true),
        new("SE", "Schweden", true),
        new("SI", "Slowenien", true),
        new("SK", "Slowakei", true),
        new("US", "Vereinigte Staaten", false),
    ];
}
