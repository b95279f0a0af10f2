using TorteTix.Domain.Versand;

namespace TorteTix.Application.Abstractions;

/// <summary>Die SMTP-Zugangsdaten für den Mailversand.</summary>
public sealed record SmtpZugang(
    string Server,
    int Port,
    SmtpVerschluesselung Verschluesselung,
    string? Benutzer,
    string? Passwort);
