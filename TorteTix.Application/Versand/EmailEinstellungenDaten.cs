using TorteTix.Domain.Stammdaten;
using TorteTix.Domain.Versand;
using Microsoft.EntityFrameworkCore;

namespace TorteTix.Application.Versand;

/// <summary>Die E-Mail-Einstellungen anzeigbar.</summary>
/// <param name="HatPasswort">Ob schon ein (verschlüsseltes) Passwort hinterlegt ist – zurück kommt es nie.</param>
public sealed record EmailEinstellungenDaten(
    string SmtpServer,
    int Port,
    SmtpVerschluesselung Verschluesselung,
    string? Benutzer,
    string AbsenderName,
    string AbsenderEmail,
    bool KopieAnMich,
    bool HatPasswort);
