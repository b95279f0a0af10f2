using CommunityToolkit.Mvvm.ComponentModel;
using TorteTix.Application.Nummernkreise;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Nummernkreise;

namespace TorteTix.App.ViewModels;

/// <summary>Ein Nummernkreis auf der Einstellungsseite, mit der Vorschau der nächsten Nummer.</summary>
public partial class NummernkreisZeile(NummernkreisService service, NummernkreisTyp typ, string bezeichnung) : ObservableObject
{
    public NummernkreisTyp Typ { get; } = typ;
    public string Bezeichnung { get; } = bezeichnung;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Vorschau))] private string muster = string.Empty;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Vorschau))] private int naechsteNummer = 1;
    [ObservableProperty] private bool jaehrlichZuruecksetzen;

    public string Vorschau => service.Vorschau(Muster, NaechsteNummer);
}

/// <summary>Eine Kundengruppe; Id 0 ist eine neue, noch nicht gespeicherte Gruppe.</summary>
public partial class KundengruppeZeile : ObservableObject
{
    public int Id { get; init; }
    [ObservableProperty] private string name = string.Empty;
    [ObservableProperty] private decimal rabatt;
}

/// <summary>Die E-Mail-Vorlage einer Belegart.</summary>
public partial class TextvorlageZeile(Belegart belegart) : ObservableObject
{
    public Belegart Belegart { get; } = belegart;
    [ObservableProperty] private string betreff = string.Empty;
    [ObservableProperty] private string text = string.Empty;
}
