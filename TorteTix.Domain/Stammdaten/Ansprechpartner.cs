/*
 * Stores one contact person of a customer, linked by KundeId, and validates the surname and the
 * optional e-mail.
 */
using TorteTix.Domain.Common;

namespace TorteTix.Domain.Stammdaten;

/// <summary>Mehrere Ansprechpartner je Kunde. Es gibt bewusst keinen festen Hauptansprechpartner.</summary>
public class Ansprechpartner : Entity
{
    public int KundeId { get; set; }

    public string? Anrede { get; set; }

    public string Nachname { get; set; } = string.Empty;

    public string? Vorname { get; set; }

    public string? Funktion { get; set; }

    public string? Email { get; set; }

    public string? Telefon { get; set; }

    /// <summary>
    /// With Vorname null the concatenation starts with a space, which Trim removes, so only the
    /// surname remains.
    /// </summary>
    public string Name => (Vorname + " " + Nachname).Trim();

    public IEnumerable<string> Validieren(int nummer)
    {
        if (Pruefungen.IstLeer(Nachname)) yield return $"Ansprechpartner {nummer}: Nachname fehlt.";
        // An empty e-mail is allowed; only a filled one must be well-formed.
        if (!Pruefungen.IstLeer(Email) && !Pruefungen.IstGueltigeEmail(Email))
            yield return $"Ansprechpartner {nummer}: E-Mail-Adresse ist ungültig.";
    }
}
