/*
 * Registers the presentation layer in the dependency container: the settings store, the theme and
 * update services, the WPF-UI snackbar and dialog services, navigation, the main window, and each
 * page alongside its view model. Every registration is a singleton, so the container hands out one
 * shared instance of each type for as long as the provider lives.
 */
using TorteTix.App.Services;
using TorteTix.App.ViewModels;
using TorteTix.App.ViewModels.Belege;
using TorteTix.App.Views;
using TorteTix.App.Views.Pages;
using Microsoft.Extensions.DependencyInjection;
using Wpf.Ui;

namespace TorteTix.App;

public static class PresentationServiceCollectionExtensions
{
    public static IServiceCollection AddPresentation(
        this IServiceCollection services)
    {
        services.AddSingleton<UserSettingsStore>();

        services.AddSingleton<ThemeService>();
        services.AddSingleton<UpdateDienst>();

        // WPF-UI-Dienste: Snackbars und Inhaltsdialoge.
        services.AddSingleton<ISnackbarService, SnackbarService>();
        services.AddSingleton<IContentDialogService, ContentDialogService>();

        services.AddSingleton<IDialogService, DialogService>();
        services.AddSingleton<Navigator>();
        services.AddSingleton<Sprungziele>();

        services.AddSingleton<MainWindow>();

        services.AddSingleton<DashboardViewModel>();
        services.AddSingleton<DashboardPage>();

        services.AddSingleton<KundenViewModel>();
        services.AddSingleton<KundenPage>();

        services.AddSingleton<ArtikelViewModel>();
        services.AddSingleton<ArtikelPage>();

        services.AddSingleton<FirmenprofilViewModel>();
        services.AddSingleton<FirmenprofilPage>();

        services.AddSingleton<EinstellungenViewModel>();
        services.AddSingleton<EinstellungenPage>();

        services.AddSingleton<BelegeDienste>();

        services.AddSingleton<RechnungenViewModel>();
        services.AddSingleton<RechnungenPage>();

        services.AddSingleton<AngeboteViewModel>();
        services.AddSingleton<AngebotePage>();

        services.AddSingleton<OffenePostenViewModel>();
        services.AddSingleton<OffenePostenPage>();

        services.AddSingleton<AuswertungenViewModel>();
        services.AddSingleton<AuswertungenPage>();

        services.AddSingleton<DatenViewModel>();
        services.AddSingleton<DatenPage>();

        services.AddSingleton<EinrichtungViewModel>();
        services.AddSingleton<EinrichtungPage>();

        // The help page is registered without a view model of its own.
        services.AddSingleton<HilfePage>();

        services.AddSingleton<UeberViewModel>();
        services.AddSingleton<UeberPage>();

        // The global search view model has no page registered here.
        services.AddSingleton<GlobaleSucheViewModel>();

        // Returns the same collection so this call can be chained after AddApplication and
        // AddInfrastructure.
        return services;
    }
}
