namespace TorteTix.App.Services;

/// <summary>Seiten, die vor dem Verlassen prüfen, ob dies erlaubt ist.</summary>
public interface IVerlassenPruefen
{
    /// <summary>
    /// False means the page vetoes leaving, for example after a cancelled save prompt.
    /// </summary>
    Task<bool> VerlassenErlaubtAsync();
}
