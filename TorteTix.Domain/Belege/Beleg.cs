using TorteTix.Domain.Common;
using TorteTix.Domain.Stammdaten;
using System.Security.Cryptography;
using System.Text;

namespace TorteTix.Domain.Belege;

/// <summary>
/// Ein Angebot, eine Rechnung, eine Stornorechnung oder eine Rechnungskorrektur
/// (UStG/GoBD) – alles dieselbe Satzart, bis auf die Pflichtangaben.
///
/// Unveränderlichkeit (GoBD): Der Entwurf kann beliebig geändert werden. Nach
/// <see cref="Festschreiben"/> ist er gesperrt – jede weitere Änderung ist über
/// <see cref="PruefsummeStimmt"/> feststellbar.
/// Berichtigt wird nie am Original, sondern durch Storno, Korrektur oder neuen Beleg.
/// </summary>
public partial class Beleg : Entity
{
    /// <summary>Angebot, Rechnung oder Rechnungskorrektur.</summary>
    public Belegart Art { get; set; }

    public Belegstatus Status { get; set; }

    // ------------------------------------------------------------------
    // Nummer und Datum
    // ------------------------------------------------------------------

    /// <summary>Belegnummer – erst beim Festschreiben vergeben.</summary>
    public string? Nummer { get; set; }

    /// <summary>Rechnungsdatum. UStG: Ausstellungsdatum.</summary>
    public DateOnly Datum { get; set; }

    /// <summary>
    /// Leistungsdatum bzw. Beginn des Leistungszeitraums (UStG: pflichtiger Inhalt
    /// der Rechnung).
    /// </summary>
    public DateOnly? LeistungVon { get; set; }

    /// <summary>Ende des Leistungszeitraums – gleich <see cref="LeistungVon"/>, wenn der Zeitpunkt der Leistung genannt wird.</summary>
    public DateOnly? LeistungBis { get; set; }

    public DateOnly? Faellig { get; set; }

    /// <summary>Gültigkeit eines Angebots.</summary>
    public DateOnly? GueltigBis { get; set; }

    // ------------------------------------------------------------------
    // Empfänger – zum Zeitpunkt des Festschreibens eingefroren (GoBD)
    // ------------------------------------------------------------------

    public int KundeId { get; set; }

    /// <summary>Firma/Name – eingefrorene Kopie aus dem Kundenstamm (UStG: Name).</summary>
    public string EmpfaengerName { get; set; } = string.Empty;

    /// <summary>Zusatz zum Namen – bei Privatpersonen die Anrede.</summary>
    public string? EmpfaengerZusatz { get; set; }

    public Adresse Empfaengeradresse { get; set; } = new();

    /// <summary>USt-IdNr. des Empfängers – Pflicht bei Steuerfällen, die sie verlangen (UStG 14a).</summary>
    public string? EmpfaengerUstIdNr { get; set; }

    /// <summary>Leitweg-ID – Pflicht für XRechnung an öffentliche Auftraggeber.</summary>
    public string? EmpfaengerLeitwegId { get; set; }

    /// <summary>E-Mail des Empfängers – bei XRechnung Pflichtangabe.</summary>
    public string? EmpfaengerEmail { get; set; }

    /// <summary>Kundennummer des Empfängers, falls vergeben.</summary>
    public string? Kundennummer { get; set; }

    /// <summary>Steuerfall des Belegs. Ergibt Steuersätze und Pflichtangaben der Positionen.</summary>
    public Steuerfall Steuerfall { get; set; }

    // ------------------------------------------------------------------
    // Texte

    /// <summary>Betreffzeile.</summary>
    public string? Betreff { get; set; }

    /// <summary>Einleitung.</summary>
    public string? Kopftext { get; set; }

    public string? Fusstext { get; set; }

    // ------------------------------------------------------------------
    // Summen – mit <see cref="SummenAktualisieren"/> aus den Positionen ermittelt.
    // ------------------------------------------------------------------

    public Belegsummen Summen() =>
        Belegrechnung.Berechnen(Positionen.Select(p => p.Werte), Steuerfall);

    public decimal SummeNetto { get; set; }

    /// <summary>Ausgewiesene Steuer.</summary>
    public decimal SummeSteuer { get; set; }

    public decimal SummeBrutto { get; set; }

