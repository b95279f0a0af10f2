/*
 * Maps subject and text templates to the Textvorlage table, with a unique index allowing at most
 * one per Belegart.
 */
using TorteTix.Domain.Versand;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TorteTix.Infrastructure.Persistence.Configurations;

internal sealed class TextvorlageConfiguration : IEntityTypeConfiguration<Textvorlage>
{
    public void Configure(EntityTypeBuilder<Textvorlage> builder)
    {
        builder.ToTable("Textvorlage");

        // Je Belegart genau eine Vorlage.
        builder.Property(x => x.Belegart).HasConversion<string>().HasMaxLength(30);
        // Saving a second template for a Belegart that already has one fails on this index.
        builder.HasIndex(x => x.Belegart).IsUnique();

        builder.Property(x => x.Betreff).HasMaxLength(300);
        builder.Property(x => x.Text).HasMaxLength(8000);
    }
}
