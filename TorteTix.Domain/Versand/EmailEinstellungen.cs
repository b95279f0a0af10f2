/*
 * Keeps the SMTP account used for sending and checks server, port and sender address, collecting
 * all problems in one list that is empty when the settings are valid.
 */
using TorteTix.Domain.Common;

namespace TorteTix.Domain.Versand;

/// <summary>Versandkonto. Das Passwort wird verschlüsselt abgelegt.</summary>
public class EmailEinstellungen : Entity
{
    public string SmtpServer { get; set; } = string.Empty;

    public int Port { get; set; } = 587;

    public SmtpVerschluesselung Verschluesselung { get; set; }

    public string? Benutzer { get; set; }

    /// <summary>Verschlüsselt – niemals anzeigen oder loggen.</summary>
    public string? PasswortVerschluesselt { get; set; }

    public string AbsenderName { get; set; } = string.Empty;

    public string AbsenderEmail { get; set; } = string.Empty;

    public bool KopieAnMich { get; set; } = true;

    public IReadOnlyList<string> Validieren()
    {
        var fehler = new List<string>();
        if (Pruefungen.IstLeer(SmtpServer)) fehler.Add("Bitte den Postausgangsserver (SMTP) angeben.");
        // Accepts the full TCP port range; 0 and values above 65535 are rejected.
        if (Port is < 1 or > 65535) fehler.Add("Der Port muss zwischen 1 und 65535 liegen.");
        // Both an empty and a malformed sender address produce the same single message.
        if (Pruefungen.IstLeer(AbsenderEmail) || !Pruefungen.IstGueltigeEmail(AbsenderEmail))
            fehler.Add("Bitte eine gültige Absender-E-Mail-Adresse angeben.");
        return fehler;
    }
}
