using TorteTix.Domain.Nummernkreise;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TorteTix.Infrastructure.Persistence.Configurations;

internal sealed class NummernkreisConfiguration : IEntityTypeConfiguration<Nummernkreis>
{
    public void Configure(EntityTypeBuilder<Nummernkreis> builder)
    {
        builder.ToTable("Nummernkreis");

        builder.Property(x => x.Muster).HasMaxLength(40).IsRequired();
        // One range per type; Typ stays stored as its number.
        builder.HasIndex(x => x.Typ).IsUnique();

        builder.HasData(
            new Nummernkreis { Id = 1, Typ = NummernkreisTyp.Kunde, Muster = "{#####}", NaechsteNummer = 10001 },
            new Nummernkreis { Id = 2, Typ = NummernkreisTyp.Artikel, Muster = "A{####}", NaechsteNummer = 1 },
            new Nummernkreis { Id = 3, Typ = NummernkreisTyp.Angebot, Muster = "AN-{JJJJ}-{####}", NaechsteNummer = 1, JaehrlichZuruecksetzen = true },
            new Nummernkreis { Id = 4, Typ = NummernkreisTyp.Rechnung, Muster = "RE-{JJJJ}-{####}", NaechsteNummer = 1, JaehrlichZuruecksetzen = true },
            new Nummernkreis { Id = 5, Typ = NummernkreisTyp.Rechnungskorrektur, Muster = "RK-{JJJJ}-{####}", NaechsteNummer = 1, JaehrlichZuruecksetzen = true });
    }
}
