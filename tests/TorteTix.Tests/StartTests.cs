/*
 * Tests how the initializer treats the database file at startup. A fresh folder gets a fully
 * migrated database with five seeded number sequences, and a second start finds nothing to do. A
 * database whose migration history lists a migration the program does not know is refused with an
 * exception that names it.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using TorteTix.Infrastructure;
using TorteTix.Infrastructure.Persistence;

namespace TorteTix.Tests;

public class StartTests
{
    [Fact]
    public async Task Frischer_Ordner_wird_angelegt_und_der_zweite_Start_findet_nichts_offen()
    {
        await using var umgebung = await Umgebung.StartenAsync();
        await using (var db = await umgebung.Dienst<IDbContextFactory<TorteTixDbContext>>().CreateDbContextAsync())
        {
            Assert.Empty(await db.Database.GetPendingMigrationsAsync());
            // The model matches the last migration, so no migration is missing from the code.
            Assert.False(db.Database.HasPendingModelChanges());
            Assert.Equal(5, await db.Nummernkreise.CountAsync());
        }

        // Initializing a database that is already up to date restores nothing.
        await umgebung.Dienst<DatabaseInitializer>().InitializeAsync();
        Assert.False(umgebung.Dienst<DatabaseInitializer>().WurdeWiederhergestellt);
    }

    [Fact]
    public async Task Datenbank_einer_neueren_Version_wird_abgelehnt()
    {
        await using var umgebung = await Umgebung.StartenAsync();
        // With pooling off, closing the connection releases the file instead of keeping it open in
        // the pool.
        await using (var verbindung = new SqliteConnection($"Data Source={new AppPaths(umgebung.Ordner).DatabaseFile};Pooling=False"))
        {
            await verbindung.OpenAsync();
            var befehl = verbindung.CreateCommand();
            // A history row with an unknown migration Id makes the file look as if it came from a
            // newer program.
            befehl.CommandText = "INSERT INTO __EFMigrationsHistory (MigrationId, ProductVersion) VALUES ($id, '99.0')";
            befehl.Parameters.AddWithValue("$id", "29991231000000_Zukunft");
            await befehl.ExecuteNonQueryAsync();
        }

        var fehler = await Assert.ThrowsAsync<DatenbankZuNeuException>(() => umgebung.Dienst<DatabaseInitializer>().InitializeAsync());
        Assert.Equal(["29991231000000_Zukunft"], fehler.UnbekannteMigrationen);
    }
}
