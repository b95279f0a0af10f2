using TorteTix.Domain.Stammdaten;

namespace TorteTix.Domain.Belege;

/// <summary>Kernwerte einer Beleg-Position – was die Summenrechnung braucht, nichts weiter.</summary>
public sealed record Positionswerte(decimal Menge, decimal Einzelpreis, decimal RabattProzent, Steuersatz Steuersatz);
