namespace TorteTix.Application.Abstractions;

/// <summary>Ein Anhang einer Mail.</summary>
public sealed record MailAnhang(string Dateiname, string MimeType, byte[] Inhalt);

/// <summary>Die vollständig aufgelösten Daten einer Mail (Platzhalter bereits ersetzt).</summary>
public sealed record MailNachricht(
    string AbsenderName,
    string AbsenderEmail,
    string An,
    string? Bcc,
    string Betreff,
    string Text,
    IReadOnlyList<MailAnhang> Anhaenge);
