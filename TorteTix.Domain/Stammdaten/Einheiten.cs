/*
 * Provides a fixed list of unit codes with German display names, looked up by code; NameVon shows
 * the name for a known code, the code itself for an unknown one, and an empty string for null.
 */
using TorteTix.Domain.Common;

namespace TorteTix.Domain.Stammdaten;

/// <summary>UN/ECE-Rec-20/21-Schlüssel.</summary>
public sealed record Einheit(string Code, string Name)
{
    /// <summary>
    /// Text output shows the name, not the code.
    /// </summary>
    public override string ToString() => Name;
}

public static class Einheiten
{
    /// <summary>
    /// Default unit of Artikel.EinheitCode.
    /// </summary>
    public const string Stueck = "H87";

    /// <summary>
    /// Linear, case-sensitive search of Alle; an unknown code gives null, which Artikel.Validieren
    /// reports as a missing unit.
    /// </summary>
    public static Einheit? Finden(string code) => Alle.FirstOrDefault(e => e.Code == code);

    /// <summary>Anzeigename, wenn der Code bekannt ist, sonst der Code selbst (nicht stillschweigend verfälschen).</summary>
    public static string NameVon(string? code) => Finden(code ?? string.Empty)?.Name ?? code ?? string.Empty;

    /// <summary>Bewusst klein gehalten – die gängigen Einheiten.</summary>
    public static IReadOnlyList<Einheit> Alle { get; } = new[]
    {
        new Einheit("H87", "Stück"), new Einheit("HUR", "Stunde"), new Einheit("MIN", "Minute"),
        new Einheit("DAY", "Tag"), new Einheit("WEE", "Woche"), new Einheit("MON", "Monat"),
        new Einheit("ANN", "Jahr"), new Einheit("LS", "Pauschale"), new Einheit("KMT", "Kilometer"),
        new Einheit("MTR", "Meter"), new Einheit("MTK", "Quadratmeter"), new Einheit("MTQ", "Kubikmeter"),
        new Einheit("KGM", "Kilogramm"), new Einheit("TNE", "Tonne"), new Einheit("LTR", "Liter"),
        new Einheit("SET", "Satz"), new Einheit("PR", "Paar"), new Einheit("XPK", "Packung")
    };
}
