/*
 * Maps send log entries to Versandprotokoll: recipient, subject, attachment list and error text,
 * each tied to a Beleg. Because the relationship uses Restrict, a Beleg that has log entries
 * cannot be deleted.
 */
using TorteTix.Domain.Belege;
using TorteTix.Domain.Versand;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TorteTix.Infrastructure.Persistence.Configurations;

internal sealed class VersandprotokollConfiguration : IEntityTypeConfiguration<Versandprotokoll>
{
    public void Configure(EntityTypeBuilder<Versandprotokoll> builder)
    {
        builder.ToTable("Versandprotokoll");

        builder.Property(x => x.Empfaenger).HasMaxLength(300);
        builder.Property(x => x.Betreff).HasMaxLength(300);
        builder.Property(x => x.Anhaenge).HasMaxLength(1000);
        builder.Property(x => x.Fehler).HasMaxLength(2000);

        // Speeds up listing all send entries of one Beleg.
        builder.HasIndex(x => x.BelegId);

        // Restrict (kein Cascade): das Protokoll bleibt beim Beleg erhalten.
        builder.HasOne<Beleg>()
            .WithMany()
            .HasForeignKey(x => x.BelegId)
            .OnDelete(DeleteBehavior.Restrict);
    }
}
