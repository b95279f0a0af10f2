namespace TorteTix.Domain.Common;

/// <summary>
/// Ein Aggregat wurde unvollständig oder falsch ausgefüllt; sammelt alle Fehler
/// auf einmal, statt beim ersten Problem abzubrechen.
/// </summary>
public sealed partial class ValidierungsException : Exception
{
    public IReadOnlyList<string> Fehler { get; }

    /// <summary>
    /// Wraps a single message so callers always see a list in Fehler.
    /// </summary>
    public ValidierungsException(string fehler) : this([fehler])
    {
    }

    public ValidierungsException(IReadOnlyList<string> fehler) : base(string.Join(Environment.NewLine, fehler))
    {
        Fehler = fehler;
    }

    /// <summary>
    /// Throws only when the list is not empty, so callers can pass the result of Validieren
    /// straight in.
    /// </summary>
    public static void WennFehler(IReadOnlyList<string> fehler)
    {
        if (fehler.Count > 0)
        {
            throw new ValidierungsException(fehler);
        }
    }
}