    // ------------------------------------------------------------------
    // Bezug auf den Vorgänger (UStG/GoBD) – Angebot ↔ Rechnung ↔ Storno
    // ------------------------------------------------------------------

    public int? VorgaengerId { get; set; }

    /// <summary>Nummer des Vorgängers – als Text eingefroren (GoBD).</summary>
    public string? VorgaengerNummer { get; set; }

    public DateOnly? VorgaengerDatum { get; set; }

    // ------------------------------------------------------------------
    // Festgeschrieben-Felder
    // ------------------------------------------------------------------

    /// <summary>Absenderangaben als JSON, beim Festschreiben eingefroren.</summary>
    public string? AbsenderDaten { get; set; }

    /// <summary>
    /// SHA-256 über alle festgeschriebenen Angaben (nicht aber Zustand, Verlaufszeiten
    /// und Anhänge). GoBD-Prüfung der Unveränderlichkeit:
    /// <see cref="PruefsummeStimmt"/>.
    /// </summary>
    public string? Pruefsumme { get; set; }

    public DateTimeOffset? FestgeschriebenAm { get; set; }

    public bool IstFestgeschrieben => Status == Belegstatus.Festgeschrieben;

    public BelegZustand Zustand { get; set; } = new();
    public bool IstStorniert => Zustand.StorniertDurchId is not null;

    public List<BelegPosition> Positionen { get; set; } = [];

    // ------------------------------------------------------------------
    // Entwurf pflegen
    // ------------------------------------------------------------------

    /// <summary>
    /// Übernimmt den eingefrorenen Empfänger (§ 14 UStG: Name der Vertragspartner)
    /// aus dem Kundenstamm. Name, Anschrift und Steuer-Kennzeichen werden als Kopie
    /// gezogen – eine spätere Adressänderung verändert diesen Beleg nicht.
    /// </summary>
    public void EmpfaengerUebernehmen(Kunde kunde)
    {
        PruefeEntwurf();

        KundeId = kunde.Id;
        Kundennummer = kunde.Kundennummer;
        EmpfaengerName = kunde.Anzeigename;
        EmpfaengerZusatz = kunde.Typ == KundenTyp.Privatperson && !string.IsNullOrWhiteSpace(kunde.Anrede)
            ? kunde.Anrede
            : null;
        Empfaengeradresse = new Adresse
        {
            Zusatz = kunde.Rechnungsadresse.Zusatz,
            Strasse = kunde.Rechnungsadresse.Strasse,
            Plz = kunde.Rechnungsadresse.Plz,
            Ort = kunde.Rechnungsadresse.Ort,
            Land = kunde.Rechnungsadresse.Land,
        };
        EmpfaengerUstIdNr = kunde.UstIdNr;
        EmpfaengerLeitwegId = kunde.LeitwegId;
        EmpfaengerEmail = kunde.Email;
    }

    /// <summary>
    /// Positionen neu durchnummerieren, Steuersätze und Positionsnettos ermitteln
    /// und die Summen übernehmen.
    /// </summary>
    public void SummenAktualisieren()
    {
        PruefeEntwurf();

        var position = 1;
        // The sort uses the old numbers, so gaps and duplicates collapse into 1, 2, 3… in the
        // previous order; positions with the same number keep their list order because OrderBy is
        // stable.
        foreach (var p in Positionen.OrderBy(p => p.Position))
        {
            p.Position = position++;
            // Steuersatz ggf. nach Steuerfall normalisieren
            p.SteuerProzent = Belegrechnung.SteuerProzent(p.Steuersatz, Steuerfall);
            // SteuerProzent and Gesamtnetto are derived values that only this method sets, and
            // both go into the checksum, so they must be refreshed before the document is frozen.
            p.Gesamtnetto = Belegrechnung.Positionsnetto(p.Menge, p.Einzelpreis, p.RabattProzent);
        }

        var summen = Summen();
        SummeNetto = summen.Netto;
        SummeSteuer = summen.Steuer;
        SummeBrutto = summen.Brutto;
    }

    // ------------------------------------------------------------------
    // Prüfungen
    // ------------------------------------------------------------------

