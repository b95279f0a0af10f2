namespace TorteTix.App.Services;

/// <summary>Einmalige Sprungziele, etwa auf einen offenen Posten.</summary>
public sealed class Sprungziele
{
    /// <summary>
    /// Set before navigating; the target page is expected to read it.
    /// </summary>
    public int? OffenerPosten { get; set; }
}
