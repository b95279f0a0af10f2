/*
 * Base view model for a receipt page. It keeps a searchable, filterable list of receipts and one
 * editor for the receipt being opened, created or changed. It also covers the locked-receipt
 * actions (cancel, copy, convert an offer, send by mail, files) and the delayed open-on-show
 * requests. Most actions run through AusfuehrenAsync, then reload the list and reopen a receipt so
 * that Eintraege, Auswahl and Editor agree again. Selection changes made in code go through
 * AuswahlSetzen, so they do not start a second switch of the editor.
 */
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TorteTix.App.Services;
using TorteTix.App.Views.Pages;
using TorteTix.Application.Belege;
using TorteTix.Application.Common;
using TorteTix.Application.Stammdaten;
using TorteTix.Application.Versand;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Common;
using TorteTix.Domain.Stammdaten;
using TorteTix.Domain.Zahlungen;

namespace TorteTix.App.ViewModels.Belege;

/// <summary>
/// Gemeinsame Basis für alle Belegarten (Angebot, Rechnung):
/// die Liste mit Suche und Filter, der Editor und der Versand.
/// </summary>
public abstract partial class BelegeViewModel : ObservableObject
{
    /// <summary>
    /// Takes the services from the bundle into protected properties for derived classes. The bundle
    /// is also kept for the jump targets, the navigator and the payment service, which only this
    /// class uses.
    /// </summary>
    protected BelegeViewModel(BelegeDienste dienste)
    {
        Belege = dienste.Belege;
        KundenService = dienste.Kunden;
        ArtikelService = dienste.Artikel;
        Firmenprofil = dienste.Firmenprofil;
        Dialog = dienste.Dialog;
        Dokumente = dienste.Dokumente;
        Versand = dienste.Versand;
        _dienste = dienste;
    }

    /// <summary>
    /// True while AuswahlSetzen writes Auswahl, so OnAuswahlChanged ignores changes made in code.
    /// </summary>
    private bool _auswahlWirdGesetzt;
    /// <summary>
    /// Counter of list loads; only the newest call of ListeLadenAsync may apply its result.
    /// </summary>
    private int _suchlauf;
    /// <summary>
    /// Receipt id queued by BeimAnzeigenOeffnen; BeimAnzeigenAsync uses it once and then clears it.
    /// </summary>
    private int? _beimAnzeigenOeffnen;
    /// <summary>
    /// Queued request from BeimAnzeigenNeu. BeimAnzeigenAsync only uses it when no receipt id is
    /// queued.
    /// </summary>
    private bool _beimAnzeigenNeu;
    private readonly BelegeDienste _dienste;

    /// <summary>Grund, warum zum festgeschriebenen Beleg keine XRechnung vorliegt, oder null.</summary>
    [ObservableProperty]
    public partial string? XRechnungHinweis { get; set; }

    /// <summary>Zahlungsstand des festgeschriebenen Belegs als Text oder null.</summary>
    [ObservableProperty]
    public partial string? Zahlungsinfo { get; set; }

    /// <summary>
    /// Springt zu den offenen Posten mit dem aktuellen Beleg – nur bei festgeschriebenen Rechnungen.
    /// </summary>
    [RelayCommand]
    private void ZahlungErfassen()
    {
        var editor = Editor;
        // Only a locked invoice can take a payment; offers and drafts leave the command without
        // effect.
        if (editor is null || !editor.IstGesperrt || editor.Art != Belegart.Rechnung)
            return;
        // The receipt id goes into the shared jump targets before navigating, so the open-items
        // page is entered with it already set.
        _dienste.Sprungziele.OffenerPosten = editor.Beleg.Id;
        _dienste.Navigator.Gehe<OffenePostenPage>();
    }

    protected BelegService Belege { get; }
    protected DokumentService Dokumente { get; }
    protected VersandService Versand { get; }
    protected KundenService KundenService { get; }
    protected ArtikelService ArtikelService { get; }
    protected FirmenprofilService Firmenprofil { get; }
    protected IDialogService Dialog { get; }

    public ObservableCollection<BelegListenEintrag> Eintraege { get; } = [];

