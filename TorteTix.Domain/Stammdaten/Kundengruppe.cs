using TorteTix.Domain.Common;

namespace TorteTix.Domain.Stammdaten;

/// <summary>
/// Eine Gruppe gleich behandelter Kunden – etwa „Behörden“ oder „Einzelhandel“ –, deren
/// Standardrabatt hier einmal gepflegt wird und den die Kunden übernehmen.
/// </summary>
public class Kundengruppe : Entity
{
    public string Name { get; set; } = string.Empty;
    public decimal Rabatt { get; set; }

    /// <summary>
    /// Lazy sequence: the checks run again on each enumeration. Each check stands alone, so an
    /// empty name and a bad discount give two messages.
    /// </summary>
    public IEnumerable<string> Validieren()
    {
        if (Pruefungen.IstLeer(Name))
        {
            yield return "Jede Kundengruppe braucht einen Namen.";
        }
        if (Rabatt is < 0 or > 100)
        {
            yield return $"Kundengruppe „{Name}“: Rabatt muss zwischen 0 und 100 % liegen.";
        }
    }
}
