/*
 * Tests the backup service against a real database in a temporary folder: manual backups, backups
 * to a chosen path, cleanup of old automatic backups, restores scheduled for the next start, and
 * the backup taken before a migration. Each test gets a fresh environment from Umgebung with one
 * customer already stored, so a customer count of 1 means the data is back to that starting state.
 * Backups are listed from the backup folder, and the tests also place files there by hand using
 * the naming pattern TorteTix_yyyy-MM-dd_HH-mm-ss_Anlass.db, so the listing reads the time and the
 * occasion from the file name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using TorteTix.Application.Abstractions;
using TorteTix.Application.Stammdaten;
using TorteTix.Infrastructure;
using TorteTix.Infrastructure.Persistence;

namespace TorteTix.Tests;

public class SicherungTests : IAsyncLifetime
{
    private Umgebung _u = null!;
    /// <summary>
    /// Services and the backup folder are resolved on each access, so they always refer to the
    /// current environment.
    /// </summary>
    private IDatensicherung Sicherung => _u.Dienst<IDatensicherung>();
    private string Sicherungsordner => new AppPaths(_u.Ordner).BackupDirectory;

    public async Task InitializeAsync()
    {
        _u = await Umgebung.StartenAsync();
        await _u.KundeAnlegenAsync();
    }

    public Task DisposeAsync() => _u.DisposeAsync().AsTask();

    [Fact]
    public async Task Manuelle_Sicherung_und_Sicherung_an_einen_gewaehlten_Ort()
    {
        var manuell = await Sicherung.SichernAsync(Sicherungsanlass.Manuell);
        var ziel = Path.Combine(_u.Ordner, "Stick", "meine.db");
        Directory.CreateDirectory(Path.GetDirectoryName(ziel)!);
        // The copy to a chosen path is written but not listed; the listing covers only the backup
        // folder.
        await Sicherung.SichernAsync(Sicherungsanlass.Manuell, ziel);

        var liste = Assert.Single(Sicherung.Auflisten());
        Assert.Equal((manuell.Pfad, Sicherungsanlass.Manuell), (liste.Pfad, liste.Anlass));
        Assert.Contains(" · manuell · ", liste.Text);
        Assert.InRange(liste.Zeitpunkt, DateTime.Now.AddMinutes(-5), DateTime.Now);
        Assert.True(File.Exists(ziel));
    }

    [Fact]
    public async Task Aufraeumen_behaelt_die_neuesten_automatischen_und_alle_manuellen()
    {
        var vorlage = await Sicherung.SichernAsync(Sicherungsanlass.Beenden);
        // The copies receive older timestamps and different occasions in their names. Only the
        // name marks them as automatic or manual.
        foreach (var name in new[] { "2025-01-01_10-00-00_Beenden", "2025-02-01_10-00-00_VorUpdate", "2024-01-01_10-00-00_Manuell" })
            File.Copy(vorlage.Pfad, Path.Combine(Sicherungsordner, $"TorteTix_{name}.db"));

        // Keeping 2 retains the two newest automatic backups (now, Beenden, and 2025-02-01,
        // VorUpdate) and deletes the 2025-01-01 Beenden file. The manual one from 2024 stays
        // although it is the oldest.
        Sicherung.Aufraeumen(2);

        // The list is expected newest first.
        Assert.Equal(
            [(vorlage.Dateiname, Sicherungsanlass.Beenden), ("TorteTix_2025-02-01_10-00-00_VorUpdate.db", Sicherungsanlass.VorUpdate),
             ("TorteTix_2024-01-01_10-00-00_Manuell.db", Sicherungsanlass.Manuell)],
            Sicherung.Auflisten().Select(s => (s.Dateiname, s.Anlass)));
    }

    [Fact]
    public async Task Automatische_Sicherung_beim_Beenden_wie_im_Programm()
    {
        // The 31 files only contain text, so cleanup works from the file names alone. With the new
        // backup there are 32, and keeping 30 removes the two oldest, 01 and 02.
        for (var i = 1; i <= 31; i++)
            File.WriteAllText(Path.Combine(Sicherungsordner, $"TorteTix_2025-01-{i:00}_10-00-00_Beenden.db"), "alt");

        await Sicherung.SichernAsync(Sicherungsanlass.Beenden);
        Sicherung.Aufraeumen(30);

        var liste = Sicherung.Auflisten();
        Assert.Equal(30, liste.Count);
        Assert.InRange(liste[0].Zeitpunkt, DateTime.Now.AddMinutes(-5), DateTime.Now);
        Assert.DoesNotContain(liste, s => s.Dateiname.Contains("2025-01-01") || s.Dateiname.Contains("2025-01-02"));
    }

    [Fact]
    public async Task Vorgemerkte_Wiederherstellung_laeuft_beim_naechsten_Start()
    {
        var sicherung = await Sicherung.SichernAsync(Sicherungsanlass.Manuell);
        // A second customer is added after the backup, so a successful restore brings the count
        // back to 1.
        await _u.KundeAnlegenAsync(Testdaten.Kunde("Nach der Sicherung GmbH"));

        await Sicherung.WiederherstellungVormerkenAsync(sicherung.Pfad);
        var start = _u.Dienst<DatabaseInitializer>();
        // The restore runs only when the initializer starts. It first backs up the current state
        // with the occasion VorWiederherstellung.
        await start.InitializeAsync();

        Assert.True(start.WurdeWiederhergestellt);
        Assert.Equal(1, await _u.Dienst<KundenService>().AnzahlAsync());
        Assert.Contains(Sicherung.Auflisten(), s => s.Anlass == Sicherungsanlass.VorWiederherstellung);
    }

    [Fact]
    public async Task Unlesbare_Datei_wird_beim_Vormerken_abgelehnt()
    {
        var datei = Path.Combine(_u.Ordner, "kaputt.db");
        File.WriteAllText(datei, "keine Datenbank");

        // The file is checked when the restore is scheduled, so nothing invalid is queued for the
        // next start.
        await Assert.ThrowsAnyAsync<Exception>(() => Sicherung.WiederherstellungVormerkenAsync(datei));

        var start = _u.Dienst<DatabaseInitializer>();
        await start.InitializeAsync();
        Assert.False(start.WurdeWiederhergestellt);
        Assert.Equal(1, await _u.Dienst<KundenService>().AnzahlAsync());
    }

    [Fact]
    public async Task Datenbank_ohne_neueste_Migration_wird_vorher_gesichert_und_dann_migriert()
    {
        await using (var db = await _u.Dienst<IDbContextFactory<TorteTixDbContext>>().CreateDbContextAsync())
        {
            var migrationen = db.Database.GetMigrations().ToList();
            // The database is migrated back to the second-to-last migration, leaving exactly one
            // pending.
            await db.GetService<IMigrator>().MigrateAsync(migrationen[^2]);
            Assert.Single(await db.Database.GetPendingMigrationsAsync());
        }

        await _u.Dienst<DatabaseInitializer>().InitializeAsync();

        // The only backup listed is the one taken before the migration. The data survives the
        // migration with its one customer.
        Assert.Equal(Sicherungsanlass.VorUpdate, Assert.Single(Sicherung.Auflisten()).Anlass);
        await using var danach = await _u.Dienst<IDbContextFactory<TorteTixDbContext>>().CreateDbContextAsync();
        Assert.Empty(await danach.Database.GetPendingMigrationsAsync());
        Assert.Equal(1, await _u.Dienst<KundenService>().AnzahlAsync());
    }
}
