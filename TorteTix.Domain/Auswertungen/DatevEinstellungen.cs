/*
 * Holds the DATEV client data and the revenue account for each VAT category, with SKR03 account
 * numbers as the property defaults. Vorschlag replaces them with SKR04 numbers when that chart of
 * accounts is chosen. Erloeskonto maps a category to its account. Validieren collects German error
 * messages for out-of-range client data instead of throwing.
 */
using TorteTix.Domain.Common;

namespace TorteTix.Domain.Auswertungen;

/// <summary>
/// Lokale DATEV-Vorbereitung: die Mandantendaten für den Export und die
/// Erlöskonten je Umsatzsteuerkategorie.
/// </summary>
public class DatevEinstellungen : Entity
{
    /// <summary>Beraternummer des Steuerberaters (max. 7-stellig).</summary>
    public int Beraternummer { get; set; }

    /// <summary>Mandantennummer innerhalb der Beraternummer (max. 5-stellig).</summary>
    public int Mandantennummer { get; set; }

    /// <summary>
    /// Month in which the fiscal year begins, 1 to 12 as Validieren checks; the default 1 means the
    /// fiscal year is the calendar year.
    /// </summary>
    public int WirtschaftsjahrBeginnMonat { get; set; } = 1;

    /// <summary>Länge der Sachkonten (4 bis 8).</summary>
    public int Sachkontenlaenge { get; set; } = 4;

    // SKR03
    public int Konto19 { get; set; } = 8400;
    public int Konto7 { get; set; } = 8300;
    public int Konto0 { get; set; } = 8100;
    public int KontoIgLieferung { get; set; } = 8125;
    public int KontoReverseCharge { get; set; } = 8336;
    public int KontoKleinunternehmer { get; set; } = 8195;

    /// <summary>Sammeldebitor für Kunden ohne eigenes Debitorenkonto.</summary>
    public int Sammeldebitor { get; set; } = 10000;

    public Kontenrahmen Kontenrahmen { get; set; }

    /// <summary>
    /// Only Skr04 gets the 4xxx accounts; any other value returns the SKR03 defaults with
    /// Kontenrahmen left at the enum's default, and Sammeldebitor stays 10000 in both cases.
    /// </summary>
    public static DatevEinstellungen Vorschlag(Kontenrahmen rahmen) => rahmen == Kontenrahmen.Skr04
        ? new DatevEinstellungen
        {
            Kontenrahmen = Kontenrahmen.Skr04,
            // SKR04
            Konto19 = 4400,
            Konto7 = 4300,
            Konto0 = 4100,
            KontoIgLieferung = 4125,
            KontoReverseCharge = 4336,
            KontoKleinunternehmer = 4185
        }
        : new DatevEinstellungen();

    /// <summary>
    /// The discard arm catches every category not listed, Kleinunternehmer included, so any such
    /// value is booked to KontoKleinunternehmer.
    /// </summary>
    public int Erloeskonto(UstKategorie kategorie) => kategorie switch
    {
        UstKategorie.Regelsatz19 => Konto19,
        UstKategorie.Ermaessigt7 => Konto7,
        UstKategorie.Nullsatz => Konto0,
        UstKategorie.InnergemeinschaftlicheLieferung => KontoIgLieferung,
        UstKategorie.ReverseChargeEu => KontoReverseCharge,
        _ => KontoKleinunternehmer
    };

    /// <summary>
    /// An empty list means valid. The account numbers and Sammeldebitor are not checked. For
    /// example, Beraternummer 1000 yields the first message and 1001 passes.
    /// </summary>
    public IReadOnlyList<string> Validieren()
    {
        List<string> fehlt = [];
        if (Beraternummer is < 1001 or > 9999999)
            fehlt.Add("Die DATEV-Beraternummer ist 4- bis 7-stellig (ab 1001).");
        if (Mandantennummer is < 1 or > 99999)
            fehlt.Add("Die DATEV-Mandantennummer ist 1- bis 5-stellig.");
        if (WirtschaftsjahrBeginnMonat is < 1 or > 12)
            fehlt.Add("Der Beginn des Wirtschaftsjahres muss ein Monat zwischen 1 und 12 sein.");
        if (Sachkontenlaenge is < 4 or > 8)
            fehlt.Add("Die Sachkontenlänge liegt zwischen 4 und 8.");
        return fehlt;
    }
}
