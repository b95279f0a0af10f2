using TorteTix.Domain.Stammdaten;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TorteTix.Infrastructure.Persistence.Configurations;

internal sealed class AnsprechpartnerConfiguration : IEntityTypeConfiguration<Ansprechpartner>
{
    public void Configure(EntityTypeBuilder<Ansprechpartner> builder)
    {
        builder.Property(x => x.Anrede).HasMaxLength(30);
        builder.Property(x => x.Vorname).HasMaxLength(100);
        builder.Property(x => x.Nachname).HasMaxLength(100).IsRequired();
        builder.Property(x => x.Funktion).HasMaxLength(100);
        builder.Property(x => x.Email).HasMaxLength(200);
        builder.Property(x => x.Telefon).HasMaxLength(50);
    }
}
