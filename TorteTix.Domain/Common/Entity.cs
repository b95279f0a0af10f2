namespace TorteTix.Domain.Common;

/// <summary>
/// Gemeinsame Grundlage aller Fachobjekte.
/// </summary>
public abstract class Entity
{
    /// <summary>
    /// Shared key; 0 is the default value of a new object.
    /// </summary>
    public int Id { get; set; }
}
