using TorteTix.Domain.Common;
using TorteTix.Domain.Stammdaten;

namespace TorteTix.Domain.Belege;

/// <summary>Eine Position eines Angebots oder einer Rechnung. Alle Angaben werden beim Anlegen einmalig übernommen – spätere Artikeländerungen wirken nicht zurück.</summary>
public class BelegPosition : Entity
{
    public int BelegId { get; set; }

    /// <summary>Laufende Nummer – beim Aktualisieren der Summen neu durchnummeriert.</summary>
    public int Position { get; set; }

    public int? ArtikelId { get; set; }

    /// <summary>Artikelnummer, eingefroren.</summary>
    public string? Artikelnummer { get; set; }

    /// <summary>Bezeichnung der Leistung oder Ware, eingefroren.</summary>
    public string Bezeichnung { get; set; } = string.Empty;

    /// <summary>Zusätzliche Beschreibung zur <see cref="Bezeichnung"/>, Bestandteil der Prüfsumme.</summary>
    public string? Beschreibung { get; set; }

    /// <summary>Anzahl der gelieferten Waren oder Umfang der Leistung (UStG 14 Abs. 4 Nr. 5). Negativ in Stornorechnungen.</summary>
    public decimal Menge { get; set; } = 1;

    /// <summary>Einheit des Mengenschlüssels, Standardwert „H87“ = Stück.</summary>
    public string EinheitCode { get; set; } = Einheiten.Stueck;

    /// <summary>
    /// Preis je Einheit ohne USt.
    /// </summary>
    public decimal Einzelpreis { get; set; }

    /// <summary>
    /// Preisnachlass in Prozent (0 bis 100).
    /// </summary>
    public decimal RabattProzent { get; set; }

    public Steuersatz Steuersatz { get; set; }

    /// <summary>Steuersatz in Prozent – eingefroren für die Festschreibung.</summary>
    public decimal SteuerProzent { get; set; }

    public decimal Gesamtnetto { get; set; }

    /// <summary>
    /// Only these four values go into the total calculation; Gesamtnetto and SteuerProzent stored
    /// on the position are not used for it.
    /// </summary>
    public Positionswerte Werte => new(Menge, Einzelpreis, RabattProzent, Steuersatz);

    /// <summary>
    /// Id, BelegId, SteuerProzent and Gesamtnetto are not copied; the new document has to run
    /// SummenAktualisieren to fill in the last two.
    /// </summary>
    public BelegPosition Kopie() => new()
    {
        Position = Position,
        ArtikelId = ArtikelId,
        Artikelnummer = Artikelnummer,
        Bezeichnung = Bezeichnung,
        Beschreibung = Beschreibung,
        Menge = Menge,
        EinheitCode = EinheitCode,
        Einzelpreis = Einzelpreis,
        RabattProzent = RabattProzent,
        Steuersatz = Steuersatz,
    };

    /// <summary>
    /// Menge keeps its default of 1. Position stays 0 until SummenAktualisieren puts it in order,
    /// and since 0 sorts before 1 the new item would come first.
    /// </summary>
    public static BelegPosition AusArtikel(Artikel artikel, decimal rabattProzent) => new()
    {
        ArtikelId = artikel.Id,
        Artikelnummer = artikel.Artikelnummer,
        Bezeichnung = artikel.Bezeichnung,
        Beschreibung = artikel.Beschreibung,
        EinheitCode = artikel.EinheitCode,
        Einzelpreis = artikel.Nettopreis,
        Steuersatz = artikel.Steuersatz,
        RabattProzent = rabattProzent,
    };
}
