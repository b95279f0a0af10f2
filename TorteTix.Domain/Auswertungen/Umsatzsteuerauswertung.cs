using TorteTix.Domain.Belege;

namespace TorteTix.Domain.Auswertungen;

/// <summary>Kategorie eines Umsatzes in der USt-Voranmeldung.</summary>
public enum UstKategorie
{
    /// <summary>
    /// Declaration order also sets the row order of the return, because Zusammenfassen sorts by
    /// this enum.
    /// </summary>
    Regelsatz19,
    Ermaessigt7,
    Nullsatz,
    InnergemeinschaftlicheLieferung,
    ReverseChargeEu,
    /// <summary>
    /// Kategorie returns this case for the Kleinunternehmer tax case, whatever the rate.
    /// </summary>
    Kleinunternehmer,
}

/// <summary>
/// Aufbereitung der Umsätze für die deutsche USt-Voranmeldung: Je Beleg wird jede Steuergruppe der
/// Kategorie zugeordnet, die Beträge werden gerundet. Bei der Ist-Besteuerung wird
/// entsprechend der eingegangenen Teilzahlung anteilig gewertet.
/// </summary>
public static class Umsatzsteuerauswertung
{
    /// <summary>Ordnet einen Umsatz nach Steuerfall und Satz der Voranmeldung zu.</summary>
    public static UstKategorie Kategorie(Steuerfall fall, decimal prozent) => fall switch
    {
        Steuerfall.Kleinunternehmer => UstKategorie.Kleinunternehmer,
        Steuerfall.ReverseCharge => UstKategorie.ReverseChargeEu,
        Steuerfall.InnergemeinschaftlicheLieferung => UstKategorie.InnergemeinschaftlicheLieferung,
        _ when prozent >= 19m => UstKategorie.Regelsatz19,
        _ when prozent > 0m => UstKategorie.Ermaessigt7,
        _ => UstKategorie.Nullsatz,
    };

    /// <summary>
    /// Official line number and label for each category. Kleinunternehmer has no line number and
    /// gets a dash instead.
    /// </summary>
    public static (string Kennzahl, string Beschriftung) Beschriftung(UstKategorie k) => k switch
    {
        UstKategorie.Regelsatz19 => ("81", "Steuerpflichtige Umsätze 19 %"),
        UstKategorie.Ermaessigt7 => ("86", "Steuerpflichtige Umsätze 7 %"),
        UstKategorie.Nullsatz => ("87", "Umsätze zum Steuersatz 0 %"),
        UstKategorie.InnergemeinschaftlicheLieferung => ("41", "Innergemeinschaftliche Lieferungen an Abnehmer mit USt-IdNr."),
        UstKategorie.ReverseChargeEu => ("21", "Nicht steuerbare sonstige Leistungen in anderen EU-Staaten (Reverse Charge)"),
        _ => ("–", "Umsätze als Kleinunternehmer (§ 19 UStG, keine Voranmeldung)"),
    };

    /// <summary>Soll-Auswertung: alle Belege mit vollem Steueranteil.</summary>
    public static IReadOnlyList<UstZeile> Soll(IEnumerable<Beleg> belege) => Zusammenfassen(
        belege.SelectMany(b => b.Summen().Gruppen.Select(g => (
            Kategorie(b.Steuerfall, g.Prozent), g.Netto, g.Steuer))));

    /// <summary>
    /// Ist-Auswertung: Je Beleg wird die eingegangene
    /// Zahlung anteilig auf die Steuergruppen verteilt.
    /// </summary>
    public static IReadOnlyList<UstZeile> Ist(IEnumerable<(Beleg Beleg, decimal Bezahlt)> zahlungen) =>
        Zusammenfassen(zahlungen.Where(z => z.Beleg.SummeBrutto != 0m).SelectMany(z =>
        {
            // Share of the gross amount that was paid. For example, 595 paid on 1190 gross gives
            // 0.5, so net 1000 becomes 500 and tax 190 becomes 95. Documents with zero gross are
            // filtered out above, so this never divides by zero.
            var anteil = z.Bezahlt / z.Beleg.SummeBrutto;
            // Shares stay unrounded here, so no rounding error builds up per document.
            return z.Beleg.Summen().Gruppen.Select(g =>
                (Kategorie(z.Beleg.Steuerfall, g.Prozent), g.Netto * anteil, g.Steuer * anteil));
        }));

    /// <summary>
    /// Sums each category and rounds only the category totals. Categories with no values produce no
    /// row, and empty input gives an empty list.
    /// </summary>
    private static IReadOnlyList<UstZeile> Zusammenfassen(
        IEnumerable<(UstKategorie Kategorie, decimal Netto, decimal Steuer)> werte) =>
        werte.GroupBy(w => w.Kategorie).OrderBy(g => g.Key).Select(g =>
        {
            var (kennzahl, beschriftung) = Beschriftung(g.Key);
            return new UstZeile(g.Key, kennzahl, beschriftung,
                Belegrechnung.Runden(g.Sum(w => w.Netto)),
                Belegrechnung.Runden(g.Sum(w => w.Steuer)));
        }).ToList();
}
