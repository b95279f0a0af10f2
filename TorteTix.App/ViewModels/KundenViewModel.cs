/*
 * Connects the customer service to the generic list-and-edit base class. It supplies the search,
 * create, edit and delete calls and the id and name accessors. On each display it first builds the
 * customer group options, with a leading null option, and a payment-term hint from the company
 * profile. Only then does it run the base display logic. Contact persons are added to or removed
 * from the open record.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TorteTix.App.Services;
using TorteTix.Application.Common;
using TorteTix.Application.Stammdaten;
using TorteTix.Domain.Stammdaten;

namespace TorteTix.App.ViewModels;

/// <summary>Eine Option aus einer Auswahl mit Wert und Anzeigetext.</summary>
public sealed record Auswahloption<T>(T Wert, string Text)
{
    /// <summary>
    /// Controls that display the object directly show Text as the label.
    /// </summary>
    public override string ToString() => Text;
}

/// <summary>Kundenverwaltung (Anlegen, Bearbeiten, Löschen).</summary>
public partial class KundenViewModel : StammdatenListeViewModel<KundeListenEintrag, Kunde>
{
    private readonly KundenService _kunden;
    private readonly KundengruppenService _gruppen;
    private readonly FirmenprofilService _firmenprofil;

    [ObservableProperty] private IReadOnlyList<Auswahloption<int?>> gruppen;
    [ObservableProperty] private string zahlungszielHinweis;

    public KundenViewModel(KundenService kunden, KundengruppenService gruppen, FirmenprofilService firmenprofil,
        IDialogService dialog) : base(dialog)
    {
        _kunden = kunden;
        _gruppen = gruppen;
        _firmenprofil = firmenprofil;
        // The empty first entry lets a customer have no salutation.
        Anreden = new[] { "", "Herr", "Frau", "Divers" };
        // Stays empty until BeimAnzeigenAsync loads the groups.
        this.gruppen = [];
        zahlungszielHinweis = "Leer lassen = Standard aus dem Firmenprofil.";
    }

    /// <summary>Anreden zur Auswahl — die leere ist erlaubt.</summary>
    public IReadOnlyList<string> Anreden { get; }

    public override async Task BeimAnzeigenAsync()
    {
        // Runs on every display, before base.BeimAnzeigenAsync.
        var gruppen = await _gruppen.LadenAsync();
        var optionen = new List<Auswahloption<int?>> { new(null, "(keine)") };
        // "0.##" drops trailing zeros and keeps at most two decimals. For example, a discount of
        // 10 shows "(10 %)" and 5.5 shows "(5.5 %)" in the current culture's decimal format.
        optionen.AddRange(gruppen.Select(g =>
            new Auswahloption<int?>(g.Id, $"{g.Name} ({g.Rabatt:0.##} %)")));
        Gruppen = optionen;

        var profil = await _firmenprofil.LadenAsync();
        ZahlungszielHinweis =
            $"Leer lassen = Standard aus dem Firmenprofil ({profil?.StandardZahlungszielTage ?? 14} Tage).";

        await base.BeimAnzeigenAsync();
    }

    protected override string Bezeichnung => "Kunde";

    protected override Task<IReadOnlyList<KundeListenEintrag>> SuchenAsync(string? suchtext) =>
        _kunden.SuchenAsync(suchtext);

    protected override Task<Bearbeitung<Kunde>> NeuAsync() => _kunden.NeuAsync();

    protected override Task<Bearbeitung<Kunde>> BearbeitenAsync(int id) => _kunden.BearbeitenAsync(id);

    protected override Task LoeschenAsync(int id) => _kunden.LoeschenAsync(id);

    protected override int IdVon(KundeListenEintrag eintrag) => eintrag.Id;

    protected override string NameVon(Kunde kunde) => kunde.Anzeigename;

    [RelayCommand]
    private void AnsprechpartnerHinzufuegen() => Datensatz?.Ansprechpartner.Add(new Ansprechpartner());

    [RelayCommand]
    private void AnsprechpartnerEntfernen(Ansprechpartner? ansprechpartner)
    {
        // A null parameter is ignored.
        if (ansprechpartner != null)
            Datensatz?.Ansprechpartner.Remove(ansprechpartner);
    }
}