    public IReadOnlyList<Einheit> Einheiten { get; } = Domain.Stammdaten.Einheiten.Alle;
    /// <summary>
    /// Each tax rate is shown as its percentage without decimals, followed by " %".
    /// </summary>
    public IReadOnlyList<Auswahloption<Steuersatz>> Steuersaetze { get; } = Enum.GetValues<Steuersatz>()
        .Select(s => new Auswahloption<Steuersatz>(s, $"{s.Prozent():0} %")).ToList();
    public IReadOnlyList<Auswahloption<Steuerfall>> Steuerfaelle { get; } = Enum.GetValues<Steuerfall>()
        .Select(s => new Auswahloption<Steuerfall>(s, s.Bezeichnung()))
        .ToList();
    public IReadOnlyList<Auswahloption<Angebotsstatus>> AngebotsstatusOptionen { get; } = Enum.GetValues<Angebotsstatus>()
        .Select(s => new Auswahloption<Angebotsstatus>(s, s.Bezeichnung()))
        .ToList();

    [ObservableProperty]
    public partial IReadOnlyList<KundeListenEintrag> Kunden { get; set; } = [];

    [ObservableProperty]
    public partial IReadOnlyList<ArtikelListenEintrag> Artikel { get; set; } = [];

    /// <summary>Auswahl im Schnellauswahl-Feld des Editors – fügt den Artikel beim Wechsel ein.</summary>
    [ObservableProperty]
    public partial ArtikelListenEintrag? ArtikelAuswahl { get; set; }

    [ObservableProperty]
    public partial Belegfilter? Filter { get; set; }

    [ObservableProperty]
    public partial string? Suchtext { get; set; }

    [ObservableProperty]
    public partial BelegListenEintrag? Auswahl { get; set; }

