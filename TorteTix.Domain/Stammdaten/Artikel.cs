/*
 * Stores a sales item's net price and derives the gross price on read as net times one plus the
 * tax percent over 100, rounded to two places away from zero: 10.005 at 19 percent gives 11.90595,
 * shown as 11.91.
 */
using TorteTix.Domain.Common;

namespace TorteTix.Domain.Stammdaten;

public class Artikel : Entity
{
    public string Artikelnummer { get; set; } = string.Empty;

    public string Bezeichnung { get; set; } = string.Empty;

    public string? Beschreibung { get; set; }

    /// <summary>Nettopreis. Der Bruttopreis wird nie gespeichert.</summary>
    public decimal Nettopreis { get; set; }

    public string EinheitCode { get; set; } = Einheiten.Stueck;

    public Steuersatz Steuersatz { get; set; }

    /// <summary>Abgeleitet, <i>nicht</i> gespeichert.</summary>
    public decimal Bruttopreis => decimal.Round(Nettopreis * (1m + Steuersatz.Prozent() / 100m), 2,
        MidpointRounding.AwayFromZero);

    public IReadOnlyList<string> Validieren()
    {
        var fehler = new List<string>();
        if (Pruefungen.IstLeer(Bezeichnung)) fehler.Add("Bitte eine Bezeichnung angeben.");
        if (Einheiten.Finden(EinheitCode) is null) fehler.Add("Bitte eine Einheit auswählen.");
        // Rounding to four places changes any price with more digits, e.g. 1.23456 becomes 1.2346
        // and fails.
        if (decimal.Round(Nettopreis, 4) != Nettopreis) fehler.Add("Der Preis darf höchstens 4 Nachkommastellen haben.");
        return fehler;
    }
}
