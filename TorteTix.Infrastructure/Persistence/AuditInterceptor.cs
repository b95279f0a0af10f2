/*
 * Records every insert, update and delete of the listed entity types in the AuditEintrag table,
 * acting as an EF Core save interceptor. Before a save, Vormerken reads the change tracker and
 * parks one Vormerkung per relevant entry under the saving context. After a successful save,
 * SchreibenAsync takes that list, fills in keys generated during the save and inserts one row per
 * entry with raw parameterised SQL. A failed save discards the parked list. Capture must happen
 * before saving, because afterwards EF has reset entry states and original values and the action
 * and old values would be lost.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.CompilerServices;
using TorteTix.Domain.Auswertungen;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Nummernkreise;
using TorteTix.Domain.Protokoll;
using TorteTix.Domain.Stammdaten;
using TorteTix.Domain.Versand;
using TorteTix.Domain.Zahlungen;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace TorteTix.Infrastructure.Persistence;

/// <summary>
/// Protokolliert jede Datenänderung im Änderungsprotokoll.
/// </summary>
/// <remarks>
/// Die Änderungen werden vor dem Speichern vorgemerkt und nach erfolgreichem Speichern als
/// parametrisierter SQL-Insert in die Tabelle AuditEintrag geschrieben.
/// </remarks>
internal sealed class AuditInterceptor : SaveChangesInterceptor
{
    private readonly TimeProvider _zeit;
    /// <summary>
    /// Holds the pending entries for each context. The keys are weak, so a context that never
    /// completes its save is not kept alive by this table, and one interceptor instance can serve
    /// several contexts at once.
    /// </summary>
    private readonly ConditionalWeakTable<DbContext, List<Vormerkung>> _offen = new();

    public AuditInterceptor(TimeProvider zeit) => _zeit = zeit;

    public override InterceptionResult<int> SavingChanges(
        DbContextEventData eventData, InterceptionResult<int> result)
    {
        // This method only records the changes; returning the result unchanged lets the save go
        // ahead.
        Vormerken(eventData.Context);
        return result;
    }

    public override ValueTask<InterceptionResult<int>> SavingChangesAsync(
        DbContextEventData eventData, InterceptionResult<int> result,
        CancellationToken cancellationToken = default)
    {
        Vormerken(eventData.Context);
        return ValueTask.FromResult(result);
    }

    public override int SavedChanges(SaveChangesCompletedEventData eventData, int result)
    {
        // The synchronous save path blocks until the audit rows are written, then passes the
        // affected-row count through.
        SchreibenAsync(eventData.Context, CancellationToken.None).GetAwaiter().GetResult();
        return result;
    }

    public override async ValueTask<int> SavedChangesAsync(
        SaveChangesCompletedEventData eventData, int result,
        CancellationToken cancellationToken = default)
    {
        await SchreibenAsync(eventData.Context, cancellationToken);
        return result;
    }

    public override void SaveChangesFailed(DbContextErrorEventData eventData)
    {
        // Dropping the list here is required: a later save with nothing to record adds no new
        // list, so SavedChanges would otherwise write these stale entries.
        if (eventData.Context is { } context)
            _offen.Remove(context);
    }

    public override Task SaveChangesFailedAsync(
        DbContextErrorEventData eventData, CancellationToken cancellationToken = default)
    {
        if (eventData.Context is { } context)
            _offen.Remove(context);
        return Task.CompletedTask;
    }

    private void Vormerken(DbContext? context)
    {
        if (context is null)
            return;
        // Refreshes entry states so that property edits made directly on entities since the last
        // scan show up as Modified here.
        context.ChangeTracker.DetectChanges();

        var liste = new List<Vormerkung>();
        foreach (var eintrag in context.ChangeTracker.Entries())
        {
            var zustand = eintrag.State;
            if (zustand is not (EntityState.Added or EntityState.Modified or EntityState.Deleted))
                continue;
            var objektart = Objektart(eintrag.Entity);
            if (objektart is null)
                continue;
            // Belegdateien werden nur bei ihrer Anlage protokolliert.
            if (eintrag.Entity is BelegDatei
                && eintrag.State != EntityState.Added)
                continue;

            var aktion = zustand switch
            {
                EntityState.Added => AuditAktion.Angelegt,
                EntityState.Deleted => AuditAktion.Geloescht,
                _ => AuditAktion.Geaendert,
            };
            // An update whose modified properties all kept their old value yields null and is
            // skipped, so no empty Geaendert row is written.
            var aenderungen = aktion == AuditAktion.Geaendert ? Aenderungen(eintrag) : null;
            if (aktion == AuditAktion.Geaendert && string.IsNullOrEmpty(aenderungen))
                continue;

            // A deleted entry gets its label now, while the entity still holds its values. An
            // added entry's key is left null because it is only assigned during the save.
            liste.Add(new Vormerkung(
                Eintrag: eintrag,
                Aktion: aktion,
                Objektart: objektart,
                IdVorher: aktion == AuditAktion.Angelegt ? null : Id(eintrag),
                Bezeichnung: aktion == AuditAktion.Geloescht ? Bezeichnung(eintrag.Entity) : null,
                Aenderungen: aenderungen));
        }

        // AddOrUpdate replaces any earlier list for the same context; when there is nothing to
        // record, no entry is added.
        if (liste.Count > 0)
            _offen.AddOrUpdate(context, liste);
    }

    private async Task SchreibenAsync(DbContext? context, CancellationToken ct)
    {
        if (context is null || !_offen.TryGetValue(context, out var liste))
            return;
        // The list is removed before writing, so it is written at most once even if an insert
        // fails.
        _offen.Remove(context);

        // One timestamp and the operating-system user name are shared by every row of this save.
        var jetzt = _zeit.GetUtcNow();
        var benutzer = Environment.UserName;

        foreach (var (eintrag, aktion, objektart, idVorher, bezeichnung, aenderungen) in liste)
        {
            // Die ID einer Anlage ist erst jetzt bekannt — EF Core hat sie während des Speicherns
            // gesetzt. idVorher füllen wir deshalb nach.
            var objektId = idVorher ?? Id(eintrag) ?? 0;
            // For added and modified entries, the label is built from the values as they are after
            // saving.
            var name = bezeichnung ?? Bezeichnung(eintrag.Entity);

            // The interpolated string is sent as a parameterised command, so names and change
            // texts are bound as parameters and a null Aenderungen is stored as NULL. Raw SQL does
            // not go through SaveChanges, so it does not trigger this interceptor again.
            await context.Database.ExecuteSqlAsync($"""
                INSERT INTO AuditEintrag (Zeitpunkt, Benutzer, Aktion, Objektart, ObjektId, Bezeichnung, Aenderungen)
                VALUES ({jetzt}, {benutzer}, {aktion.ToString()}, {objektart}, {objektId}, {name}, {aenderungen})
                """, ct);
        }
    }

    /// <summary>Der Wert des Primärschlüssels nach dem Speichern (bei Anlagen ist er neu bestimmt).</summary>
    private static int? Id(EntityEntry e)
    {
        // Reads only the first key property and returns null when its value is not an int; such a
        // null ends up as ObjektId 0.
        return e.Metadata.FindPrimaryKey()?.Properties.FirstOrDefault() is { } schlüssel
            ? e.Property(schlüssel.Name).CurrentValue as int?
            : null;
    }

    /// <summary>Der Begriff des Datensatzes im Änderungsprotokoll.</summary>
    private static string? Objektart(object entity) => entity switch
    {
        Firmenprofil => "Firmenprofil",
        Kunde => "Kunde",
        Ansprechpartner => "Ansprechpartner",
        Kundengruppe => "Kundengruppe",
        Artikel => "Artikel",
        Nummernkreis => "Nummernkreis",
        Beleg => "Beleg",
        BelegZustand => "Belegstatus",
        BelegDatei => "Belegdatei",
        Zahlung => "Zahlung",
        EmailEinstellungen => "E-Mail-Einstellungen",
        Textvorlage => "Textvorlage",
        DatevEinstellungen => "DATEV-Einstellungen",
        _ => null
    };

    /// <summary>Eine kurze, sprechende Bezeichnung des Datensatzes — lesbar auch nach der Löschung des Datensatzes.</summary>
    private static string? Bezeichnung(object entity) => entity switch
    {
        Firmenprofil f => f.Firmenname,
        Kunde k => $"{k.Kundennummer} {k.Anzeigename}".Trim(),
        Ansprechpartner a => a.Name,
        Kundengruppe g => g.Name,
        Artikel a => $"{a.Artikelnummer} {a.Bezeichnung}".Trim(),
        Nummernkreis n => n.Bezeichnung,
        Beleg b => $"{b.Art.Bezeichnung()} {b.Nummer ?? "(Entwurf)"}",
        BelegDatei d => d.Dateiname,
        Zahlung z => $"{z.Betrag.ToString("C", De)} am {z.Datum:dd.MM.yyyy}",
        Textvorlage t => t.Belegart.Bezeichnung(),
        _ => null
    };

    /// <summary>Stellt die geänderten Felder als „Feld: alt → neu“ dar.</summary>
    private static string? Aenderungen(EntityEntry e)
    {
        // Yields one line per changed property, for example Name: „Alt“ → „Neu“, with the lines
        // joined by "; ".
        var zeilen = new List<string>();

        foreach (var eigenschaft in e.Properties)
        {
            // Key columns are left out, and so are properties flagged as modified that still hold
            // the same value.
            if (!eigenschaft.IsModified || eigenschaft.Metadata.IsPrimaryKey())
                continue;
            if (Equals(eigenschaft.OriginalValue, eigenschaft.CurrentValue))
                continue;
            zeilen.Add(Zeile(eigenschaft.Metadata.Name, eigenschaft.OriginalValue, eigenschaft.CurrentValue));
        }

        // Zugehörige Wertobjekte (Firmenprofil.Adresse/Kontakt/Bankverbindung) als eigene Properties.
        foreach (var zugehörig in e.ComplexProperties)
            foreach (var eigenschaft in zugehörig.Properties)
            {
                // Values of complex properties are reported under Parent.Child names.
                if (!eigenschaft.IsModified || Equals(eigenschaft.OriginalValue, eigenschaft.CurrentValue))
                    continue;
                zeilen.Add(Zeile(
                    $"{zugehörig.Metadata.Name}.{eigenschaft.Metadata.Name}",
                    eigenschaft.OriginalValue, eigenschaft.CurrentValue));
            }

        // A null result tells Vormerken that nothing really changed.
        return zeilen.Count == 0 ? null : string.Join("; ", zeilen);
    }

    /// <summary>
    /// Any property whose name contains Passwort, in any letter case, reports only that it changed
    /// and never shows its values.
    /// </summary>
    private static string Zeile(string name, object? vorher, object? nachher) =>
        name.Contains("Passwort", StringComparison.OrdinalIgnoreCase)
            ? $"{name}: geändert"
            : $"{name}: {Wert(vorher)} → {Wert(nachher)}";

    /// <summary>
    /// Examples: 12.5m gives 12,5 and 3m gives 3. A string longer than 80 characters is cut to its
    /// first 80 characters plus an ellipsis. Byte arrays show only a placeholder, and
    /// DateTimeOffset values are converted to the machine's local time first.
    /// </summary>
    private static string Wert(object? wert) => wert switch
    {
        null => "–",
        byte[] => "[Datei]",
        decimal d => d.ToString("0.####", De),
        DateOnly d => d.ToString("dd.MM.yyyy", De),
        DateTimeOffset d => d.LocalDateTime.ToString("dd.MM.yyyy HH:mm", De),
        string s => "„" + (s.Length > 80 ? s[..80] + "…" : s) + "“",
        _ => Convert.ToString(wert, De) ?? ""
    };

    /// <summary>
    /// German culture is used for all value formatting, for example the decimal comma and the
    /// currency format in Zahlung labels.
    /// </summary>
    private static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

    /// <summary>
    /// Keeps the EntityEntry itself so that SchreibenAsync can read keys assigned during the save.
    /// </summary>
    private sealed record Vormerkung(
        EntityEntry Eintrag, AuditAktion Aktion, string Objektart, int? IdVorher,
        string? Bezeichnung, string? Aenderungen);
}
