/*
 * Holds a company's sender details as a record copied from a company profile, and turns that
 * record into JSON text and back with System.Text.Json.
 */
using TorteTix.Domain.Stammdaten;
using System.Text.Json;

namespace TorteTix.Domain.Belege;

/// <summary>Snapshot der Absenderangaben aus dem Firmenprofil.</summary>
public sealed record Absender(
    string Firmenname,
    string? Zusatz,
    string? Inhaber,
    Adresse Anschrift,
    string? Steuernummer,
    string? UstIdNr,
    string? Handelsregister,
    string? Registergericht,
    string? Bankname,
    string? Iban,
    string? Bic,
    string? Telefon,
    string? Email,
    string? Webseite,
    bool IstKleinunternehmer)
{
    /// <summary>
    /// Builds a new Adresse from the profile's address fields instead of sharing the profile's
    /// Anschrift instance.
    /// </summary>
    public static Absender Aus(Firmenprofil p) => new(
        p.Firmenname, p.Zusatz, p.Inhaber,
        new Adresse { Zusatz = p.Anschrift.Zusatz, Strasse = p.Anschrift.Strasse, Plz = p.Anschrift.Plz, Ort = p.Anschrift.Ort, Land = p.Anschrift.Land },
        p.Steuernummer, p.UstIdNr, p.Handelsregister, p.Registergericht,
        p.Bankname, p.Iban, p.Bic, p.Telefon, p.Email, p.Webseite, p.IstKleinunternehmer);

    public string AlsJson() => JsonSerializer.Serialize(this);
    /// <summary>
    /// Null input returns null without calling the deserializer; the JSON literal null also yields
    /// null.
    /// </summary>
    public static Absender? AusJson(string? json) => json is null ? null : JsonSerializer.Deserialize<Absender>(json);
}
