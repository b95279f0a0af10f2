/*
 * Builds a MIME message from a MailNachricht with one recipient, an optional Bcc, a plain-text
 * body and attachments. It then sends the message over a new SMTP client using the given access
 * data and disconnects.
 */
using TorteTix.Application.Abstractions;
using TorteTix.Domain.Versand;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace TorteTix.Infrastructure.Versand;

/// <summary>
/// Versendet E-Mails über SMTP mit MailKit. Eine Nachricht wird in einem eigenen
/// Client verschickt, der nach der Übergabe geschlossen wird; gehalten wird keine
/// dauerhafte Verbindung, damit keine Verbindung offen bleibt.
/// </summary>
internal sealed class MailKitVersand : IMailVersand
{
    public async Task SendenAsync(MailNachricht nachricht, SmtpZugang zugang, CancellationToken ct = default)
    {
        var mail = new MimeMessage();
        mail.From.Add(new MailboxAddress(nachricht.AbsenderName, nachricht.AbsenderEmail));
        // Parse throws on a malformed address, before any connection is opened.
        mail.To.Add(MailboxAddress.Parse(nachricht.An));
        if (!string.IsNullOrWhiteSpace(nachricht.Bcc))
        {
            mail.Bcc.Add(MailboxAddress.Parse(nachricht.Bcc));
        }

        mail.Subject = nachricht.Betreff;

        var koerper = new BodyBuilder { TextBody = nachricht.Text };
        foreach (var anhang in nachricht.Anhaenge)
        {
            koerper.Attachments.Add(anhang.Dateiname, anhang.Inhalt, ContentType.Parse(anhang.MimeType));
        }

        mail.Body = koerper.ToMessageBody();

        // Timeout is in milliseconds, so each network operation may take up to 30 seconds.
        using var client = new SmtpClient { Timeout = 30_000 };
        await client.ConnectAsync(zugang.Server, zugang.Port, ZuOption(zugang.Verschluesselung), ct);

        // Logs in only when a user name is set, and a missing password is sent as an empty string.
        if (!string.IsNullOrWhiteSpace(zugang.Benutzer))
        {
            await client.AuthenticateAsync(zugang.Benutzer, zugang.Passwort ?? string.Empty, ct);
        }

        await client.SendAsync(mail, ct);
        await client.DisconnectAsync(quit: true, ct);
    }

    /// <summary>
    /// Maps the stored setting to MailKit's socket option, and any other value lets MailKit choose
    /// from the port.
    /// </summary>
    private static SecureSocketOptions ZuOption(SmtpVerschluesselung verschluesselung) => verschluesselung switch
    {
        SmtpVerschluesselung.StartTls => SecureSocketOptions.StartTls,
        SmtpVerschluesselung.SslTls => SecureSocketOptions.SslOnConnect,
        SmtpVerschluesselung.Keine => SecureSocketOptions.None,
        _ => SecureSocketOptions.Auto,
    };
}
