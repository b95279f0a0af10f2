/*
 * Maps audit entries to the AuditEintrag table, declares its update and delete triggers to EF
 * Core, and adds indexes for lookups by time and by object.
 */
using TorteTix.Domain.Protokoll;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TorteTix.Infrastructure.Persistence.Configurations;

internal sealed class AuditEintragConfiguration : IEntityTypeConfiguration<AuditEintrag>
{
    public void Configure(EntityTypeBuilder<AuditEintrag> builder)
    {
        // HasTrigger only tells EF Core that the triggers exist, so it avoids save statements that
        // clash with them; the triggers themselves must be created in the database separately.
        builder.ToTable("AuditEintrag", t =>
        {
            // WORM: der Verlauf ist unveränderlich.
            t.HasTrigger("TR_AuditEintrag_Update");
            t.HasTrigger("TR_AuditEintrag_Delete");
        });

        builder.Property(x => x.Benutzer).HasMaxLength(100);
        builder.Property(x => x.Aktion).HasConversion<string>().HasMaxLength(20);
        builder.Property(x => x.Objektart).HasMaxLength(50);
        builder.Property(x => x.Bezeichnung).HasMaxLength(300);

        builder.HasIndex(x => x.Zeitpunkt);
        // Because Objektart is the leading column, this index also serves queries that filter on
        // Objektart alone.
        builder.HasIndex(x => new { x.Objektart, x.ObjektId });
    }
}
