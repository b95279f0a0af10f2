/*
 * Maps Beleg attachments to BelegDatei with name, MIME type and SHA-256 hash. Only one attachment
 * per Art and Beleg is allowed, and each attachment is tied to a Beleg that cannot be deleted
 * while attachments exist.
 */
using TorteTix.Domain.Belege;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TorteTix.Infrastructure.Persistence.Configurations;

internal sealed class BelegDateiConfiguration : IEntityTypeConfiguration<BelegDatei>
{
    public void Configure(EntityTypeBuilder<BelegDatei> builder)
    {
        builder.ToTable("BelegDatei", t =>
        {
            // WORM: Anhänge sind beleggebunden und dürfen nicht geändert
            // oder gelöscht werden.
            t.HasTrigger("TR_BelegDatei_Update");
            t.HasTrigger("TR_BelegDatei_Delete");
        });
        builder.Property(x => x.Art).HasConversion<string>().HasMaxLength(20);
        builder.Property(x => x.Dateiname).HasMaxLength(200).IsRequired();
        builder.Property(x => x.MimeType).HasMaxLength(100).IsRequired();
        // 64 characters hold a SHA-256 hash written as hexadecimal: 32 bytes at two characters per
        // byte.
        builder.Property(x => x.Sha256).HasMaxLength(64).IsRequired();
        // Ein Anhang je Art und Beleg.
        builder.HasIndex(x => new { x.BelegId, x.Art }).IsUnique();

        // Restrict, not cascade: deleting a Beleg that still has attachments fails instead of
        // removing them.
        builder.HasOne<Beleg>()
            .WithMany()
            .HasForeignKey(x => x.BelegId)
            .OnDelete(DeleteBehavior.Restrict);
    }
}
