namespace TorteTix.Application.Stammdaten;

/// <summary>Ein Eintrag der Schnellsuche/Sachbearbeiterseite — bewusst schlank (keine Stammdaten-Volllieferung).</summary>
public sealed record KundeListenEintrag(int Id, string Kundennummer, string Name, string Ort, string Email)
{
    /// <summary>Nummer · Ort — der Untertitel der Schnellsuche.</summary>
    public string Untertitel => string.Join(" · ", new[] { Kundennummer, Ort }.Where(s => !string.IsNullOrWhiteSpace(s)));

    /// <summary>
    /// The display text is the name alone, for lists and combo boxes.
    /// </summary>
    public override string ToString() => Name;
}
