/*
 * Creates, lists, prunes and restores file copies of the SQLite database. SichernAsync copies the
 * live database with SQLite's backup API into a temporary file, checks it, and then moves it to a
 * name made of the prefix, a timestamp and the reason, which Auflisten reads back. A restore has
 * two steps: WiederherstellungVormerkenAsync checks a copy of the chosen file and writes its path
 * into a marker file. VorgemerkteWiederherstellungAusfuehrenAsync then backs up the current
 * database and puts that copy in its place.
 */
using System.Globalization;
using TorteTix.Application.Abstractions;
using TorteTix.Domain.Common;
using TorteTix.Infrastructure.Persistence;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace TorteTix.Infrastructure.Sicherung;

internal sealed class SqliteDatensicherung(
    AppPaths pfade,
    IDbContextFactory<TorteTixDbContext> dbFactory,
    ILogger<SqliteDatensicherung> logger) : IDatensicherung
{
    /// <summary>
    /// Naming and parsing share these constants, so changing either one makes older backups lose
    /// their parsed time and reason.
    /// </summary>
    private const string Praefix = "TorteTix_";
    private const string Zeitformat = "yyyy-MM-dd_HH-mm-ss";

    public async Task<SicherungInfo> SichernAsync(
        Sicherungsanlass anlass, string? zielpfad = null, CancellationToken ct = default)
    {
        if (!File.Exists(pfade.DatabaseFile))
            throw new ValidierungsException("Es gibt noch keine Datenbank, die gesichert werden könnte.");

        Directory.CreateDirectory(pfade.BackupDirectory);

        var jetzt = DateTime.Now;
        // Example name: TorteTix_yyyy-MM-dd_HH-mm-ss_VorWiederherstellung.db. Auflisten finds a
        // caller-given zielpfad only if it is in the backup folder and uses this prefix.
        var ziel = zielpfad ?? Path.Combine(pfade.BackupDirectory,
            $"{Praefix}{jetzt.ToString(Zeitformat, CultureInfo.InvariantCulture)}_{anlass}.db");

        // Backup-API: konsistente Kopie auch bei geöffneter Datenbank.
        var temp = ziel + ".tmp";
        // The copy is written to the .tmp file and only moved to ziel after Pruefen passes, so a
        // failed or damaged copy never replaces an existing backup.
        await Task.Run(() =>
        {
            // Pooling=False makes Dispose really close both files, so Pruefen and File.Move
            // afterwards are not blocked by a pooled handle.
            using (var quelle = new SqliteConnection($"Data Source={pfade.DatabaseFile};Mode=ReadOnly;Pooling=False"))
            using (var ziele = new SqliteConnection($"Data Source={temp};Pooling=False"))
            {
                quelle.Open();
                ziele.Open();
                quelle.BackupDatabase(ziele);

                // Ausschließlich Journal-Modus: die Sicherung ist eine einzelne Datei
                // ohne -wal/-shm-Begleiter – so liegt sie auch in Wolken-Ordnern
                // vollständig vor.
                using var cmd = ziele.CreateCommand();
                cmd.CommandText = "PRAGMA journal_mode = DELETE;";
                cmd.ExecuteNonQuery();
            }

            Pruefen(temp);
            // Two backups made in the same second share a name, so the later one overwrites the
            // earlier.
            File.Move(temp, ziel, overwrite: true);
        }, ct);

        logger.LogInformation("Datensicherung erstellt ({Anlass}): {Ziel}", anlass, ziel);
        var datei = new FileInfo(ziel);
        return new SicherungInfo(ziel, datei.Name, jetzt, datei.Length, anlass);
    }

    /// <summary>
    /// Results are sorted newest first, and Aufraeumen depends on that order.
    /// </summary>
    public IReadOnlyList<SicherungInfo> Auflisten()
    {
        if (!Directory.Exists(pfade.BackupDirectory))
            return [];

        return new DirectoryInfo(pfade.BackupDirectory)
            .GetFiles($"{Praefix}*.db")
            .Select(f =>
            {
                // Zeitpunkt aus dem Namen lesen – robuster als das Dateidatum (Kopien verändern es)
                var teile = Path.GetFileNameWithoutExtension(f.Name)[Praefix.Length..].Split('_');
                var zeitpunkt = teile.Length >= 2 &&
                                DateTime.TryParseExact($"{teile[0]}_{teile[1]}", Zeitformat,
                                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var z)
                    ? z
                    : f.LastWriteTime;

                // An unknown or missing reason becomes null, and Aufraeumen treats null like an
                // automatic backup, so such files can be deleted there.
                Sicherungsanlass? anlass = teile.Length >= 3 &&
                    Enum.TryParse<Sicherungsanlass>(teile[2], out var a) ? a : null;

                return new SicherungInfo(f.FullName, f.Name, zeitpunkt, f.Length, anlass);
            })
            .OrderByDescending(s => s.Zeitpunkt)
            .ToList();
    }

    /// <summary>
    /// Manual backups are never deleted. For example, 35 automatic and 3 manual backups with the
    /// default 30 lose the 5 oldest automatic ones.
    /// </summary>
    public void Aufraeumen(int automatischeBehalten = 30)
    {
        foreach (var alt in Auflisten()
                     .Where(s => s.Anlass != Sicherungsanlass.Manuell)
                     .Skip(automatischeBehalten))
        {
            try { File.Delete(alt.Pfad); }
            catch (IOException e)
            { logger.LogWarning(e, "Alte Sicherung konnte nicht gelöscht werden: {Pfad}", alt.Pfad); }
        }
    }

    public async Task WiederherstellungVormerkenAsync(string sicherungsdatei, CancellationToken ct = default)
    {
        if (!File.Exists(sicherungsdatei))
            throw new ValidierungsException("Die Sicherungsdatei wurde nicht gefunden.");

        // Kopieren statt die Originaldatei zur Bedingung zu machen – so bleibt
        // jede Sicherung unverändert, auch bei mehrfacher Wiederherstellung.
        var kopie = Path.Combine(pfade.DataDirectory, "wiederherstellen.db");
        // The fixed file name means a second call replaces an earlier pending copy.
        File.Copy(sicherungsdatei, kopie, overwrite: true);

        // If a check fails, the copy is deleted before the exception is rethrown, so no unchecked
        // file stays behind.
        try
        {
            Pruefen(kopie);
            await KompatibilitaetPruefenAsync(kopie, ct);
        }
        catch
        {
            File.Delete(kopie);
            throw;
        }

        await File.WriteAllTextAsync(Path.Combine(pfade.DataDirectory, VormerkDatei), kopie, ct);
        logger.LogInformation("Wiederherstellung vorgemerkt aus {Datei}", sicherungsdatei);
    }

    internal async Task<bool> VorgemerkteWiederherstellungAusfuehrenAsync(CancellationToken ct = default)
    {
        var vormerkung = Path.Combine(pfade.DataDirectory, VormerkDatei);
        if (!File.Exists(vormerkung)) return false;

        var quelle = (await File.ReadAllTextAsync(vormerkung, ct)).Trim();
        // The marker is deleted before any further step, so a restore that fails is not tried
        // again on the next call.
        File.Delete(vormerkung);

        if (!File.Exists(quelle))
        {
            logger.LogWarning("Vorgemerkte Wiederherstellung übersprungen – Datei fehlt: {Quelle}", quelle);
            return false;
        }

        // Sicherheitskopie der aktuellen Datenbank, bevor sie ersetzt wird
        if (File.Exists(pfade.DatabaseFile))
            await SichernAsync(Sicherungsanlass.VorWiederherstellung, ct: ct);

        // Clearing the pools closes pooled connections to the database. The old -wal and -shm
        // files are deleted so they are not applied to the file that replaces it.
        SqliteConnection.ClearAllPools();
        foreach (var endung in new[] { "-wal", "-shm" })
            if (File.Exists(pfade.DatabaseFile + endung))
                File.Delete(pfade.DatabaseFile + endung);

        File.Copy(quelle, pfade.DatabaseFile, overwrite: true);
        File.Delete(quelle);

        logger.LogInformation("Datenbank aus Sicherung wiederhergestellt.");
        return true;
    }

    /// <summary>
    /// Three checks in order: integrity_check must return exactly "ok", one __EFMigrationsHistory
    /// table must exist, and that table must contain at least one row.
    /// </summary>
    private static void Pruefen(string datei)
    {
        using var con = new SqliteConnection($"Data Source={datei};Mode=ReadOnly;Pooling=False");
        con.Open();
        using var cmd = con.CreateCommand();

        cmd.CommandText = "PRAGMA integrity_check;";
        var ergebnis = cmd.ExecuteScalar() as string;
        if (ergebnis != "ok")
            throw new ValidierungsException($"Die Sicherung ist beschädigt ({ergebnis}).");

        cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = '__EFMigrationsHistory';";
        if (Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture) != 1)
            throw new ValidierungsException("Die Datei ist keine TorteTix-Datensicherung.");

        cmd.CommandText = "SELECT COUNT(*) FROM __EFMigrationsHistory;";
        if (Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture) == 0)
            throw new ValidierungsException("Die Datei ist keine TorteTix-Datensicherung.");
    }

    /// <summary>
    /// Each migration listed in the file must be known to this build. A backup with fewer
    /// migrations passes, but one with an unknown migration is rejected.
    /// </summary>
    private async Task KompatibilitaetPruefenAsync(string datei, CancellationToken ct)
    {
        await using var ctx = await dbFactory.CreateDbContextAsync(ct);
        var bekannteMigrationen = ctx.Database.GetMigrations().ToHashSet();

        using var con = new SqliteConnection($"Data Source={datei};Mode=ReadOnly;Pooling=False");
        con.Open();
        using var cmd = con.CreateCommand();
        cmd.CommandText = "SELECT MigrationId FROM __EFMigrationsHistory;";
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            if (!bekannteMigrationen.Contains(reader.GetString(0)))
                throw new ValidierungsException(
                    "Die Sicherung stammt aus einer neueren TorteTix-Version. Bitte zuerst das Programm aktualisieren.");
        }
    }

    internal const string VormerkDatei = "wiederherstellen.txt";
}
