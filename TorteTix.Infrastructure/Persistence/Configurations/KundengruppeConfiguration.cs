using TorteTix.Domain.Stammdaten;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TorteTix.Infrastructure.Persistence.Configurations;

internal sealed class KundengruppeConfiguration : IEntityTypeConfiguration<Kundengruppe>
{
    public void Configure(EntityTypeBuilder<Kundengruppe> builder)
    {
        builder.ToTable("Kundengruppe");

        builder.Property(x => x.Name).HasMaxLength(100).IsRequired();
        builder.HasIndex(x => x.Name).IsUnique();
    }
}
