using TorteTix.Application.Abstractions;
using TorteTix.Infrastructure.Sicherung;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace TorteTix.Infrastructure.Persistence;

/// <summary>
/// Bringt das Datenbankschema beim Programmstart auf den aktuellen Stand und legt vor
/// ausstehenden Migrationen einer bestehenden Datenbank eine Sicherung an.
/// </summary>
public sealed class DatabaseInitializer
{
    private readonly IDbContextFactory<TorteTixDbContext> _dbFactory;
    private readonly SqliteDatensicherung _sicherung;
    private readonly AppPaths _pfade;
    private readonly ILogger<DatabaseInitializer> _logger;

    internal DatabaseInitializer(
        IDbContextFactory<TorteTixDbContext> dbFactory,
        SqliteDatensicherung sicherung,
        AppPaths pfade,
        ILogger<DatabaseInitializer> logger)
    {
        _dbFactory = dbFactory;
        _sicherung = sicherung;
        _pfade = pfade;
        _logger = logger;
    }

    /// <summary>
    /// <b>Wahr,</b> wenn vor den Migrationen eine vorgemerkte Wiederherstellung ausgeführt wurde —
    /// der Aufrufer weiß dann, dass jeder bereits geladene Datenstand neu zu lesen ist.
    /// </summary>
    public bool WurdeWiederhergestellt { get; private set; }

    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        // Erst wiederherstellen, dann öffnen — so steht dabei keine Verbindung offen.
        WurdeWiederhergestellt = await _sicherung.VorgemerkteWiederherstellungAusfuehrenAsync(
            cancellationToken);

        var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        try
        {
            // Ordinal set of migrations this build knows, used to find ones it cannot handle.
            var bekannt = db.Database.GetMigrations().ToHashSet(StringComparer.Ordinal);
            var unbekannt = (await db.Database.GetAppliedMigrationsAsync(cancellationToken))
                .Where(m => !bekannt.Contains(m))
                .ToList();
            // Applied migrations unknown to this build mean a newer version wrote the database;
            // running on would risk damaging it.
            if (unbekannt.Count > 0)
            {
                _logger.LogError(
                    "Datenbank stammt von einer neueren Programmversion. Unbekannte Migrationen: {Migrations}",
                    string.Join(", ", unbekannt));
                throw new DatenbankZuNeuException(unbekannt);
            }

            // Checked only after the version test, so a newer database is never backed up or
            // migrated.
            var ausstehend = (await db.Database.GetPendingMigrationsAsync(cancellationToken)).ToList();
            if (ausstehend.Count > 0)
            {
                _logger.LogInformation(
                    "Wende {Count} Datenbank-Migration(en) an: {Migrations}",
                    ausstehend.Count, string.Join(", ", ausstehend));

                // Gesichert wird nur, wenn die Datei existiert und bereits Migrationen angewendet sind.
                var dateiVorhanden = File.Exists(_pfade.DatabaseFile);
                if (dateiVorhanden)
                    dateiVorhanden = (await db.Database.GetAppliedMigrationsAsync(cancellationToken)).Any();
                if (dateiVorhanden)
                    await _sicherung.SichernAsync(Sicherungsanlass.VorUpdate,
                        ct: cancellationToken);
            }

            // Runs even without pending migrations; then nothing is applied.
            await db.Database.MigrateAsync(cancellationToken);
        }
        finally
        {
            // Disposed even when the version check throws, so the file is not kept open.
            await db.DisposeAsync();
        }
    }
}

/// <summary>
/// Die Datenbank wurde mit einer neueren Programmversion bearbeitet: Diese Version kennt ihre
/// Migrationen nicht.
/// </summary>
public sealed class DatenbankZuNeuException : Exception
{
    public DatenbankZuNeuException(IReadOnlyList<string> unbekannteMigrationen)
        : base("Die Datenbank wurde mit einer neueren Version von TorteTix bearbeitet. " +
               "Bitte installieren Sie die aktuelle Version von TorteTix.")
        => UnbekannteMigrationen = unbekannteMigrationen;

    public IReadOnlyList<string> UnbekannteMigrationen { get; }
}
