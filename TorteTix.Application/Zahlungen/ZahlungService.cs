/*
 * Lists, queries, records and deletes payments against finalized invoices. Each public method
 * opens its own database context from the factory and disposes it before returning, so no state is
 * shared between calls. The payment status is always derived by Zahlungsstand.Berechnen from the
 * gross total, due date, sum paid, cancellation flag and today's date. The list query loads
 * invoices and per-invoice payment sums separately and then combines, filters and sorts them in
 * memory.
 */
using TorteTix.Application.Abstractions;
using TorteTix.Application.Common;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Common;
using TorteTix.Domain.Zahlungen;
using Microsoft.EntityFrameworkCore;

namespace TorteTix.Application.Zahlungen;

/// <summary>
/// Use-Case „Zahlungen verfolgen". Zahlungen sind Fakten an der Rechnung, nicht am Vorgang
/// – deshalb geht die Erfassung stets über die festgeschriebene Rechnung.
/// </summary>
public sealed class ZahlungService
{
    private readonly IAppDbContextFactory _dbFactory;
    private readonly TimeProvider _zeit;

    public ZahlungService(IAppDbContextFactory dbFactory, TimeProvider zeit)
    {
        _dbFactory = dbFactory;
        _zeit = zeit;
    }

    /// <summary>Festgeschriebene Rechnungen mit Zahlungsstand, am dringendsten zuerst (Überfälligkeit absteigend,
    /// dann Fälligkeit). <paramref name="nurOffene"/> beschränkt die Liste auf noch offene Posten.</summary>
    public async Task<IReadOnlyList<OffenerPosten>> OffenePostenAsync(bool nurOffene = true, string? suchtext = null,
        CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateAsync(ct);
        // Today's date is read once, so every row in the list is judged against the same day.
        var heute = _zeit.Heute();

        var rechnungen = await db.Belege.AsNoTracking()
            .Where(b => b.Art == Belegart.Rechnung && b.Status == Belegstatus.Festgeschrieben)
            .Select(b => new
            {
                b.Id, b.Nummer, b.KundeId, Kunde = b.EmpfaengerName, b.Datum, b.Faellig, b.SummeBrutto,
                StorniertDurchId = b.Zustand.StorniertDurchId
            })
            .ToListAsync(ct);
        // Invoices with no payment have no key in this dictionary, so the lookup below falls back
        // to 0.
        var bezahlt = await BezahltJeBelegAsync(db, ct);

        var posten = rechnungen
            .Select(r => new OffenerPosten(r.Id, r.Nummer, r.KundeId, r.Kunde, r.Datum, r.Faellig,
                Zahlungsstand.Berechnen(r.SummeBrutto, r.Faellig, bezahlt.TryGetValue(r.Id, out var b) ? b : 0m, r.StorniertDurchId is not null, heute)))
            .Where(p => !nurOffene || p.Stand.Status is Zahlungsstatus.Offen or Zahlungsstatus.Teilbezahlt or Zahlungsstatus.Ueberfaellig)
            .Where(p => Suche.Passt(suchtext, p.Nummer, p.Kunde))
            .OrderByDescending(p => p.Stand.TageUeberfaellig)
            .ThenBy(p => p.Faellig ?? p.Datum);

        return posten.ToList();
    }

    /// <summary>Zahlungsstand einer festgeschriebenen Rechnung; <c>null</c>, wenn es keine Rechnung ist.</summary>
    public async Task<Zahlungsstand?> StandAsync(int belegId, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateAsync(ct);
        var beleg = await db.Belege.AsNoTracking().SingleOrDefaultAsync(x => x.Id == belegId, ct);
        // A missing receipt, a non-invoice and a non-finalized invoice all give null rather than
        // an error.
        if (beleg is null || beleg.Art != Belegart.Rechnung || !beleg.IstFestgeschrieben)
            return null;

        // Amounts are summed in memory, and an invoice with no payments sums to 0.
        var bezahlt = await db.Zahlungen.AsNoTracking().Where(z => z.BelegId == belegId).Select(z => z.Betrag).ToListAsync(ct);

        return Zahlungsstand.Berechnen(beleg.SummeBrutto, beleg.Faellig, bezahlt.Sum(), beleg.IstStorniert, _zeit.Heute());
    }

