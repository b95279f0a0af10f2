/*
 * Maps Artikel to the Artikel table, setting column lengths and required fields and making the
 * article number unique.
 */
using TorteTix.Domain.Stammdaten;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TorteTix.Infrastructure.Persistence.Configurations;

internal sealed class ArtikelConfiguration : IEntityTypeConfiguration<Artikel>
{
    public void Configure(EntityTypeBuilder<Artikel> builder)
    {
        builder.ToTable("Artikel");

        builder.Property(x => x.Artikelnummer).HasMaxLength(40).IsRequired();
        // The database enforces this index, so saving a second article with an existing
        // Artikelnummer fails.
        builder.HasIndex(x => x.Artikelnummer).IsUnique();   // eindeutig
        builder.Property(x => x.Bezeichnung).HasMaxLength(200).IsRequired();
        builder.Property(x => x.Beschreibung).HasMaxLength(4000);
        builder.Property(x => x.EinheitCode).HasMaxLength(3).IsRequired();
        // Steuersatz is stored in its string form, at most 20 characters, rather than as a number.
        builder.Property(x => x.Steuersatz).HasConversion<string>().HasMaxLength(20);
    }
}