    [ObservableProperty]
    public partial bool ListeIstLeer { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeEntwurfAktionen), nameof(ZeigeStornieren), nameof(ZeigeAngebotAktionen), nameof(ZeigeKopieren))]
    public partial BelegEditorViewModel? Editor { get; set; }

    /// <summary>Angebotsauswahl – beim Wechsel wird der Status gespeichert.</summary>
    [ObservableProperty]
    public partial Angebotsstatus? AngebotsstatusAuswahl { get; set; }

    [ObservableProperty]
    public partial IReadOnlyList<BelegDateiInfo> Dateien { get; set; } = [];

    [ObservableProperty]
    public partial IReadOnlyList<VersandEintrag> Versandprotokoll { get; set; } = [];

    [ObservableProperty]
    public partial bool VersandOffen { get; set; }

    [ObservableProperty]
    public partial string VersandAn { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string VersandBetreff { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string? VersandText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string? VersandAnhaenge { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool VersandLaeuft { get; set; }

    /// <summary>Speichern/Festschreiben sind nur bei einem offenen Entwurf sichtbar.</summary>
    public bool ZeigeEntwurfAktionen => Editor is { IstGesperrt: false };

    /// <summary>Stornieren gilt nur für festgeschriebene, noch nicht stornierte Rechnungen.</summary>
    public bool ZeigeStornieren => Editor is { IstGesperrt: true, Art: Belegart.Rechnung } && !Editor.Beleg.IstStorniert;

    /// <summary>Angebotsstatus und „in Rechnung umwandeln“ gelten nur für festgeschriebene Angebote.</summary>
    public bool ZeigeAngebotAktionen => Editor is { IstGesperrt: true, Art: Belegart.Angebot };

    /// <summary>Kopieren gilt für jeden festgeschriebenen Beleg.</summary>
    public bool ZeigeKopieren => Editor is { IstGesperrt: true };

    /// <summary>Belegarten, die die Liste anzeigt.</summary>
    protected abstract IReadOnlyCollection<Belegart> Arten { get; }
    protected abstract Belegart NeueArt { get; }
    public abstract IReadOnlyList<Belegfilter> Filteroptionen { get; }
    public abstract string Ueberschrift { get; }
    public abstract string NeuText { get; }
    public abstract string FestschreibenText { get; }
    public abstract string LeerText { get; }

    /// <summary>
    /// Beleg beim nächsten Anzeigen der Seite öffnen.
    /// </summary>
    public void BeimAnzeigenOeffnen(int belegId) => _beimAnzeigenOeffnen = belegId;

    /// <summary>
    /// Direkt einen neuen Beleg anlegen, sobald die Seite angezeigt wird.
    /// Offene ungespeicherte Änderungen werden wie beim regulären Anlegen abgefragt.
    /// </summary>
    public void BeimAnzeigenNeu() => _beimAnzeigenNeu = true;

    public async Task BeimAnzeigenAsync()
    {
        // Setting the default filter fires OnFilterChanged, which starts its own list load; the
        // load in the next lines raises the run counter, so the earlier result is dropped.
        Filter ??= Filteroptionen[0];
        Kunden = await KundenService.SuchenAsync();
        Artikel = await ArtikelService.SuchenAsync();
        await ListeLadenAsync();
        // A queued open takes precedence over a queued new receipt. The id is cleared before the
        // discard prompt, so a refused prompt also drops the request.
        if (_beimAnzeigenOeffnen is { } id)
        {
            _beimAnzeigenOeffnen = null;
            if (await AenderungenVerwerfenErlaubtAsync())
                await OeffnenAsync(id);
        }
        else if (_beimAnzeigenNeu)
        {
            _beimAnzeigenNeu = false;
            await NeuAnlegenAsync();
        }
    }

    /// <summary>
    /// Filter and search changes reload without awaiting; ListeLadenAsync discards the results of
    /// loads that have been overtaken.
    /// </summary>
    partial void OnFilterChanged(Belegfilter? value) => _ = ListeLadenAsync();

    partial void OnArtikelAuswahlChanged(ArtikelListenEintrag? value)
    {
        // Ignored when the choice is reset to null or when no editor is open.
        if (value is null || Editor is null)
            return;
        _ = ArtikelUebernehmenAsync(value.Id);
    }

    partial void OnSuchtextChanged(string? value) => _ = ListeLadenAsync();
    partial void OnAuswahlChanged(BelegListenEintrag? oldValue, BelegListenEintrag? newValue)
    {
        // Null means the list lost its selection, for example on reload; that never closes the
        // editor.
        if (_auswahlWirdGesetzt || newValue is null)
            return;
        // Selecting the receipt that is already open does nothing, so a reload that restores the
        // selection does not reopen it.
        if (Editor is not null && Editor.Beleg.Id == newValue.Id)
            return;
        _ = WechselnAsync(oldValue, newValue);
    }

    /// <summary>
    /// Jede Statusänderung eines festgeschriebenen Angebots wird sofort gespeichert.
    /// </summary>
    partial void OnAngebotsstatusAuswahlChanged(Angebotsstatus? value)
    {
        // Only a locked offer saves its status here; in any other editor the choice has no effect.
        if (value is not Angebotsstatus neu || Editor is not { Art: Belegart.Angebot, IstGesperrt: true } editor)
            return;
        // EditorSetzenAsync sets the choice to the stored status; this check keeps that from
        // causing a save.
        if (editor.Beleg.Zustand.Angebotsstatus == neu)
            return;
        _ = AngebotsstatusSpeichernAsync(editor.Beleg.Id, neu);
    }

    private async Task WechselnAsync(BelegListenEintrag? vorher, BelegListenEintrag neu)
    {
        if (!await AenderungenVerwerfenErlaubtAsync())
        {
            // When the user keeps their changes, the previous list entry is selected again so the
            // list matches the open editor.
            AuswahlSetzen(vorher);
            return;
        }
        await OeffnenAsync(neu.Id);
    }

    private async Task ArtikelUebernehmenAsync(int artikelId)
    {
        var artikel = await Belege.ArtikelLadenAsync(artikelId);
        if (artikel is not null)
            Editor?.ArtikelHinzufuegen(artikel);
        // Clearing the quick selection lets the same article be chosen again. The handler ignores
        // the null.
        ArtikelAuswahl = null;
    }

    private async Task AngebotsstatusSpeichernAsync(int id, Angebotsstatus status)
    {
        await Belege.AngebotsstatusSetzenAsync(id, status);
        // List and editor are loaded again so both show the saved status.
        await ListeLadenAsync();
        await OeffnenAsync(id);
    }

    [RelayCommand]
    private async Task NeuAnlegenAsync()
    {
        if (!await AenderungenVerwerfenErlaubtAsync())
            return;
        await EditorSetzenAsync(await Belege.NeuAsync(NeueArt));
        // A new draft has no list entry yet, so the selection is cleared.
        AuswahlSetzen(null);
    }

    [RelayCommand]
    private async Task SpeichernAsync()
    {
        if (Editor is null)
            return;
        // Pending input is taken over before the editor saves.
        Dialog.EingabeUebernehmen();
        if (!await AusfuehrenAsync(Editor.SpeichernAsync))
            return;

        Dialog.Erfolg("Der Entwurf wurde gespeichert.");
        // The list is reloaded and the saved draft reopened, so a new draft now has its id and
        // list entry.
        await NachAenderungAsync(Editor.Beleg.Id);
    }

    [RelayCommand]
    private async Task FestschreibenAsync()
    {
        if (Editor is null)
            return;
        Dialog.EingabeUebernehmen();

        // The confirmation text differs by type: offers stay copyable, while invoices can only be
        // corrected by cancellation afterwards.
        var hinweis = Editor.IstAngebot
            ? "Das Angebot erhält eine Nummer und kann danach nicht mehr geändert werden. Sie können es aber jederzeit kopieren."
            : "Die Rechnung erhält eine fortlaufende Nummer und kann danach nicht mehr geändert oder gelöscht werden (GoBD). Korrekturen sind nur noch per Storno möglich.";
        // The title is the type name plus FestschreibenText in lower case; the last argument is
        // passed as false here, while deleting and cancelling pass true.
        if (!await Dialog.BestaetigenAsync(
                $"{Editor.Art.Bezeichnung()} {FestschreibenText.ToLowerInvariant()}?",
                hinweis,
                FestschreibenText,
                false))
            return;

        if (!await AusfuehrenAsync(Editor.FestschreibenAsync))
            return;

        Dialog.Erfolg(Editor.IstAngebot
            ? $"Angebot {Editor.Beleg.Nummer} wurde abgeschlossen."
            : $"{Editor.Art.Bezeichnung()} {Editor.Beleg.Nummer} wurde festgeschrieben.");
        await NachAenderungAsync(Editor.Beleg.Id);
    }

    [RelayCommand]
    private async Task LoeschenAsync()
    {
        if (Editor is null)
            return;

        // Id 0 means the draft was never saved. There is nothing to delete in storage, so it is
        // dropped without asking.
        if (Editor.Beleg.Id == 0)
        {
            // noch nicht gespeicherter Entwurf (Neuanlage): einfach verwerfen
            await EditorSetzenAsync(null);
            return;
        }

        if (!await Dialog.BestaetigenAsync("Entwurf löschen", "Soll dieser Entwurf wirklich gelöscht werden?", "Löschen", true))
            return;

        var id = Editor.Beleg.Id;
        // The editor is closed before the delete runs; if the delete fails with a validation
        // error, the list is not reloaded.
        await EditorSetzenAsync(null);
        if (!await AusfuehrenAsync(() => Belege.LoeschenAsync(id)))
            return;
        await ListeLadenAsync();
    }

    [RelayCommand]
    private async Task StornierenAsync()
    {
        if (Editor is not { Art: Belegart.Rechnung, IstGesperrt: true } editor)
            return;
        if (!await Dialog.BestaetigenAsync(
                "Rechnung stornieren",
                $"Für die Rechnung {editor.Beleg.Nummer} wird eine Stornorechnung (Rechnungskorrektur) über den vollen Betrag erstellt und festgeschrieben. Fortfahren?",
                "Stornieren",
                true))
            return;

        // The lambda sets the id of the new cancellation invoice, and that invoice is opened after
        // the list reload.
        var stornoId = 0;
        if (!await AusfuehrenAsync(async () => stornoId = await Belege.StornierenAsync(editor.Beleg.Id)))
            return;

        await NachAenderungAsync(stornoId);
        // By this point NachAenderungAsync has opened the cancellation invoice, so the number
        // shown is the number of that new invoice.
        Dialog.Erfolg($"Die Rechnung wurde storniert ({Editor?.Beleg.Nummer}). Mit „Kopieren“ können Sie eine korrigierte Rechnung erstellen.");
    }

    [RelayCommand]
    private async Task KopierenAsync()
    {
        if (Editor is not { IstGesperrt: true } editor)
            return;

        var kopieId = 0;
        // The copy is opened as a new draft after the list reload.
        if (!await AusfuehrenAsync(async () => kopieId = await Belege.KopierenAsync(editor.Beleg.Id)))
            return;

        await NachAenderungAsync(kopieId);
        Dialog.Erfolg("Es wurde ein neuer Entwurf mit gleichem Inhalt angelegt.");
    }

    [RelayCommand]
    private async Task InRechnungUmwandelnAsync()
    {
        if (Editor is not { Art: Belegart.Angebot, IstGesperrt: true } editor)
            return;

        var rechnungId = 0;
        if (!await AusfuehrenAsync(async () => rechnungId = await Belege.InRechnungUmwandelnAsync(editor.Beleg.Id)))
            return;

        // The offer is reopened so its changed state shows; the new invoice id only goes to the
        // RechnungAnzeigen hook.
        await ListeLadenAsync();
        await OeffnenAsync(editor.Beleg.Id);
        RechnungAnzeigen(rechnungId);
    }

    /// <summary>
    /// Wird nach dem Umwandeln eines Angebots mit der neuen Rechnung aufgerufen; standardmäßig ohne Wirkung.
    /// </summary>
    protected virtual void RechnungAnzeigen(int rechnungId)
    {
    }

    [RelayCommand]
    private async Task ZurueckAsync()
    {
        // Going back to the list closes the editor, clears the selection and reloads, unless the
        // user keeps unsaved changes.
        if (!await AenderungenVerwerfenErlaubtAsync())
            return;
        await EditorSetzenAsync(null);
        AuswahlSetzen(null);
        await ListeLadenAsync();
    }

    [RelayCommand]
    private async Task VorschauAsync()
    {
        if (Editor is null)
            return;

        Dialog.EingabeUebernehmen();
        // The editor's current values are moved into Editor.Beleg without saving, so the preview
        // shows what is on screen.
        Editor.InEntitaetUebertragen();
        await AusfuehrenAsync(async () =>
        {
            var (name, inhalt) = await Dokumente.VorschauAsync(Editor.Beleg);
            Dialog.DateiAnzeigen(name, inhalt);
        });
    }

    [RelayCommand]
    private async Task DateiOeffnenAsync(BelegDateiInfo? info)
    {
        if (info is null)
            return;

        await AusfuehrenAsync(async () =>
        {
            var datei = await Dokumente.DateiLadenAsync(info.Id);
            Dialog.DateiAnzeigen(datei.Dateiname, datei.Inhalt);
        });
    }

    [RelayCommand]
    private async Task DateiSpeichernAsync(BelegDateiInfo? info)
    {
        if (info is null)
            return;

        // The save dialog filter uses the "description|pattern" format and matches the file type.
        var filter = info.Art == Dateiart.Pdf ? "PDF-Dokument (*.pdf)|*.pdf" : "XRechnung (*.xml)|*.xml";
        var pfad = Dialog.DateiSpeichernUnter(info.Dateiname, filter);
        // Null means the user cancelled the dialog.
        if (pfad is null)
            return;

        await AusfuehrenAsync(async () =>
        {
            var datei = await Dokumente.DateiLadenAsync(info.Id);
            await File.WriteAllBytesAsync(pfad, datei.Inhalt);
            Dialog.Erfolg($"„{Path.GetFileName(pfad)}“ wurde gespeichert.");
        });
    }

    [RelayCommand]
    private async Task VersandVorbereitenAsync()
    {
        // Sending is only offered for locked receipts; the prepared recipient, subject, text and
        // attachment names fill the dialog fields.
        if (Editor is not { IstGesperrt: true } editor)
            return;

        await AusfuehrenAsync(async () =>
        {
            var entwurf = await Versand.VorbereitenAsync(editor.Beleg.Id);
            VersandAn = entwurf.An;
            VersandBetreff = entwurf.Betreff;
            VersandText = entwurf.Text;
            // Attachment names are joined into one text for display only.
            VersandAnhaenge = string.Join(", ", entwurf.Anhaenge);
            VersandOffen = true;
        });
    }

    [RelayCommand]
    private void VersandAbbrechen() => VersandOffen = false;

    [RelayCommand]
    private async Task VersandSendenAsync()
    {
        // VersandLaeuft blocks a second send while one is running; the finally block resets it
        // even when an exception escapes.
        if (Editor is not { IstGesperrt: true } editor || VersandLaeuft)
            return;

        Dialog.EingabeUebernehmen();
        VersandLaeuft = true;
        try
        {
            // The draft sent is built from the fields as the user edited them, with an empty
            // attachment list.
            var ok = await AusfuehrenAsync(() => Versand.SendenAsync(editor.Beleg.Id,
                new VersandEntwurf(VersandAn, VersandBetreff, VersandText, [])));
            // The log is reloaded whether or not sending succeeded; on failure the dialog stays
            // open.
            Versandprotokoll = await Versand.ProtokollAsync(editor.Beleg.Id);
            if (!ok)
                return;
            VersandOffen = false;
            Dialog.Erfolg($"{editor.Art.Bezeichnung()} {editor.Beleg.Nummer} wurde an {VersandAn} gesendet.");
        }
        finally
        {
            VersandLaeuft = false;
        }
    }

    [RelayCommand]
    private void FreiePositionHinzufuegen() => Editor?.FreiePositionHinzufuegen();

    [RelayCommand]
    private void PositionEntfernen(PositionViewModel? position)
    {
        if (position is not null)
            Editor?.PositionEntfernen(position);
    }

    [RelayCommand]
    private void PositionHoch(PositionViewModel? position)
    {
        // -1 moves the position one place up and +1 one place down.
        if (position is not null)
            Editor?.PositionVerschieben(position, -1);
    }

    [RelayCommand]
    private void PositionRunter(PositionViewModel? position)
    {
        if (position is not null)
            Editor?.PositionVerschieben(position, 1);
    }

    private async Task OeffnenAsync(int id)
    {
        await EditorSetzenAsync(await Belege.BearbeitenAsync(id));
        // Looks up the list entry for the id; if the current filter hides it, the selection
        // becomes null.
        AuswahlSetzen(Eintraege.FirstOrDefault(e => e.Id == id));
    }

    private async Task EditorSetzenAsync(Bearbeitung<Beleg>? bearbeitung)
    {
        // The old editor is always closed and awaited before a new one is set or the editor is
        // cleared.
        if (Editor is not null)
            await Editor.SchliessenAsync();

        if (bearbeitung is null)
        {
            Editor = null;
            return;
        }

        // Without a company profile the editor uses the defaults: no small-business rule and a
        // payment term of 14 days.
        var firmenprofil = await Firmenprofil.LadenAsync();
        Editor = new BelegEditorViewModel(bearbeitung, Belege,
            new EditorVorgaben(firmenprofil?.IstKleinunternehmer ?? false,
                firmenprofil?.StandardZahlungszielTage ?? 14));
        // Syncs the status choice with the opened receipt; the change handler sees the same status
        // and does not save it.
        AngebotsstatusAuswahl = Editor.Beleg.Zustand.Angebotsstatus;
        VersandOffen = false;
        Zahlungsinfo = null;
        XRechnungHinweis = null;
        if (Editor.IstGesperrt)
        {
            Dateien = await Dokumente.DateienAsync(Editor.Beleg.Id);
            // A hint is only worked out when none of the stored files is an XRechnung and the
            // stored sender data can be read.
            if (Dateien.All(d => d.Art != Dateiart.XRechnung))
            {
                var firma = Absender.AusJson(Editor.Beleg.AbsenderDaten);
                if (firma is not null)
                    XRechnungHinweis = ERechnungRegeln.XRechnungFehltGrund(Editor.Beleg, firma);
            }
            Versandprotokoll = await Versand.ProtokollAsync(Editor.Beleg.Id);
            var zahlungsstand = await _dienste.Zahlungen.StandAsync(Editor.Beleg.Id);
            // Open shows the open amount, Bezahlt the received amount, and every other status its
            // text with the open amount, all in the current culture's currency format.
            if (zahlungsstand is not null)
                Zahlungsinfo = zahlungsstand.Status switch
                {
                    Zahlungsstatus.Offen => $"Noch nicht bezahlt – offen {zahlungsstand.Offen:C}",
                    Zahlungsstatus.Bezahlt => $"{zahlungsstand.StatusText} – {zahlungsstand.Bezahlt:C} eingegangen",
                    _ => $"{zahlungsstand.StatusText} – offen {zahlungsstand.Offen:C}",
                };
        }
        else
        {
            // Drafts have no files or send log, so lists left from an earlier locked receipt are
            // cleared.
            Dateien = [];
            Versandprotokoll = [];
        }
    }

    /// <summary>
    /// Runs an action and returns true if it completes. Only ValidierungsException is caught and
    /// shown; any other exception reaches the caller.
    /// </summary>
    private async Task<bool> AusfuehrenAsync(Func<Task> aktion)
    {
        try
        {
            await aktion();
            return true;
        }
        catch (ValidierungsException ex)
        {
            await Dialog.ValidierungsfehlerAsync(ex.Fehler);
            // After a validation error the editor is reloaded from storage if it asks for that and
            // the receipt has already been saved (id not 0).
            if (Editor is { MussNeuGeladenWerden: true, Beleg.Id: not 0 })
                await OeffnenAsync(Editor.Beleg.Id);
            return false;
        }
    }

    private async Task NachAenderungAsync(int belegId)
    {
        await ListeLadenAsync();
        await OeffnenAsync(belegId);
    }

    private async Task ListeLadenAsync()
    {
        // The counter is raised before awaiting. If another load starts meanwhile, for example
        // loads 1 and 2 after two keystrokes, load 1 sees 2 when it resumes and drops its result.
        var lauf = ++_suchlauf;
        var ergebnis = await Belege.SuchenAsync(Arten, Suchtext);
        if (lauf != _suchlauf)
            return;

        Eintraege.Clear();
        // Without a filter every search result is shown.
        foreach (var eintrag in ergebnis.Where(e => Filter?.Passt(e) ?? true))
            Eintraege.Add(eintrag);
        ListeIstLeer = Eintraege.Count == 0;

        var editor = Editor;
        // The open receipt is selected again when it is saved and still in the filtered list;
        // otherwise the selection becomes null.
        AuswahlSetzen(editor is not null && editor.Beleg.Id != 0
            ? Eintraege.FirstOrDefault(e => e.Id == editor.Beleg.Id)
            : null);
    }

    private async Task<bool> AenderungenVerwerfenErlaubtAsync()
    {
        // Pending input is taken over first, so HatAenderungen includes the latest typing.
        Dialog.EingabeUebernehmen();
        // Without an editor or without changes, leaving is allowed without asking.
        if (Editor is null || !Editor.HatAenderungen)
            return true;
        return await Dialog.BestaetigenAsync(
            "Ungespeicherte Änderungen",
            "Die Änderungen wurden noch nicht gespeichert. Sollen sie verworfen werden?", "Verwerfen", true);
    }

    /// <summary>
    /// Sets the selection while the flag is on, so OnAuswahlChanged ignores it and does not switch
    /// the editor.
    /// </summary>
    private void AuswahlSetzen(BelegListenEintrag? eintrag)
    {
        _auswahlWirdGesetzt = true;
        Auswahl = eintrag;
        _auswahlWirdGesetzt = false;
    }
}
