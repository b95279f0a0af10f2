/*
 * Maps Beleg with its recipient data, its positions and a separate BelegZustand table. Address
 * columns come from AdresseMapping. Write protection for festgeschriebene Belege relies on
 * database triggers that are only declared here.
 */
using TorteTix.Domain.Belege;
using TorteTix.Domain.Stammdaten;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TorteTix.Infrastructure.Persistence.Configurations;

internal sealed class BelegConfiguration : IEntityTypeConfiguration<Beleg>
{
    public void Configure(EntityTypeBuilder<Beleg> builder)
    {
        // Declaring the triggers makes EF Core avoid save statements that clash with triggers; it
        // does not create them.
        builder.ToTable("Beleg", t =>
        {
            // WORM: ein festgeschriebener Beleg darf nicht geändert
            // und nicht gelöscht werden.
            t.HasTrigger("TR_Beleg_Festgeschrieben_Update");
            t.HasTrigger("TR_Beleg_Festgeschrieben_Delete");
        });

        builder.Property(x => x.Art).HasConversion<string>().HasMaxLength(30);
        builder.Property(x => x.Status).HasConversion<string>().HasMaxLength(20);
        builder.Property(x => x.Steuerfall).HasConversion<string>().HasMaxLength(40);
        builder.Property(x => x.Nummer).HasMaxLength(40);
        // The filter limits uniqueness to rows that have a Nummer, so any number of Belege without
        // one can exist; the filter is raw SQL and names the column directly.
        builder.HasIndex(x => x.Nummer).IsUnique().HasFilter("Nummer IS NOT NULL");
        // Supports queries by Art combined with a date range, such as all Belege of one Art within
        // a period.
        builder.HasIndex(x => new { x.Art, x.Datum });

        builder.Property(x => x.EmpfaengerName).HasMaxLength(200).IsRequired();
        builder.Property(x => x.EmpfaengerZusatz).HasMaxLength(200);
        // The address columns live in the Beleg table itself, so the recipient address is stored
        // with each Beleg.
        builder.ComplexProperty(x => x.Empfaengeradresse, AdresseMapping.Konfigurieren);
        builder.Property(x => x.EmpfaengerUstIdNr).HasMaxLength(20);
        builder.Property(x => x.EmpfaengerLeitwegId).HasMaxLength(50);
        builder.Property(x => x.EmpfaengerEmail).HasMaxLength(200);

        builder.Property(x => x.Kundennummer).HasMaxLength(40);
        builder.Property(x => x.Betreff).HasMaxLength(300);
        builder.Property(x => x.Kopftext).HasMaxLength(4000);
        builder.Property(x => x.Fusstext).HasMaxLength(4000);
        builder.Property(x => x.VorgaengerNummer).HasMaxLength(40);
        builder.Property(x => x.Pruefsumme).HasMaxLength(64);

        // No navigation is declared on either side; Restrict means a Kunde still referenced by a
        // Beleg cannot be deleted.
        builder.HasOne<Kunde>().WithMany().HasForeignKey(x => x.KundeId)
            .OnDelete(DeleteBehavior.Restrict);

        // Cascade removes positions together with their Beleg; the triggers declared on both
        // tables apply to these deletes as well.
        builder.HasMany(x => x.Positionen).WithOne()
            .HasForeignKey(x => x.BelegId)
            .OnDelete(DeleteBehavior.Cascade);

        // Zustand is stored in its own table, keyed by the shadow column BelegId, so writes to
        // Zustand update BelegZustand and not the Beleg row.
        builder.OwnsOne(x => x.Zustand, z =>
        {
            z.ToTable("BelegZustand");
            z.WithOwner().HasForeignKey("BelegId");
            z.Property(x => x.Angebotsstatus).HasConversion<string>().HasMaxLength(20);
            z.Property(x => x.StorniertDurchNummer).HasMaxLength(40);
        });
        // Marks Zustand as required, so EF Core expects a BelegZustand row for every Beleg.
        builder.Navigation(x => x.Zustand).IsRequired();
    }
}
