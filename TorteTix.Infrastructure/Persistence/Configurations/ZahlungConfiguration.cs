using TorteTix.Domain.Belege;
using TorteTix.Domain.Zahlungen;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TorteTix.Infrastructure.Persistence.Configurations;

internal sealed class ZahlungConfiguration : IEntityTypeConfiguration<Zahlung>
{
    public void Configure(EntityTypeBuilder<Zahlung> builder)
    {
        builder.ToTable("Zahlung");

        builder.Property(x => x.Zahlungsart).HasConversion<string>().HasMaxLength(20);
        builder.Property(x => x.Notiz).HasMaxLength(500);
        builder.HasIndex(x => x.Datum);

        // Restrict: a Beleg with recorded payments cannot be deleted.
        builder.HasOne<Beleg>().WithMany().HasForeignKey(x => x.BelegId)
            .OnDelete(DeleteBehavior.Restrict);
    }
}
