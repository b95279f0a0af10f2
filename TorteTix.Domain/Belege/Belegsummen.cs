/*
 * Per-rate tax groups with net, tax and gross totals; Leer is the empty result.
 */
namespace TorteTix.Domain.Belege;

public sealed record Steuergruppe(decimal Prozent, decimal Netto, decimal Steuer);

public sealed record Belegsummen(
    IReadOnlyList<Steuergruppe> Gruppen,
    decimal Netto,
    decimal Steuer,
    decimal Brutto)
{
    public static Belegsummen Leer { get; } =
        new([], decimal.Zero, decimal.Zero, decimal.Zero);
}
