/*
 * Registers the application services with the dependency injection container, each as one instance
 * shared for the container's lifetime, and supplies the system clock unless a time provider is
 * already registered. The same collection is returned so that further registrations can be chained
 * onto the call.
 */
using System;
using TorteTix.Application.Auswertungen;
using TorteTix.Application.Belege;
using TorteTix.Application.Nummernkreise;
using TorteTix.Application.Protokoll;
using TorteTix.Application.Stammdaten;
using TorteTix.Application.Suchen;
using TorteTix.Application.Versand;
using TorteTix.Application.Zahlungen;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace TorteTix.Application;

/// <summary>Registrierung der Anwendungsdienste.</summary>
public static class DependencyInjection
{
    public static IServiceCollection AddApplication(this IServiceCollection services)
    {
        // TryAddSingleton adds nothing if a TimeProvider is already registered, so a host or test
        // that registers a fixed clock beforehand keeps it.
        services.TryAddSingleton(TimeProvider.System);
        services.AddSingleton<FirmenprofilService>();
        services.AddSingleton<KundenService>();
        services.AddSingleton<KundengruppenService>();
        services.AddSingleton<ArtikelService>();
        services.AddSingleton<NummernkreisService>();
        services.AddSingleton<BelegService>();
        services.AddSingleton<DokumentService>();
        services.AddSingleton<VersandService>();
        services.AddSingleton<VersandEinstellungenService>();
        services.AddSingleton<ZahlungService>();
        services.AddSingleton<AuswertungService>();
        services.AddSingleton<ProtokollService>();
        services.AddSingleton<GlobaleSuche>();
        return services;
    }
}