    /// <summary>Alle Zahlungen zu einer Rechnung, chronologisch.</summary>
    public async Task<IReadOnlyList<ZahlungEintrag>> ZahlungenAsync(int belegId, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateAsync(ct);
        var liste = await db.Zahlungen.AsNoTracking()
            .Where(z => z.BelegId == belegId)
            .Select(z => new ZahlungEintrag(z.Id, z.Datum, z.Betrag, z.Zahlungsart, z.Notiz))
            .ToListAsync(ct);
        // The sort runs in memory after loading and is stable, so payments with the same date keep
        // the order returned by the query.
        return liste.OrderBy(z => z.Datum).ToList();
    }

    /// <summary>Erfasst eine Zahlung zu einer festgeschriebenen Rechnung.</summary>
    /// <exception cref="ValidierungsException">Wenn der Beleg keine festgeschriebene Rechnung ist oder der Betrag ungültig.</exception>
    public async Task ErfassenAsync(int belegId, DateOnly datum, decimal betrag, Zahlungsart art, string? notiz,
        CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateAsync(ct);
        var beleg = await db.Belege.AsNoTracking().SingleOrDefaultAsync(b => b.Id == belegId, ct)
            ?? throw new ValidierungsException("Die Rechnung wurde nicht gefunden.");

        if (beleg.Art != Belegart.Rechnung || !beleg.IstFestgeschrieben)
            throw new ValidierungsException("Zahlungen können nur zu festgeschriebenen Rechnungen erfasst werden.");
        // Accepted dates run from one year before the invoice date up to tomorrow; for example, a
        // payment dated two days ahead is rejected.
        if (datum < beleg.Datum.AddYears(-1) || datum > _zeit.Heute().AddDays(1))
            throw new ValidierungsException("Das Zahlungsdatum ist unplausibel (in der Zukunft oder lange vor der Rechnung).");

        var zahlung = new Zahlung
        {
            BelegId = belegId,
            Datum = datum,
            Betrag = betrag,
            Zahlungsart = art,
            Notiz = string.IsNullOrWhiteSpace(notiz) ? null : notiz.Trim(),
            ErfasstAm = _zeit.GetUtcNow()
        };
        // Amount checks happen here, before Add, so an invalid payment never reaches SaveChanges.
        ValidierungsException.WennFehler(zahlung.Validieren());

        db.Zahlungen.Add(zahlung);
        await db.SaveChangesAsync(ct);
    }

    /// <summary>Entfernt eine falsch erfasste Zahlung.</summary>
    public async Task LoeschenAsync(int zahlungId, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateAsync(ct);
        // The delete runs directly in the database without loading the entity; an unknown id
        // deletes nothing and raises no error.
        await db.Zahlungen.Where(z => z.Id == zahlungId).ExecuteDeleteAsync(ct);
    }

    /// <summary>Zahlungssummen je Beleg – eine eigene Anfrage statt vieler Unteranfragen, damit die SQLite-
    /// Übersetzung einfach bleibt.</summary>
    internal static async Task<Dictionary<int, decimal>> BezahltJeBelegAsync(IAppDbContext db, CancellationToken ct)
    {
        // This loads every payment of every receipt and groups them in memory, so its cost grows
        // with the whole payment table.
        return (await db.Zahlungen.AsNoTracking().Select(z => new { z.BelegId, z.Betrag }).ToListAsync(ct))
            .GroupBy(z => z.BelegId).ToDictionary(g => g.Key, g => g.Sum(z => z.Betrag));
    }
}
