using TorteTix.Domain.Auswertungen;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TorteTix.Infrastructure.Persistence.Configurations;

internal sealed class DatevEinstellungenConfiguration : IEntityTypeConfiguration<DatevEinstellungen>
{
    public void Configure(EntityTypeBuilder<DatevEinstellungen> builder)
    {
        builder.Property(x => x.Kontenrahmen).HasConversion<string>().HasMaxLength(10);
    }
}
