using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TorteTix.App.Services;
using TorteTix.Application.Common;
using TorteTix.Domain.Common;
using Serilog;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace TorteTix.App.ViewModels;

/// <summary>
/// Gemeinsamer Unterbau für die einfachen Stammdaten: links eine nach dem
/// Suchtext gefilterte Liste, rechts der gerade geöffnete Eintrag mit den
/// Aktionen „Neu“, „Speichern“ und „Löschen“.
/// </summary>
/// <typeparam name="TEintrag">Zeile der Übersicht.</typeparam>
/// <typeparam name="TEntitaet">Stammdatum einschließlich Änderungsverfolgung.</typeparam>
public abstract partial class StammdatenListeViewModel<TEintrag, TEntitaet>
    : ObservableObject
    where TEintrag : class
    where TEntitaet : Entity
{
    /// <summary>
    /// Owned by this class. It is disposed before being replaced or cleared, and null means nothing
    /// is open.
    /// </summary>
    private Bearbeitung<TEntitaet>? _bearbeitung;
    /// <summary>
    /// Set while the code itself changes Auswahl, so OnAuswahlChanged does not treat that change as
    /// a user choice.
    /// </summary>
    private bool _auswahlWirdGesetzt;
    /// <summary>
    /// Counts searches, so a slower, older search cannot overwrite the results of a newer one.
    /// </summary>
    private int _suchlauf;
    /// <summary>
    /// Kept until the next BeimAnzeigenAsync, then used once.
    /// </summary>
    private int? _beimAnzeigenOeffnen;

    protected StammdatenListeViewModel(IDialogService dialog)
    {
        Dialog = dialog;
    }

    /// <summary>Bezeichnung des Stammdatums für Meldungen, etwa „Kunde“.</summary>
    protected abstract string Bezeichnung { get; }

    /// <summary>Sucht – mit leerem Text alle – und sortiert.</summary>
    protected abstract Task<IReadOnlyList<TEintrag>> SuchenAsync(string suchtext);

    /// <summary>Legt einen neuen, ungespeicherten Eintrag an.</summary>
    protected abstract Task<Bearbeitung<TEntitaet>> NeuAsync();

    /// <summary>Holt einen Eintrag unter seiner Kennung.</summary>
    protected abstract Task<Bearbeitung<TEntitaet>> BearbeitenAsync(int id);

    /// <summary>Löscht einen Eintrag unter seiner Kennung.</summary>
    protected abstract Task LoeschenAsync(int id);

    /// <summary>Kennung der angezeigten Zeile.</summary>
    protected abstract int IdVon(TEintrag eintrag);

    /// <summary>Name des Stammdatums für Meldungen und die Überschrift.</summary>
    protected abstract string NameVon(TEntitaet entitaet);

    protected IDialogService Dialog { get; }

    /// <summary>Die angezeigte Liste.</summary>
    public ObservableCollection<TEintrag> Eintraege { get; } = [];

    /// <summary>Was im Suchfeld steht; die Liste folgt laufend.</summary>
    [ObservableProperty]
    public partial string Suchtext { get; set; }

    /// <summary>Der in der Liste ausgewählte Eintrag.</summary>
    [ObservableProperty]
    public partial TEintrag? Auswahl { get; set; }

    /// <summary>Das geöffnete Stammdatum mit der Änderungsverfolgung.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SpeichernCommand), nameof(LoeschenCommand))]
    public partial TEntitaet? Datensatz { get; set; }

    // ─── Überschrift und Zustand ───
    [ObservableProperty]
    public partial string Titel { get; set; } = string.Empty;

    /// <summary>Merkt sich, dass ein neuer Eintrag geöffnet ist.</summary>
    [ObservableProperty]
    public partial bool IstNeu { get; set; }

    /// <summary>Zeigt an, dass die Liste keine Einträge enthält.</summary>
    [ObservableProperty]
    public partial bool ListeIstLeer { get; set; }

    /// <summary>
    /// Öffnet beim nächsten Anzeigen unmittelbar den Eintrag unter dieser Kennung.
    /// </summary>
    public void BeimAnzeigenOeffnen(int id) => _beimAnzeigenOeffnen = id;

    /// <summary>
    /// Beim Öffnen der Ansicht einmal alle Einträge laden und gegebenenfalls
    /// den vorgemerkten Eintrag öffnen.
    /// </summary>
    public virtual async Task BeimAnzeigenAsync()
    {
        await ListeLadenAsync();

        if (_beimAnzeigenOeffnen is not int id)
            return;

        // Cleared before the confirmation prompt, so the entry is opened at most once, even if the
        // user declines.
        _beimAnzeigenOeffnen = null;

        if (await AenderungenVerwerfenErlaubtAsync())
            await OeffnenAsync(id);
    }

    /// <summary>
    /// Die unmittelbare Wahl in der Liste öffnet den Eintrag ohne ein zweites
    /// „Öffnen“; die Bestätigung kommt erst, wenn ungespeicherte Änderungen
    /// auf dem Spiel stehen.
    /// </summary>
    private async Task WechselnAsync(TEintrag? vorher, TEintrag neu)
    {
        if (!await AenderungenVerwerfenErlaubtAsync())
        {
            // The user kept their changes, so the list goes back to the row that is still being
            // edited.
            AuswahlSetzen(vorher);
            return;
        }

        await OeffnenAsync(IdVon(neu));
    }

    [RelayCommand]
    private async Task NeuAnlegenAsync()
    {
        if (!await AenderungenVerwerfenErlaubtAsync())
            return;

        var neu = await NeuAsync();
        await BearbeitungSetzenAsync(neu);
        // A new entry has no row yet. AuswahlSetzen clears the selection without triggering
        // another open.
        AuswahlSetzen(null);
    }

    [RelayCommand(CanExecute = nameof(KannSpeichern))]
    private async Task SpeichernAsync()
    {
        if (_bearbeitung is null)
            return;

        // Pushes the focused field into the binding first, so the last keystrokes are saved too.
        Dialog.EingabeUebernehmen();

        try
        {
            await _bearbeitung.SpeichernAsync();
        }
        catch (ValidierungsException ex)
        {
            // On validation errors the entry stays open with its changes, and the list is not
            // reloaded.
            await Dialog.ValidierungsfehlerAsync(ex.Fehler);
            return;
        }

        // Read only after saving. Reopening then loads a fresh Bearbeitung for the stored entry.
        var id = _bearbeitung.Entitaet.Id;
        Dialog.Erfolg($"{Bezeichnung} „{NameVon(_bearbeitung.Entitaet)}“ wurde gespeichert.");

        // The list is reloaded before reopening, so OeffnenAsync can find and select the saved
        // row.
        await ListeLadenAsync();
        await OeffnenAsync(id);
    }

    private bool KannSpeichern() => Datensatz is not null;

    [RelayCommand(CanExecute = nameof(KannLoeschen))]
    private async Task LoeschenAsync()
    {
        if (_bearbeitung is null)
            return;

        // An unsaved new entry is simply discarded, without confirmation and without a delete
        // call.
        if (_bearbeitung.IstNeu)
        {
            await BearbeitungSetzenAsync(null);
            return;
        }

        var name = NameVon(_bearbeitung.Entitaet);
        var bestaetigt = await Dialog.BestaetigenAsync(
            $"{Bezeichnung} löschen",
            $"Soll „{name}“ wirklich gelöscht werden? Das kann nicht rückgängig gemacht werden.",
            "Löschen",
            gefaehrlich: true);

        if (!bestaetigt)
            return;

        var id = _bearbeitung.Entitaet.Id;
        // The editor is released before deleting, so nothing stays open on the removed entry.
        await BearbeitungSetzenAsync(null);
        await LoeschenAsync(id);
        await ListeLadenAsync();
    }

    private bool KannLoeschen() => Datensatz is not null;

    /// <summary>Lädt die Übersicht mit dem aktuellen Suchtext.</summary>
    protected async Task ListeLadenAsync()
    {
        // Example: searches 3 and 4 overlap. If 3 returns last, lauf is 3 but _suchlauf is 4, so
        // its result is dropped.
        var lauf = ++_suchlauf;
        var eintraege = await SuchenAsync(Suchtext);

        if (lauf != _suchlauf)
            return;

        Eintraege.Clear();
        foreach (var eintrag in eintraege)
            Eintraege.Add(eintrag);

        // Set only from an applied search, so it always matches the list currently shown.
        ListeIstLeer = Eintraege.Count == 0;

        // Der gerade geöffnete Eintrag bleibt ausgewählt, auch nach einem
        // neuen Suchen oder Sortieren.
        var auswahl = _bearbeitung is { IstNeu: false }
            ? Eintraege.FirstOrDefault(e => IdVon(e) == _bearbeitung.Entitaet.Id)
            : null;

        AuswahlSetzen(auswahl);
    }

    private async Task OeffnenAsync(int id)
    {
        var bearbeitung = await BearbeitenAsync(id);
        await BearbeitungSetzenAsync(bearbeitung);
        // Null if the search text filters out the opened row. The editor stays open anyway.
        AuswahlSetzen(Eintraege.FirstOrDefault(e => IdVon(e) == id));
    }

    private async Task BearbeitungSetzenAsync(Bearbeitung<TEntitaet>? bearbeitung)
    {
        // The old editor is disposed before the fields switch, so only one Bearbeitung is alive at
        // a time.
        if (_bearbeitung is not null)
            await _bearbeitung.DisposeAsync();

        _bearbeitung = bearbeitung;
        IstNeu = bearbeitung?.IstNeu ?? false;
        Titel = bearbeitung is null
            ? string.Empty
            : bearbeitung.IstNeu ? $"Neu: {Bezeichnung}" : NameVon(bearbeitung.Entitaet);
        Datensatz = bearbeitung?.Entitaet;

        // Called after every switch, including a switch to null.
        NachDemOeffnen();
    }

    /// <summary>Lässt abgeleitete Stammdaten den frisch geöffneten Eintrag aufbereiten.</summary>
    protected virtual void NachDemOeffnen()
    {
    }

    /// <summary>Fragt, wenn im geöffneten Eintrag etwas ungespeichert ist.</summary>
    private async Task<bool> AenderungenVerwerfenErlaubtAsync()
    {
        // Das noch aktive Eingabefeld in die Bindung geben, sonst geht eine
        // frische Eingabe verloren.
        Dialog.EingabeUebernehmen();

        // With nothing open, or nothing changed, there is no prompt.
        if (_bearbeitung is null || !_bearbeitung.HatAenderungen)
            return true;

        return await Dialog.BestaetigenAsync(
            "Ungespeicherte Änderungen",
            "Die Änderungen wurden noch nicht gespeichert. Sollen sie verworfen werden?",
            "Verwerfen",
            gefaehrlich: true);
    }

    private void AuswahlSetzen(TEintrag? eintrag)
    {
        _auswahlWirdGesetzt = true;
        Auswahl = eintrag;
        _auswahlWirdGesetzt = false;
    }

    /// <summary>
    /// Die Liste folgt dem Suchtext sofort.
    /// </summary>
    partial void OnSuchtextChanged(string value) => _ = ListeLadenAsync();

    partial void OnAuswahlChanged(TEintrag? oldValue, TEintrag? newValue)
    {
        // Programmatic changes, and a null selection such as after the list is cleared, do not
        // close or switch the editor.
        if (_auswahlWirdGesetzt || newValue is null)
            return;

        // Die Zeile ist bereits offen: keine unnötige Reise zur Datenbank.
        if (_bearbeitung is { IstNeu: false } && _bearbeitung.Entitaet.Id == IdVon(newValue))
            return;

        // Started without awaiting, because property callbacks are synchronous. Exceptions from it
        // are not observed here.
        _ = WechselnAsync(oldValue, newValue);
    }
}
