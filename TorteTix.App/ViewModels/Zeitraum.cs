namespace TorteTix.App.ViewModels;

/// <summary>
/// Ein benannter Zeitraum.
/// </summary>
public sealed record Zeitraum(string Name, DateOnly Von, DateOnly Bis)
{
    /// <summary>
    /// ToString returns only Name, so a list or combo box shows the range by name.
    /// </summary>
    public override string ToString() => Name;
}
