/*
 * Adapts the EF Core context factory to IAppDbContextFactory; each call creates a new
 * TorteTixDbContext, which the caller owns and must dispose.
 */
using TorteTix.Application.Abstractions;
using Microsoft.EntityFrameworkCore;

namespace TorteTix.Infrastructure.Persistence;

internal sealed class AppDbContextFactory : IAppDbContextFactory
{
    private readonly IDbContextFactory<TorteTixDbContext> factory;

    public AppDbContextFactory(IDbContextFactory<TorteTixDbContext> factory) => this.factory = factory;

    public async Task<IAppDbContext> CreateAsync(CancellationToken cancellationToken = default)
        => await factory.CreateDbContextAsync(cancellationToken);
}
