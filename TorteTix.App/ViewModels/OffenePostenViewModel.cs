/*
 * The view model drives a page of receivables: it loads them through the payment service, totals
 * the open and overdue amounts, and fills a payment form for the highlighted entry. Changes to the
 * filter, the search text or the selection start reloads that nobody awaits. A run counter in
 * LadenAsync and a selection check in AuswahlLadenAsync drop results that a newer request has
 * replaced. After a payment is recorded or deleted, the list reloads and the same invoice is
 * selected again by id. A jump target is read once when the page is shown.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TorteTix.Application.Zahlungen;
using TorteTix.App.Services;
using TorteTix.App.ViewModels.Belege;
using TorteTix.App.Views.Pages;
using TorteTix.Domain.Common;
using TorteTix.Domain.Zahlungen;

namespace TorteTix.App.ViewModels;

/// <summary>
/// Verbindet die Offene-Posten-Liste der Applikation mit der
/// Zahlungserfassung.
/// </summary>
public partial class OffenePostenViewModel : ObservableObject
{
    private readonly ZahlungService _zahlungen;
    private readonly IDialogService _dialog;
    private readonly TimeProvider _zeit;
    private readonly RechnungenViewModel _rechnungen;
    private readonly Sprungziele _sprungziele;
    private readonly Navigator _navigator;
    /// <summary>
    /// Counts list loads. Each LadenAsync takes the next value and drops its result if the counter
    /// has moved on while it was waiting.
    /// </summary>
    private int _ladelauf;

    public OffenePostenViewModel(
        ZahlungService zahlungen,
        IDialogService dialog,
        TimeProvider zeit,
        RechnungenViewModel rechnungen,
        Sprungziele sprungziele,
        Navigator navigator)
    {
        _zahlungen = zahlungen;
        _dialog = dialog;
        _zeit = zeit;
        _rechnungen = rechnungen;
        _sprungziele = sprungziele;
        _navigator = navigator;
    }

    /// <summary>Einträge der aktuell geladenen Liste.</summary>
    public ObservableCollection<OffenerPosten> Posten { get; } = new();

    /// <summary>Zahlungsarten für die Erfassung.</summary>
    public IReadOnlyList<Auswahloption<Zahlungsart>> Zahlungsarten { get; } =
        Enum.GetValues<Zahlungsart>()
            .Select(a => new Auswahloption<Zahlungsart>(a, a.Bezeichnung()))
            .ToList();

    /// <summary>Offene Posten (Vorgabe) oder alle Forderungen zeigen.</summary>
    [ObservableProperty]
    private bool nurOffene = true;

    /// <summary>Suchbegriff für die Liste.</summary>
    [ObservableProperty]
    private string? suchtext;

    /// <summary>Der in der Liste hervorgehobene Eintrag.</summary>
    [ObservableProperty]
    private OffenerPosten? auswahl;

    /// <summary>Wahr, wenn die Liste mit den Filtern keinen Eintrag enthält.</summary>
    [ObservableProperty]
    private bool listeIstLeer;

    /// <summary>Summe der Restbeträge aller offenen Posten.</summary>
    [ObservableProperty]
    private decimal summeOffen;

    /// <summary>Summe der Restbeträge der überfälligen Posten.</summary>
    [ObservableProperty]
    private decimal summeUeberfaellig;

    /// <summary>Anzahl überfälliger Posten.</summary>
    [ObservableProperty]
    private int anzahlUeberfaellig;

    /// <summary>Gebuchte Zahlungen des hervorgehobenen Eintrags.</summary>
    [ObservableProperty]
    private IReadOnlyList<ZahlungEintrag> zahlungen = Array.Empty<ZahlungEintrag>();

    /// <summary>Zahldatum der Erfassung.</summary>
    [ObservableProperty]
    private DateTime? zahlDatum;

    /// <summary>Zahlbetrag der Erfassung.</summary>
    [ObservableProperty]
    private decimal zahlBetrag;

    /// <summary>Zahlart der Erfassung.</summary>
    [ObservableProperty]
    private Zahlungsart zahlArt;

    /// <summary>Notiz der Erfassung.</summary>
    [ObservableProperty]
    private string? zahlNotiz;

    /// <summary>Öffnet die Ansicht; ein gesetztes Sprungziel springt zum Posten.</summary>
    public async Task BeimAnzeigenAsync()
    {
        // The jump target is cleared at once, so it applies to this display only and not to later
        // ones.
        int? id = _sprungziele.OffenerPosten;
        _sprungziele.OffenerPosten = null;
        if (id is not null)
        {
            // This switches to all receivables, so a target that is fully paid can still be found.
            // The property change also starts a load, but the load below gets a higher run number
            // and replaces it.
            NurOffene = false;
        }
        // With no jump target, the current selection is kept across the reload.
        await LadenAsync(id ?? Auswahl?.BelegId);
    }

    /// <summary>Lädt die gebuchten Zahlungen des hervorgehobenen Eintrags.</summary>
    private async Task AuswahlLadenAsync(OffenerPosten? posten)
    {
        if (posten is null)
        {
            Zahlungen = Array.Empty<ZahlungEintrag>();
            return;
        }
        var zahlungen = await _zahlungen.ZahlungenAsync(posten.BelegId);
        // Another invoice was selected while loading; its own load fills the fields.
        if (posten != Auswahl)
        {
            return;
        }
        Zahlungen = zahlungen;
        ZahlDatum = _zeit.GetLocalNow().Date;
        // A negative balance (an overpaid invoice) is clamped, so the amount starts at zero; a
        // balance of 40 starts the form at 40.
        ZahlBetrag = Math.Max(posten.Offen, 0m);
        ZahlArt = Zahlungsart.Ueberweisung;
        ZahlNotiz = null;
    }

    [RelayCommand]
    private async Task ZahlungErfassenAsync()
    {
        if (Auswahl is not { } posten)
        {
            return;
        }
        _dialog.EingabeUebernehmen();
        try
        {
            await _zahlungen.ErfassenAsync(
                posten.BelegId,
                DateOnly.FromDateTime(ZahlDatum ?? DateTime.Today),
                ZahlBetrag,
                ZahlArt,
                ZahlNotiz);
        }
        catch (ValidierungsException ex)
        {
            // On validation errors nothing is reloaded, so the form keeps what the user typed.
            await _dialog.ValidierungsfehlerAsync(ex.Fehler);
            return;
        }
        _dialog.Erfolg($"Zahlung über {ZahlBetrag:C} zu {posten.Nummer} wurde erfasst.");
        // The list is reloaded and the invoice is selected again by id. When the new entry differs
        // from the old one, the selection change reloads its payments and resets the form.
        await LadenAsync(posten.BelegId);
    }

    [RelayCommand]
    private async Task ZahlungLoeschenAsync(ZahlungEintrag? zahlung)
    {
        if (zahlung is null || Auswahl is not { } posten)
        {
            return;
        }
        bool bestaetigt = await _dialog.BestaetigenAsync(
            "Zahlung löschen",
            $"Soll die Zahlung vom {zahlung.Datum:dd.MM.yyyy} über {zahlung.Betrag:C} gelöscht werden?",
            "Löschen",
            gefaehrlich: true);
        if (!bestaetigt)
        {
            return;
        }
        await _zahlungen.LoeschenAsync(zahlung.Id);
        await LadenAsync(posten.BelegId);
    }

    [RelayCommand]
    private void RechnungOeffnen()
    {
        if (Auswahl is not { } posten)
        {
            return;
        }
        // The invoices view model gets the id before navigation, so that page opens this invoice
        // when it is shown.
        _rechnungen.BeimAnzeigenOeffnen(posten.BelegId);
        _navigator.Gehe<RechnungenPage>();
    }

    private async Task LadenAsync(int? auswaehlen)
    {
        // Example: loads 1 and 2 both start. If load 1 returns after load 2 has begun, 1 != 2, so
        // load 1 leaves the list untouched.
        int lauf = ++_ladelauf;
        var liste = await _zahlungen.OffenePostenAsync(NurOffene, Suchtext);
        // Ein neuerer Lauf hat den Stand inzwischen ersetzt.
        if (lauf != _ladelauf)
        {
            return;
        }
        Posten.Clear();
        foreach (var posten in liste)
        {
            Posten.Add(posten);
        }
        ListeIstLeer = Posten.Count == 0;

        // Only open, partly paid and overdue entries count toward the totals. Entries with other
        // statuses, which appear only when all receivables are shown, are left out.
        var offene = liste.Where(p => p.Stand.Status
            is Zahlungsstatus.Offen or Zahlungsstatus.Teilbezahlt or Zahlungsstatus.Ueberfaellig).ToList();
        SummeOffen = offene.Sum(p => p.Offen);
        var ueberfaellige = offene.Where(p => p.Stand.Status == Zahlungsstatus.Ueberfaellig).ToList();
        SummeUeberfaellig = ueberfaellige.Sum(p => p.Offen);
        AnzahlUeberfaellig = ueberfaellige.Count;

        // If the id is not in the new list, for example because a filter excludes it, the
        // selection becomes null, and that clears the shown payments.
        Auswahl = auswaehlen is { } id
            ? Posten.FirstOrDefault(p => p.BelegId == id)
            : null;
    }

    /// <summary>
    /// Changing a filter reloads the list and tries to keep the current selection.
    /// </summary>
    partial void OnNurOffeneChanged(bool value) =>
        _ = LadenAsync(Auswahl?.BelegId);

    partial void OnSuchtextChanged(string? value) =>
        _ = LadenAsync(Auswahl?.BelegId);

    /// <summary>
    /// Each selection change starts a payment load. The check after its await keeps only the load
    /// that still matches the current selection.
    /// </summary>
    partial void OnAuswahlChanged(OffenerPosten? value) =>
        _ = AuswahlLadenAsync(value);
}
