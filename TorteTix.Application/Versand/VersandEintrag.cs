namespace TorteTix.Application.Versand;

/// <summary>
/// Ein Eintrag im Versand-Protokoll – was wann wohin ging.
/// </summary>
/// <param name="Erfolgreich">Ob der Versand gelungen war.</param>
/// <param name="Fehler">Der Fehlertext, falls nicht.</param>
public sealed record VersandEintrag(
    DateTimeOffset Zeitpunkt,
    string Empfaenger,
    bool Erfolgreich,
    string? Fehler)
{
    /// <summary>Die eine Zeile, die im Versand-Protokoll steht.</summary>
    public string Text => Erfolgreich
        ? $"{Zeitpunkt.LocalDateTime:dd.MM.yyyy HH:mm} an {Empfaenger}"
        : $"{Zeitpunkt.LocalDateTime:dd.MM.yyyy HH:mm} an {Empfaenger} – fehlgeschlagen: {Fehler}";
}
