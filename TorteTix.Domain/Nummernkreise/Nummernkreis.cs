using System.Linq;
using System.Text.RegularExpressions;
using TorteTix.Domain.Common;

namespace TorteTix.Domain.Nummernkreise;

/// <summary>
/// Ein Nummernkreis: wie Rechnungs- oder Kundennummern aussehen.
/// </summary>
/// <remarks>
/// Ausgegebene Nummern laufen nicht zurück.
/// </remarks>
public partial class Nummernkreis : Entity
{
    public NummernkreisTyp Typ { get; set; }

    /// <summary>
    /// Das Muster der Nummer. Platzhalter in geschweiften Klammern; beim Ziehen ersetzt:
    /// <c>{JJ}</c> durch die Jahreszahl mit zwei Ziffern, <c>{JJJJ}</c> durch die mit vier,
    /// <c>{MM}</c> durch den Monat, Rauten durch die laufende Nummer mit so vielen Stellen
    /// wie Rauten.
    /// </summary>
    public string Muster { get; set; } = "{####}";

    public bool JaehrlichZuruecksetzen { get; set; }

    /// <summary>
    /// Die Nummer, die der Nummernkreis als nächste herausgibt. Nach dem
    /// Jahreswechsel beginnt sie mit 1 – <see cref="LetztesJahr"/> merkt sich, für welches Jahr
    /// <see cref="NaechsteNummer"/> gilt.
    /// </summary>
    public int NaechsteNummer { get; set; } = 1;

    public int? LetztesJahr { get; set; }

    public string Bezeichnung => Typ switch
    {
        NummernkreisTyp.Kunde => "Kunden",
        NummernkreisTyp.Artikel => "Artikel",
        NummernkreisTyp.Angebot => "Angebote",
        NummernkreisTyp.Rechnung => "Rechnungen",
        NummernkreisTyp.Rechnungskorrektur => "Rechnungskorrekturen",
        _ => Typ.ToString(),
    };

    /// <summary>
    /// Zieht die nächste Nummer für das genannte Datum: die Nummer zur Anzeige und zugleich den
    /// Nummernkreis für die folgende. Der Aufrufer speichert den Nummernkreis anschließend.
    /// </summary>
    public string Ziehen(DateOnly datum)
    {
        // The number is worked out before LetztesJahr is overwritten; reversing these steps would
        // lose the year change and skip the reset.
        var nummer = NummerFuer(datum);
        // LetztesJahr only moves forward, so a backdated draw cannot make the next draw in the
        // current year start at 1 again.
        LetztesJahr = Math.Max(LetztesJahr ?? datum.Year, datum.Year);
        // Example: reset yearly, LetztesJahr 2024, NaechsteNummer 57, Ziehen on 2025-01-03 gives 1
        // and leaves NaechsteNummer 2, LetztesJahr 2025.
        NaechsteNummer = nummer + 1;
        return Formatieren(Muster, nummer, datum);
    }

    /// <summary>
    /// Welche Nummer <see cref="Ziehen"/> gäbe – ohne sie zu ziehen; genutzt zum Anzeigen in der
    /// Übersicht.
    /// </summary>
    public string Vorschau(DateOnly datum) => Formatieren(Muster, NummerFuer(datum), datum);

    /// <summary>
    /// Resets only when the date is in a later year than the last draw; an earlier date carries on
    /// with NaechsteNummer, and with no LetztesJahr there is no reset.
    /// </summary>
    private int NummerFuer(DateOnly datum) => JaehrlichZuruecksetzen && LetztesJahr is int jahr && jahr < datum.Year
        ? 1
        : NaechsteNummer;

    public IReadOnlyList<string> Validieren() =>
        Validieren(Bezeichnung, Muster, NaechsteNummer, JaehrlichZuruecksetzen);

    /// <summary>
    /// Gleiche Prüfung wie <see cref="Validieren()"/>, aber mit Bezeichnung, Muster und Nummer als
    /// Parametern – fürs Anzeigemodell, das die Roh-Strings noch nicht in ein Nummernkreis-Objekt
    /// gehoben hat.
    /// </summary>
    public static IReadOnlyList<string> Validieren(string bezeichnung, string muster, int naechsteNummer, bool jaehrlich)
    {
        var fehler = new List<string>();
        if (string.IsNullOrWhiteSpace(muster))
        {
            fehler.Add($"{bezeichnung}: Bitte ein Muster angeben.");
            return fehler;
        }
        // Exactly one counter: none would make every number the same, two would print it twice.
        if (ZaehlerRegex().Matches(muster).Count != 1)
        {
            fehler.Add($"{bezeichnung}: Das Muster muss genau einen Zähler wie {{####}} enthalten.");
        }
        // Every brace group must be JJJJ, JJ, MM or hashes; Formatieren would leave any other
        // group as literal text.
        var ungueltige = PlatzhalterRegex().Matches(muster).Select(m => m.Value)
            .Where(p => !GueltigerPlatzhalterRegex().IsMatch(p))
            .ToList();
        if (ungueltige.Count > 0)
        {
            fehler.Add($"{bezeichnung}: Unbekannter Platzhalter {string.Join(", ", ungueltige)}.");
        }
        if (muster.Length > 40)
        {
            fehler.Add($"{bezeichnung}: Das Muster ist zu lang (max. 40 Zeichen).");
        }
        // Without the year in the pattern, the reset to 1 would repeat last year's numbers.
        if (jaehrlich && !muster.Contains("{JJJJ}") && !muster.Contains("{JJ}"))
        {
            fehler.Add($"{bezeichnung}: Beim jährlichen Zurücksetzen muss das Jahr ({{JJJJ}} oder {{JJ}}) im Muster stehen, sonst entstehen doppelte Nummern.");
        }
        if (naechsteNummer < 1)
        {
            fehler.Add($"{bezeichnung}: Die nächste Nummer muss mindestens 1 sein.");
        }
        return fehler;
    }

    /// <summary>
    /// Setzt ein Muster mit einer Nummer zusammen – reine Funktion, vom Test direkt aufrufbar.
    /// </summary>
    public static string Formatieren(string muster, int nummer, DateOnly datum) =>
        PlatzhalterRegex().Replace(muster, m =>
        {
            var inhalt = m.Groups[1].Value;
            return inhalt switch
            {
                "JJJJ" => datum.Year.ToString("0000"),
                "JJ" => (datum.Year % 100).ToString("00"),
                "MM" => datum.Month.ToString("00"),
                _ when inhalt.All(c => c == '#') => nummer.ToString(new string('0', inhalt.Length)),
                _ => m.Value,
            };
        });

    [GeneratedRegex(@"\{([^}]*)\}")]
    private static partial Regex PlatzhalterRegex();

    [GeneratedRegex(@"\{#+\}")]
    private static partial Regex ZaehlerRegex();

    [GeneratedRegex(@"^\{(JJJJ|JJ|MM|#+)\}$")]
    private static partial Regex GueltigerPlatzhalterRegex();
}
