using TorteTix.Domain.Belege;
using TorteTix.Domain.Common;

namespace TorteTix.Domain.Versand;

/// <summary>
/// Holds the default subject and text per document type.
/// </summary>
public class Textvorlage : Entity
{
    public Belegart Belegart { get; set; }

    public string Betreff { get; set; } = string.Empty;

    /// <summary>Darf Platzhalter wie {Nummer}, {Kunde}, {Betrag}, {Faellig} enthalten (siehe <see cref="Platzhalter"/>).</summary>
    public string Text { get; set; } = string.Empty;
}
