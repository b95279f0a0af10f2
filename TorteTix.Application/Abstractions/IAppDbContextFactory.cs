namespace TorteTix.Application.Abstractions;

/// <summary>Factory für <see cref="IAppDbContext" />.</summary>
/// <remarks>
///     Die konkrete Implementierung in Infrastructure.Persistence erzeugt den DbContext
///     und liefert ihn als <see cref="IAppDbContext" /> zurück.
/// </remarks>
public interface IAppDbContextFactory
{
    /// <summary>
    /// The caller owns the returned context and must dispose it, since IAppDbContext is disposable.
    /// </summary>
    Task<IAppDbContext> CreateAsync(CancellationToken cancellationToken = default);
}
