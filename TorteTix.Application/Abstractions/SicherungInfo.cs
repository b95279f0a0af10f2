namespace TorteTix.Application.Abstractions;

/// <summary>
///     Eine vorhandene Datensicherung, wie sie im Wiederherstellungs-Dialog
///     aufgelistet wird.
/// </summary>
public sealed record SicherungInfo(
    string Pfad,
    string Dateiname,
    DateTime Zeitpunkt,
    long Groesse,
    Sicherungsanlass? Anlass)
{
    /// <summary>Der Anlass im Klartext für die Anzeige.</summary>
    public string AnlassText => Anlass switch
    {
        Sicherungsanlass.Manuell => "manuell",
        Sicherungsanlass.Beenden => "beim Beenden",
        Sicherungsanlass.VorUpdate => "vor einem Update",
        Sicherungsanlass.VorWiederherstellung => "vor einer Wiederherstellung",
        _ => ""
    };

    /// <summary>Anzeige-Text: „23.05.2026 14:52 · manuell · 412 KB“.</summary>
    public string Text =>
        $"{Zeitpunkt:dd.MM.yyyy HH:mm} · {AnlassText} · {Groesse / 1024d:0} KB";

    /// <summary>
    /// Lists show each entry via ToString, so this returns Text. With no Anlass the middle part is
    /// empty, e.g. "23.05.2026 14:52 ·  · 412 KB"; 421,888 bytes / 1024 rounds to 412 KB.
    /// </summary>
    public override string ToString() => Text;
}
