using System.Collections.ObjectModel;
using TorteTix.Domain.Common;

namespace TorteTix.Domain.Stammdaten;

/// <summary>
/// Ein Geschäftskunde oder eine Privatperson, an die Angebote und Rechnungen gehen.
/// </summary>
/// <remarks>
/// Ein Kunde ist eine Firma mit Ansprechpartnern, eine Privatperson nur ein Name: das steuert
/// <see cref="Typ"/> und welche der Namensfelder greift.
/// </remarks>
public class Kunde : Entity
{
    /// <summary>
    /// Die Kundennummer.
    /// </summary>
    public string Kundennummer { get; set; } = string.Empty;

    /// <summary>
    /// Anzeigename treats every type other than Firma like a private person, and
    /// Validieren checks only the two named types.
    /// </summary>
    public KundenTyp Typ { get; set; }
    public string? Firmenname { get; set; }
    public string? Anrede { get; set; }
    public string? Vorname { get; set; }
    public string? Nachname { get; set; }

    public Adresse Rechnungsadresse { get; set; } = new();

    /// <summary>
    /// Nur wenn gesetzt, gilt und wird die <see cref="Lieferadresse"/> geprüft.
    /// </summary>
    public bool HatAbweichendeLieferadresse { get; set; }
    /// <summary>
    /// Always present even when unused, so validation and display never hit null; its content only
    /// counts when HatAbweichendeLieferadresse is set.
    /// </summary>
    public Adresse Lieferadresse { get; set; } = new();

    public string? Email { get; set; }
    public string? Telefon { get; set; }
    public string? UstIdNr { get; set; }
    public string? LeitwegId { get; set; }

    /// <summary>
    /// Leer, so greift das übergebene Standardzahlungsziel.
    /// </summary>
    public int? ZahlungszielTage { get; set; }

    public ICollection<Ansprechpartner> Ansprechpartner { get; set; } = new ObservableCollection<Ansprechpartner>();

    public int? KundengruppeId { get; set; }

    public Kundengruppe? Kundengruppe { get; set; }

    /// <summary>Leer, so greift der Rabatt der Kundengruppe.</summary>
    public decimal? Rabatt { get; set; }

    public string? Notiz { get; set; }

    /// <summary>
    /// Name für Listen, Vorschläge und Anreden: die Firma, sonst Vorname und Nachname.
    /// </summary>
    public string Anzeigename => Typ != KundenTyp.Firma
        ? $"{Vorname} {Nachname}".Trim()
        : (Firmenname ?? string.Empty).Trim();

    /// <summary>
    /// Eigener Rabatt, sonst der Rabatt der Kundengruppe, sonst 0 %.
    /// </summary>
    public decimal EffektiverRabatt => Rabatt ?? Kundengruppe?.Rabatt ?? 0m;

    /// <summary>
    /// Das am Kunden eingetragene Zahlungsziel, sonst das übergebene.
    /// </summary>
    public int EffektivesZahlungsziel(int standardTage) => ZahlungszielTage ?? standardTage;

    /// <summary>
    /// Returns all problems together; an empty list means the customer is valid. The delivery
    /// address is skipped unless HatAbweichendeLieferadresse is set.
    /// </summary>
    public IReadOnlyList<string> Validieren()
    {
        var fehler = new List<string>();

        if (Typ == KundenTyp.Firma && Pruefungen.IstLeer(Firmenname))
        {
            fehler.Add("Bitte den Firmennamen angeben.");
        }
        if (Typ == KundenTyp.Privatperson && Pruefungen.IstLeer(Nachname))
        {
            fehler.Add("Bitte den Nachnamen angeben.");
        }

        fehler.AddRange(Rechnungsadresse.Validieren("Rechnungsadresse"));
        if (HatAbweichendeLieferadresse)
        {
            fehler.AddRange(Lieferadresse.Validieren("Lieferadresse"));
        }

        if (!Pruefungen.IstLeer(Email) && !Pruefungen.IstGueltigeEmail(Email!))
        {
            fehler.Add("Die E-Mail-Adresse ist ungültig.");
        }
        if (!Pruefungen.IstLeer(UstIdNr) && !Pruefungen.IstGueltigeUstIdNr(UstIdNr!))
        {
            fehler.Add("Die USt-IdNr. hat kein gültiges Format (z. B. DE123456789).");
        }
        if (!Pruefungen.IstLeer(LeitwegId) && !Pruefungen.IstGueltigeLeitwegId(LeitwegId!))
        {
            fehler.Add("Die Leitweg-ID hat kein gültiges Format (z. B. 04011000-12345-34).");
        }

        // Null means "use the default" and passes; only a set value outside 0–365 is an error.
        if (ZahlungszielTage is { } tage and (< 0 or > 365))
        {
            fehler.Add("Das Zahlungsziel muss zwischen 0 und 365 Tagen liegen.");
        }
        // Null falls back to the group discount and passes; 0 and 100 are both allowed.
        if (Rabatt is { } rabatt and (< 0 or > 100))
        {
            fehler.Add("Der Rabatt muss zwischen 0 und 100 % liegen.");
        }

        // Contacts are numbered from 1 in collection order, so the messages refer to them by
        // position.
        var position = 1;
        foreach (var person in Ansprechpartner)
        {
            fehler.AddRange(person.Validieren(position++));
        }

        return fehler;
    }
}