    /// <summary>Technische Prüfung eines Entwurfs – Felder müssen stimmen, Angaben dürfen noch fehlen.</summary>
    public IReadOnlyList<string> EntwurfPruefen()
    {
        var fehler = new List<string>();

        if (IstFestgeschrieben)
            fehler.Add("Festgeschriebene Belege können nicht mehr geändert werden.");

        // A KundeId of 0 means no customer has been chosen yet.
        if (KundeId == 0)
            fehler.Add("Bitte einen Kunden auswählen.");

        foreach (var position in Positionen)
        {
            // A value is rejected if rounding to 4 places changes it, so 1.23456 fails and 1.2345
            // passes.
            if (decimal.Round(position.Menge, 4) != position.Menge)
                fehler.Add($"Position {position.Position}: Menge mit höchstens 4 Nachkommastellen.");
            if (decimal.Round(position.Einzelpreis, 4) != position.Einzelpreis)
                fehler.Add($"Position {position.Position}: Preis mit höchstens 4 Nachkommastellen.");
            if (position.RabattProzent is < 0 or > 100)
                fehler.Add($"Position {position.Position}: Rabatt muss zwischen 0 und 100 % liegen.");
        }

        return fehler;
    }

    /// <summary>
    /// Volle fachliche Prüfung vor dem Festschreiben (UStG § 14/§ 14a):
    /// Absender (Firmenprofil), eingefrorener Empfänger, Positionen, Datum/Leistung,
    /// Steuerfall ↔ Firmenprofil sowie die Angaben für eine XRechnung.
    /// </summary>
    public IReadOnlyList<string> PflichtangabenPruefen(Firmenprofil? absender)
    {
        var fehler = new List<string>(EntwurfPruefen());

        #region Absender (Firmenprofil)
        if (absender is null)
        {
            fehler.Add("Bitte zuerst das Firmenprofil ausfüllen – es enthält die Absenderangaben.");
        }
        else
        {
            fehler.AddRange(absender.Validieren().Select(f => "Firmenprofil: " + f));
        }
        #endregion

        #region Empfänger (§ 14 Abs. 4 Nr. 1 UStG)
        if (string.IsNullOrWhiteSpace(EmpfaengerName)) fehler.Add("Empfänger: Name fehlt.");
        fehler.AddRange(Empfaengeradresse.Validieren("Empfänger"));
        #endregion

        #region Positionen
        if (Positionen.Count == 0) fehler.Add("Der Beleg braucht mindestens eine Position.");
        var position = 1;
        // This counts 1, 2, 3… itself and does not use p.Position, so the messages match the
        // numbering that SummenAktualisieren will produce even if the stored numbers have gaps.
        foreach (var p in Positionen.OrderBy(p => p.Position))
        {
            if (string.IsNullOrWhiteSpace(p.Bezeichnung))
                fehler.Add($"Position {position}: Bezeichnung fehlt.");
            if (p.Menge == 0)
                fehler.Add($"Position {position}: Menge darf nicht 0 sein.");
            position++;
        }
        #endregion

        #region Datum und Leistung (§ 14 UStG)
        if (Art == Belegart.Angebot)
        {
            if (GueltigBis is { } g && g < Datum)
            {
                fehler.Add("„Gültig bis“ liegt vor dem Angebotsdatum.");
            }
        }
        else
        {
            if (LeistungVon is null)
            {
                fehler.Add("Bitte das Leistungsdatum bzw. den Leistungszeitraum angeben (§ 14 UStG).");
            }
            if (LeistungVon is { } a && LeistungBis is { } b && b < a)
            {
                fehler.Add("Das Ende des Leistungszeitraums liegt vor dem Beginn.");
            }
            if (Faellig is { } f && f < Datum)
            {
                fehler.Add("Das Fälligkeitsdatum liegt vor dem Rechnungsdatum.");
            }
            // Only a plain invoice must not have a negative total; a Rechnungskorrektur, and so a
            // cancellation, is allowed to be negative.
            if (Art == Belegart.Rechnung && Summen().Brutto < 0)
            {
                fehler.Add("Eine Rechnung darf keinen negativen Gesamtbetrag haben – dafür gibt es die Rechnungskorrektur.");
            }
            if (!string.IsNullOrWhiteSpace(EmpfaengerLeitwegId))
            {
                if (string.IsNullOrWhiteSpace(EmpfaengerEmail))
                    fehler.Add("Für eine XRechnung (Kunde mit Leitweg-ID) wird die E-Mail-Adresse des Kunden benötigt.");
                if (absender is not null)
                {
                    if (string.IsNullOrWhiteSpace(absender.Telefon) || string.IsNullOrWhiteSpace(absender.Email))
                        fehler.Add("Für eine XRechnung sind Telefon und E-Mail im Firmenprofil Pflicht.");
                }
            }
        }
        #endregion

        #region Steuerfall ↔ Absender
        if (absender is not null)
        {
            if (absender.IstKleinunternehmer && Steuerfall != Steuerfall.Kleinunternehmer)
            {
                fehler.Add(
                    "Im Firmenprofil ist die Kleinunternehmerregelung aktiviert – bitte den Steuerfall „Kleinunternehmer“ wählen."
                );
            }
            if (!absender.IstKleinunternehmer && Steuerfall == Steuerfall.Kleinunternehmer)
            {
                fehler.Add("Die Kleinunternehmerregelung ist im Firmenprofil nicht aktiviert.");
            }
            if (Steuerfall.BrauchtUstIdNrDesKunden())
            {
                if (string.IsNullOrWhiteSpace(EmpfaengerUstIdNr))
                    fehler.Add($"Für „{Steuerfall.Bezeichnung()}“ ist die USt-IdNr. des Kunden Pflicht (§ 14a UStG).");
                if (string.IsNullOrWhiteSpace(absender.UstIdNr))
                    fehler.Add($"Für „{Steuerfall.Bezeichnung()}“ ist Ihre eigene USt-IdNr. Pflicht (Firmenprofil).");
            }
        }
        // The check passes only for a country that Laender.Finden knows, that is in the EU and
        // that is not DE; an unknown or empty country code fails it.
        if (Steuerfall == Steuerfall.InnergemeinschaftlicheLieferung
            && Laender.Finden(Empfaengeradresse.Land) is not { IstEu: true, Code: not Laender.Deutschland })
        {
            fehler.Add("Eine innergemeinschaftliche Lieferung ist nur an Kunden in einem anderen EU-Land möglich.");
        }
        #endregion

        // Distinct removes duplicate messages, since EntwurfPruefen and the position loop can
        // report the same text more than once.
        return fehler.Distinct().ToList();
    }

