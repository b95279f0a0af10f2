/*
 * Registers the infrastructure services on a service collection. It creates the data folders
 * first, then builds a SQLite connection string to the database file with foreign keys on. It
 * registers a singleton context factory whose contexts all carry the audit interceptor, and adds
 * mail sending, document creation and backup as singletons, with the secret protector added only
 * on Windows.
 */
using TorteTix.Application.Abstractions;
using TorteTix.Infrastructure.Ausgabe;
using TorteTix.Infrastructure.Persistence;
using TorteTix.Infrastructure.Sicherung;
using TorteTix.Infrastructure.Versand;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace TorteTix.Infrastructure;

public static class DependencyInjection
{
    public static IServiceCollection AddInfrastructure(this IServiceCollection services, AppPaths paths)
    {
        // Runs at registration time, before any service is resolved, so the database file's folder
        // exists when a context first opens it.
        paths.EnsureDirectoriesExist();

        services.AddSingleton<IAppPaths>(paths);
        services.AddSingleton(paths);

        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = paths.DatabaseFile,
            ForeignKeys = true,
        };
        var connectionString = builder.ToString();

        // TryAdd keeps any TimeProvider registered before this call instead of the system clock.
        services.TryAddSingleton(TimeProvider.System);
        services.AddSingleton<AuditInterceptor>();

        services.AddDbContextFactory<TorteTixDbContext>((sp, o) =>
            o.UseSqlite(connectionString)
             .AddInterceptors(sp.GetRequiredService<AuditInterceptor>()),
            ServiceLifetime.Singleton);

        services.AddSingleton<IAppDbContextFactory, AppDbContextFactory>();
        services.AddSingleton<IBelegDokumentErzeuger, BelegDokumentErzeuger>();

        services.AddSingleton<IMailVersand, MailKitVersand>();
        if (OperatingSystem.IsWindows())
        {
            services.AddSingleton<IGeheimnisSchutz, DpapiGeheimnisSchutz>();
        }

        services.AddSingleton<SqliteDatensicherung>();
        // Both registrations resolve the same backup instance, which the initializer also
        // receives.
        services.AddSingleton<IDatensicherung>(sp => sp.GetRequiredService<SqliteDatensicherung>());
        services.AddSingleton(sp => new DatabaseInitializer(
            sp.GetRequiredService<IDbContextFactory<TorteTixDbContext>>(),
            sp.GetRequiredService<SqliteDatensicherung>(),
            paths,
            sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<DatabaseInitializer>>()));

        return services;
    }
}
