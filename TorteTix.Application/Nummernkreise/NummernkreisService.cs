using TorteTix.Application.Abstractions;
using TorteTix.Application.Common;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Common;
using TorteTix.Domain.Nummernkreise;
using Microsoft.EntityFrameworkCore;

namespace TorteTix.Application.Nummernkreise;

/// <summary>Eine einzelne Nummernkreis-Einstellung zum Anzeigen und Bearbeiten in der Oberfläche.</summary>
public sealed record NummernkreisEinstellung(
    NummernkreisTyp Typ,
    string Muster,
    int NaechsteNummer,
    bool JaehrlichZuruecksetzen);

/// <summary>Verwaltung der Nummernkreise.</summary>
public sealed class NummernkreisService
{
    private readonly IAppDbContextFactory dbFactory;
    private readonly TimeProvider zeit;

    public NummernkreisService(IAppDbContextFactory dbFactory, TimeProvider zeit)
    {
        this.dbFactory = dbFactory;
        this.zeit = zeit;
    }

    /// <summary>Alle Nummernkreise, für die Einstellungsseite sortiert nach Typ.</summary>
    public async Task<IReadOnlyList<Nummernkreis>> LadenAsync(CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);
        return await db.Nummernkreise.AsNoTracking().OrderBy(n => n.Typ).ToListAsync(ct);
    }

    /// <summary>
    /// Änderungen speichern. Fehler in den Einstellungen werden gesammelt gemeldet,
    /// und die erste Nummer muss noch frei sein.
    /// </summary>
    public async Task SpeichernAsync(IEnumerable<NummernkreisEinstellung> einstellungen, CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);
        // Loaded with tracking so the assignments below are written by SaveChangesAsync.
        var vorhandene = await db.Nummernkreise.ToDictionaryAsync(n => n.Typ, ct);

        var fehler = new List<string>();
        foreach (var e in einstellungen)
        {
            // Settings for a type without a stored range are skipped silently rather than created.
            if (!vorhandene.TryGetValue(e.Typ, out var kreis)) continue;
            kreis.Muster = e.Muster.Trim();
            kreis.NaechsteNummer = e.NaechsteNummer;
            kreis.JaehrlichZuruecksetzen = e.JaehrlichZuruecksetzen;
            fehler.AddRange(kreis.Validieren());

            if (kreis.Typ is NummernkreisTyp.Angebot or NummernkreisTyp.Rechnungskorrektur or NummernkreisTyp.Rechnung)
            {
                // The preview uses today's date, so a yearly-reset pattern is checked against the
                // number it would produce now.
                var naechste = kreis.Vorschau(zeit.Heute());
                // Only quotes, invoices and invoice corrections are numbered documents, so only
                // these types are checked against existing numbers.
                if (await db.Belege.AnyAsync(b => b.Nummer == naechste, ct))
                    fehler.Add($"{kreis.Bezeichnung}: Die Nummer {naechste} ist bereits vergeben – bitte eine höhere nächste Nummer wählen.");
            }
        }

        // All errors from every range are collected first and reported together; nothing is saved
        // if any exist.
        ValidierungsException.WennFehler(fehler);
        await db.SaveChangesAsync(ct);
    }

    /// <summary>Vorschau für die Einstellungsseite: so wird die nächste Nummer aussehen.</summary>
    public string Vorschau(string muster, int naechsteNummer) =>
        Nummernkreis.Formatieren(muster, naechsteNummer, zeit.Heute());

    /// <summary>Für interne Nutzung: die nächste Nummer ziehen.</summary>
    internal static async Task<string> ZiehenAsync(IAppDbContext db, NummernkreisTyp typ, DateOnly datum, CancellationToken ct)
    {
        // SingleAsync throws if the type has no range or more than one, so each type must have
        // exactly one.
        var kreis = await db.Nummernkreise.SingleAsync(n => n.Typ == typ, ct);
        // The caller's context must save afterwards, otherwise the drawn number is not persisted
        // and may be issued again.
        return kreis.Ziehen(datum);
    }
}