    // ------------------------------------------------------------------
    // Festschreiben
    // ------------------------------------------------------------------

    public void Festschreiben(string nummer, Absender absender, DateTimeOffset zeitpunkt)
    {
        PruefeEntwurf();

        if (string.IsNullOrWhiteSpace(nummer)) throw new ArgumentException("Nummer fehlt.", nameof(nummer));

        Nummer = nummer;
        AbsenderDaten = absender.AlsJson();
        FestgeschriebenAm = zeitpunkt;
        Status = Belegstatus.Festgeschrieben;

        if (Art == Belegart.Angebot)
        {
            // Only an empty offer status is set to open; a status that was already set is kept.
            // Zustand is not part of the checksum, so this step may come before or after the hash.
            Zustand.Angebotsstatus ??= Angebotsstatus.Offen;
        }

        // The checksum must be computed last, after Nummer, AbsenderDaten, FestgeschriebenAm and
        // Status are set, because the first three are part of the hashed text.
        Pruefsumme = PruefsummeBerechnen();
    }

    /// <summary>
    /// SHA-256 über die kanonische Darstellung aller festgeschriebenen Angaben.
    /// Änderungen an Zustand, Verlaufszeiten und Anhängen betreffen sie nicht –
    /// genau das ist GoBD: der Verlauf ist nachvollziehbar, der Inhalt nicht.
    /// </summary>
    public string PruefsummeBerechnen()
    {
        var sb = new StringBuilder();

        #region Zusammenfassung
        void Zeile(string name, object? wert)
        {
            // Each value goes through Format so the text is independent of the current culture; a
            // newline ends every line, so a null value still yields "Name=" and stays distinct
            // from a missing line.
            sb.Append(name).Append('=').Append(Format(wert)).Append('\n');
        }

        Zeile("Art", Art);
        Zeile("Nummer", Nummer);
        Zeile("Datum", Datum);
        Zeile("LeistungVon", LeistungVon);
        Zeile("LeistungBis", LeistungBis);
        Zeile("Faellig", Faellig);
        Zeile("GueltigBis", GueltigBis);
        Zeile("KundeId", KundeId);
        Zeile("Kundennummer", Kundennummer);
        Zeile("EmpfaengerName", EmpfaengerName);
        Zeile("EmpfaengerZusatz", EmpfaengerZusatz);
        Zeile("Empfaenger.Zusatz", Empfaengeradresse.Zusatz);
        Zeile("Empfaenger.Strasse", Empfaengeradresse.Strasse);
        Zeile("Empfaenger.Plz", Empfaengeradresse.Plz);
        Zeile("Empfaenger.Ort", Empfaengeradresse.Ort);
        Zeile("Empfaenger.Land", Empfaengeradresse.Land);
        Zeile("EmpfaengerUstIdNr", EmpfaengerUstIdNr);
        Zeile("EmpfaengerLeitwegId", EmpfaengerLeitwegId);
        Zeile("EmpfaengerEmail", EmpfaengerEmail);
        Zeile("Steuerfall", Steuerfall);
        Zeile("Betreff", Betreff);
        Zeile("Kopftext", Kopftext);
        Zeile("Fusstext", Fusstext);
        Zeile("VorgaengerNummer", VorgaengerNummer);
        Zeile("VorgaengerDatum", VorgaengerDatum);
        Zeile("Absender", AbsenderDaten);
        Zeile("FestgeschriebenAm", FestgeschriebenAm);
        #endregion

        #region Positionen
        foreach (var p in Positionen.OrderBy(p => p.Position))
        {
            var po = $"P{p.Position}.";
            Zeile(po + "Artikelnummer", p.Artikelnummer);
            Zeile(po + "Bezeichnung", p.Bezeichnung);
            Zeile(po + "Beschreibung", p.Beschreibung);
            Zeile(po + "Menge", p.Menge);
            Zeile(po + "Einheit", p.EinheitCode);
            Zeile(po + "Einzelpreis", p.Einzelpreis);
            Zeile(po + "Rabatt", p.RabattProzent);
            Zeile(po + "SteuerProzent", p.SteuerProzent);
            Zeile(po + "Gesamtnetto", p.Gesamtnetto);
        }
        #endregion

        Zeile("SummeNetto", SummeNetto);
        Zeile("SummeSteuer", SummeSteuer);
        Zeile("SummeBrutto", SummeBrutto);

        // The hash covers exactly the lines written above in this order, so renaming a key,
        // reordering lines or adding a field changes every stored checksum and makes existing
        // frozen documents fail PruefsummeStimmt.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(sb.ToString())));
    }

