/*
 * Holds a postal address that other records embed, and checks it lazily, yielding one German
 * message per problem, each prefixed with the caller's label.
 */
using TorteTix.Domain.Common;

namespace TorteTix.Domain.Stammdaten;

/// <summary>Eingebettete Adresse. Die Bezeichnung benennt den betroffenen Block, z.B. "Rechnungsadresse".</summary>
public class Adresse
{
    public string Strasse { get; set; } = string.Empty;

    public string Plz { get; set; } = string.Empty;

    public string Ort { get; set; } = string.Empty;

    public string? Zusatz { get; set; }

    /// <summary>ISO-3166-1-alpha-2, z.B. "DE". Gespeichert wird der Code, nicht der Ländername.</summary>
    public string Land { get; set; } = Laender.Deutschland;

    public IEnumerable<string> Validieren(string bezeichnung)
    {
        if (Pruefungen.IstLeer(Strasse)) yield return bezeichnung + ": Straße fehlt.";
        // An empty PLZ gets only the missing message; the five-digit check runs only for a
        // non-empty PLZ when Land is Deutschland.
        if (Pruefungen.IstLeer(Plz)) yield return bezeichnung + ": PLZ fehlt.";
        else if (Land == Laender.Deutschland && !Pruefungen.IstGueltigeDeutschePlz(Plz)) yield return bezeichnung + ": Eine deutsche PLZ hat 5 Ziffern.";
        if (Pruefungen.IstLeer(Ort)) yield return bezeichnung + ": Ort fehlt.";
        if (Laender.Finden(Land) is null) yield return bezeichnung + ": Bitte ein Land auswählen.";
    }

    /// <summary>
    /// Trimming drops loose separators: Strasse "Hauptstr. 1" with empty Plz and Ort gives
    /// "Hauptstr. 1,  ", which is shown as "Hauptstr. 1".
    /// </summary>
    public override string ToString() => $"{Strasse}, {Plz} {Ort}".Trim(' ', ',');
}
