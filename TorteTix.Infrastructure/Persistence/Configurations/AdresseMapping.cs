/*
 * Holds the Adresse column limits in one place; BelegConfiguration and FirmenprofilConfiguration
 * both pass Konfigurieren to ComplexProperty, so both tables get the same address column lengths.
 */
using TorteTix.Domain.Stammdaten;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TorteTix.Infrastructure.Persistence.Configurations;

/// <summary>Gemeinsame Konfiguration der Anschrift (Complex Property, Spalte für Spalte).</summary>
internal static class AdresseMapping
{
    public static void Konfigurieren(ComplexPropertyBuilder<Adresse> a)
    {
        a.Property(x => x.Zusatz).HasMaxLength(200);
        a.Property(x => x.Strasse).HasMaxLength(200);
        a.Property(x => x.Plz).HasMaxLength(20);
        a.Property(x => x.Ort).HasMaxLength(100);
        a.Property(x => x.Land).HasMaxLength(2);
    }
}
