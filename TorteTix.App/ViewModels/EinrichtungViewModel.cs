using CommunityToolkit.Mvvm.Input;
using TorteTix.App.Services;
using TorteTix.App.Views.Pages;
using TorteTix.Application.Stammdaten;

namespace TorteTix.App.ViewModels;

/// <summary>
/// Erster Start: Das Firmenprofil wird erfasst, danach geht es zur Übersicht.
/// </summary>
public partial class EinrichtungViewModel(FirmenprofilViewModel firmenprofil, FirmenprofilService service, Navigator navigator)
{
    /// <summary>Das Formular des Firmenprofils.</summary>
    public FirmenprofilViewModel Firmenprofil { get; } = firmenprofil;

    public Task BeimAnzeigenAsync() => Firmenprofil.BeimAnzeigenAsync();

    /// <summary>Speichert das Profil; erst wenn eines gespeichert ist, geht es weiter.</summary>
    [RelayCommand]
    private async Task SpeichernUndStartenAsync()
    {
        await Firmenprofil.SpeichernCommand.ExecuteAsync(null);
        if (await service.LadenAsync() is not null)
            navigator.Gehe<DashboardPage>();
    }
}
