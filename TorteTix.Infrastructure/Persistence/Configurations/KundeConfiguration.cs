using TorteTix.Domain.Stammdaten;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TorteTix.Infrastructure.Persistence.Configurations;

internal sealed class KundeConfiguration : IEntityTypeConfiguration<Kunde>
{
    public void Configure(EntityTypeBuilder<Kunde> builder)
    {
        builder.ToTable("Kunde");

        builder.Property(x => x.Kundennummer).HasMaxLength(40).IsRequired();
        builder.HasIndex(x => x.Kundennummer).IsUnique();
        // Stored as the enum member name, so renaming a member leaves existing rows unreadable.
        builder.Property(x => x.Typ).HasConversion<string>().HasMaxLength(20);
        builder.Property(x => x.Firmenname).HasMaxLength(200);
        builder.Property(x => x.Anrede).HasMaxLength(30);
        builder.Property(x => x.Vorname).HasMaxLength(100);
        builder.Property(x => x.Nachname).HasMaxLength(100);
        builder.ComplexProperty(x => x.Rechnungsadresse, AdresseMapping.Konfigurieren);
        builder.ComplexProperty(x => x.Lieferadresse, AdresseMapping.Konfigurieren);
        builder.Property(x => x.Email).HasMaxLength(200);
        builder.Property(x => x.Telefon).HasMaxLength(50);
        builder.Property(x => x.UstIdNr).HasMaxLength(20);
        builder.Property(x => x.LeitwegId).HasMaxLength(50);
        builder.Property(x => x.Notiz).HasMaxLength(4000);

        // Deleting a group keeps its customers and clears their KundengruppeId.
        builder.HasOne(x => x.Kundengruppe).WithMany().HasForeignKey(x => x.KundengruppeId)
            .OnDelete(DeleteBehavior.SetNull);
        builder.HasMany(x => x.Ansprechpartner).WithOne().HasForeignKey(x => x.KundeId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
