namespace TorteTix.Domain.Belege;

/// <summary>
/// Zustandsfelder eines Belegs für die Storno-Kette.
/// </summary>
public class BelegZustand
{
    public Angebotsstatus? Angebotsstatus { get; set; }
    /// <summary>
    /// Id and number of the cancelling document; both stay null while the document is not
    /// cancelled.
    /// </summary>
    public int? StorniertDurchId { get; set; }
    public string? StorniertDurchNummer { get; set; }
}
