namespace TorteTix.Domain.Versand;

/// <summary>
/// Welches TLS-Verfahren für den Mailserver verwendet wird.
/// </summary>
public enum SmtpVerschluesselung { Automatisch, SslTls, StartTls, Keine }
