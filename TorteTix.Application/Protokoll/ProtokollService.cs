/*
 * Reads audit entries and turns them into display rows, and checks committed documents and stored
 * files against their checksums. Each public method opens its own database context from the
 * factory and disposes it when it returns, so the service keeps no state besides the factory and
 * the time provider. PruefenAsync collects every mismatch as a message and returns them in an
 * Integritaetsbericht, whose IstInOrdnung and Zusammenfassung depend only on whether that list is
 * empty.
 */
using TorteTix.Application.Abstractions;
using TorteTix.Application.Common;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Protokoll;
using Microsoft.EntityFrameworkCore;

namespace TorteTix.Application.Protokoll;

/// <summary>Eine Protokollzeile für die Anzeige: vorbereitete Texte zur Anzeige in der Oberfläche.</summary>
public sealed record ProtokollZeile(
    DateTimeOffset Zeitpunkt,
    string Benutzer,
    string Aktion,
    string Objektart,
    string Bezeichnung,
    string Aenderungen)
{
    /// <summary>Zeitpunkt in Ortszeit und Benutzer, formatiert.</summary>
    public string Kopf => $"{Zeitpunkt.LocalDateTime:dd.MM.yyyy HH:mm:ss} · {Benutzer}";

    /// <summary>Eine kurze Zusammenfassung der Änderung.</summary>
    public string Titel => $"{Objektart} {Bezeichnung} {Aktion}".Replace("  ", " ");
}

/// <summary>Ergebnis der Unveränderlichkeitsprüfung.</summary>
public sealed record Integritaetsbericht(
    int GepruefteBelege,
    int GepruefteDateien,
    IReadOnlyList<string> Fehler,
    DateTimeOffset Zeitpunkt)
{
    /// <summary>True, wenn alle festgeschriebenen Belege und Original-Dateien unverändert sind.</summary>
    public bool IstInOrdnung => Fehler.Count == 0;

    /// <summary>Ein Satz für die Anzeige.</summary>
    public string Zusammenfassung => IstInOrdnung
        ? $"Alles in Ordnung: {GepruefteBelege} festgeschriebene Belege und {GepruefteDateien} Original-Dateien sind unverändert."
        : $"{Fehler.Count} Auffälligkeit(en) bei {GepruefteBelege} Belegen und {GepruefteDateien} Dateien gefunden.";
}

/// <summary>Protokoll und Unveränderlichkeitsprüfung.</summary>
public sealed class ProtokollService
{
    private readonly IAppDbContextFactory dbFactory;
    private readonly TimeProvider zeit;

    public ProtokollService(IAppDbContextFactory dbFactory, TimeProvider zeit)
    {
        this.dbFactory = dbFactory;
        this.zeit = zeit;
    }

    /// <summary>Die jüngsten Protokolleinträge, neueste zuerst, optional nach Suchtext gefiltert.</summary>
    public async Task<IReadOnlyList<ProtokollZeile>> LadenAsync(
        string? suchtext = null, int maximal = 500, CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);
        // Without search text, only the newest `maximal` entries are fetched; with search text, up
        // to 20000 of the newest are fetched, because filtering happens in memory afterwards, so
        // older entries are never searched.
        var eintraege = await db.AuditEintraege.AsNoTracking()
            .OrderByDescending(a => a.Id)
            .Take(string.IsNullOrWhiteSpace(suchtext) ? maximal : 20000)
            .ToListAsync(ct);

        // Ordering by Id descending is kept through Select and Where, so Take(maximal) returns the
        // newest matches; for example, with maximal 500 and a search text, the first 500 matches
        // among the 20000 newest entries are returned.
        return eintraege
            .Select(a => new ProtokollZeile(a.Zeitpunkt, a.Benutzer, a.AktionText, a.Objektart, a.Bezeichnung, a.Aenderungen))
            .Where(z => Suche.Passt(suchtext, z.Objektart, z.Bezeichnung, z.Aenderungen, z.Benutzer))
            .Take(maximal)
            .ToList();
    }

    /// <summary>
    /// Prüft die festgeschriebenen Belege und ihre Original-Dateien auf Veränderung.
    /// </summary>
    public async Task<Integritaetsbericht> PruefenAsync(CancellationToken ct = default)
    {
        var fehler = new List<string>();

        await using var db = await dbFactory.CreateAsync(ct);

        // Only documents in status Festgeschrieben are checked, and their Positionen are loaded in
        // the same query.
        var belege = await db.Belege.AsNoTracking().Include(b => b.Positionen)
            .Where(b => b.Status == Belegstatus.Festgeschrieben).ToListAsync(ct);
        foreach (var beleg in belege)
        {
            // If FestgeschriebenAm is null, the date in the message comes out empty.
            if (!beleg.PruefsummeStimmt())
                fehler.Add($"{beleg.Art.Bezeichnung()} {beleg.Nummer}: Inhalt passt nicht zur Prüfsumme vom {beleg.FestgeschriebenAm?.LocalDateTime:dd.MM.yyyy}.");
        }

        var dateien = 0;
        // Files are streamed one at a time instead of being loaded into a list, and they are
        // counted as they pass, so the count covers every file that was read.
        await foreach (var datei in db.BelegDateien.AsNoTracking().AsAsyncEnumerable().WithCancellation(ct))
        {
            dateien++;
            if (!datei.IstUnveraendert())
                fehler.Add($"Datei „{datei.Dateiname}“: Inhalt passt nicht zur gespeicherten Prüfsumme.");
        }

        // belege.Count includes documents that failed the check, and the report time is taken in
        // UTC from the time provider.
        return new Integritaetsbericht(belege.Count, dateien, fehler, zeit.GetUtcNow());
    }
}
