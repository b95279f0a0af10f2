namespace TorteTix.App.Services;

/// <summary>
/// Meldungen, Fragen und Dateidialoge. Bestätigungen unterscheiden sicher
/// und riskant; Erfolgsmeldungen gehen an die Status-/Toast-Zone.
/// </summary>
public interface IDialogService
{
    /// <summary>Bestätigung mit klaren Knopfbeschriftungen. Bei gefährlichen
    /// Aktionen ist der abbrechende Knopf vorbelegt.</summary>
    Task<bool> BestaetigenAsync(string titel, string text, string bestaetigenText, bool gefaehrlich = false);

    /// <summary>Sammelt die Eingabefehler in einem Dialog.</summary>
    Task ValidierungsfehlerAsync(IEnumerable<string> fehler);

    /// <summary>Ungespeicherte Änderungen beim Verlassen.
    /// true = speichern, false = nicht speichern, null = bleiben.</summary>
    Task<bool?> SpeichernFragenAsync(string text);

    /// <summary>Erfolgsbestätigung — gehört in die Toast-Zone.</summary>
    void Erfolg(string text);

    /// <summary>Windows-Öffnen-Dialog; null bei Abbruch.</summary>
    string? DateiOeffnen(string titel, string filter);

    /// <summary>Windows-Speichern-Dialog, überschreibt mit Nachfrage; null bei
    /// Abbruch.</summary>
    string? DateiSpeichernUnter(string vorschlag, string filter);

    /// <summary>Datei in der ihr zugeordneten Anwendung anzeigen.</summary>
    void DateiAnzeigen(string dateiname, byte[] inhalt);

    /// <summary>Die noch nicht verlassene Eingabe des fokussierten Feldes
    /// übernehmen.</summary>
    void EingabeUebernehmen();
}
