/*
 * Maps the company profile to the Firmenprofil table: name, address via AdresseMapping, tax and
 * register data, bank and contact details, and a database default for Akzentfarbe.
 */
using TorteTix.Domain.Stammdaten;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TorteTix.Infrastructure.Persistence.Configurations;

internal sealed class FirmenprofilConfiguration : IEntityTypeConfiguration<Firmenprofil>
{
    public void Configure(EntityTypeBuilder<Firmenprofil> builder)
    {
        builder.ToTable("Firmenprofil");

        builder.Property(x => x.Firmenname).HasMaxLength(200).IsRequired();
        builder.Property(x => x.Zusatz).HasMaxLength(200);
        builder.Property(x => x.Inhaber).HasMaxLength(200);
        builder.ComplexProperty(x => x.Anschrift, AdresseMapping.Konfigurieren);
        builder.Property(x => x.Steuernummer).HasMaxLength(50);
        builder.Property(x => x.UstIdNr).HasMaxLength(20);
        builder.Property(x => x.Handelsregister).HasMaxLength(50);
        builder.Property(x => x.Registergericht).HasMaxLength(100);
        builder.Property(x => x.Bankname).HasMaxLength(100);
        builder.Property(x => x.Iban).HasMaxLength(42);
        // BIC codes have 8 or 11 characters, so 11 covers the longer form.
        builder.Property(x => x.Bic).HasMaxLength(11);
        builder.Property(x => x.Telefon).HasMaxLength(50);
        builder.Property(x => x.Email).HasMaxLength(200);
        builder.Property(x => x.Webseite).HasMaxLength(200);
        // With HasDefaultValue, EF Core leaves the column out of the insert when Akzentfarbe is
        // null, so the database fills in StandardAkzentfarbe; that value must fit in 7 characters.
        builder.Property(x => x.Akzentfarbe).HasMaxLength(7).HasDefaultValue(Firmenprofil.StandardAkzentfarbe);
    }
}
