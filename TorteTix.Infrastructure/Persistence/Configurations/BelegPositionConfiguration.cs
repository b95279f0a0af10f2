/*
 * Maps Beleg positions to the BelegPosition table; the link to Beleg is configured in
 * BelegConfiguration, and the triggers declared here guard positions of festgeschriebene Belege.
 */
using TorteTix.Domain.Belege;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TorteTix.Infrastructure.Persistence.Configurations;

internal sealed class BelegPositionConfiguration : IEntityTypeConfiguration<BelegPosition>
{
    public void Configure(EntityTypeBuilder<BelegPosition> builder)
    {
        builder.ToTable("BelegPosition", t =>
        {
            // WORM: die Positionen eines festgeschriebenen Belegs dürfen weder
            // eingefügt noch geändert noch gelöscht werden.
            t.HasTrigger("TR_BelegPosition_Festgeschrieben_Insert");
            t.HasTrigger("TR_BelegPosition_Festgeschrieben_Update");
            t.HasTrigger("TR_BelegPosition_Festgeschrieben_Delete");
        });
        builder.Property(x => x.Artikelnummer).HasMaxLength(40);
        // Bezeichnung allows 300 characters, more than the 200 on Artikel, so a position's text
        // can be longer than the article's.
        builder.Property(x => x.Bezeichnung).HasMaxLength(300).IsRequired();
        builder.Property(x => x.Beschreibung).HasMaxLength(4000);
        builder.Property(x => x.EinheitCode).HasMaxLength(3).IsRequired();
        builder.Property(x => x.Steuersatz).HasConversion<string>().HasMaxLength(20);
    }
}
