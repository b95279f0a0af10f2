using TorteTix.Domain.Common;

namespace TorteTix.Domain.Protokoll;

/// <summary>
/// Ein Eintrag im Änderungsprotokoll: wer was wann geändert hat.
/// </summary>
public class AuditEintrag : Entity
{
    /// <summary>
    /// Offset kept so entries remain unambiguous across time zones and daylight-saving changes.
    /// </summary>
    public DateTimeOffset Zeitpunkt { get; set; }

    /// <summary>Der Benutzer, der die Änderung gemacht hat.</summary>
    public string Benutzer { get; set; } = string.Empty;

    public AuditAktion Aktion { get; set; }

    /// <summary>
    /// Die Art des geänderten Stoffs – <see cref="Stammdaten.Kunde"/>, <see cref="Stammdaten.Kundengruppe"/>
    /// oder <see cref="Stammdaten.Firmenprofil"/>.
    /// </summary>
    public string Objektart { get; set; } = string.Empty;

    public int ObjektId { get; set; }

    /// <summary>Wie das Objekt beim Protokollieren hieß, für die Anzeige nach dem Löschen.</summary>
    public string? Bezeichnung { get; set; }

    /// <summary>
    /// Die Unterschiede des Zustands davor zu dem danach, je eine Zeile.
    /// </summary>
    public string? Aenderungen { get; set; }

    /// <summary>
    /// Every value other than Angelegt and Geaendert is shown as "gelöscht".
    /// </summary>
    public string AktionText => Aktion switch
    {
        AuditAktion.Angelegt => "angelegt",
        AuditAktion.Geaendert => "geändert",
        _ => "gelöscht",
    };
}
