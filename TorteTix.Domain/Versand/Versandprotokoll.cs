/*
 * Records one sending attempt for a Beleg: recipient, subject, attachments as a single string,
 * time, success flag and an optional error text.
 */
using TorteTix.Domain.Common;

namespace TorteTix.Domain.Versand;

public class Versandprotokoll : Entity
{
    public int BelegId { get; set; }

    public string Empfaenger { get; set; } = string.Empty;

    public string Betreff { get; set; } = string.Empty;

    public string Anhaenge { get; set; } = string.Empty;

    public DateTimeOffset Zeitpunkt { get; set; }

    public bool Erfolgreich { get; set; }

    public string? Fehler { get; set; }
}
