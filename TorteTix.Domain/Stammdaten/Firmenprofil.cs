/*
 * Collects the company's own sender data and checks all of it in one pass, gathering every problem
 * into a list rather than stopping at the first. Validieren passes the address check to
 * Adresse.Validieren and the format checks to Pruefungen, and checks optional fields only when
 * they are not blank. An empty result means the profile passed every check.
 */
using System.Text.RegularExpressions;
using TorteTix.Domain.Common;

namespace TorteTix.Domain.Stammdaten;

/// <summary>
/// Die Firma des Anwenders – erscheint als Absender auf jedem Angebot und jeder Rechnung.
/// </summary>
public class Firmenprofil : Entity
{
    /// <summary>
    /// 2 * 1024 * 1024 = 2,097,152 bytes; Validieren rejects only a longer logo, so a logo of
    /// exactly 2,097,152 bytes still passes.
    /// </summary>
    public const int MaxLogoBytes = 2 * 1024 * 1024;
    public const string StandardAkzentfarbe = "#1D4ED8";

    public string Firmenname { get; set; } = string.Empty;
    public string? Zusatz { get; set; }
    public string? Inhaber { get; set; }
    public Adresse Anschrift { get; set; } = new();

    public string? Steuernummer { get; set; }
    public string? UstIdNr { get; set; }
    public string? Handelsregister { get; set; }
    public string? Registergericht { get; set; }

    public string? Bankname { get; set; }
    public string? Iban { get; set; }
    public string? Bic { get; set; }

    public string? Telefon { get; set; }
    public string? Email { get; set; }
    public string? Webseite { get; set; }

    /// <summary>Das Standardzahlungsziel in Tagen.</summary>
    public int StandardZahlungszielTage { get; set; } = 14;
    public bool IstKleinunternehmer { get; set; }

    /// <summary>
    /// Das Logo als Bytes.
    /// </summary>
    public byte[]? Logo { get; set; }

    /// <summary>
    /// Die Akzentfarbe der Rechnung, als Hex-Wert wie „#1D4ED8“.
    /// </summary>
    public string Akzentfarbe { get; set; } = StandardAkzentfarbe;

    public IReadOnlyList<string> Validieren()
    {
        var fehler = new List<string>();

        if (Pruefungen.IstLeer(Firmenname))
        {
            fehler.Add("Bitte den Firmennamen angeben.");
        }
        fehler.AddRange(Anschrift.Validieren("Anschrift"));

        // Only one of the two tax identifiers is required; either one alone satisfies this check.
        if (Pruefungen.IstLeer(Steuernummer) && Pruefungen.IstLeer(UstIdNr))
        {
            fehler.Add("Steuernummer oder USt-IdNr. ist eine Pflichtangabe auf Rechnungen (§ 14 UStG).");
        }

        // The null-forgiving operator holds because IstLeer has just returned false, so the value
        // is not null here.
        if (!Pruefungen.IstLeer(UstIdNr) && !Pruefungen.IstGueltigeUstIdNr(UstIdNr!))
        {
            fehler.Add("Die USt-IdNr. hat kein gültiges Format (z. B. DE123456789).");
        }
        if (!Pruefungen.IstLeer(Iban) && !Pruefungen.IstGueltigeIban(Iban!))
        {
            fehler.Add("Die IBAN ist ungültig (Prüfsumme stimmt nicht).");
        }
        if (!Pruefungen.IstLeer(Bic) && !Pruefungen.IstGueltigeBic(Bic!))
        {
            fehler.Add("Die BIC hat kein gültiges Format (8 oder 11 Zeichen).");
        }
        if (!Pruefungen.IstLeer(Email) && !Pruefungen.IstGueltigeEmail(Email!))
        {
            fehler.Add("Die E-Mail-Adresse ist ungültig.");
        }

        // Both bounds are inclusive: 0 and 365 pass, while -1 and 366 fail.
        if (StandardZahlungszielTage is < 0 or > 365)
        {
            fehler.Add("Das Zahlungsziel muss zwischen 0 und 365 Tagen liegen.");
        }

        // A null logo passes, because the property pattern never matches null.
        if (Logo is { Length: > MaxLogoBytes })
        {
            fehler.Add("Das Logo ist zu groß (maximal 2 MB).");
        }

        // A null colour counts as an empty string and fails. The pattern needs '#' plus exactly
        // six hex digits in either case: #1d4ed8 passes, #FFF fails.
        if (!Regex.IsMatch(Akzentfarbe ?? "", @"^#[0-9A-Fa-f]{6}$"))
        {
            fehler.Add("Die Akzentfarbe muss als Hex-Wert angegeben werden (z. B. #1D4ED8).");
        }

        return fehler;
    }
}