    /// <summary>GoBD-Prüfung: Ist der festgeschriebene Inhalt noch unverändert?</summary>
    public bool PruefsummeStimmt() => IstFestgeschrieben && Pruefsumme == PruefsummeBerechnen();

    /// <summary>
    /// Kulturunabhängige, kanonische Darstellung eines Werts für die Prüfsumme.
    /// </summary>
    private static string Format(object? wert) => wert switch
    {
        null => "",
        string s => System.Text.Json.JsonSerializer.Serialize(s),
        decimal d => d.ToString("0.############", System.Globalization.CultureInfo.InvariantCulture),
        DateOnly d => d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
        DateTimeOffset d => d.UtcDateTime.ToString("O", System.Globalization.CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
        _ => wert.ToString() ?? ""
    };

    // ------------------------------------------------------------------
    // Storno / Umwandlung / Kopie
    // ------------------------------------------------------------------

    /// <summary>
    /// Storno einer Rechnung (UStG: eigenständig darzustellen, bezieht sich auf eine Rechnung).
    /// Die Stornorechnung trägt spiegelbildliche Positionen (Mengen negiert).
    /// </summary>
    public Beleg StornoErstellen(DateOnly heute)
    {
        if (Art != Belegart.Rechnung || !IstFestgeschrieben)
            throw new ValidierungsException("Nur festgeschriebene Rechnungen können storniert werden.");

        // This blocks a second cancellation of the same invoice, but only if Zustand has already
        // been updated after the first one.
        if (IstStorniert)
            throw new ValidierungsException($"Die Rechnung {Nummer} wurde bereits durch {Zustand.StorniertDurchNummer} storniert.");

        var storno = KopieAls(Belegart.Rechnungskorrektur, heute);
        // Negating every quantity makes the totals the exact negative of the original, for example
        // 3 × 10.00 becomes −3 × 10.00 = −30.00 net.
        foreach (var p in storno.Positionen) p.Menge = -p.Menge;

        storno.LeistungVon = LeistungVon;
        storno.LeistungBis = LeistungBis;
        storno.VorgaengerId = Id;
        storno.VorgaengerNummer = Nummer;
        storno.VorgaengerDatum = Datum;
        storno.Betreff = "Stornorechnung zu Rechnung " + Nummer;
        storno.Kopftext = $"Hiermit stornieren wir die Rechnung {Nummer} vom {Datum:dd.MM.yyyy} vollständig.";
        storno.Fusstext = "Bereits gezahlte Beträge werden erstattet bzw. verrechnet.";

        return storno;
    }

    /// <summary>Umwandlung eines festgeschriebenen Angebots in eine Rechnung.</summary>
    public Beleg InRechnungUmwandeln(DateOnly heute, int zahlungszielTage, string? kopftext, string? fusstext)
    {
        if (Art != Belegart.Angebot || !IstFestgeschrieben)
            throw new ValidierungsException("Nur abgeschlossene Angebote können in eine Rechnung umgewandelt werden.");

        var rechnung = KopieAls(Belegart.Rechnung, heute);
        rechnung.VorgaengerId = Id;
        rechnung.VorgaengerNummer = Nummer;
        rechnung.VorgaengerDatum = Datum;
        rechnung.LeistungVon = heute;
        rechnung.Faellig = heute.AddDays(zahlungszielTage);
        rechnung.Betreff = string.IsNullOrWhiteSpace(Betreff) ? "Rechnung zu Angebot " + Nummer : Betreff;
        rechnung.Kopftext = kopftext;
        rechnung.Fusstext = fusstext;

        return rechnung;
    }

    /// <summary>Allgemeine Kopie – ein neuer Entwurf mit denselben Positionen.</summary>
    public Beleg Kopieren(DateOnly heute)
    {
        // Aus einer Korrektur/Stornorechnung kopiert man eine Rechnung, aus einem Angebot wieder ein Angebot.
        var art = Art == Belegart.Rechnungskorrektur ? Belegart.Rechnung : Art;
        var kopie = KopieAls(art, heute);
        kopie.LeistungVon = LeistungVon;
        kopie.LeistungBis = LeistungBis;
        // This keeps the same interval from the document date: an original with Datum on the 1st
        // and Faellig on the 15th gives a copy due 14 days after heute.
        if (Faellig is { } faellig) kopie.Faellig = heute.AddDays(faellig.DayNumber - Datum.DayNumber);
        if (GueltigBis is { } bis) kopie.GueltigBis = heute.AddDays(bis.DayNumber - Datum.DayNumber);
        kopie.Betreff = Betreff;
        kopie.Kopftext = Kopftext;
        kopie.Fusstext = Fusstext;

        return kopie;
    }

    /// <summary>
    /// The copy is a new draft: Nummer, Status, checksum, sender data and predecessor fields are
    /// left at their defaults, and the address and positions are copied, so later edits do not
    /// affect this document.
    /// </summary>
    private Beleg KopieAls(Belegart art, DateOnly heute) => new()
    {
        Art = art,
        Datum = heute,
        KundeId = KundeId,
        Kundennummer = Kundennummer,
        EmpfaengerName = EmpfaengerName,
        EmpfaengerZusatz = EmpfaengerZusatz,
        Empfaengeradresse = new Adresse
        {
            Zusatz = Empfaengeradresse.Zusatz,
            Strasse = Empfaengeradresse.Strasse,
            Plz = Empfaengeradresse.Plz,
            Ort = Empfaengeradresse.Ort,
            Land = Empfaengeradresse.Land,
        },
        EmpfaengerUstIdNr = EmpfaengerUstIdNr,
        EmpfaengerLeitwegId = EmpfaengerLeitwegId,
        EmpfaengerEmail = EmpfaengerEmail,
        Steuerfall = Steuerfall,
        Positionen = [.. Positionen.OrderBy(p => p.Position).Select(p => p.Kopie())],
    };

    private void PruefeEntwurf()
    {
        // Every method that changes a draft calls this first; after freezing, changes are made
        // only through a cancellation, a correction or a new document.
        if (IstFestgeschrieben) throw new ValidierungsException(Art.Bezeichnung() + " " + Nummer + " ist festgeschrieben und kann nicht mehr geändert werden.");
    }
}
