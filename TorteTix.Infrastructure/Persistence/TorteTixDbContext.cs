/*
 * The Entity Framework Core context for the application, exposed as IAppDbContext, with one DbSet
 * per stored domain type. The model comes from the entity configuration classes in this assembly,
 * and a global convention maps every decimal property to a text column. It is built from the
 * options passed in, so the caller decides which database it uses.
 */
using TorteTix.Application.Abstractions;
using TorteTix.Domain.Auswertungen;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Nummernkreise;
using TorteTix.Domain.Protokoll;
using TorteTix.Domain.Stammdaten;
using TorteTix.Domain.Versand;
using TorteTix.Domain.Zahlungen;
using Microsoft.EntityFrameworkCore;

namespace TorteTix.Infrastructure.Persistence;

public class TorteTixDbContext(DbContextOptions<TorteTixDbContext> options)
    : DbContext(options), IAppDbContext
{
    /// <summary>
    /// Each property calls Set&lt;T&gt;() when it is read instead of holding a field, so all of
    /// them go through the context's own set cache.
    /// </summary>
    public DbSet<Firmenprofil> Firmenprofile => Set<Firmenprofil>();
    public DbSet<Kunde> Kunden => Set<Kunde>();
    public DbSet<Kundengruppe> Kundengruppen => Set<Kundengruppe>();
    public DbSet<Artikel> Artikel => Set<Artikel>();
    public DbSet<Nummernkreis> Nummernkreise => Set<Nummernkreis>();
    public DbSet<Beleg> Belege => Set<Beleg>();
    public DbSet<BelegDatei> BelegDateien => Set<BelegDatei>();
    public DbSet<EmailEinstellungen> EmailEinstellungen => Set<EmailEinstellungen>();
    public DbSet<Textvorlage> Textvorlagen => Set<Textvorlage>();
    public DbSet<Versandprotokoll> Versandprotokolle => Set<Versandprotokoll>();
    public DbSet<Zahlung> Zahlungen => Set<Zahlung>();
    public DbSet<DatevEinstellungen> DatevEinstellungen => Set<DatevEinstellungen>();
    public DbSet<AuditEintrag> AuditEintraege => Set<AuditEintrag>();

    /// <summary>
    /// Only configuration classes in this assembly are applied, so an entity without one here is
    /// mapped by EF conventions alone.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder) =>
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(TorteTixDbContext).Assembly);

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder) =>
        // Geldbeträge sind überwiegend decimal. Konventionell nach TEXT wandeln:
        // präzise und direkt in der DB-Sicht auswertbar. Im Code rechnet
        // EF mit decimal – die Konvention greift nur bei DB-Abbildung.
        configurationBuilder.Properties<decimal>().HaveConversion<string>();
}
