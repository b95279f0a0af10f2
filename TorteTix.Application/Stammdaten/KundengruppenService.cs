using TorteTix.Application.Abstractions;
using TorteTix.Domain.Common;
using TorteTix.Domain.Stammdaten;
using Microsoft.EntityFrameworkCore;

namespace TorteTix.Application.Stammdaten;

/// <summary>
/// Pflegt die Kundengruppen als zusammenhängende Gruppe (Tabellen-Pflege): gelöschte
/// Gruppen verlieren ihre Kunden-Zuordnung — der Kunde selbst ist davon nicht betroffen.
/// </summary>
public sealed class KundengruppenService(IAppDbContextFactory dbFactory)
{
    /// <summary>
    /// This is a read-only snapshot ordered by name and is not tracked for saving.
    /// </summary>
    public async Task<IReadOnlyList<Kundengruppe>> LadenAsync(CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);
        return await db.Kundengruppen.AsNoTracking().OrderBy(g => g.Name).ToListAsync(ct);
    }

    public async Task SpeichernAsync(IReadOnlyCollection<KundengruppeDaten> gruppen, CancellationToken ct = default)
    {
        var fehler = gruppen
            .Select(g => new Kundengruppe { Name = g.Name, Rabatt = g.Rabatt }.Validieren())
            .SelectMany(f => f)
            .ToList();
        // Duplicates are compared after Trim and ignoring case in the current culture, so "
        // Handel" and "handel" count as one name.
        fehler.AddRange(gruppen.Where(g => !string.IsNullOrWhiteSpace(g.Name))
            .GroupBy(g => g.Name.Trim(), StringComparer.CurrentCultureIgnoreCase)
            .Where(g => g.Count() > 1)
            .Select(g => $"Die Kundengruppe „{g.Key}“ ist doppelt vorhanden."));
        // This throws before any database access when errors were collected.
        ValidierungsException.WennFehler(fehler);

        await using var db = await dbFactory.CreateAsync(ct);
        var vorhanden = await db.Kundengruppen.ToListAsync(ct);
        await using var transaktion = await db.Database.BeginTransactionAsync(ct);

        // A group missing from the submitted list is deleted. A submitted Id of 0 never matches a
        // stored group, so new rows do not protect anything.
        foreach (var altGruppe in vorhanden.Where(v => gruppen.All(g => g.Id != v.Id)))
        {
            // The customer links are cleared in the database straight away, before SaveChanges, but
            // only commit with it. Customers keep existing and simply lose their group.
            await db.Kunden.Where(k => k.KundengruppeId == altGruppe.Id)
                .ExecuteUpdateAsync(s => s.SetProperty(k => k.KundengruppeId, (int?)null), ct);
            db.Kundengruppen.Remove(altGruppe);
        }

        foreach (var g in gruppen)
        {
            // Id 0, or an Id that is no longer stored, creates a new group instead of failing.
            var gruppe = vorhanden.FirstOrDefault(v => v.Id == g.Id && g.Id != 0);
            if (gruppe is null)
            {
                gruppe = new Kundengruppe();
                db.Kundengruppen.Add(gruppe);
            }

            gruppe.Name = g.Name.Trim();
            gruppe.Rabatt = g.Rabatt;
        }

        await db.SaveChangesAsync(ct);
        await transaktion.CommitAsync(ct);
    }
}
