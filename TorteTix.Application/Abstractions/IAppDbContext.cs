using TorteTix.Domain.Auswertungen;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Nummernkreise;
using TorteTix.Domain.Protokoll;
using TorteTix.Domain.Stammdaten;
using TorteTix.Domain.Versand;
using TorteTix.Domain.Zahlungen;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace TorteTix.Application.Abstractions;

/// <summary>
///     Abstraktion über den DbContext — damit der Application-Layer
///     den konkreten Context nicht kennen muss.
/// </summary>
/// <remarks>
///     <para>
///         Der konkrete <c>TorteTixDbContext</c> in Infrastructure.Persistence
///         implementiert dieses Interface.
///     </para>
///     <para>Alle DbSets sind read/write.</para>
/// </remarks>
public interface IAppDbContext : IDisposable, IAsyncDisposable
{
    // ───────── DbSets ─────────
    DbSet<Firmenprofil> Firmenprofile { get; }
    /// <summary>
    /// Each DbSet reads and writes one entity table; queries and changes made through these sets
    /// are only stored once SaveChangesAsync runs on the same context instance.
    /// </summary>
    DbSet<Kunde> Kunden { get; }
    DbSet<Kundengruppe> Kundengruppen { get; }
    DbSet<Artikel> Artikel { get; }
    DbSet<Nummernkreis> Nummernkreise { get; }
    DbSet<Beleg> Belege { get; }
    DbSet<BelegDatei> BelegDateien { get; }
    DbSet<EmailEinstellungen> EmailEinstellungen { get; }
    DbSet<Textvorlage> Textvorlagen { get; }
    DbSet<Versandprotokoll> Versandprotokolle { get; }
    DbSet<Zahlung> Zahlungen { get; }
    DbSet<DatevEinstellungen> DatevEinstellungen { get; }
    DbSet<AuditEintrag> AuditEintraege { get; }

    // ───────── Lifetime / Konfiguration ─────────
    DatabaseFacade Database { get; }
    /// <summary>
    /// Exposes the tracked entity states, so callers can inspect or reset pending changes before
    /// saving.
    /// </summary>
    ChangeTracker ChangeTracker { get; }

    /// <summary>
    /// Returns the number of rows written.
    /// </summary>
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
