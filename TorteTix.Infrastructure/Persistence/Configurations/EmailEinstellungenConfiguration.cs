/*
 * Maps the SMTP settings to the EmailEinstellungen table, limiting text lengths and storing the
 * encryption mode as text.
 */
using TorteTix.Domain.Versand;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TorteTix.Infrastructure.Persistence.Configurations;

internal sealed class EmailEinstellungenConfiguration : IEntityTypeConfiguration<EmailEinstellungen>
{
    public void Configure(EntityTypeBuilder<EmailEinstellungen> builder)
    {
        builder.ToTable("EmailEinstellungen");

        builder.Property(x => x.SmtpServer).HasMaxLength(200);
        // Verschluesselung is stored in its string form, at most 20 characters, so the stored
        // values must fit that length.
        builder.Property(x => x.Verschluesselung).HasConversion<string>().HasMaxLength(20);
        builder.Property(x => x.Benutzer).HasMaxLength(200);
        builder.Property(x => x.AbsenderName).HasMaxLength(200);
        builder.Property(x => x.AbsenderEmail).HasMaxLength(200);
    }
}
